/*
 * Wraps one payment schedule with its method, description, status and request result. JsonProperty
 * attributes bind the JSON keys to C# properties with different names.
 */
using Newtonsoft.Json;

namespace LantaDor.Models.RecurringPayments
{
    public class GetPaymentScheduleStatusDto
    {
        public string PaymentMethod { get; set; }
        public string Description { get; set; }
        public PaymentScheduleDto PaymentSchedule { get; set; }

        [JsonProperty("PaymentScheduleStatus")]
        public PaymentScheduleStatus Status { get; set; }

        [JsonProperty("RequestResult")]
        public RequestCode Result { get; set; }

    }
}
