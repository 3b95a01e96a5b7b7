/*
 * Maps the short JSON names Matter, Client, Atty, Cont and No onto readable properties when
 * Newtonsoft.Json serializes or deserializes a matter.
 */
using Newtonsoft.Json;

namespace APX_Service.Core.Models
{
    public class MatterInfo
    {
        [JsonProperty("Matter")]
        public string MatterNumber { get; set; }
        [JsonProperty("Client")]
        public string ClientNumber { get; set; }
        [JsonProperty("Atty")]
        public string Attorney { get; set; }
        [JsonProperty("Cont")]
        public string Contact { get; set; }

        [JsonProperty("No")]
        public int Number { get; set; }
    }
}
