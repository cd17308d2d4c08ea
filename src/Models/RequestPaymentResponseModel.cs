/*
 * Payment request as returned by CreatePaymentRequest: it echoes the request fields and adds
 * payment_request_id, status and created and updated timestamps, kept as raw strings.
 */
using Newtonsoft.Json;

namespace Ixletra.Models
{
    public class RequestPaymentResponseModel
    {
        /// <summary>
        /// This id is what RetrievePayment and CancelPaymentRequest put into their URLs.
        /// </summary>
        [JsonProperty("payment_request_id")]
        public string PaymentRequestId { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("source_reference_id")]
        public string SourceReferenceId { get; set; }

        [JsonProperty("terminal_id")]
        public string TerminalId { get; set; }

        [JsonProperty("requested_amount")]
        public RequestedAmountModel RequestedAmount { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("transaction_type")]
        public string TransactionType { get; set; }

        /// <summary>
        /// Reads the key "updated_at" into a property named UpdateAt.
        /// </summary>
        [JsonProperty("updated_at")]
        public string UpdateAt { get; set; }       

        [JsonProperty("epos_instance_id")]
        public string EposInstanceId { get; set; }

        [JsonProperty("store_id")]
        public string StoreId { get; set; }
    }
}
