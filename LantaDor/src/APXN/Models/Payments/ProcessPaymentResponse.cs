/*
 * The result of processing a payment: amounts as doubles, including the original amount and
 * surcharge fee, plus confirmation, transaction, status and flags.
 */
namespace LantaDor.APXN.Models.Payments
{
    public class ProcessPaymentResponse
    {
        public double Amount { get; set; }
        public string ConfirmationNumber { get; set; }
        public string TransactionId { get; set; }
        public bool TransferSurcharge { get; set; }
        public string Payment { get; set; }
        public string Status { get; set; }
        public bool IsTrustTransaction { get; set; }
        public double OriginalAmount { get; set; }
        public double SurchargeFee { get; set; }
    }
}
