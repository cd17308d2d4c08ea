/*
 * Refund as returned by ApiRequest.MakeRefund: id, amounts reusing RequestedAmountModel (so
 * Currency stays "EUR" if the reply omits it), transaction and gateway payment ids, status and
 * reason.
 */
using Newtonsoft.Json;

namespace Ixletra.Models
{
	public class RetrieveRefundModel
	{
        [JsonProperty("id")]
        public string Id { get; set; }
		
        [JsonProperty("amounts")]
        public RequestedAmountModel Amounts { get; set; }

        [JsonProperty("transaction_id")]
        public string TransactionId { get; set; }

        [JsonProperty("gateway_payment_id")]
        public string GatewayPaymentId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
		
        [JsonProperty("status_reason")]
        public string StatusReason { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }
    }
}
