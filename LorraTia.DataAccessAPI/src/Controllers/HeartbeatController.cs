/*
 * Answers a GET health check with a status string holding the running assembly's version and the
 * tail of the server's machine name, without calling the data layer or any security check.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer;
using LorraTia.DataAccessLayer.Common;
using System.Configuration;

namespace LorraTia.DataAccessAPI.Controllers
{
    [RoutePrefix("dataaccessservice/heartbeat")]
    public class HeartbeatController : ApiController
    {
        public static readonly string deploymentEnvironment = ConfigurationManager.AppSettings["deploymentEnvironment"];
        private static readonly string webApiBaseUrl = ConfigurationManager.AppSettings["apiweb"];

        /// <summary>
        /// The ~/ makes this route absolute, so it ignores the class prefix.
        /// </summary>
        [Route("~/dataaccessservice/heartbeat/v1/quick")]
        [HttpGet]
        public HttpResponseMessage GetHB()
        {
            string message = "";
            Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;

            message += string.Format("AssemblyVersion: {0}; ", assemblyVersion);
            string machineName = Environment.MachineName;
            // Keeps only the last seven characters: a ten-character name ABCDEFGHIJ shows as
            // DEFGHIJ. Names of seven or fewer characters are shown whole.
            message += "Server: " + (machineName.Length > 7 ? machineName.Substring(machineName.Length - 7, 7) : machineName) + "; ";

            return Request.CreateResponse(HttpStatusCode.OK, "Data Access Service is responding!  " + message);
        }
    }
}
