/*
 * Carries a list of scheduled payments and the request result, read from the JSON keys
 * ScheduledPaymentList and RequestResult.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LantaDor.Models.RecurringPayments
{
    public class GetPaymentsDto
    {
        [JsonProperty("ScheduledPaymentList")]
        public List<RecurringPaymentDto> Payments { get; set; }

        [JsonProperty("RequestResult")]
        public RequestCode Result { get; set; }
    }
}
