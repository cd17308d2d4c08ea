using Newtonsoft.Json;

namespace Ixletra.Models
{
    public class RetrievePaymentModel
    {
        [JsonProperty("payment_request_id")]
        public string PaymentRequestId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("status_reason")]
        public string StatusReason { get; set; }

        [JsonProperty("transaction_type")]
        public string TransactionType { get; set; }

        [JsonProperty("requested_amount")]
        public RequestedAmountModel RequestedAmount { get; set; }

        [JsonProperty("gateway_payment_id")]
        public string GatewayPaymentId { get; set; }

        [JsonProperty("updated_at")]
        public string UpdateAt { get; set; }

        [JsonProperty("metadata")]
        public MetadataModel Metadata { get; set; }
    }

    public class MetadataModel
    {
        [JsonProperty("payment_method_details")]
        public PaymentMethodDetailsModel PaymentMethodDetails { get; set; }
    }
}
