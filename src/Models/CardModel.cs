/*
 * Card details read from the "card" object of PaymentMethodDetailsModel; each value stays the raw
 * JSON string, with no parsing or checks.
 */
using System;
using Newtonsoft.Json;

namespace Ixletra.Models
{
    public class CardModel
    {
        [JsonProperty("last4")]
        public string Last4 { get; set; }

        [JsonProperty("issuing_country")]
        public string IssuingCountry { get; set; }

        [JsonProperty("brand")]
        public string Brand { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

    }
}
