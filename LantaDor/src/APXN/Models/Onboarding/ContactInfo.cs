/*
 * Holds a contact person's first and last name, role, phone and email as plain settable strings
 * with no defaults, so unset values stay null.
 */
namespace LantaDor.APXN.Models.Onboarding
{
    public class ContactInfo
    {
        public string FirstName
        {
            get;set;
        }
        public string LastName
        {
            get; set;
        }
        public string Role { get; set; }
        public string Phone
        {
            get;set;
        }
        public string Email
        {
            get;set;
        }
    }
}
