/*
 * Pairs a list of payment schedules with the request result; with no attributes, the property
 * names themselves are the serialized keys.
 */
using System.Collections.Generic;

namespace LantaDor.Models.RecurringPayments
{
    public class GetScheduleListResponse
    {
        public List<GetPaymentScheduleDto> PaymentScheduleList { get; set; }
        public RequestCode RequestResult { get; set; }

    }

}
