/*
 * Field-only holder for a phone number, a secret question and answer, and a flag.
 */
namespace LantaDor.Models
{
    public class VerificationData
    {
        public bool IsTFADisabled;
        public string PhoneNumber;
        public string SecretQuestion;
        public string SecretAnswer;
    }
}
