/*
 * Describes one payment record as JSON: payer, status, amount, transaction, date, token, method
 * and confirmation details.
 */
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.PayNow
{
    public class PayNowPayments
    {
        [JsonProperty("payerId")]
        public string PayerId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// Here the JSON key is capitalized "Amount" while the C# property is lowercase amount, the
        /// reverse of the other fields.
        /// </summary>
        [JsonProperty("Amount")]
        public double amount { get; set; }
        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }
        /// <summary>
        /// PaymentDate stays a string, so it is never parsed or reformatted.
        /// </summary>
        [JsonProperty("paymentDate")]
        public string PaymentDate { get; set; }
        [JsonProperty("payNowTokenId")]
        public string PayNowTokenId { get; set; }
        [JsonProperty("paymentMethodType")]
        public string PaymentMethodType { get; set; }
        [JsonProperty("accountNumber")]
        public string AccountNumber { get; set; }
        [JsonProperty("paymentMethodId")]
        public string PaymentMethodId { get; set; }
        [JsonProperty("accountName")]
        public string AccountName { get; set; }
        [JsonProperty("confirmationNumber")]
        public string ConfirmationNumber { get; set; }
    }
}
