/*
 * Serves time ticket codes through Web API. Get returns every code the caller may see as view
 * models, and GetByCode returns one code model by uid. Both actions follow the same sequence: log
 * the start, call manageDomain.InitializeDomain to fill the caller's UserViewModel and check View
 * rights on the TimeTicketCode domain, run the query, then reject empty or null results. Every
 * failure ends as an HTTP 500 whose body wraps the JSResponse, with success false, its error
 * entries and paging cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using LorraTia.Common;
using LorraTia.Common.Models;
using static LorraTia.Common.Models.App;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.TimeTicketCode.Model;
using LorraTia.Domain.TimeTicketCode.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// [Authorize] turns away unauthenticated callers before either action runs. The prefix admits
    /// only v1 or v2 in the URL, for example api/timeticketcode/v2.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/timeticketcode/v{version:regex(1|2)}")]
    public class TimeTicketCodeController : ApiController
    {
        /// <summary>
        /// These fields are filled at construction. With the parameterless constructor, Web API's
        /// default activator builds a new controller, and with it new instances of these, for each
        /// request.
        /// </summary>
        public IManageTimeTicketCodeViewModels manageTimeTicketCodeViewModels = new ManageTimeTicketCodeViewModels();
        public ManageDomain manageDomain = new ManageDomain();

        /// <summary>
        /// Each log call passes both the message's level and the caller's logLevel, so filtering is
        /// decided per call rather than by the logger alone.
        /// </summary>
        private Logger log = Logger.Instance;

        public TimeTicketCodeController()
        {
        }

        /// <summary>
        /// Gets a list of time ticket code ViewModels for the current user based on what they are allowed to see
        /// </summary>
        /// <returns></returns>
        [Route("")]
        public JSResponse<IQueryable<TimeTicketCodeViewModel>> Get()
        {
            var response = new JSResponse<IQueryable<TimeTicketCodeViewModel>>();
            var userViewModel = new UserViewModel(); // declared here so loglevel of logger could be shared across try catch blocks, cannot declare in try

            // This runs before InitializeDomain can replace userViewModel through its ref
            // parameter, so it uses the level of a freshly constructed UserViewModel and carries
            // no username.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketCodeController Get Request Start" });

            try
            {
                var user = User as ClaimsPrincipal;
                
                // A false return means the caller could not be set up or lacks View rights for
                // this domain. The response object is passed in as well, so the call has access to
                // it.
                if (!manageDomain.InitializeDomain(ref userViewModel, user, Request, AuthDomain.TimeTicketCode, AuthLevel.View, new List<string>() { App.CP.ClientId }, new StatModel() { type = "Q", optionId = "W_TTCODE" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userViewModel.logLevel, message = "Controller failed to Initialize.", username = userViewModel.user.webUserID });

                    response.paging = null;
                    // This is thrown inside the try, so the catch below also catches it. The catch
                    // adds an apiError entry with this exception's message and throws a new 500,
                    // so the client sees both initializationError and apiError.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userViewModel.logLevel, message = "Call to TimeTicketCode Start", username = userViewModel.user.webUserID });

                // AsQueryable wraps the returned collection, and the Count call below enumerates
                // it.
                var retVal = Queryable.AsQueryable(manageTimeTicketCodeViewModels.GetTimeTicketCodeViewModel(userViewModel));

                response.success = true;
                response.model = retVal;

                // An empty result is reported as a failure with an Info entry and status 500, not
                // as a successful empty list.
                if (retVal.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });

                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userViewModel.logLevel, message = "Query Did Not Return Any Results", username = userViewModel.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));

                }

                if (retVal == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string>() { "Execution Returned A Null" });

                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userViewModel.logLevel, message = "Execution Returned A Null", username = userViewModel.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));

                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketCodeController Get Request Success", username = userViewModel.user.webUserID });
            }
            catch (Exception  e)
            {
                // The error list is built in three steps: a fixed text, then the exception
                // message, then the inner message if there is one. For example, a failure that
                // wraps another exception yields three entries under apiError.
                response.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(e.Message);
                if (e.InnerException != null) errors.Add(e.InnerException.Message);
                response.error.Add("apiError", errors);

                // This is the only log call made at Error level, and it attaches the exception
                // itself.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketCodeController Get Request Failure", ex = e, username = userViewModel.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
            }

            // This is reached only when no exception was thrown, with success true and model
            // holding the queryable.
            return response;
        }

        /// <summary>
        /// Gets a TimeTicketCodeModel for a specific timeTicketCode uid
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        [Route("~/api/timeticketcode/v{version:regex(1|2)}/{uid}")]
        public JSResponse<TimeTicketCodeModel> GetByCode(string uid)
        {
            // The ~ route bypasses the class prefix but spells it out again, so the URL is
            // api/timeticketcode/v1/{uid} or v2/{uid}. The uid arrives as a raw string and is
            // passed to GetTimeTicketCodeByUid unchanged.
            var response = new JSResponse<TimeTicketCodeModel>();
            var userViewModel = new UserViewModel(); // declared here so logLevel of logger could be shared across try catch blocks, cannot declare in try

            log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketCodeController Get Request Start" });

            try
            {
                var user = User as ClaimsPrincipal;

                // This uses the same domain, rights level, client list and stat values as Get, so
                // both endpoints share one authorization rule.
                if (!manageDomain.InitializeDomain(ref userViewModel, user, Request, AuthDomain.TimeTicketCode, AuthLevel.View, new List<string>() { App.CP.ClientId }, new StatModel() { type = "Q", optionId = "W_TTCODE" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userViewModel.logLevel, message = "Controller failed to Initialize.", username = userViewModel.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userViewModel.logLevel, message = "Call to TimeTicketCode Start", username = userViewModel.user.webUserID });

                // A new ManageTimeTicketCodes is created on each call, unlike the view-model
                // manager, which is held in a field.
                IManageTimeTicketCodes manageTimeTicketCodes = new ManageTimeTicketCodes();
                var timeTicketCode = manageTimeTicketCodes.GetTimeTicketCodeByUid(userViewModel, uid);
                response.success = true;
                response.model = timeTicketCode;

                // When no code comes back for the uid, the client receives status 500 with
                // nullError rather than a not-found status.
                if (timeTicketCode == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string>() { "Execution Returned A Null" });

                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userViewModel.logLevel, message = "Execution Returned A Null", username = userViewModel.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));

                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketCodeController Get Request Success", username = userViewModel.user.webUserID });
            }
            catch (Exception  e)
            {
                // The error shaping here matches Get's catch, so both endpoints return failures in
                // the same JSResponse layout.
                response.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(e.Message);
                if (e.InnerException != null) errors.Add(e.InnerException.Message);
                response.error.Add("apiError", errors);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketCodeController Get Request Failure", ex = e, username = userViewModel.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", response } }));
            }

            // On success the model holds the single code and paging is left as JSResponse
            // initialized it.
            return response;
        }
    }
}
