/*
 * Handles an authenticated request for the deltas of one domain between two dates, and returns
 * them in a JSResponse envelope. The POST route only forwards to the GET action, so both share one
 * flow. First InitializeDomain fills the user model and checks access; then the delta service is
 * queried; then the result is stored on the response. An initialization failure, a null result or
 * any exception all end in an HTTP 500 whose HttpError carries the response under the key
 * "message". The response has success set to false in that case, and its paging cleared.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Delta.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.Setting.Service;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Requests without an authenticated user are rejected before either action runs. The "~/"
    /// routes below start from the site root, so they repeat this prefix instead of extending it.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/deltas/v{version:regex(1|2)}")]
    public class DeltaController : ApiController
    {
        /// <summary>
        /// Web API builds a new controller for each request, so each request gets its own service
        /// and domain-manager instances from these initializers.
        /// </summary>
        public IManageDeltas manageDeltaViewModels = new ManageDeltas();
        public LorraTia.Domain.User.Service.ManageDomain manageDomain = new LorraTia.Domain.User.Service.ManageDomain();
        private Logger log = Logger.Instance;

        /// <summary>
        /// Lets a client send Paging in a request body, which a GET normally lacks. It then runs
        /// exactly the GET logic.
        /// </summary>
        [Route("~/api/deltas/v{version:regex(1|2)}/{domain}/{beginDate}/{endDate}/PAGING")]
        [HttpPost]
        public JSResponse<object> PostDeltasByDomain([FromBody] Paging paging, string domain, string beginDate, string endDate)
        {
            return GetDeltasByDomain(paging, domain, beginDate, endDate);
        }

        /// <summary>
        /// The regex constraint allows only version 1 or 2, and the action has no parameter that
        /// receives the version. beginDate and endDate are passed to the service as raw strings and
        /// are not parsed here.
        /// </summary>
        [Route("~/api/deltas/v{version:regex(1|2)}/{domain}/{beginDate}/{endDate}")]
        [HttpGet]
        public JSResponse<Object> GetDeltasByDomain([FromBody] Paging paging, string domain, string beginDate, string endDate)
        {
            // This object holds the outcome on every path: it is returned on success and embedded
            // in the HttpError on failure.
            JSResponse<Object> response = new JSResponse<Object>();
            LorraTia.Domain.User.Model.UserViewModel userViewModel = new LorraTia.Domain.User.Model.UserViewModel();

            // The log level comes from a freshly constructed view model, so this start message
            // uses that model's default level.
            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = userViewModel.logLevel,
                message = "DeltaController Get Request Start"
            });

            try
            {
                var claimsPrincipal = User as System.Security.Claims.ClaimsPrincipal;

                // Fills userViewModel by ref from the caller's claims and the request. It checks
                // View rights in the Delta domain, and App.M.ClientId is the only client id listed
                // here. The response is also passed in, so initialization can write to it before
                // any data is read.
                if (!manageDomain.InitializeDomain(
                    ref userViewModel,
                    claimsPrincipal,
                    Request,
                    AuthDomain.Delta,
                    AuthLevel.View,
                    new List<string>() { App.M.ClientId},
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
                    // This throw is inside the try, so the catch below also receives it. It
                    // appends an "apiError" entry and throws a new 500.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = userViewModel.logLevel,
                    message = "Call to DeltaViewModelByName Start",
                    username = userViewModel.user.webUserID
                });

                // The response is handed to the service as well, so the service can add to it
                // alongside the returned data.
                var data = manageDeltaViewModels.GetDeltas(userViewModel, domain,  beginDate, endDate, paging, response);
                 
                response.success = true;
                response.model = data;

                // model and success are set before this check, so a null result first looks
                // successful and is then reversed here.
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
                    message = "DeltaController Get Request Success",
                    username = userViewModel.user.webUserID
                });
            }
            catch (Exception exception)
            {
                response.success = false;
                // Three strings are recorded: a fixed text, the exception message, and the inner
                // exception's message or an empty string when there is none.
                response.error.Add("apiError", new List<string> { "Failed to Retrieve Data", exception.Message, exception.InnerException != null ? exception.InnerException.Message : "" });

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = userViewModel.logLevel,
                    message = "DeltaController Get Request Failure",
                    ex = exception,
                    username = userViewModel.user.webUserID
                });

                response.paging = null;
                // Replaces the caught exception with a fresh 500. The original exception reaches
                // only the log call above.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));

            }
            return response;
        }

    }
}
