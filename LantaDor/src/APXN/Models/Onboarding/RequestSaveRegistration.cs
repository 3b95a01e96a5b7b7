/*
 * Request body for saving a registration. The JsonProperty names, not the C# names, set the wire
 * keys, so CustomerId is written as "applicationCustomerId" and FirstName as "contactFirstName".
 */
using System;
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.Onboarding
{
    public class RequestSaveRegistration
    {
        [JsonProperty("applicationId")]
        public string ApplicationId { get; set; }

        [JsonProperty("applicationCustomerId")]
        public string CustomerId { get; set; }

        [JsonProperty("firmName")]
        public string FirmName { get; set; }

        [JsonProperty("firmAddress1")]
        public string Address1 { get; set; }

        [JsonProperty("firmAddress2")]
        public string Address2 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("zip")]
        public string Zip { get; set; }

        /// <summary>
        /// Phone, EIN and ContactPhone are longs, so they are written as JSON numbers rather than
        /// strings.
        /// </summary>
        [JsonProperty("phone")]
        public long Phone { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("EIN")]
        public long EIN { get; set; }

        [JsonProperty("contactFirstName")]
        public string FirstName { get; set; }

        [JsonProperty("contactLastName")]
        public string LastName { get; set; }

        [JsonProperty("contactRole")]
        public string Role { get; set; }

        [JsonProperty("contactPhone")]
        public long ContactPhone { get; set; }

        [JsonProperty("contactEmail")]
        public string ContactEmail { get; set; }

        /// <summary>
        /// Defaults to an empty string, so an unset website is written as "" rather than null.
        /// </summary>
        [JsonProperty("website")]
        public string Website { get; set; } = "";
    }
}
