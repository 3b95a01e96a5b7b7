/*
 * Entry point of the service process: it hands one OAuthService instance to the service control
 * manager, which then calls OnStart and OnStop.
 */
using System.ServiceProcess;

namespace LorraTia.SelfHostAPIService
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new OAuthService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
