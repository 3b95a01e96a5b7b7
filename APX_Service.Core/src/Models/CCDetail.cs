/*
 * Builds a card-charge record from one payment, copying its date, amount, matter, transaction id
 * and payment method, while the remaining fields keep defaults for an approved sale.
 */
using LantaDor.APXN.Models.RecurringPayments;
using System;

namespace APX_Service.Core.Models
{
    public class CCDetail
    {
        public CCDetail(LantaDor.APXN.Models.RecurringPayments.Payment payment, string accountNumber)
        {
            // Convert.ToDateTime parses CreatedDate, and ToShortDateString writes it in the
            // current culture's format, so the text differs between machine locales.
            Date = Convert.ToDateTime(payment.CreatedDate).ToShortDateString();
            Amount = payment.Amount;
            MatterNumber = payment.Matter.MatterNumber;
            GLAccountNumber = accountNumber;
            ApxTransactionId = payment.TransactionId;
            // ProPayId is used when it has non-blank text; otherwise PaymentMethodId is copied.
            PaymentMethodId = string.IsNullOrWhiteSpace(payment.ProPayId) ? payment.PaymentMethodId : payment.ProPayId;
        }

        public string Date { get; set; }
        public double Amount { get; set; }
        public string MatterNumber { get; set; }
        public string GLAccountNumber { get; set; }
        public string ApxTransactionId { get; set; }
        public string PaymentMethodId { get; set; }
        public string ChargeType { get; set; } = "SALE";
        public int ResponseCode { get; set; }
        public string ResponseCodeText { get; set; } = "Approved: Processed via APX Recurring Payments";
        public int InvoiceNumber { get; set; }
        public string OrderId { get; set; } = "";
        public string TimeStamp { get; set; } = "";
        public string AVSCode { get; set; } = "";
        public string ErrorString { get; set; } = "";
        public string ReferenceId { get; set; } = "";
        /// <summary>
        /// Defaults to 6, the code CCProvider_Map ties to APXN.
        /// </summary>
        public int CCProcessor { get; set; } = 6;
    }
}
