/*
 * Refund request body: an integer amount and the gateway payment id it refers to.
 */
using Newtonsoft.Json;

namespace Ixletra.Models
{
    public class CreateRefundModel
    {
        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("gateway_payment_id")]
        public string GatewayPaymentId { get; set; }
    }
}
