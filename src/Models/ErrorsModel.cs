/*
 * Holds an empty ErrorsModel and ErrorModel, which maps an error code and description pair from
 * JSON.
 */
namespace Ixletra.Models
{
    public class ErrorsModel
    {

    }

    public class ErrorModel
    {
        [Newtonsoft.Json.JsonProperty("error")]
        public string Error { get; set; }
        [Newtonsoft.Json.JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }

}
