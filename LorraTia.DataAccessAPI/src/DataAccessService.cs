using System;
using System.Configuration;
using System.ServiceProcess;
using Microsoft.Owin.Hosting;

namespace LorraTia.DataAccessAPI
{
    /// <summary>
    /// The Windows service that Program.Main runs: it self-hosts Startup's Web API at the relay
    /// address (setting DALServiceBaseAddress, the address 013's relay mode posts to) and stops it
    /// when the service stops.
    /// </summary>
    public class DataAccessService : ServiceBase
    {
        private IDisposable _server = null;

        public DataAccessService()
        {
            this.ServiceName = "LorraTiaDataAccessService";
        }

        protected override void OnStart(string[] args)
        {
            string baseAddress = ConfigurationManager.AppSettings["DALServiceBaseAddress"] ?? "http://127.0.0.1:5102";
            _server = WebApp.Start<Startup>(baseAddress);
        }

        protected override void OnStop()
        {
            if (_server != null)
            {
                _server.Dispose();
                _server = null;
            }
            base.OnStop();
        }
    }
}
