/*
 * Serves heartbeat and pass-through GET requests by forwarding them to the web API at
 * webApiBaseUrl through the shared sendRequest helper, with log as the other shared member.
 * GetHeartbeatData_RelayThruALRelay chooses its reply from arg.param2: report this client's
 * assembly version and server name, forward a quick heartbeat, or post a username check.
 * Get_ZalsaLixAPI builds an /api/{domain}/{version} URL and forwards the caller's Auth1 and Sess1
 * header values with a GET.
 */
using Nancy;
using Nancy.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Threading.Tasks;
using ixtevex.client.Utilities;
using LorraTia.Common.Models;
using LorraTia.Common;
using Newtonsoft.Json;

namespace ixtevex.client.Modules
{
    using ixtevex.client.Utilities; // so that JSResponse is 031's own, not the one in LorraTia.Common.Models
    public partial class GenericModule : Nancy.NancyModule
    {

        /// <summary>
        /// Branches by plain string comparison on arg.param2; any value other than the three known
        /// ones reaches the last branch, which reports that system as unknown.
        /// </summary>
        public dynamic GetHeartbeatData_RelayThruALRelay(dynamic arg)
        {
            if (arg.param2 == "otxclient")
            {
                string version = "";
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                version += string.Format(@"AssemblyVersion: {0}; ", v);
                // Keeps only the last 7 characters of the machine name, so "WEBSERVER01" is
                // reported as "ERVER01"; names of 7 or fewer characters are shown whole.
                version += "Server: " + (Environment.MachineName.Length > 7 ? Environment.MachineName.Substring(Environment.MachineName.Length - 7, 7) : Environment.MachineName) + "; ";
                return new JSResponse<string> ("Relay is responding! Remote Client is responding!  " + version);
            }
            else if (arg.param2 == "alapi")
            {
                string category = arg.category;
                string url = string.Format(@"{0}/api/heartbeat/{1}/quick", webApiBaseUrl, arg.version);
                var uri = new Uri(url);
                // The call is made with empty auth and session values, and .Result blocks this
                // synchronous handler until the API answers.
                var apiResult = Task.Run(() => sendRequest.Get2API("", "", webApiBaseUrl, uri)).Result;

                return new JSResponse<string>(apiResult);
            }
            else if (arg.param2 == "usernamecheck")
            {
                string requestBody = Request.Body.AsString();
                // The body must be JSON, or JObject.Parse throws; nothing in this method catches
                // that.
                dynamic obj = JObject.Parse(requestBody);
                // Only the IncomingRequest property, turned back into JSON text, is posted onward;
                // the rest of the body is dropped.
                string contentBody = obj.IncomingRequest.ToString();
                string category = arg.category;
                var version = arg.version;
                // arg.param1 fills the username segment, and the URL ends with a slash.
                string url1 = string.Format(@"{0}/api/heartbeat/{1}/username/{2}/", webApiBaseUrl, version, arg.param1);
                
                var uri = new Uri(url1);
                var apiResult = Task.Run(() => sendRequest.Post2API("", "", webApiBaseUrl, uri, contentBody)).Result;
                return new JSResponse<string>(apiResult);
            }
            else
            {
                string version = "";
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                version += string.Format(@"AssemblyVersion: {0}; ", v);
                // Builds the same version and server text as the otxclient branch, here appended
                // to the unknown-system message.
                version += "Server: " + (Environment.MachineName.Length > 7 ? Environment.MachineName.Substring(Environment.MachineName.Length - 7, 7) : Environment.MachineName) + "; ";
                string unknown = "Relay is responding! Remote Client is responding!  But system {0} is unknown. {1}";
                return new JSResponse<string>(string.Format(unknown, arg.param2, version));
            }
        }

        public async Task<dynamic> Get_ZalsaLixAPI(dynamic arg)
        {
            try
            {
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.ClientModuleEventLevelDebug,
                    logLevelOfLogger = LogLevel.TCP_Packet,
                    message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI") + " Start Client Module. " + Request.Path
                });

                string domain = arg.domain;
                string version = arg.version;
                // Indexing hdr by "Auth1" and "Sess1" below throws KeyNotFoundException if either
                // is absent, which the catch turns into an error response.
                Dictionary<string, string> hdr = sendRequest.getHeaderValue(Context.Request.Headers);
                string url = webApiBaseUrl + "/api/" + domain + "/" + version;
                var uri = new Uri(url);

                // Logged before the forward call is awaited, so it marks the end of setup, not of
                // the API request.
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.ClientModuleEventLevelDebug,
                    logLevelOfLogger = LogLevel.TCP_Packet,
                    message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI") + " End Client Module. " + Request.Path
                });

                return await sendRequest.Get2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri);
               
            }
            catch (Exception ex)
            {
                return new JSResponse<string>().ProcessException(ex);
            }
        }
    }
}
