/*
 * A list of schedules plus a count, which serializes under the lowercase key "count".
 */
using System.Collections.Generic;

namespace LantaDor.Models.RecurringPayments
{
	public class PaymentSchedules
	{
		public List<GetPaymentScheduleDto> PaymentScheduleList { get; set; }
		public int count { get; set; }
	}
}
