/*
 * Bundles a payload with ProvisioningMetaData, either as a fixed ProvisioningCreate or as any
 * payload type T.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    public class ProvisioningSendToRelay
    {
        public ProvisioningCreate provisioningCreate { get; set; }
        public ProvisioningMetaData provisioningMetaData { get; set; }
    }

    public class ProvisioningPayloadforRelay<T>
    {
        public T provisioningPayload { get; set; }
        public ProvisioningMetaData provisioningMetaData { get; set; }
    }

    /// <summary>
    /// The hash and company id are strings; a client left unset is 0, which names no Enums.Client
    /// member.
    /// </summary>
    public class ProvisioningMetaData
    {
        public string hash { get; set; }
        public string companyId { get; set; }
        public Enums.Client client { get; set; }
    }
}
