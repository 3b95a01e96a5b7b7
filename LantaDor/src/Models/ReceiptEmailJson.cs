/*
 * Plain data holder for receipt details: the amount, authorization and transaction identifiers,
 * the firm's contact block, the payer's address, the payment method and the invoice number.
 */
namespace LantaDor.Models
{
    public class ReceiptEmailJson
    {
        /// <summary>
        /// Amount is a double, so cent values such as 0.10 are held as binary approximations; round
        /// before display or comparison.
        /// </summary>
        public double Amount { get; set; }
        public string AuthorizationCode { get; set; }
        public int TransactionId { get; set; }
        public string TimeUtc { get; set; }
        public string FirmName { get; set; }
        public string FirmAddress1 { get; set; }
        public string FirmAddress2 { get; set; }
        public string FirmCity { get; set; }
        public string FirmState { get; set; }
        public string FirmZIP { get; set; }
        public string FirmPhone { get; set; }
        public string MatterNames { get; set; }
        public string AccountName { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string PaymentMethodType { get; set; }
        public string AccountNumber { get; set; }
        public string InvoiceNumber { get; set; }


    }
}
