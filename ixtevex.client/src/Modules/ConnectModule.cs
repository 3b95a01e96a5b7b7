/*
 * Handles a POST to Connect/token by reading a JSON body whose UrlCreds field is a list of
 * strings, then rewriting the entry that contains acr_values. The rewrite swaps in the configured
 * customer id and appends database and environment settings from app config. All entries are then
 * joined with "&" and forwarded to the token endpoint under the configured apiconnect base URL
 * through SendRequest.Post2OAuthI. Any exception along the way is caught and returned to the
 * caller as an error string rather than rethrown.
 */
using LorraTia.Common;
using Newtonsoft.Json.Linq;
using Nancy;
using ixtevex.client.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Web.Http;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Configuration;
using LorraTia.Common.Models;
using Nancy.Extensions;
using System.Threading.Tasks;

// tokem  request module 
namespace ixtevex.client.Modules
{
    public class ConnectModule : NancyModule
    {
        #region class variables

        private SendRequest sendRequest = new SendRequest();
        /// <summary>
        /// Settings are static, so they are read from app config once for the type and shared by
        /// every request; a missing key gives null, which concatenates as an empty value.
        /// </summary>
        private static readonly string webOAuthBaseUrl = ConfigurationManager.AppSettings["apiconnect"];
        private static readonly string dbpath = ConfigurationManager.AppSettings["dbpath"];
        private static readonly string connectiontimeout = ConfigurationManager.AppSettings["connectiontimeout"];
        private static readonly string environment = ConfigurationManager.AppSettings["environment"];
        private static readonly string customerid = ConfigurationManager.AppSettings["customerid"];
        private static readonly string dbhost = ConfigurationManager.AppSettings["dbhost"];
        private static readonly string dbport = ConfigurationManager.AppSettings["dbport"];
        private static readonly string dbname = ConfigurationManager.AppSettings["dbname"];
        private static readonly string dbschema = ConfigurationManager.AppSettings["dbschema"];
        private static readonly string ispostgres = ConfigurationManager.AppSettings["ispostgres"];

        private Logger log = Logger.Instance;
        private StringUtils stringUtils = new StringUtils();

        #endregion

        public ConnectModule()
            : base("Connect")
        {
            // The route is relative to the module base path, so it answers POST /Connect/token.
            Post["/token"] = Post_OAuth;
        }

        #region Send API Requests

        public async Task<string> Post_OAuth(dynamic arg)
        {
            try
            {

                //tracking using the GUID in all other parts of the process
                string guid = arg.uid;

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Verbose, logLevelOfLogger = LogLevel.Info, message = stringUtils.GetCurrentMethodForAsync(nameof(Post_OAuth)) + " Start Client Module. " + this.Request.Path });


                // Reads the whole request body; invalid JSON, or a missing or non-array UrlCreds,
                // throws in the lines below and ends up in the catch block.
                string content = Context.Request.Body.AsString(null);

                // get the params from the body
                dynamic body = JObject.Parse(content);
                var urlCreds = body.UrlCreds.ToObject<List<string>>();

                // using credws we must get the token from OAuth2 service in API Conect
                string pURL = webOAuthBaseUrl + "/connect/token";
                Uri pUri = new Uri(pURL);

                // belows takes  the 'acr_values' and appends additional values like file path, 
                // recipe and environment as it relates to db connection credentials 
                string contentBody = await CreateConnectUrl(urlCreds);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Verbose, logLevelOfLogger = LogLevel.Info, message = stringUtils.GetCurrentMethodForAsync(nameof(Post_OAuth)) + " End Client Module. " + this.Request.Path });

                return await sendRequest.Post2OAuthI(webOAuthBaseUrl, pUri, contentBody);

            }
            catch (Exception ex)
            {
                var msg_Error = ex.Message;
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Verbose, logLevelOfLogger = LogLevel.Info, message = stringUtils.GetCurrentMethodForAsync(nameof(Post_OAuth)) + " End Client Module Rrror.  " + msg_Error + ". " + this.Request.Path });
                // The error text carries the exception message followed directly by any inner
                // exception message.
                return "Relay Error.  API Module failed. " + msg_Error + (ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        #endregion


        #region methods

        public async Task<string> CreateConnectUrl(List<string> urlCreds)
        {
            // builds out the acr_values so we can fungite state of multi IXTEVEX functions
            // at this point this 'bits' of data are expected:
            // 	path
            // 	recipe
            // 	enviro


            string acrValues = urlCreds
                                        .Where(l => l.Contains("acr_values"))
                                        .FirstOrDefault();

            // Only the literal placeholder companyid:xxx is replaced, so an entry without it keeps
            // whatever company id it already had.
            acrValues = acrValues.Replace("companyid:xxx", "companyid:" + customerid);

            // Removes every entry containing acr_values, so only the first one, rewritten,
            // survives and is re-added at the end of the list.
            urlCreds.RemoveAll(x => x.Contains("acr_values"));

            // Appends space-separated key:value pairs, so the entry "acr_values=companyid:xxx"
            // with customerid 42 becomes "acr_values=companyid:42 path:… enviro:… connxto:…",
            // ending with ispostgres.
            acrValues = acrValues
                + " path:" + dbpath
                + " enviro:" + environment
                + " connxto:" + connectiontimeout
                + " dbname:" + dbname
                + " dbhost:" + dbhost
                + " dbport:" + dbport
                + " dbschema:" + dbschema
                + " ispostgres:" + ispostgres;

            // finlay add "new" 'acr_values'
            urlCreds.Add(acrValues);

            // Given the list ["grant_type=x", "acr_values=…"], the entries are joined in list
            // order, with the rebuilt acr_values entry last, producing
            // "grant_type=x&acr_values=companyid:42 path:…".
            return string.Join("&", urlCreds.ToArray());
        }


        #endregion
    }
}
