/*
 * Runs the OAuth web application as a Windows service by self-hosting it through OWIN. On start it
 * sets up the shared logger, copies values from the config file's appSettings into the shared
 * AppSettingsStore, and then starts the OWIN app at the base address read back from that store.
 * The IDisposable host returned by WebApp.Start is kept in _server; OnStop and Dispose both
 * dispose it to shut the host down. Startup failures are logged twice, with the outer message and
 * then the inner exception's message, and rethrown so the service fails to start.
 */
using System;
using LorraTia.Common;
using LorraTia.OAuth;
using Microsoft.Owin.Hosting;
using System.ServiceProcess;
using System.Configuration;
using LorraTia.Common.Models;

namespace LorraTia.SelfHostAPIService
{
    public partial class OAuthService : ServiceBase
    {
        Logger log = Logger.Instance;
        AppSettingsStore store = AppSettingsStore.Instance;

        public string baseAddress = "Error: No OAuth Base Address Set!";
        IDisposable _server = null;

        protected override void OnStart(string[] args)
        {
            try
            {
                // The static log file name and initials are set before the first log call below,
                // so they are in place for it.
                Logger.LogFileName = "Ledgerly_OAuth_Log.txt";
                Logger.LogInitials = "OA";
                // Start OWIN host 
                loadAppSettings();
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "OAUTH Startup Configuration started", username = "OAUTH System" } );

               
               
                // loadAppSettings must run first, because this value comes from the store it
                // fills.
                string OAuthBaseAddress = store.GetSetting("oauthbaseaddress");
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = string.Format("OAuth base address we are broadcasting on: {0}", OAuthBaseAddress), username = "OAUTH System" });
                // Keeping the returned handle is what lets OnStop shut the listener down.
                _server = WebApp.Start<OAuth.Startup>(OAuthBaseAddress);


            }
            catch (Exception ex) { log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, message = "Oauth App failed to start", ex = ex }); log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, message = ex.InnerException != null ? ex.InnerException?.Message : "No Inner Exc.", ex= ex }); throw ex; }

            // Reached only when startup succeeded, since the catch block rethrows.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "Web App started", username = "OAUTH System" });

        }

        protected override void OnStop()
        {
            // _server stays null if OnStart threw before the host was created.
            if (_server != null)
            {
                _server.Dispose();
            }
            base.OnStop();

        }


        /// <summary>
        /// For each key, a key missing from appSettings gives null, and that null is passed to
        /// AddSetting.
        /// </summary>
        private void loadAppSettings()
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "Loading Settings from OAUTH Config", username = "OAUTH System" }  );

            store.AddSetting("salt", ConfigurationManager.AppSettings["salt"]);
            store.AddSetting("pepper", ConfigurationManager.AppSettings["pepper"]);
            store.AddSetting("seasalt", ConfigurationManager.AppSettings["seasalt"]);
            store.AddSetting("saltier", ConfigurationManager.AppSettings["saltier"]);
            store.AddSetting("paprika", ConfigurationManager.AppSettings["paprika"]);
            store.AddSetting("paprika2", ConfigurationManager.AppSettings["paprika2"]);
            store.AddSetting("paprika3", ConfigurationManager.AppSettings["paprika3"]);
            store.AddSetting("paprika5", ConfigurationManager.AppSettings["paprika5"]);
            store.AddSetting("thyme", ConfigurationManager.AppSettings["thyme"]);
            store.AddSetting("thyme2", ConfigurationManager.AppSettings["thyme2"]);
            store.AddSetting("thyme3", ConfigurationManager.AppSettings["thyme3"]);
            store.AddSetting("thyme4", ConfigurationManager.AppSettings["thyme4"]);

            store.AddSetting("dbconn", ConfigurationManager.AppSettings["dbconn"]);
            store.AddSetting("dbconn_freefile", ConfigurationManager.AppSettings["dbconn_freefile"]);
            store.AddSetting("dbconn_postgres", ConfigurationManager.AppSettings["dbconn_postgres"]);

            store.AddSetting("dbconntimeout", ConfigurationManager.AppSettings["dbconntimeout"]);
            store.AddSetting("allowedoriginsoauth", ConfigurationManager.AppSettings["allowedoriginsoauth"]);
            store.AddSetting("oauthbaseaddress", ConfigurationManager.AppSettings["oauthbaseaddress"]);
            store.AddSetting("oauthrequiredssl", ConfigurationManager.AppSettings["oauthrequiredssl"]);

            store.AddSetting("debugcodes", ConfigurationManager.AppSettings["debugcodes"]);
            store.AddSetting("deploymentMethod", ConfigurationManager.AppSettings["deploymentMethod"]);

            // With the null-conditional operator and == true, a missing debugcodes value compares
            // null with true and leaves logging on; for example, "NoLog,Verbose" contains NoLog
            // and turns it off.
            if (ConfigurationManager.AppSettings["debugcodes"]?.Contains("NoLog") == true)
            {
                // This message is logged before the flag is set.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "Logging turned off in web config", username = "OAUTH System" });
                Logger.DisableLogging = "NoLog";
            }
        }
    }
}
