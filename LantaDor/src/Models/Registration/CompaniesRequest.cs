/*
 * Extends SaveRegistrationRequest with a legal address and expected card and ACH volumes. It
 * inherits the parameterless constructor and every registration field; the volume figures are
 * doubles with no unit or range enforced.
 */
namespace LantaDor.Models.Registration
{
    public class CompaniesRequest : SaveRegistrationRequest
    {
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
