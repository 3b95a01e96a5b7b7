namespace LorraTia.OAuth
{
    using System;
    using IdentityServer3.Core;
    using IdentityServer3.Core.Models;
    using IdentityServer3.Core.Services.InMemory;
    using System.Collections.Generic;
    using System.Linq;
    using LorraTia.Domain.User.Service;
    using LorraTia.Common;
    using LorraTia.Domain.UserClient.Service;
    using LorraTia.Common.Models;

    /// <summary>
    /// Supplies the fixed scope and client definitions that Startup loads into IdentityServer's
    /// in-memory stores.
    /// </summary>
    public class InMemoryManager
    {
        private IManageUsers manageUsers = new ManageUsers();
        private IManageUserClientClientPortalViewModel manageUserClientClientPortalViewModel = new ManageUserClientClientPortalViewModel();
        private AppSettingsStore store = AppSettingsStore.Instance;
        private Logger log = Logger.Instance;

        /// <summary>
        /// Clients in GetClients refer to these scopes by name ("openid", "read", "offline_access",
        /// "LorraTiaScope"), so renaming a scope here means changing every AllowedScopes list that
        /// uses it. Each call builds a new array.
        /// </summary>
        public IEnumerable<Scope> GetScopes()
        {
            // With IncludeAllClaimsForUser set, every claim the user service returns goes into
            // tokens for LorraTiaScope, not only the six listed claims.
            return new[]
            {
                StandardScopes.OpenId,
                StandardScopes.Profile,
                StandardScopes.OfflineAccess,

                new Scope
                {
                    Name = "read",
                    DisplayName = "Read User Data"
                },
                new Scope
                {
                    Name = "LorraTiaScope",
                    DisplayName = "LorraTia Scope",
                    Type= ScopeType.Resource,
                    IncludeAllClaimsForUser = true,
                    Emphasize = true,
                    Claims = new List<ScopeClaim>()
                    {
                        new ScopeClaim(Constants.ClaimTypes.Name, true),
                        new ScopeClaim(Constants.ClaimTypes.GivenName, true),
                        new ScopeClaim(Constants.ClaimTypes.FamilyName, true),
                        new ScopeClaim(Constants.ClaimTypes.Email, true),
                        new ScopeClaim(Constants.ClaimTypes.Role, true),
                        new ScopeClaim("website", true)
                    }
                }
            };
        }

        /// <summary>
        /// Startup calls this twice, once for the client store and once for the CORS policy. The
        /// setting is therefore read, and each origin logged, twice per start.
        /// </summary>
        public IEnumerable<Client> GetClients()
        {
            // The setting is a comma-separated list of origins. If it comes back null, Split
            // throws and startup fails. An empty string gives one empty entry.
            string allowedCorsOriginsString = store.GetSetting("allowedoriginsoauth");
            var corsOrigins = allowedCorsOriginsString.Split(',').Select(x => x).ToList();

            foreach (string s in corsOrigins)
            {
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Info,
                    message = "OAUTH Allowed Origins: " + s,
                    username = "OAUTH System"
                });
            }

            // All clients use the ResourceOwner flow. The caller posts username and password
            // together with its client id and secret, and the custom user service checks the user.
            // Secrets are stored as SHA-256 hashes, and an incoming secret is hashed before it is
            // compared. A client with several secrets accepts any one of them. Lifetimes are in
            // seconds: 1800 = 30 minutes, 3600 = 1 hour, 86400 = 24 hours, 2592000 = 30 × 86400 =
            // 30 days. Only clients that list "offline_access" can get refresh tokens. The
            // AbsoluteRefreshTokenLifetime on the first client has no effect because that client
            // does not list it.
            return new[]
            {
                new Client
                {
                    // Callers send this value as client_id, so changing it locks out the caller.
                    // Several comments below tie ids and secrets to database rows, and those rows
                    // must change in step with this list.
                    ClientId = "angularwebapiclient",
                    ClientSecrets = new List<Secret>
                    {
                        //Development
                        new Secret("<angular-web-api-client-secret>".Sha256())
                    },
                    ClientName = "AngularWebAPIClient",
                    Flow = Flows.ResourceOwner,
                    AllowedScopes = new List<string>
                    {

                        "openid",
                        "read",
                        "LorraTiaScope"
                    },
                    AllowedCorsOrigins = corsOrigins,
                    Enabled = true,
                    AccessTokenLifetime = 3600, //1 Hour
                    AccessTokenType = AccessTokenType.Jwt,
                    // once an access token times out, we have this long to get a new one by using the refresh token
                    // if we don't get a new access type during this period, the user will be logged out
                    AbsoluteRefreshTokenLifetime = 86400 //24 Hours
                },
                new Client
                {
                    ClientId = "zalsalixapiclient",

                    // this needs to match the Personnel.ClientID column in the Production Abacus database
                    ClientSecrets = new List<Secret>
                    {
                        //Development
                        new Secret("<law-api-client-secret>".Sha256())
                    },
                    ClientName = "ZalsaLixAPIClient",
                    Flow = Flows.ResourceOwner,
                    AllowedScopes = new List<string>
                    {
                        "openid", "read", "offline_access", "LorraTiaScope"
                    },
                    AllowedCorsOrigins = corsOrigins,
                    Enabled = true,
                    AccessTokenLifetime = 86400, //24 Hours
                    AccessTokenType = AccessTokenType.Jwt
                },
                new Client
                {
                    ClientId = "professionalservicesapiclient",
                    ClientSecrets = new List<Secret>
                    {
                        //Development
                        new Secret("<professional-services-api-client-secret>".Sha256())
                    },
                    ClientName = "ProfessionalServicesAPIClient",
                    Flow = Flows.ResourceOwner,
                    AllowedScopes = new List<string>
                    {
                        "openid", "read", "LorraTiaScope"
                    },
                    AllowedCorsOrigins = corsOrigins,
                    Enabled = true,
                    AccessTokenLifetime = 86400, //24 Hours
                    AccessTokenType = AccessTokenType.Jwt
                },
                new Client
                {
                    ClientId = "officeoftheattorneygeneralapiclient",

                    // this needs to match the ClientRelay.OAClientID column in the Production Abacus database
                    ClientSecrets = new List<Secret>
                    {
                        new Secret("<office-of-the-attorney-general-api-client-secret>".Sha256())
                    },

                    ClientName = "OfficeOfTheAttorneyGeneralAPIClient",
                    Flow = Flows.ResourceOwner,
                    AllowedScopes = new List<string>
                    {
                        "openid", "read", "LorraTiaScope"
                    },
                    AllowedCorsOrigins = corsOrigins,
                    Enabled = true,
                    AccessTokenLifetime = 86400, //24 Hours
                    AccessTokenType = AccessTokenType.Jwt
                },
                new Client
                {
                    ClientId = "departmentofconsumerandregulatoryaffairsapiclient",

                    //New ID /not present in Abacus Database
                    ClientSecrets = new List<Secret>
                    {
                        //NEW ID!  Corresponds to dbo.ClientRelay  Row V2  We do not want to change this ID since it is used by the on-premise releasing service and may not be easily changed with DBA help
                        new Secret("<local-on-premise-relay-api-client-secret>".Sha256()), 

                        //Corresponds to dbo.ClientRelay  Row V1 
                        new Secret("<department-of-consumer-and-regulatory-affairs-api-client-secret>".Sha256())
                    },

                    ClientName = "DepartmentOfConsumerAndRegulatoryAffairsApiClient",
                    Flow = Flows.ResourceOwner,
                    AllowedScopes = new List<string>
                    {
                        "openid", "read", "LorraTiaScope"
                    },
                    AllowedCorsOrigins = corsOrigins,
                    Enabled = true,
                    AccessTokenLifetime = 86400, //24 Hours
                    AccessTokenType = AccessTokenType.Jwt
                },
                new Client
                {
                    ClientId = "mobileclient",
                    ClientSecrets = new List<Secret>
                    {
                        new Secret("<mobile-client-secret>".Sha256())
                    },
                    ClientName = "MobileClient",
                    Flow = Flows.ResourceOwner,
                    AllowedScopes = new List<string>
                    {
                        "openid", "read", "offline_access", "LorraTiaScope"
                    },
                    AllowedCorsOrigins = corsOrigins,
                    Enabled = true,
                    AccessTokenLifetime = 1800, //30 Minutes
                    AccessTokenType = AccessTokenType.Jwt,
                    RefreshTokenExpiration = TokenExpiration.Absolute,
                    AbsoluteRefreshTokenLifetime = 2592000 //30 Days
                },
                new Client
                {
                    ClientId = "casestatusapiclient",

                    // this needs to match the ClientRelay.OAClientID column in the Production Abacus database
                    ClientSecrets = new List<Secret>
                    {
                        //Development
                        new Secret("<case-status-api-client-secret>".Sha256())
                    },

                    ClientName = "CaseStatusAPIClient",
                    Flow = Flows.ResourceOwner,
                    AllowedScopes = new List<string>
                    {
                        "openid", "read", "offline_access", "LorraTiaScope"
                    },
                    AllowedCorsOrigins = corsOrigins,
                    Enabled = true,
                    AccessTokenLifetime = 1800, //30 Minutes
                    AccessTokenType = AccessTokenType.Jwt,
                    RefreshTokenExpiration = TokenExpiration.Absolute,
                    AbsoluteRefreshTokenLifetime = 2592000 //30 Days
                },
                new Client //corresponds to row V3 in dbo.ClinetRelay.  Needs to exist in the Live DB for this to work.  Other environments not needed but here if needed
                {
                    ClientId = "localonpreminstallotxapiclient",

                    // this needs to match the ClientRelay.OAClientID column in the Production Abacus database
                    ClientSecrets = new List<Secret>
                    {
                        new Secret("<local-on-premise-ixtevex-relay-api-client-secret>".Sha256())
                    },

                    ClientName = "LocalOnPremIntallIXTEVEXApiClient",
                    Flow = Flows.ResourceOwner,
                    AllowedScopes = new List<string>
                    {
                        "openid", "read", "LorraTiaScope"
                    },
                    AllowedCorsOrigins = corsOrigins,
                    Enabled = true,
                    AccessTokenLifetime = 86400, //24 Hours
                    AccessTokenType = AccessTokenType.Jwt
                }

            };
        }

    }
}
