/*
 * Serves law email rows to an authenticated client, by GET or by a POST that forwards to the same
 * handler. The handler builds a JSResponse and passes it, with a fresh UserViewModel given by ref,
 * to ManageDomain.InitializeDomain. Only when that returns true does it ask the view-model service
 * for paged rows as string dictionaries. The caller's Paging object is echoed back on success.
 * Every failure, an empty result included, ends as an HTTP 500 whose body holds the JSResponse
 * under the key "message".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Security.Claims;
using LorraTia.Common;
using LorraTia.Common.Models;
using static LorraTia.Common.Models.App;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.LawEmail.Service;
using LorraTia.Domain.LawEmail.Model;
using System.Web.Http.Cors;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Both action routes match only when the version segment is 1 or 2, and [Authorize] covers
    /// both actions.
    /// </summary>
    [Authorize, RoutePrefix("api/lawemails/filteredsql/v{version:regex(1|2)}")]
    public class LawEmailClientPortalController : ApiController
    {

        /// <summary>
        /// Both services are created per controller instance, and InitializeDomain on ManageDomain
        /// is the gate each request must pass before the query runs.
        /// </summary>
        public IManageLawEmailClientPortalViewModel manageLawEmailClientPortalViewModel = new ManageLawEmailClientPortalViewModel();
        public ManageDomain manageDomain = new ManageDomain();
        private Logger log = Logger.Instance;
        
        #region "Class Request"

        /// <summary>
        /// The leading ~ makes the route absolute, so it spells out the full path ending in
        /// /paging. The body goes unchanged to the GET handler, so both verbs share one result and
        /// one set of error responses.
        /// </summary>
        [Route("~/api/lawemails/filteredsql/v{version:regex(1|2)}/paging"), HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostLawEmailViaGenSQLwFilter([FromBody] Paging paging)
        {
            return GetLawEmailViaGenSQLwFilter(paging);
        }

        /// <summary>
        /// With no verb attribute, Web API maps this action to GET by its Get prefix. Paging is
        /// still read from the body and is null when none is sent.
        /// </summary>
        [Route("~/api/lawemails/filteredsql/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<string, string>>> GetLawEmailViaGenSQLwFilter([FromBody] Paging paging)
        {
            JSResponse<List<Dictionary<string, string>>> jsResponse = new JSResponse<List<Dictionary<string, string>>>();
            // A successful response always carries a paging object: this empty one, or the
            // caller's when it is not null. Every failure path sets it back to null.
            jsResponse.paging = new LorraTia.Common.Models.Paging();
            UserViewModel userView = new UserViewModel();

            //logger starts here
            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = userView.logLevel,
                message = "LawEmailClientPortalController Get Request Start"
            });

            try
            {

                var claimsPrincipal = User as ClaimsPrincipal;
                // The response object is passed in as well, so the call can write into it. A false
                // result stops the request before any query runs.
                if (!manageDomain.InitializeDomain<List<Dictionary<string, string>>>(
                    ref userView,
                    claimsPrincipal,
                    Request,
                    AuthDomain.LawEmail,
                    AuthLevel.View,
                    new List<string> { CP.ClientId },
                    new StatModel { type = "Q", optionId = "W_LAWEMAIL" },
                    jsResponse
                    ))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = userView.logLevel,
                        message = "Controller failed to Initialize.",
                        username = userView.user.webUserID
                    });
                    jsResponse.paging = null;
                    // The throw happens inside the try, so the catch below also receives it. The
                    // body then holds both this initializationError entry and an apiError entry,
                    // and the status is 500.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = userView.logLevel,
                    message = "Call to LawEmailClientPortalController Start",
                    username = userView.user.webUserID
                });

                IEnumerable<Dictionary<string, string>> dicResponses = manageLawEmailClientPortalViewModel.GetLawEmailClientPortalViewModelwMultiTablePaging(userView, paging).AsEnumerable();

                // Echoes back the same Paging instance that was handed to the query.
                if (paging != null)
                    jsResponse.paging = paging;

                jsResponse.success = true;
                // AsEnumerable keeps the same object, so this cast works only when the service
                // returns a List. Any other sequence throws InvalidCastException and ends in the
                // catch.
                jsResponse.model = (List<Dictionary<string, string>>)dicResponses;

                // Zero rows counts as a failure, not as an empty list: it gives success false, an
                // Info entry with two messages, null paging and status 500.
                if ((from a in dicResponses select a).Count() == 0)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = userView.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = userView.user.webUserID
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                if (dicResponses == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = userView.logLevel,
                        message = "Execution Returned A Null",
                        username = userView.user.webUserID
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = userView.logLevel,
                    message = "LawEmailClientPortalController Get Request Success",
                    username = userView.user.webUserID
                });
                
            }
            catch (Exception ex)
            {
                jsResponse.success = false;
                List<string> errList = new List<string>();
                errList.Add("Failed to Retrieve Data");

                jsResponse.error.Add("apiError", errList);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = userView.logLevel,
                    message = "LawEmailClientPortalController Get Request Failure",
                    ex = ex,
                    username = userView.user.webUserID
                });
                // Only the fixed text reaches the client here, and the exception itself goes only
                // to the log.
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
            }

            // Reached only when every check passed, so success is true and the model holds at
            // least one row.
            return jsResponse;
        }
        #endregion

    }
}
