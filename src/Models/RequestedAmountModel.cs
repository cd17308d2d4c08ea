/*
 * Amount and tip as whole integers plus a currency code, which defaults to "EUR" when not set.
 */
using Newtonsoft.Json;

namespace Ixletra.Models
{
    public class RequestedAmountModel
    {
        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("tip")]
        public int Tip { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; } = "EUR";
    }
}
