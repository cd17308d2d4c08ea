/*
 * Body and reply of a payment-request cancel; ApiRequest sets only Status and parses the reply
 * into it.
 */
using Newtonsoft.Json;

namespace Ixletra.Models
{
	public class CancelPaymentModel
    {
        [JsonProperty("payment_request_id")]
        public string PaymentRequestId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("update_at")]
        public string UpdateAt { get; set; }
    }
}
