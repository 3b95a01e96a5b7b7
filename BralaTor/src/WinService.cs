using System;
using Microsoft.Owin.Hosting;
using System.Timers;
using Topshelf;

namespace BralaTor
{
    public class WinService : ServiceControl
    {
        IDisposable _webapp;

        public bool Start(HostControl hostControl)
        {
            string webparts = "http://localhost:8081/";
            webparts = Properties.Settings.Default.listen;

            System.Console.WriteLine("API version 3");
            System.Console.WriteLine("Listening on: " + webparts);

            // Start OWIN host 
            _webapp = WebApp.Start<Startup>(webparts);

            return true;
        }
        public bool Stop(HostControl hostControl)
        {
            _webapp.Dispose();

            return true;
        }
    }
}
