/*
 * Reply from the device authorization endpoint, filled by Token.GetDeviceVerification; the uri and
 * url spellings are separate JSON keys and bind to separate properties.
 */
using Newtonsoft.Json;

namespace Ixletra.Models
{
    public class DeviceVerificationModel
    {
        [JsonProperty("verification_uri_complete")]
        public string VerificationUriComplete { get; set; }

        [JsonProperty("user_code")]
        public string UserCode { get; set; }

        /// <summary>
        /// Token.RequestToken posts this value back as device_code to obtain tokens.
        /// </summary>
        [JsonProperty("device_code")]
        public string DeviceCode { get; set; }

        [JsonProperty("qr_code")]
        public string QrCode { get; set; }

        [JsonProperty("verification_url_complete")]
        public string VerificationUrlComplete { get; set; }

        /// <summary>
        /// Interval and ExpiresIn arrive as whole numbers; nothing in this class acts on them.
        /// </summary>
        [JsonProperty("interval")]
        public int Interval { get; set; }

        [JsonProperty("verification_uri")]
        public string VerificationUri { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("verification_url")]
        public string VerificationUrl { get; set; }
    }
}
