/*
 * Holds a recurring payment schedule as plain settable properties with no logic or validation, so
 * nothing here checks that its dates, counts, amounts and status agree.
 */
using System;

namespace APX_Service.Core.Models
{
    public class RecurringPaymentSchedule
    {
        public int UniqueIdentifier { get; set; }
        public string Identifier { get; set; }
        public string MatterNumber { get; set; }
        public DateTime ScheduleStartDate { get; set; }
        public DateTime LastPaymentDate { get; set; }
        /// <summary>
        /// NumberOfPayments, TotalAmount and PaymentAmount are stored separately; no code here ties
        /// the total to count times amount.
        /// </summary>
        public int NumberOfPayments { get; set; }
        public double TotalAmount { get; set; }
        public double PaymentAmount { get; set; }
        public int ScheduleType { get; set; }
        /// <summary>
        /// This is an int rather than System.DayOfWeek, so its numbering is not fixed by this type.
        /// </summary>
        public int DayOfWeek { get; set; }
        public int DayOfMonth { get; set; }
        public bool IsSemiMonthlyPayOnLastDayOfMonth { get; set; }
        public int Month { get; set; }
        public string PaymentMethodId { get; set; }
        public string PayerId { get; set; }
        public int MerchantProfileId { get; set; }
        public int MerchantId { get; set; }
        public string CurrencyCode { get; set; }
        public string EmailAddress { get; set; }
        public string FirmContactInitials { get; set; }
        public string FirmContactName { get; set; }
        public int Status { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }

    }
}
