/*
 * Carries business-contact and address details for a registration request. It derives from
 * RequestBase, and its constructor requires a country code, which it passes straight to the base.
 */
using Newtonsoft.Json;
using LantaDor.Models.Common;

namespace LantaDor.Models.Registration
{
    public class RequestSaveRegistration : RequestBase
    {
        // businessDetails
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }

        //clientDetails
        public string LegalName { get; set; }

        /// <summary>
        /// These JsonProperty names (DbaName, BusinessPhone, BusinessFax and the Dba address keys)
        /// equal the property names in SaveRegistrationRequest. Both classes therefore serialize
        /// these values under the same keys, while this class uses shorter C# names.
        /// </summary>
        [JsonProperty("DbaName")]
        public string BusinessName { get; set; }
        public string WebAddress { get; set; }

        [JsonProperty("BusinessPhone")]
        public string Phone { get; set; }

        [JsonProperty("BusinessFax")]
        public string Fax { get; set; }

        [JsonProperty("DbaAddress")]
        public string Address1 { get; set; }

        [JsonProperty("DbaAddress2")]
        public string Address2 { get; set; }

        [JsonProperty("DbaCity")]
        public string City { get; set; }

        [JsonProperty("DbaState")]
        public string State { get; set; }

        [JsonProperty("DbaZip")]
        public string Zip { get; set; }        

        public string EIN { get; set; }
        public int UserCount { get; set; }
        public RequestSaveRegistration(string countryCode) : base(countryCode)
        {
        }
    }
}
