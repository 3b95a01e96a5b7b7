/*
 * Holds four string identifiers for customer, firm, machine and application, serialized under
 * their property names.
 */
using Newtonsoft.Json;

namespace LantaDor.Models.Authentication
{
    public class CreateTokenDto
    {
        public string CustomerIdentifier { get; set; }
        public string FirmName { get; set; }
        public string MachineIdentifier { get; set; }
        public string ApplicationIdentifier { get; set; }
    }

}
