/*
 * Has the same shape as ProvisioningResponseFromProvService: a success flag and a message of type
 * T.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    internal class ProvisioningResponseFromProvServiceDto<T>
    {
        public bool success { get; set; }
        public T message { get; set; }
    }
}
