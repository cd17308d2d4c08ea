/*
 * One page of a payment-request listing: the pagination block and the list of RetrievePaymentModel
 * entries on it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Ixletra.Models
{
    public class RetrieveListOfPaymentModel
    {
        [JsonProperty("pagination")]
        public PaginationModel Pagination { get; set; }

        [JsonProperty("payment_requests")]
        public List<RetrievePaymentModel> PaymentRequests { get; set; }
    }

    /// <summary>
    /// Limit, offset and total_count from the listing reply, as plain integers.
    /// </summary>
    public class PaginationModel
    {
        [JsonProperty("limit")]
        public int Limit { get; set; }

        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("total_count")]
        public int TotalCount { get; set; }
    }
}
