/*
 * Exposes time tickets over HTTP: listing them, fetching one or a default, creating, fully or
 * partly updating and deleting them, billed and unbilled queries, and a business-rule processing
 * pass. Each action follows the same pipeline: build a JSResponse, call
 * manageDomain.InitializeDomain with the caller's claims, a required AuthLevel, a list of allowed
 * client ids and a StatModel, then make one manager call and wrap its result. InitializeDomain
 * must run first because it fills the UserViewModel that each manager call and later log line
 * reads. Failures are thrown as HttpResponseException with the JSResponse as the error body, with
 * status 500 except in the processing action's general catch, which uses 400.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.MatterBillingActivity.Service;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.TimeTicket.Service;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using Newtonsoft.Json;
using System.Web.Http.Cors;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// [Authorize] rejects unauthenticated callers before any action runs, so each action can
    /// assume an authenticated User. The prefix only matches version 1 or 2, and no action reads
    /// the version value. Routes that start with "~/" ignore this prefix and give the full path
    /// themselves.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/timetickets/v{version:regex(1|2)}")]
    public class TimeTicketController : ApiController
    {
        /// <summary>
        /// These managers are public instance fields created inline. Web API builds a new
        /// controller for each request by default, so each request gets its own instances. The
        /// view-model manager serves the list, single fetch and processing actions.
        /// </summary>
        public IManageTimeTicketViewModels manageTimeTicketViewModels = new ManageTimeTicketViewModels();
        /// <summary>
        /// Used only by the billed and unbilled queries, which return rows as string-to-string
        /// dictionaries rather than typed models.
        /// </summary>
        public IManageMatterBillingActivity manageMatterBillingActivity = new ManageMatterBillingActivity();
        /// <summary>
        /// InitializeDomain on this object is the gate at the top of every action; its false return
        /// is turned into an initializationError response.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Logger taken from Logger.Instance. Each call passes both the message level and the
        /// user's logger level, so filtering depends on the UserViewModel at the moment of the
        /// call.
        /// </summary>
        Logger log = Logger.Instance;

        /// <summary>
        /// Parameterless so Web API's default activator can construct the controller, since all
        /// dependencies are built in the field initializers above.
        /// </summary>
        public TimeTicketController()
        { }

        /// <summary>
        /// Lists time ticket view models for the current user under the bare prefix route, e.g. GET
        /// api/timetickets/v2. It accepts the CP, M and CSTS client ids at View level. An empty
        /// result is reported as a 500 error, not as an empty 200 list.
        /// </summary>
        [Route("")]
        public JSResponse<IQueryable<TimeTicketViewModel>> Get()
        {
            // Created before the try so the success path, the explicit failure branches and the
            // general catch all fill and return the same object.
            JSResponse<IQueryable<TimeTicketViewModel>> response = new JSResponse<IQueryable<TimeTicketViewModel>>();
            // Stays empty until InitializeDomain fills it by ref. The start log line below runs
            // before that, so it uses this new object's logLevel and carries no username.
            UserViewModel userViewModel = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketController Get Request Start" });
            try
            {
                // Gives null if the principal is not a ClaimsPrincipal; that value is still passed
                // to InitializeDomain, which decides what a null principal means.
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Gets the response too, so it can write its own errors into it before returning
                // false. The order matters: the manager call below needs the userViewModel this
                // call fills.
                if (!manageDomain.InitializeDomain(
                            uvm: ref userViewModel,
                            claimsPrincipal: principal,
                            httpRequestMessage: this.Request,
                            authDomain: AuthDomain.TimeTicket,
                            authLevel: AuthLevel.View,
                            authApp: new System.Collections.Generic.List<string>() { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId},
                            statmodel: new StatModel { type = "Q", optionId = "W_TIMETICKET" },
                            jsr: response
                    )
                   )
                {
                    // Marks failure, adds the initializationError entry and clears paging so the
                    // error body carries no paging block, then wraps the whole JSResponse under
                    // the "message" key of an HttpError sent with status 500.
                    response.success = false;
                    response.error.Add("initializationError", new System.Collections.Generic.List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Controller failed to Initialize.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    // Thrown inside the try, so it first reaches the catch (HttpResponseException)
                    // below, which rethrows it unchanged.
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Call to TimeTicket Start", username = userViewModel.user.webUserID });
                // AsQueryable wraps whatever the manager returns. A null return makes AsQueryable
                // throw ArgumentNullException, which the general catch reports as apiError.
                IQueryable<TimeTicketViewModel> timeTickets = manageTimeTicketViewModels.GetTimeTicketViewModel(uvm: userViewModel).AsQueryable();
                // success and model are set before the checks, so on the empty branch the error
                // body still holds the empty model with success switched back to false.
                response.success = true;
                response.model = timeTickets;
                // Count() enumerates the sequence; if it is lazily evaluated, it runs again when
                // the response is serialized. Zero rows gives a 500 with an "Info" entry holding
                // two hint strings.
                if (timeTickets.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new System.Collections.Generic.List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Query Did Not Return Any Results", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                if (timeTickets == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new System.Collections.Generic.List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Execution Returned A Null", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketController Get Request Success", username = userViewModel.user.webUserID });
            }
            catch (HttpResponseException)
            {
                // Rethrows as-is so the prepared status and body reach the client; without this
                // catch the general catch below would wrap it again as apiError.
                throw;
            }
            catch (Exception e)
            {
                response.success = false;
                System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>();
                strings.Add("Failed to Retrieve Data");
                strings.Add(e.Message);
                if (e.InnerException != null) strings.Add(e.InnerException.Message);
                response.error.Add("apiError", strings);
                // Logged at ERROR with the exception attached, unlike the DEBUG entries on the
                // explicit failure branches.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketController Get Request Failure", ex = e, username = userViewModel.user.webUserID });
                response.paging = null;
                // Sent as 500 in the same HttpError layout as the other failures, so clients can
                // read every error from the same "message" key.
                throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            // Reached only on success; Web API serializes the JSResponse with status 200.
            return response;
        }

        /// <summary>
        /// Absolute route outside the prefix, e.g.
        /// api/BilledTimeTickets/v1/matter/M1/timekeeper/T1/daterange/2020-01-01/2020-01-31. The
        /// lower-case template names bind to the PascalCase parameters because Web API matches
        /// route values without regard to case. Dates stay strings and are passed on unparsed.
        /// </summary>
        [Route("~/api/BilledTimeTickets/v{version:regex(1|2)}/matter/{matternum}/timekeeper/{timekeeper}/daterange/{fromDate}/{toDate}")]
        [HttpGet]
        public JSResponse<IQueryable<System.Collections.Generic.Dictionary<string, string>>> GetBilledTimeTickets(string MatterNum, string TimeKeeper, string FromDate, string ToDate)
        {
            JSResponse<IQueryable<System.Collections.Generic.Dictionary<string, string>>> response = new JSResponse<IQueryable<System.Collections.Generic.Dictionary<string, string>>>();
            UserViewModel userViewModel = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "GetBilledTimeTickets Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Narrower than the list action: only the CP client id is allowed here.
                if (!manageDomain.InitializeDomain(
                            uvm: ref userViewModel,
                            claimsPrincipal: principal,
                            httpRequestMessage: this.Request,
                            authDomain: AuthDomain.TimeTicket,
                            authLevel: AuthLevel.View,
                            authApp: new System.Collections.Generic.List<string>() { App.CP.ClientId },
                            statmodel: new StatModel { type = "Q", optionId = "W_TIMETICKET" },
                            jsr: response
                    )
                   )
                {
                    response.success = false;
                    response.error.Add("initializationError", new System.Collections.Generic.List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Controller failed to Initialize.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Call to GetBilledTimeTickets Start", username = userViewModel.user.webUserID });
                // uvm is named in its own position, which lets the positional arguments after it
                // follow in order: matter, timekeeper, from date, to date.
                IQueryable<System.Collections.Generic.Dictionary<string, string>> timeTickets = manageMatterBillingActivity.GetBilledTimeTickets(uvm: userViewModel, MatterNum, TimeKeeper, FromDate, ToDate).AsQueryable();
                response.success = true;
                response.model = timeTickets;
                // Same empty rule as the list action: no matching billed rows gives a 500 with the
                // Info hint rather than an empty list.
                if (timeTickets.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new System.Collections.Generic.List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Query Did Not Return Any Results", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                if (timeTickets == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new System.Collections.Generic.List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Execution Returned A Null", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "GetBilledTimeTickets Get Request Success", username = userViewModel.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Reports the failure with the same one-level inner message layout as the other
                // read actions.
                response.success = false;
                System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>();
                strings.Add("Failed to Retrieve Data");
                strings.Add(e.Message);
                if (e.InnerException != null) strings.Add(e.InnerException.Message);
                response.error.Add("apiError", strings);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = userViewModel.logLevel, message = "GetBilledTimeTickets Get Request Failure", ex = e, username = userViewModel.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            // The dictionaries are serialized as JSON objects, one per row, each key being a
            // column name supplied by the manager.
            return response;
        }

        /// <summary>
        /// Unfiltered unbilled query at api/UnbilledTimeTickets/v1 or v2, with no segments after
        /// the version.
        /// </summary>
        [Route("~/api/UnbilledTimeTickets/v{version:regex(1|2)}")]
        [HttpGet]
        public JSResponse<IQueryable<System.Collections.Generic.Dictionary<string, string>>> GetUnbilledTimeTickets()
        {
            // Passes four empty strings to the filtered overload, so the result, errors and status
            // all come from there; how blank filters are treated is up to GetUnBilledTimeTickets.
            return GetUnbilledTimeTickets("", "", "", "");
        }

        /// <summary>
        /// Filtered unbilled query with the same segment layout as the billed route, and also
        /// limited to the CP client id.
        /// </summary>
        [Route("~/api/UnbilledTimeTickets/v{version:regex(1|2)}/matter/{matternum}/timekeeper/{timekeeper}/daterange/{fromDate}/{toDate}")]
        [HttpGet]
        public JSResponse<IQueryable<System.Collections.Generic.Dictionary<string, string>>> GetUnbilledTimeTickets(string MatterNum, string TimeKeeper, string FromDate, string ToDate)
        {
            JSResponse<IQueryable<System.Collections.Generic.Dictionary<string, string>>> response = new JSResponse<IQueryable<System.Collections.Generic.Dictionary<string, string>>>();
            UserViewModel userViewModel = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "GetUnbilledTimeTickets Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain(
                            uvm: ref userViewModel,
                            claimsPrincipal: principal,
                            httpRequestMessage: this.Request,
                            authDomain: AuthDomain.TimeTicket,
                            authLevel: AuthLevel.View,
                            authApp: new System.Collections.Generic.List<string>() { App.CP.ClientId },
                            statmodel: new StatModel { type = "Q", optionId = "W_TIMETICKET" },
                            jsr: response
                    )
                   )
                {
                    response.success = false;
                    response.error.Add("initializationError", new System.Collections.Generic.List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Controller failed to Initialize.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Call to GetUnbilledTimeTickets Start", username = userViewModel.user.webUserID });
                // Same argument order as the billed call; only the manager method differs, so
                // these two actions return the same row shape.
                IQueryable<System.Collections.Generic.Dictionary<string, string>> timeTickets = manageMatterBillingActivity.GetUnBilledTimeTickets(uvm: userViewModel, MatterNum, TimeKeeper, FromDate, ToDate).AsQueryable();
                response.success = true;
                response.model = timeTickets;
                // An empty unbilled result, including from the parameterless overload, is reported
                // as a 500 with the Info hint.
                if (timeTickets.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new System.Collections.Generic.List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Query Did Not Return Any Results", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                if (timeTickets == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new System.Collections.Generic.List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Execution Returned A Null", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "GetUnbilledTimeTickets Get Request Success", username = userViewModel.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Any unexpected exception, including one from the delegated parameterless call,
                // ends here as apiError with status 500.
                response.success = false;
                System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>();
                strings.Add("Failed to Retrieve Data");
                strings.Add(e.Message);
                if (e.InnerException != null) strings.Add(e.InnerException.Message);
                response.error.Add("apiError", strings);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = userViewModel.logLevel, message = "GetUnbilledTimeTickets Get Request Failure", ex = e, username = userViewModel.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// Fetches one ticket at api/timetickets/v1/{uid}. A uid of 0 instead returns a new ticket
        /// filled with defaults, which gives clients a starting object. PUT, PATCH and DELETE share
        /// this path and are told apart only by their verb attributes.
        /// </summary>
        [Route("~/api/timetickets/v{version:regex(1|2)}/{uid}")]
        [HttpGet]
        public JSResponse<TimeTicketViewModel> Get(int uid)
        {
            JSResponse<TimeTicketViewModel> response = new JSResponse<TimeTicketViewModel>();

            UserViewModel userViewModel = new UserViewModel();
            // A local manager created per call, unlike the field-level view-model manager; it is
            // used only on the uid 0 branch.
            IManageTimeTickets manageTimeTicket = new ManageTimeTickets();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain(
                            uvm: ref userViewModel,
                            claimsPrincipal: principal,
                            httpRequestMessage: this.Request,
                            authDomain: AuthDomain.TimeTicket,
                            authLevel: AuthLevel.View,
                            authApp: new System.Collections.Generic.List<string>() { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId},
                            statmodel: new StatModel { type = "Q", optionId = "W_TIMETICKET" },
                            jsr: response
                    )
                   )
                {
                    response.success = false;
                    response.error.Add("initializationError", new System.Collections.Generic.List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Controller failed to Initialize.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                // Pre-built with an empty TimeTicketModel and ExtraFields, so on the uid 0 branch
                // the response carries non-null extraFields next to the default ticket.
                TimeTicketViewModel timeTicket = new TimeTicketViewModel() { timeTicket=new TimeTicketModel(),extraFields=new ExtraFields()};
                // Any nonzero uid, negative ones included, goes to the lookup; only exactly 0
                // takes the default path.
                if (uid != 0)
                {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Call to get one TimeTicket Start", username = userViewModel.user.webUserID });
                    // Replaces the whole pre-built object with the manager's result, which can be
                    // null when no ticket matches.
                    timeTicket = manageTimeTicketViewModels.GetTimeTicketViewModelByUid(userViewModel, uid);
                }
                else 
                {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Call to Create New TimeTicket with Defaults Start", username = userViewModel.user.webUserID });
                    // Sets only the inner ticket, keeping the empty ExtraFields built above.
                    timeTicket.timeTicket = manageTimeTicket.CreateDefaultTimeTicket(uvm: userViewModel); 
                }
                response.success = true;
                response.model = timeTicket;
                // A failed lookup is reported as nullError with status 500, not 404.
                if (timeTicket == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new System.Collections.Generic.List<string> { "Execution Returned A Null. There may not be a Timeticket with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Execution Returned A Null. There may not be a Timeticket with that ID.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Success", username = userViewModel.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                response.success = false;
                System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>();
                strings.Add("Failed to Retrieve Data");
                strings.Add(e.Message);
                if (e.InnerException != null) strings.Add(e.InnerException.Message);
                response.error.Add("apiError", strings);
                // Log text differs from the start message, so a failed fetch can be told apart in
                // the log from one that reached the manager.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Failure", ex = e, username = userViewModel.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// Returns a TimeTicketInsertUpdateModel from the manager for the current user. It is a GET
        /// but requires Insert level from the CP, M or CSTS client, so read-only callers are
        /// refused. The body parameter is bound but not passed on.
        /// </summary>
        [Route("~/api/timeTickets/v{version:regex(1|2)}/InsertUpdateTemplate")]
        [HttpGet]
        public JSResponse<TimeTicketInsertUpdateModel> InsertUpdateTemplate([FromBody]TimeTicketModel timeTicketModel)
        {
            JSResponse<TimeTicketInsertUpdateModel> response = new JSResponse<TimeTicketInsertUpdateModel>();

            UserViewModel userViewModel = new UserViewModel();
            IManageTimeTickets manageTimeTicket = new ManageTimeTickets();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // The StatModel here carries optionId "W_LAWNOTE" with type "C", so stats for this
                // action are recorded under that option id, not W_TIMETICKET.
                if (!manageDomain.InitializeDomain(
                            uvm: ref userViewModel,
                            claimsPrincipal: principal,
                            httpRequestMessage: this.Request,
                            authDomain: AuthDomain.TimeTicket,
                            authLevel: AuthLevel.Insert,
                            authApp: new System.Collections.Generic.List<string>() { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                            statmodel: new StatModel { type = "C", optionId = "W_LAWNOTE" },
                            jsr: response
                    )
                   )
                {
                    response.success = false;
                    response.error.Add("initializationError", new System.Collections.Generic.List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Controller failed to Initialize.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Call to get one TimeTicket Start", username = userViewModel.user.webUserID });
                // Takes only the user view model; the result depends on the caller, not on the
                // request.
                TimeTicketInsertUpdateModel timeTicket = manageTimeTicket.GetInsertUpdateTemplate(userViewModel);

                response.success = true;
                response.model = timeTicket;
                // A null template is reported as nullError with status 500.
                if (timeTicket == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new System.Collections.Generic.List<string> { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Execution Returned A Null. There may not be a Note with that ID.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Success", username = userViewModel.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                // The general catch uses "Failed to Add Data" as its first message; clients see
                // this text even though this action does not save.
                response.success = false;
                System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>();
                strings.Add("Failed to Add Data");
                strings.Add(e.Message);
                if (e.InnerException != null) strings.Add(e.InnerException.Message);
                response.error.Add("apiError", strings);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Failure", ex = e, username = userViewModel.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// Creates a ticket from the request body at the collection route with POST. It needs
        /// Insert level and records stats with type "C". A null result from the save is reported as
        /// a 500.
        /// </summary>
        [Route("~/api/timetickets/v{version:regex(1|2)}")]
        [HttpPost]
        public JSResponse<TimeTicketModel> Post([FromBody]TimeTicketModel timeTicketModel)
        {
            JSResponse<TimeTicketModel> response = new JSResponse<TimeTicketModel>();

            UserViewModel userViewModel = new UserViewModel();
            IManageTimeTickets manageTimeTicket = new ManageTimeTickets();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain(
                            uvm: ref userViewModel,
                            claimsPrincipal: principal,
                            httpRequestMessage: this.Request,
                            authDomain: AuthDomain.TimeTicket,
                            authLevel: AuthLevel.Insert,
                            authApp: new System.Collections.Generic.List<string>() { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId},
                            statmodel: new StatModel { type = "C", optionId = "W_TIMETICKET" },
                            jsr: response
                    )
                   )
                {
                    response.success = false;
                    response.error.Add("initializationError", new System.Collections.Generic.List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Controller failed to Initialize.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Call to get one TimeTicket Start", username = userViewModel.user.webUserID });
                // This save overload takes no uid; Put uses the overload with one. The response is
                // passed in so the manager can add its own errors or data while saving.
                TimeTicketModel timeTicket = manageTimeTicket.SaveTimeTicket(userViewModel, timeTicketModel,response);

                // Set after the save returns, so any success value the manager wrote into the
                // response is overwritten; error entries it added are kept.
                response.success = true;
                response.model = timeTicket;
                // Null from the save is treated as failure; the null message text is shared with
                // the update actions.
                if (timeTicket == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new System.Collections.Generic.List<string> { "Execution Returned A Null. There may not be a Timeticket with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Execution Returned A Null. There may not be a Timeticket with that ID.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Success", username = userViewModel.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                response.success = false;
                System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>();
                // "Failed to Add Data" marks create failures, so clients can tell them from update
                // ("Failed to Update Data") and read failures.
                strings.Add("Failed to Add Data");
                strings.Add(e.Message);
                if (e.InnerException != null) strings.Add(e.InnerException.Message);
                response.error.Add("apiError", strings);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Failure", ex = e, username = userViewModel.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// Replaces the ticket with id uid using the body, at Update level with stat type "U". uid
        /// is long here while Get uses int; route matching goes by verb, so this does not clash
        /// with the GET route.
        /// </summary>
        [Route("~/api/timetickets/v{version:regex(1|2)}/{uid}")]
        [HttpPut]
        public JSResponse<TimeTicketModel> Put(long uid, [FromBody]TimeTicketModel timeTicketModel)
        {
            JSResponse<TimeTicketModel> response = new JSResponse<TimeTicketModel>();

            UserViewModel userViewModel = new UserViewModel();
            IManageTimeTickets manageTimeTicket = new ManageTimeTickets();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain(
                            uvm: ref userViewModel,
                            claimsPrincipal: principal,
                            httpRequestMessage: this.Request,
                            authDomain: AuthDomain.TimeTicket,
                            authLevel: AuthLevel.Update,
                            authApp: new System.Collections.Generic.List<string>() { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId},
                            statmodel: new StatModel { type = "U", optionId = "W_TIMETICKET" },
                            jsr: response
                    )
                   )
                {
                    response.success = false;
                    response.error.Add("initializationError", new System.Collections.Generic.List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Controller failed to Initialize.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Call to get one TimeTicket Start", username = userViewModel.user.webUserID });
                // The uid comes from the route, not from the body, and is passed next to the
                // model; how the two are reconciled is up to SaveTimeTicket.
                TimeTicketModel timeTicket = manageTimeTicket.SaveTimeTicket(userViewModel, uid, timeTicketModel,response);

                // As in Post, this overwrites any success flag the manager set on the shared
                // response.
                response.success = true;
                response.model = timeTicket;
                if (timeTicket == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new System.Collections.Generic.List<string> { "Execution Returned A Null. There may not be a Timeticket with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Execution Returned A Null. There may not be a Timeticket with that ID.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Success", username = userViewModel.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                response.success = false;
                System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>();
                // The general catch labels update failures "Failed to Update Data", and
                // PatchUpdate uses the same label.
                strings.Add("Failed to Update Data");
                strings.Add(e.Message);
                if (e.InnerException != null) strings.Add(e.InnerException.Message);
                response.error.Add("apiError", strings);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Failure", ex = e, username = userViewModel.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// Deletes ticket uid. It is the narrowest gate in the controller: Delete level, and only
        /// the M client id, so CP and CSTS callers are refused here. Stats use type "E".
        /// </summary>
        [Route("~/api/timetickets/v{version:regex(1|2)}/{uid}")]
        [HttpDelete]
        public JSResponse<bool> Delete(long uid)
        {
            JSResponse<bool> response = new JSResponse<bool>();

            UserViewModel userViewModel = new UserViewModel();
            IManageTimeTickets manageTimeTicket = new ManageTimeTickets();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerDelete Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain(
                            uvm: ref userViewModel,
                            claimsPrincipal: principal,
                            httpRequestMessage: this.Request,
                            authDomain: AuthDomain.TimeTicket,
                            authLevel: AuthLevel.Delete,
                            authApp: new System.Collections.Generic.List<string>() { App.M.ClientId},
                            statmodel: new StatModel { type = "E", optionId = "W_TIMETICKET" },
                            jsr: response
                    )
                   )
                {
                    response.success = false;
                    response.error.Add("initializationError", new System.Collections.Generic.List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Controller failed to Initialize.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Call to TimeTicketDelete Start", username = userViewModel.user.webUserID });
                // Returns a bool instead of a model; false is treated below as nothing deleted.
                var deleteSuccess = manageTimeTicket.DeleteTimeTicket(userViewModel, uid);

                response.success = true;
                // The bool is stored as the model before the check, so a failed delete's error
                // body still shows model false.
                response.model = deleteSuccess;
                // A false result is reported as notFoundError but with status 500, not 404.
                if (!deleteSuccess)
                {
                    response.success = false;
                    response.error.Add("notFoundError", new System.Collections.Generic.List<string> { "Execution Returned False. There may not be a Timeticket with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Execution Returned False. There may not be a Timeticket with that ID.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Success", username = userViewModel.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                response.success = false;
                System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>();
                // Exceptions during delete are labelled "Failed to Delete Data" with the same
                // one-level inner message layout.
                strings.Add("Failed to Delete Data");
                strings.Add(e.Message);
                if (e.InnerException != null) strings.Add(e.InnerException.Message);
                response.error.Add("apiError", strings);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketDelete Get Request Failure", ex = e, username = userViewModel.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// PATCH on the collection route creates a ticket through the patch path instead of the
        /// full save. It needs Insert level and stat type "C", the same as Post, and allows the
        /// same three client ids.
        /// </summary>
        [Route("~/api/timetickets/v{version:regex(1|2)}")]
        [HttpPatch]
        public JSResponse<TimeTicketModel> PatchInsert([FromBody] TimeTicketModel timeTicketModel)
        {
            JSResponse<TimeTicketModel> response = new JSResponse<TimeTicketModel>();

            UserViewModel userViewModel = new UserViewModel();
            IManageTimeTickets manageTimeTicket = new ManageTimeTickets();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain(
                            uvm: ref userViewModel,
                            claimsPrincipal: principal,
                            httpRequestMessage: this.Request,
                            authDomain: AuthDomain.TimeTicket,
                            authLevel: AuthLevel.Insert,
                            authApp: new System.Collections.Generic.List<string>() { App.CP.ClientId, App.M.ClientId,App.CSTS.ClientId },
                            statmodel: new StatModel { type = "C", optionId = "W_TIMETICKET" },
                            jsr: response
                    )
                   )
                {
                    response.success = false;
                    response.error.Add("initializationError", new System.Collections.Generic.List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Controller failed to Initialize.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Call to get one TimeTicket Start", username = userViewModel.user.webUserID });
                // This patch overload takes no uid; PatchUpdate passes one. The shared response
                // lets the manager add errors before success is set to true below.
                TimeTicketModel timeTicket = manageTimeTicket.PatchTimeTicket(userViewModel, timeTicketModel,response);

                response.success = true;
                response.model = timeTicket;
                // Same null rule as Post: no returned model means failure with status 500.
                if (timeTicket == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new System.Collections.Generic.List<string> { "Execution Returned A Null. There may not be a Timeticket with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Execution Returned A Null. There may not be a Timeticket with that ID.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Success", username = userViewModel.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                response.success = false;
                System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>();
                strings.Add("Failed to Add Data");
                strings.Add(e.Message);
                if (e.InnerException != null) strings.Add(e.InnerException.Message);
                response.error.Add("apiError", strings);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Failure", ex = e, username = userViewModel.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// Partial update of ticket uid with PATCH, at Update level with stat type "U". Which
        /// fields of the body are applied is decided by PatchTimeTicket, not here.
        /// </summary>
        [Route("~/api/timetickets/v{version:regex(1|2)}/{uid}")]
        [HttpPatch]
        public JSResponse<TimeTicketModel> PatchUpdate(long uid, [FromBody] TimeTicketModel timeTicketModel)
        {
            JSResponse<TimeTicketModel> response = new JSResponse<TimeTicketModel>();

            UserViewModel userViewModel = new UserViewModel();
            IManageTimeTickets manageTimeTicket = new ManageTimeTickets();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain(
                            uvm: ref userViewModel,
                            claimsPrincipal: principal,
                            httpRequestMessage: this.Request,
                            authDomain: AuthDomain.TimeTicket,
                            authLevel: AuthLevel.Update,
                            authApp: new System.Collections.Generic.List<string>() { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId},
                            statmodel: new StatModel { type = "U", optionId = "W_TIMETICKET" },
                            jsr: response
                    )
                   )
                {
                    response.success = false;
                    response.error.Add("initializationError", new System.Collections.Generic.List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Controller failed to Initialize.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Call to get one TimeTicket Start", username = userViewModel.user.webUserID });
                // uid from the route is passed separately from the body model, matching the Put
                // overload's argument order.
                TimeTicketModel timeTicket = manageTimeTicket.PatchTimeTicket(userViewModel, uid, timeTicketModel, response);

                response.success = true;
                response.model = timeTicket;
                // A null result, for example when no ticket has that uid, gives nullError with
                // status 500.
                if (timeTicket == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new System.Collections.Generic.List<string> { "Execution Returned A Null. There may not be a Timeticket with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Execution Returned A Null. There may not be a Timeticket with that ID.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Success", username = userViewModel.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                response.success = false;
                System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>();
                strings.Add("Failed to Update Data");
                strings.Add(e.Message);
                if (e.InnerException != null) strings.Add(e.InnerException.Message);
                response.error.Add("apiError", strings);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Failure", ex = e, username = userViewModel.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// Posts a full view model to api/timetickets/v1/processing and returns the result of
        /// ProcessTimeTicketViewModelBusRules. It needs only View level, and only the CP client id
        /// is allowed.
        /// </summary>
        [Route("~/api/timetickets/v{version:regex(1|2)}/processing")]
        [HttpPost]
        public JSResponse<TimeTicketViewModel> PostTimeTicketProcessing([FromBody]TimeTicketViewModel timeTicketViewModel)
        {
            JSResponse<TimeTicketViewModel> response = new JSResponse<TimeTicketViewModel>();

            UserViewModel userViewModel = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain(
                            uvm: ref userViewModel,
                            claimsPrincipal: principal,
                            httpRequestMessage: this.Request,
                            authDomain: AuthDomain.TimeTicket,
                            authLevel: AuthLevel.View,
                            authApp: new System.Collections.Generic.List<string>() { App.CP.ClientId },
                            statmodel: new StatModel { type = "Q", optionId = "W_TIMETICKET" },
                            jsr: response
                    )
                   )
                {
                    response.success = false;
                    response.error.Add("initializationError", new System.Collections.Generic.List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Controller failed to Initialize.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Call to get one TimeTicket Start", username = userViewModel.user.webUserID });
                // Uses the field-level view-model manager, so no local ManageTimeTickets is
                // created in this action.
                TimeTicketViewModel timeTicket = manageTimeTicketViewModels.ProcessTimeTicketViewModelBusRules(userViewModel, timeTicketViewModel);

                response.success = true;
                response.model = timeTicket;
                // A null result from the rules pass is reported as nullError with status 500, the
                // same as in the other actions.
                if (timeTicket == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new System.Collections.Generic.List<string> { "Execution Returned A Null. There may not be a Timeticket with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "Execution Returned A Null. There may not be a Timeticket with that ID.", username = userViewModel.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Success", username = userViewModel.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                // The only catch that does not use status 500: unexpected exceptions here are
                // answered with 400, and paging is left as it is instead of being cleared.
                response.success = false;
                System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>();
                strings.Add("Failed to Process Data");
                strings.Add(e.Message);
                if (e.InnerException != null) strings.Add(e.InnerException.Message);
                response.error.Add("apiError", strings);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = userViewModel.logLevel, message = "TimeTicketControllerById Get Request Failure", ex = e, username = userViewModel.user.webUserID });

                // CreateErrorResponse with a string puts that string in the HttpError Message
                // field, so clients get the JSResponse as JSON text inside a string, not as a
                // nested object like the other error bodies.
                throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.BadRequest, JsonConvert.SerializeObject(response)));
            }
            // On success the view model returned by the rules pass is sent back with status 200.
            return response;
        }

    }
}
