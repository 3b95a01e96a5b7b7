/*
 * Payment status reply for a PayNow token; the receipt email part is read and written through
 * ReceiptEmailConverter.
 */
using Newtonsoft.Json;

namespace LantaDor.Models.PayNow
{
    public class PaymentStatusResponse
    {
        public string PayNowTokenId { get; set; }
        public string Status { get; set; }
        [JsonConverter(typeof(ReceiptEmailConverter))]
        public ReceiptEmail ReceiptEmailJson { get; set; }
        public string TransactionHistoryId { get; set; }
    }
}
