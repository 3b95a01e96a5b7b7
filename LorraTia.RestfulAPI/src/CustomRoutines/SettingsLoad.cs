/*
 * Copies a fixed list of keys from the process's appSettings configuration into the shared
 * AppSettingsStore singleton, keeping each key's name. Other code then reads these values through
 * store.GetSetting instead of ConfigurationManager. Program.Main and Startup.Configuration call
 * loadAppSettings only while the log file name is not yet set. RestfulWebAPIService.OnStart later
 * reads "webapibaseaddress" from the same store, and WebApiConfig reads "allowedorigins". After
 * copying, the method may switch off logging through the static Logger.DisableLogging flag.
 */
using System;
using System.Linq;
using System.Configuration;
using LorraTia.Common;

namespace LorraTia.RestfulAPI.CustomRoutines
{
    public class SettingsLoad
    {
        #region Settings

        /// <summary>
        /// Both fields hold singleton instances, so every SettingsLoad object writes into the same
        /// store and log that the rest of the program reads.
        /// </summary>
        AppSettingsStore store = AppSettingsStore.Instance;
        Logger log = Logger.Instance;

        #endregion

        /// <summary>
        /// Each value is passed through as the raw configuration string. A key missing from the
        /// configuration yields null from ConfigurationManager.AppSettings, and that null is what
        /// reaches AddSetting. Nothing here validates or converts a value.
        /// </summary>
        public void loadAppSettings()
        {      
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = "Loading Settings from WebAPI Config", username = "System" });

            ///
            ///The AJAX Allowed Origins
            ///
            store.AddSetting("allowedorigins", ConfigurationManager.AppSettings["allowedorigins"]);

            ///
            ///What the Base Address for WebApi should be
            ///
            store.AddSetting("webapibaseaddress", ConfigurationManager.AppSettings["webapibaseaddress"]);

            ///
            /// Rule API Service Address
            /// 
            store.AddSetting("ruleapibaseaddress", ConfigurationManager.AppSettings["ruleapibaseaddress"]);

            ///
            /// Authority Server
            /// 
            store.AddSetting("authorityserver", ConfigurationManager.AppSettings["authorityserver"]);


            ///
            ///Connection String
            ///
            store.AddSetting("dbconn", ConfigurationManager.AppSettings["dbconn"]);

            // This key is stored under the same name it has in configuration, independently of
            // "dbconn".
            store.AddSetting("dbconn_freefile", ConfigurationManager.AppSettings["dbconn_freefile"]);

            //
            // postgres database connection string
            //
            store.AddSetting("dbconn_postgres", ConfigurationManager.AppSettings["dbconn_postgres"]);

            ///
            ///  Salt value used in the encryption of the password
            ///
            store.AddSetting("salt", ConfigurationManager.AppSettings["salt"]);


            // These keys are copied as they stand, with no checks. Their meaning lies with the
            // code that reads them back from the store by these exact names.
            store.AddSetting("saltine", ConfigurationManager.AppSettings["saltine"]);
            store.AddSetting("saltier", ConfigurationManager.AppSettings["saltier"]);
            store.AddSetting("pepper", ConfigurationManager.AppSettings["pepper"]);
            store.AddSetting("seasalt", ConfigurationManager.AppSettings["seasalt"]);

            store.AddSetting("paprika", ConfigurationManager.AppSettings["paprika"]);
            store.AddSetting("paprika2", ConfigurationManager.AppSettings["paprika2"]);
            store.AddSetting("paprika3", ConfigurationManager.AppSettings["paprika3"]);
            store.AddSetting("paprika5", ConfigurationManager.AppSettings["paprika5"]);

            store.AddSetting("thyme", ConfigurationManager.AppSettings["thyme"]);
            store.AddSetting("thyme2", ConfigurationManager.AppSettings["thyme2"]);
            store.AddSetting("thyme3", ConfigurationManager.AppSettings["thyme3"]);
            store.AddSetting("thyme4", ConfigurationManager.AppSettings["thyme4"]);


            store.AddSetting("allowedoriginsoauth", ConfigurationManager.AppSettings["allowedoriginsoauth"]);
            store.AddSetting("oauthbaseaddress", ConfigurationManager.AppSettings["oauthbaseaddress"]);
            // "oauthrequiredssl" is stored as a string, not a bool, so any reader must parse it
            // itself.
            store.AddSetting("oauthrequiredssl", ConfigurationManager.AppSettings["oauthrequiredssl"]);


            store.AddSetting("networksharedomain", ConfigurationManager.AppSettings["networksharedomain"]);
            store.AddSetting("networkshareusername", ConfigurationManager.AppSettings["networkshareusername"]);
            store.AddSetting("networksharepassword", ConfigurationManager.AppSettings["networksharepassword"]);

            // "heartbeat" is kept as raw text, and any numeric or boolean reading of it is left to
            // its consumer.
            store.AddSetting("heartbeat", ConfigurationManager.AppSettings["heartbeat"]);



            ///
            ///This get used in the Shared code
            ///
            store.AddSetting("debugcodes", ConfigurationManager.AppSettings["debugcodes"]);

            /// 
            /// the number of seconds the database connection will wait to establish a 
            /// connection and run a query before timing up
            store.AddSetting("dbconntimeout", ConfigurationManager.AppSettings["dbconntimeout"]);


            // These values, like the rest, stay strings in the store. A key renamed in
            // configuration must be renamed here and in every reader.
            store.AddSetting("deploymentMethod", ConfigurationManager.AppSettings["deploymentMethod"]);
            store.AddSetting("AzureDocUploadUrl", ConfigurationManager.AppSettings["AzureDocUploadUrl"]);
            store.AddSetting("AzureDocUploadCode", ConfigurationManager.AppSettings["AzureDocUploadCode"]);

            store.AddSetting("sg_sp", ConfigurationManager.AppSettings["sg_sp"]);
            store.AddSetting("sg_spp", ConfigurationManager.AppSettings["sg_spp"]);
            store.AddSetting("sg_dms", ConfigurationManager.AppSettings["sg_dms"]);
            store.AddSetting("sg_muid", ConfigurationManager.AppSettings["sg_muid"]);
            store.AddSetting("sg_mup", ConfigurationManager.AppSettings["sg_mup"]);
            // "AutoIncrementValidator" is copied as raw text, like the keys around it.
            store.AddSetting("AutoIncrementValidator", ConfigurationManager.AppSettings["AutoIncrementValidator"]);
            store.AddSetting("salt01", ConfigurationManager.AppSettings["salt01"]);

            // This check reads configuration directly, not the store. The ?. together with == true
            // treats a missing debugcodes key as "keep logging". Contains is case-sensitive and
            // matches anywhere in the value, so "Trace,NoLog" disables logging while "nolog" does
            // not.
            if (ConfigurationManager.AppSettings["debugcodes"]?.Contains("NoLog") == true)
            {
                // The notice is written before Logger.DisableLogging is set.
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = "Logging turned off in web config", username = "Web API System" });
                // DisableLogging is a static member, so the value set here is shared by all code
                // in the process that uses Logger.
                Logger.DisableLogging = "NoLog";
            }




        }
    }
}
