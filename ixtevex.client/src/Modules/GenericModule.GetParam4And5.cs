/*
 * Forwards an incoming GET to a backend web API by rebuilding its route values into a URL under
 * webApiBaseUrl. Each handler reads route values from arg, reads request headers through
 * sendRequest.getHeaderValue, logs, builds the URI, and awaits sendRequest.Get2API with the Auth1
 * and Sess1 header values. The two handlers differ only in how many parameter segments they
 * append.
 */
using Nancy;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Dynamic;
using System.Net.Http;
using LorraTia.Common;
using LorraTia.Common.Models;
using Newtonsoft.Json;
using ixtevex.client.Utilities;
using Newtonsoft.Json.Linq;

namespace ixtevex.client.Modules
{
    using ixtevex.client.Utilities; // so that JSResponse is 031's own, not the one in LorraTia.Common.Models
    public partial class GenericModule : NancyModule
    {
        public async Task<dynamic> Get_ZalsaLixAPI_Param5(dynamic arg)
        {
            // Any exception, such as a missing header key or a bad URI, is returned as a response
            // by JSResponse.ProcessException rather than thrown.
            try
            {
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = LogLevel.Error, message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI_Param5") + " Start Client Module. " + this.Request.Path });
                string domain = arg.domain;
                string version = arg.version;
                string param1  = arg.param1;
                string param2 = arg.param2;
                string param3  = arg.param3;
                string param4 = arg.param4;
                string param5 = arg.param5;
                // The hdr["Auth1"] and hdr["Sess1"] lookups below throw KeyNotFoundException if a
                // key is absent from this dictionary.
                Dictionary<string, string> hdr = sendRequest.getHeaderValue(this.Context.Request.Headers);

                // Segments are joined without escaping; for example, base B, domain a, version v1
                // and params p1 to p5 give B/api/a/v1/p1/p2/p3/p4/p5, and a null segment becomes
                // empty.
                string url = webApiBaseUrl + "/api/" + domain + "/" + version + "/" + param1 + "/" + param2 + "/" + param3 + "/" + param4 + "/" + param5;

                // Throws UriFormatException if the joined string is not a valid absolute URI.
                Uri uri = new Uri(url);

                // Logged before the forward call, so it does not mean the backend answered.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = LogLevel.Error, message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI_Param5") + " End Client Module. " + this.Request.Path });
                return await sendRequest.Get2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri);
            }
            catch (Exception e) { return new JSResponse<String>().ProcessException(e); }
        }

        /// <summary>
        /// Same flow as Get_ZalsaLixAPI_Param5, but the URL ends after param4.
        /// </summary>
        public async Task<dynamic> Get_ZalsaLixAPI_Param4(dynamic arg)
        {
            try
            {
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = LogLevel.Error, message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI_Param4") + " Start Client Module. " + this.Request.Path });
                string domain = arg.domain;
                string version = arg.version;
                string param1 = arg.param1;
                string param2 = arg.param2;
                string param3 = arg.param3;
                string param4 = arg.param4;
                Dictionary<string, string> hdr = sendRequest.getHeaderValue(this.Context.Request.Headers);

                string url = webApiBaseUrl + "/api/" + domain + "/" + version + "/" + param1 + "/" + param2 + "/" + param3 + "/" + param4;

                Uri uri = new Uri(url);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = LogLevel.Error, message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI_Param4") + " End Client Module. " + this.Request.Path });
                return await sendRequest.Get2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri);
            }
            catch (Exception e) { return new JSResponse<string>().ProcessException(e); }
        }
    }
}
