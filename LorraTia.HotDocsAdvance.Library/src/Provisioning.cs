/*
 * Describes an existing provisioned tenant using camelCase property names. Its region, status,
 * tenancy type and scheduled deletion date are plain strings, unlike the Enums.ProvisioningRegions
 * and Enums.TenancyType values that ProvisioningCreate uses.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    public class Provisioning
    {
        public string name { get; set; }
        public string moniker { get; set; }
        public string description { get; set; }
        public bool isActive { get; set; }
        public bool isTemplateApprovalRequired { get; set; }
        public string region { get; set; }
        public int activeUserCount { get; set; }
        public string status { get; set; }
        public string customerIdentifier { get; set; }
        public string tenancyType { get; set; }
        public string scheduledDeletionDate { get; set; }
        public bool areGuestInterviewsEnabled { get; set; }

    }

}
