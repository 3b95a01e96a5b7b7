/*
 * Mirrors SaveRegistrationRequest member for member, but derives from RequestBase, so it also
 * carries whatever RequestBase adds and must be created with a country code. The two classes share
 * only ISaveRegistration, so a field added to one does not appear in the other until it is added
 * there as well.
 */
using System.Linq;
using LantaDor.Models.Common;


namespace LantaDor.Models.Registration
{
    public class SaveRegistrationRequest_v9 : RequestBase, ISaveRegistration
    {
        #region ISaveMerchantAcount Members

        // businessDetails
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }

        //clientDetails
        public string LegalName { get; set; }

        public string DbaName { get; set; }

        public string WebAddress { get; set; }
        public string BusinessPhone { get; set; }
        public string BusinessFax { get; set; }
        public string EIN { get; set; }
        public int BusinessType { get; set; }

        //DBAAddress
        public string DbaAddress { get; set; }
        public string DbaAddress2 { get; set; }
        public string DbaCity { get; set; }
        public string DbaState { get; set; }
        public string DbaZip { get; set; }
        public bool IsSameAsFirmAddress { get; set; }
        public int MailTo { get; set; }
        //Home address


        public string HomeAddress { get; set; }
        public string HomeCity { get; set; }
        public string HomeState { get; set; }
        public string HomeZip { get; set; }
        /// <summary>
        /// As in SaveRegistrationRequest, DOB and the DobYear, DobMonth and DobDay parts are
        /// separate strings with no link between them.
        /// </summary>
        public string DOB { get; set; }
        public string DobYear { get; set; }
        public string DobMonth { get; set; }
        public string DobDay { get; set; }
        public string SSN { get; set; }

        public string ReferralSource { get; set; }

        // accountSetup

        public bool Bankruptcy { get; set; }

        /// <summary>
        /// I personally or any member of my firm does have a position with any federal from ederal state or local government.
        /// </summary>
        public bool Political { get; set; }
        public int UserCount { get; set; }
        public bool PreviouslyAcceptedCards { get; set; }
        public bool CurrentlyAcceptingACH { get; set; }
        /// <summary>
        /// Routing and account numbers are strings, so leading zeros are kept.
        /// </summary>
        public string OperatingFundingAndFeeBankName { get; set; }
        public int OperatingFundingAndFeeAccountType { get; set; }
        public string OperatingFundingAndFeeRoutingNumber { get; set; }
        public string OperatingFundingAndFeeAccountNumber { get; set; }
        public bool HasTrustAccountNumber { get; set; }
        public string TrustAccountFundingBankName { get; set; }
        public int TrustAccountFundingAccountType { get; set; }
        public string TrustAccountFundingRoutingNumber { get; set; }
        public string TrustAccountFundingAccountNumber { get; set; }

        #endregion

        /// <summary>
        /// The only constructor requires countryCode and hands it to RequestBase. Unlike
        /// SaveRegistrationRequest, there is no parameterless constructor.
        /// </summary>
        public SaveRegistrationRequest_v9(string countryCode) : base(countryCode)
        {
        }
   }
}
