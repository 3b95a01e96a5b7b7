/*
 * Serves the mobile time-ticket list over two routes: a POST on /paging and a call on the base
 * route. Both end in one method that checks access, runs a paged multi-table query and wraps the
 * rows as string dictionaries in a JSResponse. Access is settled first by
 * ManageDomain.InitializeDomain, which fills the UserViewModel by reference, and the query then
 * runs with that filled user. Each failure, an empty result included, goes back as an HTTP 500
 * whose body holds the JSResponse with success false and its error entries.
 */
using LorraTia.Common;
using System;
using System.Web.Http;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Domain.Setting.Service;
using LorraTia.Common.Models;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.Stat.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.TimeTicketType.Model;
using LorraTia.Domain.TimeTicket.Service;
using LorraTia.Domain.TimeTicketType.Service;

namespace LorraTia.RestfulAPI.Controllers
{
    [Authorize]
    [RoutePrefix("api/timetickets/mobile/v{version:regex(1|2)}")]
    public class TimeTicketMobileController : ApiController
    {
        /// <summary>
        /// Web API creates a controller per request, so these field initializers run for every call
        /// and no state is shared between requests.
        /// </summary>
        public IManageTimeTicketMobileViewModel manageTimeTicketMobileViewModel = new ManageTimeTicketMobileViewModel();
        public ManageDomain manageDomain = new ManageDomain();
        Logger log = Logger.Instance;

        public TimeTicketMobileController()
        {
        }

        /// <summary>
        /// The leading ~ makes the template ignore the RoutePrefix, so the full path is spelled out
        /// here. The paging body is handed unchanged to the base-route action, so both routes share
        /// its checks and error handling.
        /// </summary>
        [Route("~/api/timetickets/mobile/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostTimeTicketViaGenSQLwFilter([FromBody]Paging paging)
        {
            return GetTimeTicketViaGenSQLwFilter(paging);
        }

        /// <summary>
        /// With no verb attribute, Web API takes the verb from the Get name prefix, while the
        /// Paging is still read from the request body.
        /// </summary>
        [Route("~/api/timetickets/mobile/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<string, string>>> GetTimeTicketViaGenSQLwFilter([FromBody]Paging paging)
        {
            JSResponse<List<Dictionary<string, string>>> response = new JSResponse<List<Dictionary<string, string>>>();
            // Starts with an empty Paging so that a successful response carries a paging object
            // even when the caller sent none.
            response.paging = new Paging();
            UserViewModel userVM = new UserViewModel();
            // Logged before initialization, so it uses the log level of a fresh UserViewModel, not
            // the caller's.
            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.L4,
                logLevelOfLogger = userVM.logLevel,
                message = "TimeTicketClientPortalController Get Request Start"
            });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // InitializeDomain takes the user model by ref and fills it. It is also given the
                // time-ticket domain, the View level, the three client IDs accepted here, a
                // StatModel tagged for this query and the response. A false return ends the
                // request with a 500.
                if (!manageDomain.InitializeDomain(ref userVM, principal, Request, AuthDomain.TimeTicket,
                    AuthLevel.View,
                    new List<string>() { App.M.ClientId, App.CSTS.ClientId, App.CP.ClientId },
                    new StatModel { type = "Q", optionId = "W_TIMETICKET" },
                    response))
                {
                    response.success = false;
                    response.error.Add(ErrorLevel.initializationError.ToString(), new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.L4,
                        logLevelOfLogger = userVM.logLevel,
                        message = "Controller failed to Initialize.",
                        username = userVM.user.webUserID
                    });
                    // Paging is cleared before each throw so that the error body carries no paging
                    // object.
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                                                 new HttpError
                                                 {
                                                     { "message", response }
                                                 }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.L4,
                    logLevelOfLogger = userVM.logLevel,
                    message = "Call to TimeTicketMobileController Start",
                    username = userVM.user.webUserID
                });

                // AsEnumerable hands back the same reference, so the cast to List below succeeds
                // only when the service returns a List. Any other runtime type throws
                // InvalidCastException into the catch block.
                IEnumerable<Dictionary<string, string>> timeTicketViewModel = manageTimeTicketMobileViewModel.GetTimeTicketMobileViewModelwMultiTablePaging(userVM, paging).AsEnumerable();
                // Echoes the caller's paging object, as it stands after the query call, in place
                // of the empty one.
                if (paging != null) response.paging = paging;
                response.success = true;
                response.model = (List<Dictionary<string, string>>)timeTicketViewModel;
                // Zero rows count as failure: the client gets a 500 with an Info entry instead of
                // an empty model.
                if (timeTicketViewModel.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.L4,
                        logLevelOfLogger = userVM.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = userVM.user.webUserID
                    });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                                                 new HttpError
                                                 {
                                                     { "message", response }
                                                 }));
                }
                if (timeTicketViewModel == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.L4,
                        logLevelOfLogger = userVM.logLevel,
                        message = "Execution Returned A Null",
                        username = userVM.user.webUserID
                    });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                                                 new HttpError
                                                 {
                                                     { "message", response }
                                                 }));
                }
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.L4,
                    logLevelOfLogger = userVM.logLevel,
                    message = "TimeTicketClientPortalController Get Request Success",
                    username = userVM.user.webUserID
                });
            }
            catch (Exception exception)
            {
                // Every exception from the try lands here, including the HttpResponseExceptions
                // thrown above. Those responses therefore also gain an apiError entry with the
                // exception message and are logged at L7 before a new 500 is thrown.
                response.success = false;
                List<string> err = new List<string>();
                err.Add("Failed to Retrieve Data");
                err.Add(exception.Message);
                // The inner message is added only when one exists, so the list holds three entries
                // with an inner exception and two without.
                if (exception.InnerException != null) err.Add(exception.InnerException.Message);
                response.error.Add(ErrorLevel.apiError.ToString(), err);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.L7,
                    logLevelOfLogger = userVM.logLevel,
                    message = "TimeTicketMobileController Get Request Failure",
                    ex = exception,
                    username = userVM.user.webUserID
                });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                                             new HttpError
                                             {
                                                 { "message", response }
                                             }));
            }
            // Only the success path reaches this return; every other path ends in a throw.
            return response;
        }
    }
}
