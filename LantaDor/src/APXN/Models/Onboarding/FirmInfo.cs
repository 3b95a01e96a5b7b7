/*
 * Carries a firm's customer id, name, address, phone, email, website and EIN as settable strings;
 * only Address2 and Website start as empty strings, and every other field stays null until
 * assigned.
 */
namespace LantaDor.APXN.Models.Onboarding
{
    public class FirmInfo
    {
        public string CustomerId { get; set; }
        public string FirmName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; } = "";
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Website { get; set; } = "";
        public string EIN { get; set; }
    }
}
