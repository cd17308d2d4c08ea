/*
 * How a payment was taken: a nested card object plus entry mode, verification method, application
 * id and response and authorisation codes, all kept as strings.
 */
using Newtonsoft.Json;
using System;

namespace Ixletra.Models
{
    public class PaymentMethodDetailsModel
    {
        /// <summary>
        /// The JSON key "card" binds to a property named CardModel, not Card.
        /// </summary>
        [JsonProperty("card")]
        public CardModel CardModel { get; set; }

        [JsonProperty("entry_mode")]
        public string EntryMode { get; set; }

        [JsonProperty("verification_method")]
        public string VerificationMethod { get; set; }

        [JsonProperty("application_id")]
        public string ApplicationId { get; set; }

        [JsonProperty("mid")]
        public string Mid { get; set; }

        [JsonProperty("response_code")]
        public string ResponseCode { get; set; }

        [JsonProperty("authorisation_code")]
        public string AuthorisationCode { get; set; }

    }
}
