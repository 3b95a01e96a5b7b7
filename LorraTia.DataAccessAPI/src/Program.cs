using System.Net.Http;
using System.Web;
using System.Web.Http;

using Microsoft.Owin.Hosting;
using Owin;

using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Common;
using LorraTia.DataAccessLayer.Commands;

using System.Configuration.Install;
using System.ServiceProcess;

namespace LorraTia.DataAccessAPI
{
    class Program : ServiceBase   //this allows application to run as a service with start/stop etc.
    {
        static void Main(string[] args)
        {
            // ServiceBase.Run blocks until the service stops and expects the Service Control
            // Manager to start the process.
            Run(new DataAccessService());
        }
    }
}
