/*
 * Collects the inputs for creating a tenant: domain, moniker, name and description, region, client
 * name, secret and URLs, service principal credentials, the initial user's details and email flag,
 * a customer identifier, the tenancy type and the template-approval flag.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    public class ProvisioningCreate
    {
        public string Domain { get; set; }
        public string Moniker { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// If Region or TenancyType is left unset it holds 0, which names no member of its enum.
        /// </summary>
        public Enums.ProvisioningRegions Region { get; set; }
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
        public Enums.TenancyType TenancyType { get; set; }
        public bool IsTemplateApprovalRequired { get; set; }

    }

}
