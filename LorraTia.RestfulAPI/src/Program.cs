/*
 * Process entry point that runs the Web API as a Windows service. It hooks an unhandled-exception
 * logger, then sets up the shared Logger and loads settings into AppSettingsStore when the log
 * file name is not yet set. Finally it passes RestfulWebAPIService to ServiceBase.Run, which
 * blocks while the service runs. Startup.Configuration repeats the same log-file check, so
 * settings are loaded by whichever of the two runs first.
 */
using System;
using System.Security.Permissions;
using System.ServiceProcess;
using LorraTia.Common;
using LorraTia.RestfulAPI.CustomRoutines;

namespace LorraTia.RestfulAPI
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
        static void Main()
        {
            Logger log = Logger.Instance;

            // Add the Event Handler for UnhandledException
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // This is registered before any other work, so exceptions thrown while loading
            // settings or starting the service are logged as well.
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(FirstHandler);

            // The log file name doubles as an "already initialised" marker. Once it is set here,
            // the matching check in Startup.Configuration skips reloading settings and only logs a
            // start message.
            if (Logger.LogFileName != "Abacus_RESTfulAPI_Log.txt")
            {
                //Set up our log;
                Logger.LogFileName = "Abacus_RESTfulAPI_Log.txt";
                Logger.LogInitials = "WA";
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = "Restful WebApi Program.Main started", username = "System" });

                // Settings must be in the store before ServiceBase.Run, because OnStart reads
                // "webapibaseaddress" from it.
                SettingsLoad settingsLoad = new SettingsLoad();

                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = "Restful WebApi Program.Main Load Settings", username = "System" });
                //Load our Settings.
                settingsLoad.loadAppSettings();
            }
            else
            {
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = "Restful WebApi Program.Main started", username = "System" });
            }

            // Hand the service to the service manager (mono-service here), which calls OnStart.
            ServiceBase.Run(new ServiceBase[] { new RestfulWebAPIService() });
        }

        /// <summary>
        /// Logs the exception's message and whether the runtime is terminating. The handler only
        /// records the event and does not stop termination.
        /// </summary>
        static void FirstHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Logger log = Logger.Instance;

            Exception e = (Exception)args.ExceptionObject;
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = "FirstHandler: " + e.Message, username = "System" });
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = string.Format("Runtime terminating: {0}", args.IsTerminating.ToString() +e.Message), username = "System" });
        }


    }
}
