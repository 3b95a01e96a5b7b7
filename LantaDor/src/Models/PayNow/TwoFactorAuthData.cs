/*
 * Two-factor settings: a disable flag, a phone number and a question-and-answer pair.
 */
namespace LantaDor.Models.PayNow
{
	public class TwoFactorAuthData
	{
		public bool IsTFADisabled { get; set; }
		public string PhoneNumber { get; set; }
		public string SecretQuestion { get; set; }
		public string SecretAnswer { get; set; }
	}
}
