/*
 * Internal counterpart of ProvisioningSendToRelay whose create part is a ProvisioningCreateDto,
 * with metadata fields that match ProvisioningMetaData by name and type.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    internal class ProvisioningSendToRelayDto
    {
        public ProvisioningCreateDto provisioningCreate { get; set; }
        public ProvisioningMetaDataDto provisioningMetaData { get; set; }
    }

    internal class ProvisioningMetaDataDto
    {
        public string hash { get; set; }
        public string companyId { get; set; }
        public Enums.Client client { get; set; }
    }

}
