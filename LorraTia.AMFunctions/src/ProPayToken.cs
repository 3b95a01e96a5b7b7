/*
 * Holds four settable strings identifying a customer, firm, machine and application, with no
 * logic.
 */
namespace LorraTia.AMFunctions
{
    public class ProPayToken
    {
        public string CustomerIdentifier { get; set;}

        public string FirmName { get; set; }

        public string MachineIdentifier { get; set; }

        public string ApplicationIdentifier { get; set; }
    }
}
