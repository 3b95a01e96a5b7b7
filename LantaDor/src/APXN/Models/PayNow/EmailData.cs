/*
 * Holds the firm's address and contact details plus matter names, mapped to the JSON keys in the
 * attributes.
 */
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.PayNow
{
    public class EmailData
    {
        [JsonProperty("firmName")]
        public string FirmName { get; set; }
        [JsonProperty("firmAddress1")]
        public string FirmAddress1 { get; set; }
        [JsonProperty("firmAddress2")]
        public string FirmAddress2 { get; set; }
        [JsonProperty("city")]
        public string City { get; set; }
        [JsonProperty("state")]
        public string State { get; set; }
        /// <summary>
        /// The key is written exactly as "zIP"; on reading, Newtonsoft still matches other casings.
        /// </summary>
        [JsonProperty("zIP")]
        public string ZIP { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        /// <summary>
        /// MatterNames is one string, not a list, so any joining of several names happens before it
        /// is set.
        /// </summary>
        [JsonProperty("matterNames")]
        public string MatterNames { get; set; }
    }
}
