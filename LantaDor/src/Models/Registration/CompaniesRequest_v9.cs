/*
 * Adds the same legal-address and volume fields as CompaniesRequest, but builds on
 * SaveRegistrationRequest_v9, so every instance needs a country code.
 */
namespace LantaDor.Models.Registration
{
    public class CompaniesRequest_v9 : SaveRegistrationRequest_v9
    {
        /// <summary>
        /// Passes countryCode unchanged to the SaveRegistrationRequest_v9 constructor, which
        /// forwards it to RequestBase.
        /// </summary>
        public CompaniesRequest_v9(string countryCode) : base(countryCode)
        {
        }

        #region Properties

        public string LegalAddress { get; set; }
        public string LegalAddress2 { get; set; }
        public string LegalCity { get; set; }
        public string LegalState { get; set; }
        public string LegalZip { get; set; }


        // accountSetup
        public double CardVolume { get; set; }
        public double AvgCardTransaction { get; set; }
        public double AchVolume { get; set; }
        public double AvgACHTransaction { get; set; }

        #endregion
    }
}
