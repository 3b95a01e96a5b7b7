/*
 * Payment schedule as the remote API returns it, with dates as DateTime, amounts as int, and the
 * schedule type and day fields as raw ints. GetOcurranceDayString turns those ints into a display
 * label according to the schedule type.
 */
using Newtonsoft.Json;
using System;
using LantaDor.Constants;

namespace LantaDor.Models.RecurringPayments
{
	public class PaymentScheduleDto
	{
		public string Identifier { get; set; }
		public string ExternalId { get; set; }
		public DateTime ScheduleStartDate { get; set; }
		public DateTime LastPaymentDate { get; set; }
		public int NumberOfPayments { get; set; }
		public int TotalAmount { get; set; }
		public int PaymentAmount { get; set; }
		public int ScheduleType { get; set; }
		public int DayOfWeek { get; set; }
		public int DayOfMonth { get; set; }
		public bool IsSemiMonthlyPayOnLastDayOfMonth { get; set; }
		public int Month { get; set; }
		public string PaymentMethodId { get; set; }
		public string PayerId { get; set; }
		public int MerchantProfileId { get; set; }
		public int MerchantId { get; set; }
		/// <summary>
		/// The matter text travels under the JSON key "MatterNames".
		/// </summary>
		[JsonProperty("MatterNames")] public string Matter { get; set; }
		public string CurrencyCode { get; set; }
		public string InvoiceId { get; set; }
		public string EmailAddress { get; set; }
		public string PaymentNotificationUrl { get; set; }
		public string AlertUrl { get; set; }
		public string FirmName { get; set; }
		public string FirmContactName { get; set; }

		public string GetOcurranceDayString()
		{
			switch ((ScheduleType)ScheduleType)
			{
				case LantaDor.Models.RecurringPayments.ScheduleType.Single:
					return ScheduleStartDate.DayOfWeek.ToString();
				case LantaDor.Models.RecurringPayments.ScheduleType.Weekly:
					// Cast to System.DayOfWeek, where 0 is Sunday, so 3 gives "Wednesday".
					return ((DayOfWeek)DayOfWeek).ToString();
				case LantaDor.Models.RecurringPayments.ScheduleType.BiWeekly:
					// Values above 6 mean the second week: 9 gives "2nd Tuesday" (9 % 7 = 2), and
					// 3 gives "1st Wednesday".
					return ((DayOfWeek > 6) ? "2nd" : "1st") + 
							" " + ((System.DayOfWeek)(DayOfWeek % 7)).ToString();
				case LantaDor.Models.RecurringPayments.ScheduleType.Monthly:
				case LantaDor.Models.RecurringPayments.ScheduleType.Quarterly:
					// Throws KeyNotFoundException unless the value is one of the three DayOfMonth
					// members in the map.
					return ConstantValues.DayOfMonth_Map[(DayOfMonth)DayOfMonth];
				case LantaDor.Models.RecurringPayments.ScheduleType.SemiMonthly:
					// Only these two fixed pairs exist; the stored DayOfMonth is not consulted.
					return IsSemiMonthlyPayOnLastDayOfMonth ? "15th and Last" : "1st and 15th";
				default:
					return "N/A";
			}
		}

	}
}
