/*
 * A batch of payer mappings for one customer, read from "mapping" and "applicationCustomerId",
 * together with an isLastRecord flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LantaDor.APXN.Models.Payments
{
    public class PayerMappings
    {
        [JsonProperty("mapping")]
        public List<PayerMap> PayerMaps { get; set; }

        [JsonProperty("isLastRecord")]
        public bool IsLastRecord { get; set; }

        [JsonProperty("applicationCustomerId")]
        public string CustomerId { get; set; }
    }
}
