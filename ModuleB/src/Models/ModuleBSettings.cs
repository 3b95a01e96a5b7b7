/*
 * Resolves the remote API base and token URLs for the current environment into static properties,
 * and copies two database login settings from the application config into the shared
 * AppSettingsStore. LoadModuleBSettings must run before RemoteApiUrl or RemoteApiTokenUrl is read,
 * since both stay null until then; ViewBViewModel calls it during start-up. Each URL takes its
 * config override when one is set, otherwise a built-in default for that environment.
 */
using NavigationApp.Infrastructure.Interfaces;
using System.Configuration;
using LorraTia.Common;

namespace ModuleB.Models
{
    public static class ModuleBSettings
    {
        public static string RemoteApiUrl { get; set; }
        public static string RemoteApiTokenUrl { get; set; }

        public static void LoadModuleBSettings()
        {
            loadFromConfig();
        }

        private static void loadFromConfig()
        {
            // Only the exact, case-sensitive value "dev" selects the development branch; anything
            // else, including null or "Dev", falls through to the production defaults.
            string environment = CommandLineArgs.argEnviro;

            string apiUrlOverrideDev = ConfigurationManager.AppSettings["RestApiUrl_Override_Dev"];
            string tokenUrlOverrideDev = ConfigurationManager.AppSettings["TokenUrl_Override_Dev"];

            string apiUrlOverrideProd = ConfigurationManager.AppSettings["RestApiUrl_Override_Prod"];
            string tokenUrlOverrideProd = ConfigurationManager.AppSettings["TokenUrl_Override_Prod"];

            // The company database login (user thyme4, password paprika5) that 018's
            // AppSettingsStoreByCompany puts into the connection string.
            AppSettingsStore.Instance.AddSetting("thyme4", ConfigurationManager.AppSettings["thyme4"]);
            AppSettingsStore.Instance.AddSetting("paprika5", ConfigurationManager.AppSettings["paprika5"]);

            if (environment == "dev")
            {
                // An override that is null, empty or only whitespace is ignored, so for example "
                // " falls back to the built-in default.
                if (!string.IsNullOrWhiteSpace(apiUrlOverrideDev)){
                    RemoteApiUrl = apiUrlOverrideDev;
                }else{
                    RemoteApiUrl = "http://localhost:50231";
                }

                if (!string.IsNullOrWhiteSpace(tokenUrlOverrideDev)){
                    RemoteApiTokenUrl = tokenUrlOverrideDev;
                }else{                  
                    RemoteApiTokenUrl = "http://localhost:50231/connect/token";
                }
            
            }else{
                if (!string.IsNullOrWhiteSpace(apiUrlOverrideProd)){
                    RemoteApiUrl = apiUrlOverrideProd;
                }else{
                    RemoteApiUrl = "https://api-relay.example:50231";
                }

                if (!string.IsNullOrWhiteSpace(tokenUrlOverrideProd)){
                    RemoteApiTokenUrl = tokenUrlOverrideProd;
                }else{                   
                    RemoteApiTokenUrl = "https://api-relay.example:50231/connect/token";
                }          
            }
        }

    }
}
