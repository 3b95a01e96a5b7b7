/*
 * Holds the status, transaction id and payment date returned for a payment, with the date kept as
 * unparsed text.
 */
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.PayNow
{
    public class StatusResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }

        [JsonProperty("paymentDate")]
        public string PaymentDate { get; set; }
    }
}
