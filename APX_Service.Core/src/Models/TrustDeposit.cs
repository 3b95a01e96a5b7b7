/*
 * Builds a trust deposit record from either a recurring payment with its matter info or a single
 * payment. Both paths set ApxTransactionId and TransactionHistoryId to the same id, and the caller
 * supplies the account number.
 */
using LantaDor.APXN.Models.RecurringPayments;
using System;

namespace APX_Service.Core.Models
{
    public class TrustDeposit
    {
        public TrustDeposit() { }
        public TrustDeposit(RecurringPayment recurringPayment, MatterInfo matterInfo, string accountNumber)
        {
            // The "/" in the format becomes the current culture's date separator.
            Date = recurringPayment.PaymentDate.ToString("MM/dd/yyyy");
            // Divided by 100, so 4000 becomes 40; the Payment constructor below copies Amount
            // without dividing.
            Amount = recurringPayment.PaymentAmount / 100;
            AccountNumber = accountNumber;

            ClientNumber = matterInfo.ClientNumber;
            MatterNumber = matterInfo.MatterNumber;
            TransactionHistoryId = recurringPayment.TransactionHistoryId;
            ApxTransactionId = recurringPayment.TransactionHistoryId;
        }
        public TrustDeposit(LantaDor.APXN.Models.RecurringPayments.Payment payment, string accountNumber)
        {
            // On this path ClientNumber stays null; only the matter number comes from the payment.
            Date = Convert.ToDateTime(payment.CreatedDate).ToShortDateString();
            Amount = payment.Amount;
            AccountNumber = accountNumber;
            MatterNumber = payment.Matter.MatterNumber;
            TransactionHistoryId = payment.TransactionId;
            ApxTransactionId = payment.TransactionId;
            Description = "APX Automatic Payment - " + payment.Description;
        }

        public string Date { get; set; }
        public double Amount { get; set; }
        public string Description { get; set; }
        public string AccountNumber { get; set; }
        public string ClientNumber { get; set; }
        public string MatterNumber { get; set; }
        /// <summary>
        /// FeeCostIndicator and UseCC start as "F" and the two status strings as empty unless a
        /// caller sets them.
        /// </summary>
        public string FeeCostIndicator { get; set; } = "F";
        public string ApxTransactionId { get; set; }
        public string TransactionHistoryId { get; set; }
        public string UseCC { get; set; } = "F";
        public string PostingStatus { get; set; } = "";
        public string CCChargeStatus { get; set; } = "";
    }
}
