/*
 * Holds the settings for one tenancy: API and token endpoints derived from a base URL,
 * service-principal credentials, working-directory paths under the application base directory, and
 * a fixed table of function endpoints. The constructor fills every derived value, so anything
 * assigned afterwards through the public setters overrides it, as SettingsProvisioning does with
 * TokenUrl and RestApiUrl. GetAzureFuncUrl picks an entry from the table by matching an
 * environment string against each entry's host fragment and the requested function name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace LorraTia.HotDocsAdvance.Library
{
    public class Settings
    {

        public const string manifestFileName = "manifest.xml";
        public string RestApiUrl { get; set; }

        public string TenancyUrl { get; set; }

        public string TokenUrl { get; set; }

        public string Token { get; set; }


        internal string Auth_ClientName { get; set; }

        internal string Auth_ServicePrincipalName { get; set; }

        internal string Auth_ServicePrincipalPassword { get; set; }

        public string AzureFunctionUrl { get; set; }

        public string Dir_Base { get; set; }

        public string Dir_AnswerTemplates { get; set; }

        public string Dir_TempFiles { get; set; }

        public string InstallHD_Dir { get; set; }

        public string InstallHD_VariableDictionary { get; set; }

        public string InstallHD_DownloadUrl { get; set; } = "https://downloads.example/Author/";

        #region Hardcoded

        /// <summary>
        /// GetAzureFuncUrl searches this list in insertion order, so when several entries match,
        /// the first one added wins.
        /// </summary>
        public List<AzureCode> AzureCodes { get; set; }

        public class AzureCode
        {
            /// <summary>
            /// This is a host fragment, not a full URL; it is matched as a case-insensitive
            /// substring of the environment passed to GetAzureFuncUrl.
            /// </summary>
            public string functionEnviro { get; set; }
            public Enums.AzureFunctionName functionName { get; set; }

            public string functionUrl { get; set; }
        }

        public Settings(string tenancyUrl, string azureFunctionUrl, string auth_ClientName, string auth_ServicePrincipalName, string auth_ServicePrincipalPassword)
        {
            // Only the path strings are built here; no directory is created.
            string appdatadir = AppDomain.CurrentDomain.BaseDirectory;

            Dir_Base = Path.Combine(appdatadir, "WorkingFiles");
            Dir_AnswerTemplates = Path.Combine(Dir_Base, "AnswerFileTemplates");
            Dir_TempFiles = Path.Combine(Dir_Base, "Temp");

            // Both install locations default to the same working base directory.
            InstallHD_Dir = Dir_Base;
            InstallHD_VariableDictionary = Dir_Base;


            // Only null triggers the fallback tenant. An empty string is kept, which makes
            // RestApiUrl just "/api/rest/v1.1/".
            TenancyUrl = tenancyUrl == null ? "https://tenant-test.example" : tenancyUrl;
            // This is plain concatenation, so a tenancyUrl that ends in "/" produces a doubled
            // slash before "api".
            RestApiUrl = TenancyUrl + @"/api/rest/v1.1/";
            TokenUrl = TenancyUrl + @"/auth/authorize/serviceprincipallogin";


            Auth_ClientName = auth_ClientName;
            Auth_ServicePrincipalName = auth_ServicePrincipalName;
            Auth_ServicePrincipalPassword = auth_ServicePrincipalPassword;

            // Uses the same null-only fallback as TenancyUrl, written with ??.
            AzureFunctionUrl = azureFunctionUrl ?? "https://functions-dev.example";

            // Twelve entries in total: each of the four environments supplies CreateProvision,
            // GetAllProvision and GetProvision once.
            AzureCodes = new List<Settings.AzureCode>();
            AzureCodes.Add(new Settings.AzureCode
            {
                functionEnviro = "localhost",
                functionName = Enums.AzureFunctionName.CreateProvision,
                functionUrl = @"http://localhost:7071/api/CreateProvision?code=CREATE_PROVISION_FUNCTION_KEY"
            }); ;
            AzureCodes.Add(new Settings.AzureCode
            {
                functionEnviro = "localhost",
                functionName = Enums.AzureFunctionName.GetAllProvision,
                functionUrl = @"http://localhost:7071/api/GetAllProvision?code=GET_ALL_PROVISION_FUNCTION_KEY"
            }); ;
            AzureCodes.Add(new Settings.AzureCode
            {
                functionEnviro = "localhost",
                functionName = Enums.AzureFunctionName.GetProvision,
                functionUrl = @"http://localhost:7071/api/GetProvision?code=GET_PROVISION_FUNCTION_KEY"
            }); ;

            AzureCodes.Add(new Settings.AzureCode
            {
                functionEnviro = "functions-dev.example",
                functionName = Enums.AzureFunctionName.CreateProvision,
                functionUrl = @"https://functions-dev.example/api/CreateProvision?code=CREATE_PROVISION_FUNCTION_KEY"
            }); ;
            AzureCodes.Add(new Settings.AzureCode
            {
                functionEnviro = "functions-dev.example",
                functionName = Enums.AzureFunctionName.GetAllProvision,
                functionUrl = @"https://functions-dev.example/api/GetAllProvision?code=GET_ALL_PROVISION_FUNCTION_KEY"
            });
            AzureCodes.Add(new Settings.AzureCode
            {
                functionEnviro = "functions-dev.example",
                functionName = Enums.AzureFunctionName.GetProvision,
                functionUrl = @"https://functions-dev.example/api/GetProvision?code=GET_PROVISION_FUNCTION_KEY"
            });

            AzureCodes.Add(new Settings.AzureCode
            {
                functionEnviro = "functions-broker.example",
                functionName = Enums.AzureFunctionName.CreateProvision,
                functionUrl = @"https://functions-broker.example/api/CreateProvision?code=BROKER_FUNCTION_KEY"
            }); ;
            // An empty URL here makes GetAzureFuncUrl return an empty string, not null, for this
            // environment and function.
            AzureCodes.Add(new Settings.AzureCode
            {
                functionEnviro = "functions-broker.example",
                functionName = Enums.AzureFunctionName.GetAllProvision,
                functionUrl = @""
            }); ;
            AzureCodes.Add(new Settings.AzureCode
            {
                functionEnviro = "functions-broker.example",
                functionName = Enums.AzureFunctionName.GetProvision,
                functionUrl = @""
            }); ;

            AzureCodes.Add(new Settings.AzureCode
            {
                functionEnviro = "functions-main.example",
                functionName = Enums.AzureFunctionName.CreateProvision,
                functionUrl = @"https://functions-main.example/api/CreateProvision?code=MAIN_FUNCTION_KEY"
            });
            AzureCodes.Add(new Settings.AzureCode
            {
                functionEnviro = "functions-main.example",
                functionName = Enums.AzureFunctionName.GetAllProvision,
                functionUrl = @"https://functions-main.example/api/GetAllProvision?code=MAIN_FUNCTION_KEY"
            });
            AzureCodes.Add(new Settings.AzureCode
            {
                functionEnviro = "functions-main.example",
                functionName = Enums.AzureFunctionName.GetProvision,
                functionUrl = @"https://functions-main.example/api/GetProvision?code=MAIN_FUNCTION_KEY"
            });
        }



        internal string GetAzureFuncUrl(string functionEnviro, Enums.AzureFunctionName functionName)
        {
            functionEnviro = functionEnviro.ToLower().Replace("https://", "");

            var result = AzureCodes.Where(az => functionEnviro.ToLower().Contains(az.functionEnviro.ToLower()) && functionName == az.functionName);
            if (result == null)
            {
                return null;
            }

            return result.FirstOrDefault()?.functionUrl;
        }
        #endregion
    }
}
