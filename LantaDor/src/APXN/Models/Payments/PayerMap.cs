/*
 * Pairs a payer id with a client number, read from the JSON keys "legacyPayerId" and
 * "applicationClient".
 */
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.Payments
{
    public class PayerMap
    {
        [JsonProperty("legacyPayerId")]
        public string ApxPayerId { get; set; }

        [JsonProperty("applicationClient")]
        public string ClientNumber { get; set; }
    }
}
