/*
 * Serves three paged, filtered queries over law-note data: the base records, their notes and their
 * phone entries. Each has a GET action and a POST action that forwards its body-bound Paging to
 * it. Every GET action follows the same order. It builds a JSResponse and a user view model, calls
 * InitializeDomain for View rights in the LawNote domain for three client ids, calls one service
 * method, and copies the request's Paging onto the response. An empty result, a null result, a
 * failed initialization or any exception becomes an HTTP 500 with the response embedded under
 * "message", success false and paging null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.LawNote.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.Setting.Service;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Only authenticated callers reach these actions. The routes below start with "~/", so each
    /// spells out its full path rather than building on this prefix.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/lawnotes/filteredsql/v{version:regex(1|2)}")]
    public class LawNoteClientPortalController : ApiController
    {
        /// <summary>
        /// One service instance serves all three queries. The actions differ only in which of its
        /// methods they call.
        /// </summary>
        public IManageLawNoteClientPortalViewModel manageLawNoteClientPortalViewModel = new ManageLawNoteClientPortalViewModel();
        public LorraTia.Domain.User.Service.ManageDomain manageDomain = new LorraTia.Domain.User.Service.ManageDomain();

        /// <summary>
        /// A shared singleton logger. Each message passes its own level and the user's level, and
        /// the logger decides from those.
        /// </summary>
        private Logger log = Logger.Instance;

        /// <summary>
        /// The POST form exists because a GET request usually has no body. Without it, the
        /// [FromBody] Paging below would typically bind to null.
        /// </summary>
        [Route("~/api/lawnotes/filteredsql/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostLawNoteViaGenSQLwFilter([FromBody] Paging paging)
        {
            // Returns whatever the GET action returns, and lets its HttpResponseException
            // propagate unchanged.
            return GetLawNoteViaGenSQLwFilter(paging);
        }

        /// <summary>
        /// There is no explicit verb attribute here. Web API's naming convention maps an action
        /// whose name begins with "Get" to HTTP GET.
        /// </summary>
        [Route("~/api/lawnotes/filteredsql/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<string, string>>> GetLawNoteViaGenSQLwFilter([FromBody] Paging paging)
        {
            JSResponse<List<Dictionary<string, string>>> response = new JSResponse<List<Dictionary<string, string>>>();
            // Starts with an empty Paging, so a request without paging still returns a non-null
            // paging object on success.
            response.paging = new Paging();

            // Created empty so the logging before initialization has a view model to read.
            // InitializeDomain may replace it through ref.
            LorraTia.Domain.User.Model.UserViewModel userViewModel = new LorraTia.Domain.User.Model.UserViewModel();

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = userViewModel.logLevel,
                message = "GetLawNoteViaGenSQLwFilter Get Request Start"
            });

            try
            {
                // If User is not a ClaimsPrincipal, this is null and InitializeDomain receives
                // null.
                var claimsPrincipal = User as System.Security.Claims.ClaimsPrincipal;

                // Three client ids are accepted here, whereas the delta controller lists only
                // App.M.ClientId. The StatModel passed is the same in all three actions. If this
                // returns false, the request ends as a 500 with an "initializationError" entry.
                if (!manageDomain.InitializeDomain(
                    ref userViewModel,
                    claimsPrincipal,
                    Request,
                    AuthDomain.LawNote,
                    AuthLevel.View,
                    new List<string>() { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel() { type = "Q", optionId = "W_LAWNOTE" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Debug,
                        logLevelOfLogger = userViewModel.logLevel,
                        message = "Controller failed to Initialize.",
                        username = userViewModel.user.webUserID
                    });

                    response.paging = null;
                    // This throw is inside the try, so the catch below also handles it. The final
                    // error list therefore contains both "initializationError" and "apiError".
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = userViewModel.logLevel,
                    message = "Call to GetLawNoteViaGenSQLwFilter Start",
                    username = userViewModel.user.webUserID
                });

                // AsEnumerable returns the same object, so the cast to List below succeeds only if
                // the service's result already is that list type. Otherwise the resulting
                // InvalidCastException goes to the catch.
                var data = manageLawNoteClientPortalViewModel.GetLawNoteClientPortalViewModelwMultiTablePaging(userViewModel, paging).AsEnumerable();

                // The caller's Paging object replaces the empty default, so whatever the service
                // left in it is what the client sees.
                if (paging != null)
                    response.paging = paging;

                response.success = true;
                // success is set to true before the emptiness check, which may reverse it.
                response.model = (List<Dictionary<string, string>>)data;

                // An empty result is reported as a failure, not as an empty list. For example, a
                // filter matching 0 rows gives success false, an "Info" entry suggesting different
                // parameters, and HTTP 500 once the catch rethrows.
                if (data.Count() == 0)
                {

                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Debug,
                        logLevelOfLogger = userViewModel.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = userViewModel.user.webUserID
                    });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }

                // This reports a null result under "nullError", a key separate from the "Info" key
                // used for an empty one.
                if (data == null)
                {

                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Debug,
                        logLevelOfLogger = userViewModel.logLevel,
                        message = "Execution Returned A Null",
                        username = userViewModel.user.webUserID
                    });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = userViewModel.logLevel,
                    message = "GetLawNoteViaGenSQLwFilter Get Request Success",
                    username = userViewModel.user.webUserID
                });
            }
            catch (Exception exception)
            {
                response.success = false;
                // If initialization or the empty-result check failed, this adds a second key
                // beside the one already recorded. The inner message falls back to an empty string
                // when there is no inner exception.
                response.error.Add("apiError", new List<string> { "Failed to Retrieve Data", exception.Message, exception.InnerException != null ? exception.InnerException.Message : "" });

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = userViewModel.logLevel,
                    message = "GetLawNoteViaGenSQLwFilter Get Request Failure",
                    ex = exception,
                    username = userViewModel.user.webUserID
                });

                response.paging = null;
                // Every failure path ends here as a new 500. The client sees the response's
                // errors, not the exception itself.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
            }
            // This is reached only when initialization passed and the service returned a non-empty
            // list.
            return response;
        }

        /// <summary>
        /// Forwards to the notes query in the same way as the base query's POST route.
        /// </summary>
        [Route("~/api/lawnotes/note/filteredsql/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostNoteNoteViaGenSQLwFilter([FromBody] Paging paging)
        {
            // Behaves exactly like the GET action, including its error responses.
            return GetNoteNoteViaGenSQLwFilter(paging);
        }

        /// <summary>
        /// Shares the base query's flow and initialization arguments. Only the service call
        /// differs.
        /// </summary>
        [Route("~/api/lawnotes/note/filteredsql/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<string, string>>> GetNoteNoteViaGenSQLwFilter([FromBody] Paging paging)
        {
            JSResponse<List<Dictionary<string, string>>> response = new JSResponse<List<Dictionary<string, string>>>();
            // Same default as the base query: this Paging object is replaced only when the request
            // supplied one.
            response.paging = new Paging();

            LorraTia.Domain.User.Model.UserViewModel userViewModel = new LorraTia.Domain.User.Model.UserViewModel();

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = userViewModel.logLevel,
                message = "GetNoteNoteViaGenSQLwFilter Get Request Start"
            });

            try
            {
                var claimsPrincipal = User as System.Security.Claims.ClaimsPrincipal;

                // Uses the same domain, level, client ids and StatModel as the other two actions,
                // so access rules match across all three queries.
                if (!manageDomain.InitializeDomain(
                    ref userViewModel,
                    claimsPrincipal,
                    Request,
                    AuthDomain.LawNote,
                    AuthLevel.View,
                    new List<string>() { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel() { type = "Q", optionId = "W_LAWNOTE" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Debug,
                        logLevelOfLogger = userViewModel.logLevel,
                        message = "Controller failed to Initialize.",
                        username = userViewModel.user.webUserID
                    });

                    response.paging = null;
                    // As in the base query, this exception is caught below and gains an "apiError"
                    // entry before it leaves the action.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = userViewModel.logLevel,
                    message = "Call to GetNoteNoteViaGenSQLwFilter Start",
                    username = userViewModel.user.webUserID
                });

                // This calls the service's NOTE variant. Its result must also be a List of string
                // dictionaries for the cast below to succeed.
                var data = manageLawNoteClientPortalViewModel.GetLawNoteNOTEClientPortalViewModelwMultiTablePaging(userViewModel, paging).AsEnumerable();

                if (paging != null)
                    response.paging = paging;

                response.success = true;
                response.model = (List<Dictionary<string, string>>)data;

                // Zero rows for the notes query also produce a 500 with an "Info" entry.
                if (data.Count() == 0)
                {

                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Debug,
                        logLevelOfLogger = userViewModel.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = userViewModel.user.webUserID
                    });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }

                // Uses the same "nullError" key and message as the base query.
                if (data == null)
                {

                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Debug,
                        logLevelOfLogger = userViewModel.logLevel,
                        message = "Execution Returned A Null",
                        username = userViewModel.user.webUserID
                    });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = userViewModel.logLevel,
                    message = "GetNoteNoteViaGenSQLwFilter Get Request Success",
                    username = userViewModel.user.webUserID
                });
            }
            catch (Exception exception)
            {
                response.success = false;
                // The same three-part "apiError" entry is added, so all three queries report
                // failures in one format.
                response.error.Add("apiError", new List<string> { "Failed to Retrieve Data", exception.Message, exception.InnerException != null ? exception.InnerException.Message : "" });

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = userViewModel.logLevel,
                    message = "GetNoteNoteViaGenSQLwFilter Get Request Failure",
                    ex = exception,
                    username = userViewModel.user.webUserID
                });

                response.paging = null;
                // The response, with paging cleared, is the only payload the client receives on
                // failure.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// POST entry for the phone query. It passes the body's Paging straight to the GET action.
        /// </summary>
        [Route("~/api/lawnotes/phone/filteredsql/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostNotePhoneViaGenSQLwFilter([FromBody] Paging paging)
        {
            return GetNotePhoneViaGenSQLwFilter(paging);
        }

        /// <summary>
        /// Shares the flow, authorization and error handling of the other two actions. Only the
        /// service method differs.
        /// </summary>
        [Route("~/api/lawnotes/phone/filteredsql/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<string, string>>> GetNotePhoneViaGenSQLwFilter([FromBody] Paging paging)
        {
            JSResponse<List<Dictionary<string, string>>> response = new JSResponse<List<Dictionary<string, string>>>();
            // A non-null default paging object, which the request's Paging replaces when present.
            response.paging = new Paging();

            LorraTia.Domain.User.Model.UserViewModel userViewModel = new LorraTia.Domain.User.Model.UserViewModel();

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = userViewModel.logLevel,
                message = "GetNotePhoneViaGenSQLwFilter Get Request Start"
            });

            try
            {
                var claimsPrincipal = User as System.Security.Claims.ClaimsPrincipal;

                // Same access check as the other queries. A false result ends in the
                // "initializationError" path below.
                if (!manageDomain.InitializeDomain(
                    ref userViewModel,
                    claimsPrincipal,
                    Request,
                    AuthDomain.LawNote,
                    AuthLevel.View,
                    new List<string>() { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel() { type = "Q", optionId = "W_LAWNOTE" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Debug,
                        logLevelOfLogger = userViewModel.logLevel,
                        message = "Controller failed to Initialize.",
                        username = userViewModel.user.webUserID
                    });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = userViewModel.logLevel,
                    message = "Call to GetNotePhoneViaGenSQLwFilter Start",
                    username = userViewModel.user.webUserID
                });

                // This calls the service's PHONE variant, which receives the same user model and
                // Paging as the other two queries.
                var data = manageLawNoteClientPortalViewModel.GetLawNotePHONEClientPortalViewModelwMultiTablePaging(userViewModel, paging).AsEnumerable();

                // Copies the caller's Paging onto the response only when one was sent. Any error
                // path below sets it to null.
                if (paging != null)
                    response.paging = paging;

                response.success = true;
                response.model = (List<Dictionary<string, string>>)data;

                // An empty phone result is also turned into a 500 with "Info", then "apiError"
                // added by the catch.
                if (data.Count() == 0)
                {

                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Debug,
                        logLevelOfLogger = userViewModel.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = userViewModel.user.webUserID
                    });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }

                // Flags a null result with the "nullError" key, as the other queries do.
                if (data == null)
                {

                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Debug,
                        logLevelOfLogger = userViewModel.logLevel,
                        message = "Execution Returned A Null",
                        username = userViewModel.user.webUserID
                    });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = userViewModel.logLevel,
                    message = "GetNotePhoneViaGenSQLwFilter Get Request Success",
                    username = userViewModel.user.webUserID
                });
            }
            catch (Exception exception)
            {
                response.success = false;
                // Records the exception text in the response so the client sees it inside the
                // error body.
                response.error.Add("apiError", new List<string> { "Failed to Retrieve Data", exception.Message, exception.InnerException != null ? exception.InnerException.Message : "" });

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = userViewModel.logLevel,
                    message = "GetNotePhoneViaGenSQLwFilter Get Request Failure",
                    ex = exception,
                    username = userViewModel.user.webUserID
                });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
            }
            // Returns the response with success true, the list as model, and the paging object in
            // use.
            return response;
        }


    }
}
