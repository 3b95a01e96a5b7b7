/*
 * Serves time-ticket types through two read actions: one lists the types for the caller and one
 * fetches a single type by its uid. Each action first calls ManageDomain.InitializeDomain, which
 * fills a UserViewModel by reference and decides whether the request may go on. The service calls
 * then receive that filled model. Results go back in a JSResponse, and every failure path ends in
 * an HTTP 500 carrying the same JSResponse with success false: failed initialization, a missing
 * result or any exception.
 */
using LorraTia.Common;
using System;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using LorraTia.Common.Models;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.TimeTicketType.Model;
using LorraTia.Domain.TimeTicket.Service;
using LorraTia.Domain.TimeTicketType.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.Stat.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Domain.Setting.Service;

namespace LorraTia.RestfulAPI.Controllers
{
    [Authorize]
    [RoutePrefix("api/timetickettype/v{version:regex(1|2)}")]
    public class TimeTicketTypeController : ApiController
    {

        /// <summary>
        /// Used by the list action only; the by-uid action builds its own local instance instead.
        /// </summary>
        public IManageTimeTicketTypes manageTimeTicketTypes = new ManageTimeTicketTypes();
        public ManageDomain manageDomain = new ManageDomain();
        Logger log = Logger.Instance;

        public TimeTicketTypeController()
        {
        }

        /// <summary>
        /// An empty template maps this action to the prefix itself, and with no verb attribute the
        /// Get name makes it answer GET.
        /// </summary>
        [Route("")]
        public JSResponse<IQueryable<TimeTicketTypeModel>> Get()
        {
            JSResponse<IQueryable<TimeTicketTypeModel>> response = new JSResponse<IQueryable<TimeTicketTypeModel>>();
            // Starts empty and is filled by InitializeDomain, so the start log just below runs at
            // the default log level.
            UserViewModel userVM = new UserViewModel();
            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.L4,
                logLevelOfLogger = userVM.logLevel,
                message = "TimeTicketTypeController Get Request Start"
            });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // The client IDs and View level match the mobile time-ticket controller, but the
                // auth domain here is TimeTicketType and the StatModel carries its own optionId.
                if (!manageDomain.InitializeDomain(ref userVM, principal, Request, AuthDomain.TimeTicketType,
                    AuthLevel.View,
                    new List<string>() { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel { type = "Q", optionId = "W_TTTYPE" },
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
                    // Cleared before throwing so that the error body has no paging object, as on
                    // every failure path in this class.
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
                    message = "Call to TimeTicketType Start",
                    username = userVM.user.webUserID
                });
                // AsQueryable wraps the service result as IQueryable unless it already is one.
                // Count below enumerates it once, and writing the model on success enumerates it
                // again.
                IQueryable<TimeTicketTypeModel> timeTicketTypes = manageTimeTicketTypes.GetTimeTicketTypes(userVM).AsQueryable();
                response.success = true;
                response.model = timeTicketTypes;
                // Zero types count as failure: the caller gets a 500 with an Info entry, not an
                // empty list.
                if (timeTicketTypes.Count() == 0)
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
                if (timeTicketTypes == null)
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
                    message = "TimeTicketTypeController Get Request Success",
                    username = userVM.user.webUserID
                });
            }
            catch (Exception exception)
            {
                // Receives exceptions from the whole try, including the HttpResponseExceptions
                // raised above, so those responses gain an apiError entry as well and are logged
                // at L7.
                response.success = false;
                List<string> err = new List<string>();
                err.Add("Failed to Retrieve Data");
                err.Add(exception.Message);
                // With an inner exception the error list holds three messages, otherwise two.
                if (exception.InnerException != null) err.Add(exception.InnerException.Message);
                response.error.Add(ErrorLevel.apiError.ToString(), err);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.L7,
                    logLevelOfLogger = userVM.logLevel,
                    message = "TimeTicketTypeController Get Request Failure",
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
            // Only the success path reaches this return, with success true and the queryable as
            // model.
            return response;
        }

        /// <summary>
        /// The ~ template repeats the prefix in full and adds a uid segment, so
        /// api/timetickettype/v1/abc binds uid to "abc". Because uid is a string, any segment value
        /// binds and no format check runs before the service call.
        /// </summary>
        [Route("~/api/timetickettype/v{version:regex(1|2)}/{uid}")]
        [HttpGet]
        public JSResponse<TimeTicketTypeModel> GetTimeTicketTypeById(string uid)
        {
            JSResponse<TimeTicketTypeModel> response = new JSResponse<TimeTicketTypeModel>();
            UserViewModel userVM = new UserViewModel();
            // This local instance hides the manageTimeTicketTypes field within this method, so
            // assigning a different service to the field does not affect this action.
            IManageTimeTicketTypes manageTimeTicketTypes = new ManageTimeTicketTypes();
            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.L4,
                logLevelOfLogger = userVM.logLevel,
                message = "TimeTicketTypeController Get Request Start"
            });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain(ref userVM, principal, Request, AuthDomain.TimeTicketType,
                    AuthLevel.View,
                    new List<string>() { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel { type = "Q", optionId = "W_TTCATEGORY" },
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
                    message = "Call to get one TimeTicketType Start",
                    username = userVM.user.webUserID
                });
                // Passes the initialized user and the raw uid to the service. There is no
                // empty-result check here, only the null check below.
                TimeTicketTypeModel timeTicketType = manageTimeTicketTypes.GetTimeTicketTypeByUid(userVM,uid);
                response.success = true;
                response.model = timeTicketType;
                // A null model ends in a 500 with a nullError entry rather than a not-found
                // status.
                if (timeTicketType == null)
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
                    message = "TimeTicketTypeController Get Request Success",
                    username = userVM.user.webUserID
                });
            }
            catch (Exception exception)
            {
                // Also catches the HttpResponseException thrown for a null result. That path is
                // therefore logged at L7 and rethrown as a new 500 whose body holds both nullError
                // and apiError entries.
                response.success = false;
                List<string> err = new List<string>();
                err.Add("Failed to Retrieve Data");
                err.Add(exception.Message);
                if (exception.InnerException != null) err.Add(exception.InnerException.Message);
                response.error.Add(ErrorLevel.apiError.ToString(), err);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.L7,
                    logLevelOfLogger = userVM.logLevel,
                    message = "TimeTicketTypeController Get Request Failure",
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
            // Reached only when the service gave a non-null model, which is returned with success
            // true.
            return response;
        }
    }
}
