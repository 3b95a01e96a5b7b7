/*
 * Serves time-ticket rows for the client portal as lists of string-keyed dictionaries, through a
 * GET route and a POST "/paging" route that both run the same handler. The handler builds a
 * JSResponse and has ManageDomain authorize the caller for view access to the time-ticket domain
 * and fill in a user view model. It then asks the view-model manager for rows using the posted
 * paging. When authorization fails, the query throws, or no rows come back, it sets success to
 * false, records a keyed error list, clears paging and throws a 500 whose body carries the
 * response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using System.Web.Http.Cors;
using LorraTia.Common;
using LorraTia.Common.Models;
using static LorraTia.Common.Models.App;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.TimeTicket.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Callers must be authenticated. The version segment only matches 1 or 2, and neither action
    /// reads its value.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/timetickets/filteredsql/v{version:regex(1|2)}")]
    public class TimeTicketClientPortalController : ApiController
    {
        /// <summary>
        /// Both fields are built by field initializers on every controller instance, so each
        /// request gets its own manager objects.
        /// </summary>
        public IManageTimeTicketClientPortalViewModel manageTimeTicketClientPortalViewModel = new ManageTimeTicketClientPortalViewModel();
        public ManageDomain manageDomain = new ManageDomain();
        private Logger log;
        public TimeTicketClientPortalController()
        {
            log = Logger.Instance;
        }
        [Route("~/api/timetickets/filteredsql/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostTimeTicketViaGenSQLwFilter([FromBody] Paging paging)
        {
            // Lets clients send the paging body with POST; the response is whatever the shared
            // handler returns or throws.
            return GetTimeTicketViaGenSQLwFilter(paging);
        }

        [Route("~/api/timetickets/filteredsql/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<string, string>>> GetTimeTicketViaGenSQLwFilter([FromBody] Paging paging)
        {
            JSResponse<List<Dictionary<string, string>>> response = new JSResponse<List<Dictionary<string, string>>>();
            // Starts with an empty paging object so a successful reply still carries one when the
            // request sent no paging.
            response.paging = new Common.Models.Paging();
            
            // Created before the try so that logging and the catch block can read its logLevel and
            // user. InitializeDomain fills it in by ref.
            UserViewModel userVM = new UserViewModel();
            
            log.Log(new LogValue { logLevelOfMsg = LogLevel.debug, logLevelOfLogger = userVM.logLevel, message = "TimeTicketClientPortalController Get Request Start" });

            try
            {
                var claimsPrincipal = User as ClaimsPrincipal;
                // A false result means the caller failed domain, level or client checks. The
                // response is passed in so InitializeDomain can write into it.
                if (!manageDomain.InitializeDomain(ref userVM, claimsPrincipal, this.Request, AuthDomain.TimeTicket, AuthLevel.View, new List<string> { CP.ClientId, M.ClientId, CSTS.ClientId }, new StatModel { type = "Q", optionId = "W_TIMETICKET" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.debug, logLevelOfLogger = userVM.logLevel, message = "Controller failed to Initialize.", username = userVM.user.webUserID });
                    response.paging = null;
                    // This throw happens inside the try, so the catch below also receives it. The
                    // catch adds an "apiError" entry and throws a new 500.
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.debug, logLevelOfLogger = userVM.logLevel, message = "Call to TimeTicketClientPortalController Start", username = userVM.user.webUserID });
                var queryResult = manageTimeTicketClientPortalViewModel.GetTimeTicketClientPortalViewModel(userVM, paging).AsEnumerable();
                if (paging != null)
                    response.paging = paging;
                response.success = true;
                // The cast only succeeds if the manager's result is a List at run time. Any other
                // sequence raises InvalidCastException, which ends up in the catch.
                response.model = (List<Dictionary<string, string>>)queryResult;

                // An empty result is reported as a 500 with an "Info" error rather than as an
                // empty success.
                if (queryResult.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.debug, logLevelOfLogger = userVM.logLevel, message = "Query Did Not Return Any Results", username = userVM.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }
                else if (queryResult == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.debug, logLevelOfLogger = userVM.logLevel, message = "Execution Returned A Null", username = userVM.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }
                
                log.Log(new LogValue { logLevelOfMsg = LogLevel.debug, logLevelOfLogger = userVM.logLevel, message = "TimeTicketClientPortalController Get Request Success", username = userVM.user.webUserID });
            }
            catch (Exception ex)
            {
                // For example, an exception "X" with inner "Y" yields the list ["Failed to
                // Retrieve Data", "X", "Y"] under the "apiError" key.
                response.success = false;
                var errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                if(ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);
                response.error.Add("apiError", errors);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.error, logLevelOfLogger = userVM.logLevel, message = "TimeTicketClientPortalController Get Request Failure", ex = ex, username = userVM.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
            }
            // Reached only when initialization succeeded and at least one row was returned.
            return response;
        }
    }
}
