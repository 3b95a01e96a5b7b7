/*
 * Runs the relay client as a Windows service. The constructor builds a licence from the customerid
 * app setting. It registers IXTEVEX for relay use only, with no Service Bus queue and no transport
 * listener, using a licence factory that returns that same object on every call, and then starts
 * it. OnStart self-hosts the OWIN Web API at the relaybaseaddress setting. OnStop disposes the web
 * host first and then stops IXTEVEX.
 */
using ixtevex.service.model;
using IXTEVEX;
using OTExchange.Common.ServiceModel.Authentication;
using Microsoft.Owin.Hosting;
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration;
using Ninject;

namespace ixtevex.client
{
    internal class IXTEVEXClientService : ServiceBase
    {
        /// <summary>
        /// Stays null until OnStart has started the web host, which is why OnStop checks it before
        /// disposing.
        /// </summary>
        private IDisposable _server = null;
        private IContainer components = null;
        /// <summary>
        /// These settings are read once, when the class is first used, and AppSettings returns null
        /// for a key that is missing.
        /// </summary>
        static readonly string hostname = ConfigurationManager.AppSettings["hostname"];
        static readonly string customerid = ConfigurationManager.AppSettings["customerid"];
        private static readonly string baseAddress = ConfigurationManager.AppSettings["relaybaseaddress"];

        public IXTEVEXClientService()
        {
            InitializeComponent();

            ClientLicence clientLicence = new ClientLicence();

            clientLicence.license = new OTExchange.Common.ServiceModel.Authentication.License();
            clientLicence.license.Add("hostname", customerid);

            IKernel kernel = IXTEVEX.App.RegisterIXTEVEX(new ServiceConfig
            {
                UsesRelay = true,
                UsesServiceBusQueue = false,
                UsesTransportListener = false
            }, (x) => clientLicence);

            // Starts IXTEVEX right after registration, so it runs as soon as the service object is
            // built.
            IXTEVEX.App.StartIXTEVEX();

        }
       
        protected override void OnStart(string[] args)
        {
            _server = WebApp.Start<OwinSelfhostSample.Startup>(url: baseAddress);
        }

        protected override void OnStop()
        {
            if (_server != null)
            {
                _server.Dispose();
            }

            IXTEVEX.App.StopIXTEVEX();

            base.OnStop();
        }

      
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "IXTEVEXClientService";
        }
    }
} 
