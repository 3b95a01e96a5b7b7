/*
 * Turns either a recurring payment with its matter info or a single payment into one
 * payment-on-account record. The caller supplies the deposit account, and the whole amount is
 * assigned to the timekeeper amount.
 */
using System;
using LantaDor.APXN.Models.RecurringPayments;

namespace APX_Service.Core.Models
{
    public class ClientPayment
    {
        public ClientPayment() { }
        public ClientPayment(RecurringPayment recurringPayment, MatterInfo matter, string accountNumber)
        {
            // "/" in a custom format is replaced by the current culture's date separator, so the
            // text is not fixed to slashes.
            PaymentDate = recurringPayment.PaymentDate.ToString("MM/dd/yyyy");
            DepositGLAccount = accountNumber;

            // The local RecurringPayment wins over the imported one of the same name, so
            // PaymentAmount is a double here: 12550 becomes 125.5.
            PaymentAmount = recurringPayment.PaymentAmount / 100;
            Timekeeper = matter.Attorney;
            TimekeeperAmount = PaymentAmount;

            ClientNumber = matter.ClientNumber;
            MatterNumber = matter.MatterNumber;
            TransactionHistoryId = recurringPayment.TransactionHistoryId;

            SurchargeFee = 0;
        }
        public ClientPayment(LantaDor.APXN.Models.RecurringPayments.Payment payment, string accountNumber)
        {
            PaymentDate = Convert.ToDateTime(payment.CreatedDate).ToShortDateString();
            DepositGLAccount = accountNumber;
            // An OriginalAmount of 0 falls back to Amount; for example, 0 and 50 give 50.
            PaymentAmount = payment.OriginalAmount == 0 ? payment.Amount : payment.OriginalAmount;
            TimekeeperAmount = PaymentAmount;
            MatterNumber = payment.Matter.MatterNumber;
            TransactionHistoryId = payment.TransactionId;
            // This path leaves ClientNumber and Timekeeper null, taking only the matter number
            // from the payment.
            Description = "APX Automatic Payment - " + payment.Description;
            SurchargeFee = payment.SurchargeFee;
        }

        public string PaymentDate { get; set; }
        public string DepositGLAccount { get; set; }
        public double PaymentAmount { get; set; }
        public bool PaymentOnAccount { get; set; } = true;
        public string Timekeeper { get; set; }
        public double TimekeeperAmount { get; set; }
        public string ClientNumber { get; set; }
        public string MatterNumber { get; set; }
        public string Description { get; set; }
        public string TransactionHistoryId { get; set; }
        public double SurchargeFee { get; set; }

    }
}
