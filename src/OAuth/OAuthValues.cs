/*
 * Per-call request settings; client id and secret are copied from shared static fields when an
 * instance is made.
 */
namespace Ixletra.OAuth
{
    public class OAuthValues
    {
        public string client_id { get; set; } = Teya.clientId;
        public string client_secret { get; set; } = Teya.clientSecret;
        public string grant_type { get; set; }
        public string device_code { get; set; }
        public string host { get; set; }
        /// <summary>
        /// Token's calls keep this form default.
        /// </summary>
        public string content_type { get; set; } = "application/x-www-form-urlencoded";
        public long content_length { get; set; }
        public string scope { get; set; }
        public string url { get; set; }
    }
}
