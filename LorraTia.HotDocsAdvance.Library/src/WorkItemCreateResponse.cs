/*
 * Holds provisioning results. ProvisioningCreateResponse adds a ShowFirstAccessUrl flag to the
 * client name and first-access URL, while ProvisioningCreateResponseFromProvService nests those
 * two strings in Message beneath a success flag.
 */
using System.Linq;

namespace LorraTia.HotDocsAdvance.Library
{
    public class ProvisioningCreateResponse
    {
        public string ClientUniqueName { get; set; }
        public string FirstAccessUrl { get; set; }
        public bool ShowFirstAccessUrl { get; set; }
    }

    // from the provisioning service
    public class ProvisioningCreateResponseFromProvService
    {
        public bool success { get; set; }
        public Message message { get; set; }
        public class Message
        {
            public string ClientUniqueName { get; set; }
            public string FirstAccessUrl { get; set; }
        }

    }

}
