/*
 * Body shape for a new payment request, naming the store and terminal, the amount with tip and
 * currency, and caller references.
 */
using Newtonsoft.Json;

namespace Ixletra.Models
{
    public class RequestPaymentModel
    {
        [JsonProperty("store_id")]
        public string StoreId { get; set; }

        [JsonProperty("terminal_id")]
        public string TerminalId { get; set; }

        /// <summary>
        /// Currency defaults to "EUR" inside RequestedAmountModel unless set.
        /// </summary>
        [JsonProperty("requested_amount")]
        public RequestedAmountModel RequestedAmount { get; set; }

        [JsonProperty("transaction_type")]
        public string TransactionType { get; set; }

        [JsonProperty("source_reference_id")]
        public string SourceReferenceId { get; set; }

        [JsonProperty("epos_instance_id")]
        public string EposInstanceId { get; set; }
    }
}
