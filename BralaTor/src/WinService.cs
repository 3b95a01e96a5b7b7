/*
 * Topshelf service control that starts an OWIN web host on the address from application settings
 * and disposes of that host on stop, so Start has to run before Stop.
 */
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
            string listenAddress = "http://localhost:8081/";
            // The settings value always replaces the literal above.
            listenAddress = Properties.Settings.Default.listen;

            System.Console.WriteLine("API version 3");
            System.Console.WriteLine("Listening on: " + listenAddress);

            // Start OWIN host 
            _webapp = WebApp.Start<Startup>(listenAddress);

            return true;
        }
        public bool Stop(HostControl hostControl)
        {
            // Disposing the host returned by WebApp.Start stops it listening.
            _webapp.Dispose();

            return true;
        }
    }
}
