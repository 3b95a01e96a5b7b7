/*
 * Carries everything a provisioning request needs in one object: the domain, names and region, the
 * client app's secret and URLs, the service principal's credentials, the first user and whether to
 * email them, the tenancy type, and whether template approval is required.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    internal class ProvisioningCreateDto
    {
        public string Domain { get; set; }
        public string Moniker { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Region { get; set; }
        public string ClientName { get; set; }
        public string ClientSecret { get; set; }
        public string ClientLandingPage { get; set; }
        public string ClientReturnUrl { get; set; }
        public string ServicePrincipalName { get; set; }
        public string ServicePrincipalPassword { get; set; }
        public string InitialUserEmailAddress { get; set; }
        public string InitialUserFirstName { get; set; }
        public string InitialUserLastName { get; set; }
        public bool EmailInitialUser { get; set; }
        public string CustomerIdentifier { get; set; }
        public string TenancyType { get; set; }
        public bool IsTemplateApprovalRequired { get; set; }
    }
}
