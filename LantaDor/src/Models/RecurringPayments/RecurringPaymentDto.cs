/*
 * One payment made under a schedule: schedule ids, payment method, scheduled and actual dates as
 * strings, the amount as int and the transaction id.
 */
namespace LantaDor.Models.RecurringPayments
{
	public class RecurringPaymentDto
	{
		public string ScheduleIdentifier { get; set; }
		public string ScheduleExternalId { get; set; }
		public string PaymentMethodId { get; set; }
		public string ScheduledPaymentDate { get; set; }
		public string PaymentDate { get; set; }
		public int PaymentAmount { get; set; }
		public string TransactionHistoryId { get; set; }

	}
}
