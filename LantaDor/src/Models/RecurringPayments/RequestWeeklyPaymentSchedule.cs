/*
 * Weekly schedule request: the day of week on top of the recurring fields, with other arguments
 * forwarded unchanged to RequestRecurringPaymentShedule.
 */
using System;

namespace LantaDor.Models.RecurringPayments
{
    public class RequestWeeklyPaymentSchedule: RequestRecurringPaymentShedule
    {
        /// <summary>
        /// An int, not System.DayOfWeek. PaymentScheduleDto casts its own DayOfWeek to
        /// System.DayOfWeek for weekly labels, where 0 is Sunday and 6 is Saturday.
        /// </summary>
        public int DayOfWeek { get; set; }
        public RequestWeeklyPaymentSchedule(int dayOfWeek, string scheduleStartDate, string lastPaymentDate, int numberOfPayments, double totalAmount, string externalId, double paymentAmount, string paymentMethodId, string payerId, int merchantProfileId, int merchantId, string matterNames, string currencyCode, string invoiceId, string emailAddress, string firmName, string firmContactName, string applicationId)
            :base(scheduleStartDate, lastPaymentDate, numberOfPayments, totalAmount, externalId, paymentAmount, paymentMethodId, payerId, merchantProfileId, merchantId, matterNames, currencyCode, invoiceId, emailAddress, firmName, firmContactName, applicationId)
        {
            DayOfWeek = dayOfWeek;
        }
    }
}
