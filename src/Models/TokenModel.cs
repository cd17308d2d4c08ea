/*
 * Token endpoint reply, parsed by Token.RequestToken and Token.RefreshToken; RequestToken also
 * returns it on failure, when Error and ErrorDescription carry the server's reason.
 */
using Newtonsoft.Json;

namespace Ixletra.Models
{
    public class TokenModel
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// ExpiresIn feeds the stored expiry calculation in Token.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }
}
