/*
 * Holds one recurring payment as plain properties; ClientPayment and TrustDeposit divide its
 * PaymentAmount by 100 when they copy it.
 */
using System;

namespace APX_Service.Core.Models
{
    public class RecurringPayment
    {
        public string ScheduleIdentifier { get; set; }
        public string PaymentMethodId { get; set; }
        public DateTime ScheduledPaymentDate { get; set; }
        public DateTime PaymentDate { get; set; }
        public double PaymentAmount { get; set; }
        public string TransactionHistoryId { get; set; }
    }
}
