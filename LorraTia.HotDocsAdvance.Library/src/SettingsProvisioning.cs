/*
 * Holds provisioning credentials and endpoints derived from a domain URL, and converts them into a
 * Settings object aimed at those endpoints.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    public class SettingsProvisioning
    {
        public string Token { get; set; }

        internal string Auth_ClientName { get; set; }

        internal string Auth_ServicePrincipalName { get; set; }

        internal string Auth_ServicePrincipalPassword { get; set; }
        public string ProvisioningUrl { get; set; }
        public string DomainUrl { get; set; }
        public string ProvisioningTokenUrl { get; set; }

        public SettingsProvisioning(string domainUrl, string auth_ClientName, string auth_ServicePrincipalName, string auth_ServicePrincipalPassword)
        {
            Auth_ClientName = auth_ClientName;
            Auth_ServicePrincipalName = auth_ServicePrincipalName;
            Auth_ServicePrincipalPassword = auth_ServicePrincipalPassword;

            // Only null selects the default domain. The endpoint paths are appended without any
            // slash adjustment.
            DomainUrl = domainUrl == null ? "https://root-beta.example" : domainUrl;
            ProvisioningUrl = DomainUrl + @"/api/rest/v1.1/Tenancy";
            ProvisioningTokenUrl = DomainUrl + @"/auth/Authorize/serviceprincipallogin";

        }


        internal Settings ProvisionSettingsToSettings(SettingsProvisioning settingsProvisioning)
        {
            // The Settings constructor runs first with null tenancy and function URLs, so it fills
            // in their defaults. The initializer then replaces TokenUrl and RestApiUrl with the
            // provisioning endpoints. All values come from the argument, not from this instance.
            return new Settings(null, null, settingsProvisioning.Auth_ClientName, settingsProvisioning.Auth_ServicePrincipalName, settingsProvisioning.Auth_ServicePrincipalPassword)
            {
                TokenUrl = settingsProvisioning.ProvisioningTokenUrl,
                RestApiUrl = settingsProvisioning.ProvisioningUrl
            };
        }




    }
}
