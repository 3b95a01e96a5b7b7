/*
 * Windows service wrapper that self-hosts the OWIN Web API. OnStart reads "webapibaseaddress" from
 * AppSettingsStore, which Program.Main filled before ServiceBase.Run, and starts an OWIN host with
 * the Startup class at that address. It keeps the returned handle in _server, and both OnStop and
 * Dispose release that handle, which shuts the listener down.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using Microsoft.Owin.Hosting;
using LorraTia.Common;

namespace LorraTia.RestfulAPI
{
    public class RestfulWebAPIService : ServiceBase
    {
        AppSettingsStore store = AppSettingsStore.Instance;
        Logger log = Logger.Instance;
        CustomRoutines.SettingsLoad settingsLoad = new CustomRoutines.SettingsLoad();
        public string baseAddress = "URL Not yet set!!";

        /// <summary>
        /// Holds the running host between OnStart and OnStop, and stays null until WebApp.Start
        /// succeeds.
        /// </summary>
        private IDisposable _server = null;

        private IContainer components = null;



        public RestfulWebAPIService()
        {
            InitializeComponent();

        }
                
        protected override void OnStart(string[] args)
        {
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = "Restful WebAPI self-hosted service started.", username = "System" });

            // A null or malformed address makes WebApp.Start throw, which is handled by the catch
            // below.
            string baseAddress = store.GetSetting("webapibaseaddress");
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = string.Format("Restful WebAPI base address we are broadcasting on: {0}", baseAddress), username = "System" });

            try {

                // WebApp.Start creates a Startup instance and calls its Configuration on this
                // thread. OAuth, CORS and routing are therefore set up here, before the listener
                // opens.
                _server = WebApp.Start<Startup>(baseAddress);
            }
            catch(Exception ex)
            {

                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Error, message = "Restful WebAPI failed to start" , ex=ex});
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Error, message = ex.InnerException!=null? ex.InnerException?.Message:"No Inner Exc.", ex = ex });
                // Rethrowing after logging makes OnStart fail, so the service manager sees the
                // start as failed.
                throw ex;
            }

        }

        protected override void OnStop()
        {
            // The null check covers a stop after a failed start, when _server was never assigned.
            if (_server!=null)
            {
                _server.Dispose();                
            }
            base.OnStop();
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                //Make sure the Base Web API is stopped.
                if (_server!=null)
                {
                    _server.Dispose();
                }


                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceBase uses the ServiceName set here to identify this service.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

        #endregion
    }
}
