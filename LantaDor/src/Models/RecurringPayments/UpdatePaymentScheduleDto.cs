/*
 * Update payload for a schedule: payment method, payer, email address and application id.
 */
using Newtonsoft.Json;

namespace LantaDor.Models.RecurringPayments
{
	public class UpdatePaymentScheduleDto
	{
		public string PaymentMethodId { get; set; }
		public string PayerId { get; set; }
		public string EmailAddress { get; set; }
		public string ApplicationId { get; set; }
	}
}
