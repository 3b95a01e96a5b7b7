/*
 * Wraps a success flag together with a message whose type the caller chooses through msg.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    internal class ProvisioningResponseFromProvService<msg>
    {
        public bool success { get; set; }
        public msg message { get; set; }
    }
}
