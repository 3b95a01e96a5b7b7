/*
 * Property contract for registration data: identity, business, addresses, owner details, history
 * flags and two bank-account groups. Every member is a get/set property, and the interface is not
 * marked for COM. Most values are strings. Choices such as BusinessType, MailTo and the account
 * types are ints whose meanings are not defined here.
 */
namespace LantaDor.Models.Registration
{
    public interface ISaveRegistration
    {
         string FirstName { get; set; }
		 string LastName { get; set; }
		 string Title { get; set; }
		 string Email { get; set; }
		 string LegalName { get; set; }
		 string DbaName { get; set; }
		 string WebAddress { get; set; }
		 string BusinessPhone { get; set; }
		 string BusinessFax { get; set; }
		 string EIN { get; set; }
		 int BusinessType { get; set; }
		 string DbaAddress { get; set; }
		 string DbaAddress2 { get; set; }
		 string DbaCity { get; set; }
		 string DbaState { get; set; }
		 string DbaZip { get; set; }
		 bool IsSameAsFirmAddress  { get; set; }
		 int MailTo { get; set; }
		 string HomeAddress { get; set; }
		 string HomeCity { get; set; }
		 string HomeState { get; set; }
		 string HomeZip { get; set; }
		 /// <summary>
		 /// Date of birth appears both as DOB and as separate year, month and day strings. This
		 /// contract does not keep them in step.
		 /// </summary>
		 string DOB { get; set; }
		 string DobYear { get; set; }
		 string DobMonth { get; set; }
		 string DobDay { get; set; }
		 string SSN { get; set; }
		 string ReferralSource { get; set; }
		 bool Bankruptcy { get; set; }
		 bool Political { get; set; }
		 int UserCount { get; set; }
		 bool PreviouslyAcceptedCards { get; set; }
		 bool CurrentlyAcceptingACH { get; set; }
		 /// <summary>
		 /// The OperatingFundingAndFee and TrustAccountFunding groups have the same four fields.
		 /// Their routing and account numbers are strings, so leading zeros survive.
		 /// </summary>
		 string OperatingFundingAndFeeBankName { get; set; }
		 int OperatingFundingAndFeeAccountType { get; set; }
		 string OperatingFundingAndFeeRoutingNumber { get; set; }
		 string OperatingFundingAndFeeAccountNumber { get; set; }
		 bool HasTrustAccountNumber { get; set; }
		 string TrustAccountFundingBankName { get; set; }
		 int TrustAccountFundingAccountType { get; set; }
		 string TrustAccountFundingRoutingNumber { get; set; }
		 string TrustAccountFundingAccountNumber { get; set; }	
    }
}
