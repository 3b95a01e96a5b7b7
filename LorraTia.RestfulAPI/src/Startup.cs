/*
 * OWIN startup class invoked by WebApp.Start. It hooks an unhandled-exception logger and
 * initialises logging and settings when the log file name is not yet set. It then builds the Web
 * API configuration through WebApiConfig.Register and adds IdentityServer bearer-token validation
 * ahead of Web API in the pipeline. The token authority URL comes from the "authorityserver"
 * setting in AppSettingsStore.
 */
using System;
using System.Configuration;
using System.Security.Permissions;
using System.Web;
using System.Web.Http;
using LorraTia.Common;
using LorraTia.RestfulAPI.CustomRoutines;
using Owin;
using System.Net.Http.Headers;
using Microsoft.Owin.Security;

namespace LorraTia.RestfulAPI
{
    public class Startup
    {
        Logger log = Logger.Instance;

        AppSettingsStore store = AppSettingsStore.Instance;



        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
        public void Configuration(IAppBuilder app)
        {

            AppDomain currentDomain = AppDomain.CurrentDomain;
            // This adds a subscription alongside the one made in Program.Main, so each handler
            // writes its own log entry. Every call of Configuration adds one more.
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(FirstHandler);

            // When Program.Main has already set the log file name, settings are already in the
            // store and only a start message is logged. Otherwise this method sets up the log and
            // loads the settings itself.
            if (Logger.LogFileName != "Abacus_RESTfulAPI_Log.txt")
            {
                //Set up our log;
                Logger.LogFileName = "Abacus_RESTfulAPI_Log.txt";
                Logger.LogInitials = "WA";
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = "Restful WebApi Startup.Configuration started", username = "System" });

                SettingsLoad settingsLoad = new SettingsLoad();

                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = "Restful WebApi Startup.Configuration Load Settings.", username = "System" });
                //Load our Settings.
                settingsLoad.loadAppSettings();
            }
            else
            {
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = "Restful WebApi Startup.Configuration started", username = "System" });
            }

            HttpConfiguration config = new HttpConfiguration();

            // WebApiConfig.Register reads "allowedorigins" from the store, so settings must be
            // loaded before this call.
            WebApiConfig.Register(config);

            /*
             * This section is for Oauth Active Authentication
             * */

            //Enable Authentication
            string authorizationServerUrl = store.GetSetting("authorityserver");

            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = string.Format("OAuth Server URL in use by WebAPI: {0}", authorizationServerUrl), username = "System" });


            try
            {
                // OWIN middleware runs in registration order, so token validation must be added
                // before UseWebApi for controllers to see the authenticated caller.
                app.UseIdentityServerBearerTokenAuthentication(new IdentityServer3.AccessTokenValidation.IdentityServerBearerTokenAuthenticationOptions
                {
                    Authority = authorizationServerUrl,
                    RequiredScopes = new[] { "LorraTiaScope", "openid", "offline_access" }
                });

                app.UseWebApi(config);
            }
            catch(Exception ex)
            {
                string fullMessage = string.Format("Error connecting to OAuth.  Make sure the service is running. {0}", ex.Message);
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Error, message = fullMessage, username = "System" });
                // A bare throw rethrows with the original stack, so WebApp.Start fails and
                // OnStart's catch logs the failure again.
                throw;
            }

        }


        static void FirstHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Logger log = Logger.Instance;

            Exception e = (Exception)args.ExceptionObject;
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = "FirstHandler: " + e.Message, username = "System" });
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = string.Format("Runtime terminating: {0}", args.IsTerminating.ToString() + e.Message), username = "System" });
        }


    }
}
