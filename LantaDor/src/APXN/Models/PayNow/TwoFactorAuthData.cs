/*
 * Two-factor settings: a disable flag, plus phone, question and answer strings that default to
 * empty.
 */
namespace LantaDor.APXN.Models.PayNow
{
    public class TwoFactorAuthData
    {
        public bool IsTFADisabled { get; set; }
        public string PhoneNumber { get; set; } = "";
        public string SecretQuestion { get; set; }= "";
        public string SecretAnswer { get; set; } = "";
    }
}
