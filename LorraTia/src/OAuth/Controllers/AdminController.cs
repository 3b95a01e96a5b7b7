/*
 * Answers a quick heartbeat request with a plain string that gives the running assembly version
 * and the tail of the host's machine name.
 */
namespace LorraTia.OAuth.Controllers
{
    using LorraTia.Common;
    using LorraTia.Domain.User.Service;
    using IdentityServer3.Core;
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;
    using System.Web.Http;

    public class AdminController : ApiController
    {
        public ManageDomain manageDomain = new ManageDomain();
        private Logger log = Logger.Instance;

        /// <summary>
        /// The route constraint accepts only version 1 or 2, as in api/heartbeat/v2/quick.
        /// </summary>
        [HttpGet]
        [Route("api/heartbeat/v{version:regex(1|2)}/quick")]
        public string Get()
        {
            string retVal;
            retVal = "";

            //Get the assembly info from this RUNNING module
            Version v = Assembly.GetExecutingAssembly().GetName().Version;

            string machineName = Environment.MachineName;
            // Math.Min keeps a name shorter than seven characters whole, so Substring cannot throw
            // on it. For an eight-character name the start index is 8 - 7 = 1.
            int suffixLength = Math.Min(7, machineName.Length);

            retVal += string.Format("AssemblyVersion: {0}; ", v);
            retVal += string.Format("Server: {0}; ", machineName.Substring(machineName.Length - suffixLength, suffixLength));

            return string.Format("OAuth is responding!  {0}", retVal);
        }
    }
}
