/*
 * Adds a schedule description and schedule type to Common.Payment, read from the paymentSchedule
 * JSON keys.
 */
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.RecurringPayments
{
    public class Payment : Common.Payment
    {
        [JsonProperty("paymentScheduleDescription")]
        public string Description { get; set; }

        [JsonProperty("paymentScheduleType")]
        public string ScheduleType { get; set; }
    }
}
