/*
 * Serves contact data over Web API to authorized callers, as a paged list read by GET or POST and
 * as a single record read by uid. Each action creates a fresh JSResponse and UserViewModel. It
 * calls ManageDomain.InitializeDomain to fill the user and check view access for the contact
 * domain against a list of allowed client ids. It then asks the contact view model for data and
 * copies the result into the response. Every failure marks the response unsuccessful, adds an
 * error entry, nulls paging and throws an HttpResponseException with status 500 and the response
 * as the body.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Only authenticated requests reach these actions. The version segment matches only 1 or 2,
    /// and no action reads its value.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/contacts/filteredsql/v{version:regex(1|2)}")]
    public class ContactClientPortalController : ApiController
    {
        /// <summary>
        /// Both fields are public and typed so that another implementation can be assigned before
        /// an action runs; each controller instance gets its own copies.
        /// </summary>
        public IManageContactClientPortalViewModel manageContactClientPortalViewModel = new ManageContactClientPortalViewModel();
        public ManageDomain manageDomain = new ManageDomain();
        private Logger log = Logger.Instance;

        // POST : api/contacts/filteredsql/v{version}/paging
        [Route("~/api/contacts/filteredsql/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostContactViaGenSQLwFilter([FromBody]Paging paging)
        {
            // The POST route hands its paging body straight to the GET action, so both routes
            // share initialization, checks, logging and error handling.
            return GetContactViaGenSQLwFilter(paging);
        }

        // GET api/contacts/filteredsql/{version}
        [Route("~/api/contacts/filteredsql/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<string, string>>> GetContactViaGenSQLwFilter([FromBody]Paging paging)
        {
            var jsResponse = new JSResponse<List<Dictionary<string, string>>>();
            // Paging starts as an empty object and is replaced below only when the caller sent
            // one.
            jsResponse.paging = new Paging();
            // InitializeDomain fills u through ref. Until then u has only its default log level,
            // which is the level the start message is logged with.
            var u = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = u.logLevel, message = "ContactClientPortalController Get Request Start" });

            try
            {
                var principal = User as System.Security.Claims.ClaimsPrincipal;
                // InitializeDomain receives the claims principal, the request, the contact domain
                // at view level, the four client ids allowed on this action, a stat record of type
                // Q with option W_CONTACT, and the response. A false return is handled as an
                // initialization failure.
                if (!manageDomain.InitializeDomain(ref u
                                                        ,principal
                                                        ,Request
                                                        ,AuthDomain.Contact
                                                        ,AuthLevel.View 
                                                        ,new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId, App.JALNOBEX.ClientId }
                                                        ,new StatModel { type = "Q", optionId = "W_CONTACT" }
                                                        , jsResponse
                                                        )
                   )
                {
                    // Bad State 
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = u.logLevel, message = "Controller failed to Initialize.", username = u.user.webUserID });
                    jsResponse.paging = null;
                    // Every failure uses status 500, including a failed initialization. The body
                    // holds the whole response object, with paging nulled, under the key message.
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }
                // Start Call
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = u.logLevel, message = "Call to ContactClientPortalController Start", username = u.user.webUserID });
                // The view model receives the caller's paging object and the response as well as
                // the user. AsEnumerable returns the same object, which lets the cast below
                // recover the list.
                var result = manageContactClientPortalViewModel.GetContactClientPortalViewModelwMultiTablePaging(u, paging, jsResponse).AsEnumerable();
                // A supplied paging object replaces the empty default, so the response returns the
                // paging object the view model was given.
                if (paging != null) jsResponse.paging = paging;
                jsResponse.success = true;
                jsResponse.model = (List<Dictionary<string, string>>)result;

                // Check for No Result
                if (result.Count() == 0)
                {
                    // An empty result set is reported as a failure with an Info entry and two hint
                    // strings, not as a successful empty list.
                    jsResponse.success = false;
                    jsResponse.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = u.logLevel, message = "Query Did Not Return Any Results", username = u.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }
                else if (result == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = u.logLevel, message = "Execution Returned A Null", username = u.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = u.logLevel, message = "ContactClientPortalController Get Request Success", username = u.user.webUserID });
            }
            catch (System.Exception ex)
            {
                // This catch also receives the HttpResponseExceptions thrown in the try block.
                // Those failures reach the client as a new 500 response whose errors gain an
                // apiError list: the fixed text, the exception message and, when present, the
                // inner exception message.
                jsResponse.success = false;
                var msgs = new List<string>();
                msgs.Add("Failed to Retrieve Data");
                msgs.Add(ex.Message);
                if (ex.InnerException != null) msgs.Add(ex.InnerException.Message);
                jsResponse.error.Add("apiError", msgs);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = u.logLevel, message = "ContactClientPortalController Get Request Failure", ex = ex, username = u.user.webUserID });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
            }
            // Reached only after a non-empty result was copied into model with success set to
            // true.
            return jsResponse;
        }


        // GET api/contacts/filteredsql/{version}/{uid}
        [Route("~/api/contacts/filteredsql/v{version:regex(1|2)}/{uid}")]
        public JSResponse<Dictionary<string, string>> GetContactByUid([FromBody]Paging paging, string uid)
        {
            // On this route the paging body is used only to echo it back in the response; the
            // lookup itself uses only uid.
            var jsResponse = new JSResponse<Dictionary<string, string>>();
            jsResponse.paging = new Paging();
            var u = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = u.logLevel, message = "ContactClientPortalController Get Request Start" });

            try
            {
                var principal = User as System.Security.Claims.ClaimsPrincipal;
                // Same initialization as the list action, but the allowed client id list has three
                // entries and leaves out the fourth app accepted on the list route.
                if (!manageDomain.InitializeDomain(ref u
                                                        , principal
                                                        , Request
                                                        , AuthDomain.Contact
                                                        , AuthLevel.View
                                                        , new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId}
                                                        , new StatModel { type = "Q", optionId = "W_CONTACT" }
                                                        , jsResponse
                                                        )
                   )
                {
                    // Bad State 
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = u.logLevel, message = "Controller failed to Initialize.", username = u.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }
                // Start Call
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = u.logLevel, message = "Call to ContactClientPortalController Start", username = u.user.webUserID });
                // The record for one uid comes back as a dictionary of field names to string
                // values.
                var result = manageContactClientPortalViewModel.GetContactClientPortalViewModelByUid(u, uid).AsEnumerable();
                if (paging != null) jsResponse.paging = paging;
                jsResponse.success = true;
                // AsEnumerable keeps the dictionary instance, so the cast returns the record the
                // view model built.
                jsResponse.model = (Dictionary<string, string>)result;
                
                // Check for No Result
                if (result == null)
                {
                    // Here the null check comes before the empty check. An empty dictionary,
                    // meaning no fields for this uid, becomes the Info failure below.
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = u.logLevel, message = "Execution Returned A Null", username = u.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }
                else if (result.Count() == 0)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = u.logLevel, message = "Query Did Not Return Any Results", username = u.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = u.logLevel, message = "ContactClientPortalController Get Request Success", username = u.user.webUserID });
            }
            catch (System.Exception ex)
            {
                jsResponse.success = false;
                var msgs = new List<string>();
                msgs.Add("Failed to Retrieve Data");
                msgs.Add(ex.Message);
                if (ex.InnerException != null) msgs.Add(ex.InnerException.Message);
                jsResponse.error.Add("apiError", msgs);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = u.logLevel, message = "ContactClientPortalController Get Request Failure", ex = ex, username = u.user.webUserID });
                jsResponse.paging = null;
                // As in the list action, the 500 responses thrown in the try block are caught here
                // and rebuilt with an added apiError list.
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
            }
            return jsResponse;
        }
    }
}
