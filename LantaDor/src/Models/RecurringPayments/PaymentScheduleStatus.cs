/*
 * Progress of a payment schedule: a numeric status with its name, planned, successful and failed
 * payment counts, amounts as ints, and key dates as strings.
 */
namespace LantaDor.Models.RecurringPayments
{
	public class PaymentScheduleStatus
	{
		public string PaymentScheduleIdentifier { get; set; }
		public int Status { get; set; }
		public string StatusName { get; set; }
		public int NumberOfPayments { get; set; }
		public int SuccessfulPaymentsCount { get; set; }
		public int FailedPaymentsCount { get; set; }
		/// <summary>
		/// Held separately from FailedPaymentsCount; neither value is derived from the other here.
		/// </summary>
		public bool IsPaymentFailing { get; set; }
		public int TotalAmount { get; set; }
		public int PaymentAmount { get; set; }
		public int TotalAmountPaid { get; set; }
		public string FirstPaymentDate { get; set; }
		public string LastPaymentDate { get; set; }
		public string NextScheduledPaymentDate { get; set; }
		public string ScheduleResumptionEndDate { get; set; }
	}

}
