using Newtonsoft.Json;

namespace Ixletra.Models
{
    public class RequestListOfPaymentModel
    {
        [JsonProperty("start_date_time")]
        public string StartDateTime { get; set; }

        [JsonProperty("end_date_time")]
        public string EndDateTime { get; set; }

        [JsonProperty("limit")]
        public int Limit { get; set; }

        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("sort")]
        public string Sort { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("transaction_type")]
        public string TransactionType { get; set; }

        [JsonProperty("store_id")]
        public string StoreId { get; set; }

        [JsonProperty("terminal_id")]
        public string TerminalId { get; set; }
    }
}
