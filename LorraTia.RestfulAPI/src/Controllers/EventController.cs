/*
 * Serves event data over HTTP: paged lists of events and of appointment, task and reminder rows,
 * lookups by a who key with or without a date range, a single event or a blank default one, a form
 * template, and create, update, delete and two patch operations. Each action that does work
 * follows one sequence: build an empty JSResponse, log the start, call
 * ManageDomain.InitializeDomain with an AuthDomain.Event rights level, a client id list and a
 * StatModel, then pass the initialized user to ManageEventViewModels or ManageEvents and place the
 * result in response.model. Most failure paths set success to false, add a keyed message list to
 * response.error, clear paging and throw an HttpResponseException whose 500 body carries the whole
 * response under "message". Because those throws sit inside the try, the catch block also receives
 * them and throws a second 500 with an apiError entry added. The POST /paging actions only
 * delegate to their GET twins.
 */
using LorraTia.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using LorraTia.Domain.Event.Model;
using LorraTia.Domain.Event.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Common;
using System.Security.Claims;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using System.Net.Http.Headers;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Authorize covers every action in the class, so Web API rejects requests that fail
    /// authorization before any method body runs. The version segment accepts 1 or 2; no action
    /// takes it as a parameter, so both values reach the same code.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/events/v{version:regex(1|2)}")]
    public class EventController : ApiController
    {
        /// <summary>
        /// Public and typed as the interface, so another IManageEventViewModels can be assigned
        /// before an action runs. The paged lists, the who lookups and the single-event read go
        /// through this field, while the template, create, update, delete and patch actions each
        /// create their own ManageEvents.
        /// </summary>
        public IManageEventViewModels manageEventViewModels = new ManageEventViewModels();
        /// <summary>
        /// InitializeDomain on this object is the gate at the top of each working action; when it
        /// returns false the action stops with an initializationError before any data service is
        /// called.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Taken from Logger.Instance when the controller is created; each call passes both the
        /// message's level and the user's logLevel.
        /// </summary>
        Logger log = Logger.Instance;

        /// <summary>
        /// Parameterless, so Web API can construct the controller without a dependency resolver;
        /// the three fields above are set by their initializers.
        /// </summary>
        public EventController() { }

        /// <summary>
        /// Gets Paged List of Events.
        /// </summary>
        /// <returns>JSResponse (Object containing success, model (lists, etc.), and error list)</returns>
        [Route("~/api/events/v{version:regex(1|2)}/paging")]        
        [HttpPost]
        public JSResponse<IQueryable<EventViewModel>> Post([FromBody()] Paging paging)
        {
            // POST form of the paged list, reached at the /paging path; it returns exactly what
            // Get produces for the same Paging body, including the 500 on an empty result.
            return Get(paging);
        }


        /// <summary>
        /// Route "" resolves to the prefix itself, api/events/v1 or api/events/v2. With no verb
        /// attribute, Web API's naming convention maps this Get-prefixed method to GET, and paging
        /// is still read from the request body, so a GET without a body binds paging as null.
        /// </summary>
        [Route("")]    
        public JSResponse<IQueryable<EventViewModel>> Get([FromBody()] Paging paging)
        {
            // Created before the try so that the success path, the checked failures and the catch
            // block all write into the same object, which is what ends up in the HTTP body either
            // way.
            JSResponse<IQueryable<EventViewModel>> response = new JSResponse<IQueryable<EventViewModel>>();
            // Starts blank; InitializeDomain receives it by ref and may fill it in or replace it.
            // The start-of-request log below therefore runs with whatever logLevel a new
            // UserViewModel holds.
            UserViewModel user = new UserViewModel();

            // A non-null placeholder Paging sits on the response from the start; it is replaced by
            // the caller's paging on success and set to null on each failure path of this method.
            response.paging = new Paging();
            // Logged without a username because the user has not been initialized at this point.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventController Get Request Start" });

            // All the work, including the deliberate HttpResponseException throws below, happens
            // inside this try, so the catch block handles those throws as well as unexpected
            // failures.
            try
            {
                // Checks our auth settings at the user, group, and system level then adds objects to user object...
                // Should always be added inside of the controller method and include a check for UserViewModel.            
                if (!this.manageDomain.InitializeDomain(ref user, User as ClaimsPrincipal, Request, AuthDomain.Event, AuthLevel.View, new List<String>() { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "Q", optionId = "W_EVENT" }, response))
                {
                    // Reached when InitializeDomain returns false for View rights on the Event
                    // domain with the two client ids and the stat typed Q for W_EVENT; the
                    // response object was handed to that call too.
                    response.success = false;
                    // Messages are grouped under a key that names the kind of failure; this path
                    // uses initializationError.
                    response.error.Add("initializationError", new List<String>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    // Failed responses carry paging as null, so a client can't mistake a
                    // placeholder for real paging data.
                    response.paging = null;
                    // CreateErrorResponse builds a 500 whose HttpError body holds the entire
                    // JSResponse under the key "message". This throw is caught by the catch below,
                    // which adds an apiError entry from this exception and throws a new 500, so
                    // the client receives both initializationError and apiError.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                // From here the log calls include user.user.webUserID, read from the user that
                // InitializeDomain left behind.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to EventViewModel Start", username = user.user.webUserID });
                // The initialized user and the raw paging, which is null when no body was bound,
                // go to GetEventViewModel; AsQueryable gives the result the IQueryable type that
                // the response's model declares.
                IQueryable<EventViewModel> models = manageEventViewModels.GetEventViewModel(user, paging).AsQueryable<EventViewModel>();
                
                // Only a non-null request paging replaces the placeholder, so a request without a
                // body still returns the empty Paging object created above on success.
                if (paging != null) response.paging = paging;
                // success and model are set before the checks below; a failing check flips success
                // back to false while the model stays attached to the response.
                response.success = true;
                response.model = models;
                // Error reporting / Null Object
                if (models.Count() == 0)
                {
                    // Zero rows counts as a failure: the caller gets a 500 holding an Info entry
                    // with two hints, not an empty list with success true. After the catch adds
                    // its apiError entry, the body carries both keys.
                    response.success = false;
                    response.error.Add("Info", new List<String>() { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                if (models == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<String>() { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                // Reached only when initialization passed and at least one row came back.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception apiError)
            {
                // Runs for unexpected exceptions and for the HttpResponseExceptions thrown by the
                // checks above, so every failure of this action is reported through this block.
                response.success = false;
                List<String> errors = new List<String>();
                // The apiError list holds this fixed heading, the exception's message and, when
                // there is one, the first inner exception's message; messages from deeper inner
                // exceptions are not included.
                errors.Add("Failed to Retrieve Data");
                errors.Add(apiError.Message);
                if (apiError.InnerException != null) errors.Add(apiError.InnerException.Message);
                // For a failed initialization, for example, response.error ends up with
                // initializationError and apiError, the latter's message being the text of the
                // HttpResponseException thrown above.
                response.error.Add("apiError", errors);

                // Logged at Error level with the exception attached, while the checked failures
                // above log at Info.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "EventController Get Request Failure", ex = apiError, username = user.user.webUserID });
                response.paging = null;
                // This throw is outside the try, so it leaves the method; any request that does
                // not succeed here ends with status 500.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // Only the fully successful path returns normally, giving HTTP 200 with success true.
            return response;
        }
        
        /// <summary>
        /// Gets Paged List of Appointment Events.
        /// </summary>
        /// <returns>JSResponse (Object containing success, model (lists, etc.), and error list)</returns>
        [Route("~/api/events/appointment/v{version:regex(1|2)}/paging")]        
        [HttpPost]
        public JSResponse<List<Dictionary<String, String>>> PostAppt([FromBody()] Paging paging)
        {
            // POST form of the appointment list at the appointment /paging path; it returns
            // whatever GetAppt returns for the same body.
            return GetAppt(paging);
        }


        /// <summary>
        /// The leading ~ makes the route ignore the controller prefix, so it sits under
        /// api/events/appointment; as a Get-prefixed method without a verb attribute it answers
        /// GET.
        /// </summary>
        [Route("~/api/events/appointment/v{version:regex(1|2)}")]      
        public JSResponse<List<Dictionary<String, String>>> GetAppt([FromBody()] Paging paging)
        {
            // Each row is a dictionary of string keys to string values instead of a typed view
            // model, so the columns a client sees are whatever GetEventAPPOINTMENTViewModel puts
            // in each dictionary.
            JSResponse<List<Dictionary<String, String>>> response = new JSResponse<List<Dictionary<String, String>>>();
            UserViewModel user = new UserViewModel();

            // Same placeholder paging as Get; replaced on success and cleared on failure.
            response.paging = new Paging();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventController Get Request Start" });

            try
            {
                // Checks our auth settings at the user, group, and system level then adds objects to user object...
                // Should always be added inside of the controller method and include a check for UserViewModel.            
                if (!this.manageDomain.InitializeDomain(ref user, User as ClaimsPrincipal, Request, AuthDomain.Event, AuthLevel.View, new List<String>() { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "Q", optionId = "W_EVENT" }, response))
                {
                    // Appointments are authorized with the same Event domain, View level, client
                    // ids and stat as the main event list.
                    response.success = false;
                    response.error.Add("initializationError", new List<String>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to EventViewModel Start", username = user.user.webUserID });
                // The raw paging, possibly null, goes to the appointment service; the List it
                // returns is stored directly because the response already declares that type.
                List<Dictionary<String, String>> models = manageEventViewModels.GetEventAPPOINTMENTViewModel(user, paging);
                
                // A null request paging leaves the empty placeholder on a successful response.
                if (paging != null) response.paging = paging;
                response.success = true;
                response.model = models;
                // Error reporting / Null Object
                if (models.Count() == 0)
                {
                    // As in Get, zero rows is reported as a 500 with an Info entry, which the
                    // catch then extends with apiError.
                    response.success = false;
                    response.error.Add("Info", new List<String>() { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                if (models == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<String>() { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                // The start, success and failure log messages use the same text as Get's.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception apiError)
            {
                // Error assembly matches Get: heading, exception message, optional inner message,
                // all under apiError.
                response.success = false;
                List<String> errors = new List<String>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(apiError.Message);
                if (apiError.InnerException != null) errors.Add(apiError.InnerException.Message);
                response.error.Add("apiError", errors);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "EventController Get Request Failure", ex = apiError, username = user.user.webUserID });
                response.paging = null;
                // Leaves the method as a 500 carrying the response with its accumulated error
                // keys.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            return response;
        }
        
        /// <summary>
        /// Gets Paged List of Task Events.
        /// </summary>
        /// <returns>JSResponse (Object containing success, model (lists, etc.), and error list)</returns>
        [Route("~/api/events/task/v{version:regex(1|2)}/paging")]        
        [HttpPost]
        public JSResponse<List<Dictionary<String, String>>> PostTask([FromBody()] Paging paging)
        {
            // POST form of the task list at the task /paging path, delegating to GetTask with the
            // same body.
            return GetTask(paging);
        }


        /// <summary>
        /// Routed under api/events/task outside the prefix; answers GET by the Get-prefix
        /// convention.
        /// </summary>
        [Route("~/api/events/task/v{version:regex(1|2)}")]      
        public JSResponse<List<Dictionary<String, String>>> GetTask([FromBody()] Paging paging)
        {
            // Rows are string dictionaries, as in the appointment list.
            JSResponse<List<Dictionary<String, String>>> response = new JSResponse<List<Dictionary<String, String>>>();
            UserViewModel user = new UserViewModel();

            // Placeholder paging, replaced on success when a paging body was bound.
            response.paging = new Paging();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventController Get Request Start" });

            try
            {
                // Checks our auth settings at the user, group, and system level then adds objects to user object...
                // Should always be added inside of the controller method and include a check for UserViewModel.            
                if (!this.manageDomain.InitializeDomain(ref user, User as ClaimsPrincipal, Request, AuthDomain.Event, AuthLevel.View, new List<String>() { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "Q", optionId = "W_EVENT" }, response))
                {
                    // Tasks use the same View-level initialization, client ids and W_EVENT stat as
                    // the other list actions.
                    response.success = false;
                    response.error.Add("initializationError", new List<String>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to EventViewModel Start", username = user.user.webUserID });
                // GetEventTASKViewModel receives the user and the possibly null paging and returns
                // the row dictionaries.
                List<Dictionary<String, String>> models = manageEventViewModels.GetEventTASKViewModel(user, paging);
                
                if (paging != null) response.paging = paging;
                response.success = true;
                // The model is attached before the empty check, so a failed response still carries
                // the empty list.
                response.model = models;
                // Error reporting / Null Object
                if (models.Count() == 0)
                {
                    // An empty task list ends as a 500 with Info and, after the catch, apiError
                    // entries.
                    response.success = false;
                    response.error.Add("Info", new List<String>() { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                if (models == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<String>() { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception apiError)
            {
                // Same error collection as the other list actions.
                response.success = false;
                List<String> errors = new List<String>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(apiError.Message);
                if (apiError.InnerException != null) errors.Add(apiError.InnerException.Message);
                response.error.Add("apiError", errors);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "EventController Get Request Failure", ex = apiError, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // Successful task lists return with HTTP 200 and the caller's paging, when one was
            // sent.
            return response;
        }
        
        /// <summary>
        /// Gets Paged List of Reminder Events.
        /// </summary>
        /// <returns>JSResponse (Object containing success, model (lists, etc.), and error list)</returns>
        [Route("~/api/events/reminder/v{version:regex(1|2)}/paging")]        
        [HttpPost]
        public JSResponse<List<Dictionary<String, String>>> PostReminder([FromBody()] Paging paging)
        {
            // POST form of the reminder list at the reminder /paging path, delegating to
            // GetReminder.
            return GetReminder(paging);
        }


        /// <summary>
        /// Routed under api/events/reminder outside the prefix; answers GET by the Get-prefix
        /// convention.
        /// </summary>
        [Route("~/api/events/reminder/v{version:regex(1|2)}")]      
        public JSResponse<List<Dictionary<String, String>>> GetReminder([FromBody()] Paging paging)
        {
            // Rows are string dictionaries, as in the appointment and task lists.
            JSResponse<List<Dictionary<String, String>>> response = new JSResponse<List<Dictionary<String, String>>>();
            UserViewModel user = new UserViewModel();

            response.paging = new Paging();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventController Get Request Start" });

            try
            {
                // Checks our auth settings at the user, group, and system level then adds objects to user object...
                // Should always be added inside of the controller method and include a check for UserViewModel.            
                if (!this.manageDomain.InitializeDomain(ref user, User as ClaimsPrincipal, Request, AuthDomain.Event, AuthLevel.View, new List<String>() { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "Q", optionId = "W_EVENT" }, response))
                {
                    // Reminders are authorized exactly like the other list actions: View level,
                    // two client ids, W_EVENT stat.
                    response.success = false;
                    response.error.Add("initializationError", new List<String>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to EventViewModel Start", username = user.user.webUserID });
                // GetEventREMINDERViewModel gets the initialized user and the possibly null
                // paging.
                List<Dictionary<String, String>> models = manageEventViewModels.GetEventREMINDERViewModel(user, paging);
                
                if (paging != null) response.paging = paging;
                response.success = true;
                response.model = models;
                // Error reporting / Null Object
                if (models.Count() == 0)
                {
                    // An empty reminder list is reported as a 500, not as an empty success.
                    response.success = false;
                    response.error.Add("Info", new List<String>() { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                if (models == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<String>() { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception apiError)
            {
                // Same error collection as the other list actions.
                response.success = false;
                List<String> errors = new List<String>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(apiError.Message);
                if (apiError.InnerException != null) errors.Add(apiError.InnerException.Message);
                response.error.Add("apiError", errors);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "EventController Get Request Failure", ex = apiError, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // Returns HTTP 200 only when initialization passed and at least one row came back.
            return response;
        }
        
        /// <summary>
        /// Gets Event from Joint Keys.
        /// </summary>
        /// <param name="who"></param>
        /// <returns>JSResponse (Object containing success, model (lists, etc.), and error list)</returns>
        [Route("~/api/events/v{version:regex(1|2)}/who/{who}")]
        [HttpGet]
        public JSResponse<IEnumerable<EventViewModel>> GetEventsByWho(String who)
        {
            // No placeholder paging is created here, since this lookup takes no paging input.
            JSResponse<IEnumerable<EventViewModel>> response = new JSResponse<IEnumerable<EventViewModel>>();
            UserViewModel user = new UserViewModel();

            // Logged before initialization, so without a username.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventController Get Request Start" });

            try
            {
                // Checks our auth settings at the user, group, and system level then adds objects to user object...
                // Should always be added inside of the controller method and include a check for UserViewModel.            
                if (!this.manageDomain.InitializeDomain(ref user, User as ClaimsPrincipal, Request, AuthDomain.Event, AuthLevel.View, new List<String>() { null }, new StatModel { type = "Q", optionId = "W_EVENT" }, response))
                {
                    // Initialization here passes a list holding a single null element instead of
                    // the two client ids that the paged lists use; rights level and stat are the
                    // same as theirs.
                    response.success = false;
                    response.error.Add("initializationError", new List<String>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    // Paging is cleared here as on every failure path of this action.
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to EventViewModelByName Start", username = user.user.webUserID });
                // who is the raw route segment: a request to .../who/abc passes the string "abc"
                // to GetEventViewModelByName unchanged.
                List<EventViewModel> models = manageEventViewModels.GetEventViewModelByName(user, who);

                response.success = true;
                // The List is stored as the IEnumerable model the response declares.
                response.model = models;
                // Error reporting / Null Object
                if (models.Count() == 0)
                {
                    // An empty match list ends as a 500 with an Info entry, then gains apiError in
                    // the catch.
                    response.success = false;
                    response.error.Add("Info", new List<String>() { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                if (models == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<String>() { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception apiError)
            {
                // Same error collection as the list actions.
                response.success = false;
                List<String> errors = new List<String>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(apiError.Message);
                if (apiError.InnerException != null) errors.Add(apiError.InnerException.Message);
                response.error.Add("apiError", errors);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "EventController Get Request Failure", ex = apiError, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // Success returns HTTP 200 with the matching events and no paging data.
            return response;
        }
        
        /// <summary>
        /// Gets Event from Joint Keys with Date Range.
        /// </summary>
        /// <param name="who"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns>JSResponse (Object containing success, model (lists, etc.), and error list)</returns>
        [Route("~/api/events/v{version:regex(1|2)}/who/{who}/daterange/{fromDate}/{toDate}")]
        [HttpGet]
        public JSResponse<IEnumerable<EventViewModel>> GetEventsByWhoAndWhen(String who, String fromDate, String toDate)
        {
            // fromDate and toDate arrive as unparsed route strings and are passed on as they are;
            // this method checks neither their format nor their order. Because each is one path
            // segment, a value containing a slash splits into extra segments and does not match
            // this route.
            JSResponse<IEnumerable<EventViewModel>> response = new JSResponse<IEnumerable<EventViewModel>>();
            UserViewModel user = new UserViewModel();

            // Logged before initialization, so without a username.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventController Get Request Start" });

            try
            {
                // Checks our auth settings at the user, group, and system level then adds objects to user object...
                // Should always be added inside of the controller method and include a check for UserViewModel.            
                if (!this.manageDomain.InitializeDomain(ref user, User as ClaimsPrincipal, Request, AuthDomain.Event, AuthLevel.View, new List<String>() { null }, new StatModel { type = "Q", optionId = "W_EVENT" }, response))
                {
                    // Same single-null client id list as GetEventsByWho, with View rights and the
                    // W_EVENT stat.
                    response.success = false;
                    response.error.Add("initializationError", new List<String>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to EventViewModelByNameAndDate Start", username = user.user.webUserID });
                // who, fromDate and toDate go straight to GetEventViewModelByNameAndDate with the
                // initialized user.
                List<EventViewModel> models = manageEventViewModels.GetEventViewModelByNameAndDate(user, who, fromDate, toDate);

                response.success = true;
                response.model = models;
                // Error reporting / Null Object
                if (models.Count() == 0)
                {
                    // No match in the range is reported as a 500 with Info and, after the catch,
                    // apiError entries.
                    response.success = false;
                    response.error.Add("Info", new List<String>() { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                if (models == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<String>() { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception apiError)
            {
                // Same error collection as the other read actions.
                response.success = false;
                List<String> errors = new List<String>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(apiError.Message);
                if (apiError.InnerException != null) errors.Add(apiError.InnerException.Message);
                response.error.Add("apiError", errors);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "EventController Get Request Failure", ex = apiError, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // Success returns HTTP 200 with the events found for that key and range.
            return response;
        }

        /// <summary>
        /// Gets an Event.
        /// </summary>
        /// <param name="uid"></param>
        /// <returns>JSResponse (Object containing success, model (lists, etc.), and error list)</returns>
        [Route("~/api/events/v{version:regex(1|2)}/{uid}")]
        [HttpGet]
        public JSResponse<EventViewModel> Get(String uid)
        {
            // The model is a single view model, not a list, so there is no empty-result check
            // here, only a null check.
            JSResponse<EventViewModel> response = new JSResponse<EventViewModel>();
            UserViewModel user = new UserViewModel();
            IManageEvents manageEvent = new ManageEvents();

            // Its start, success and failure log messages use the EventControllerById prefix.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerById Get Request Start" });

            try
            {
                // Checks our auth settings at the user, group, and system level then adds objects to user object...
                // Should always be added inside of the controller method and include a check for UserViewModel.
                ClaimsPrincipal claims = User as ClaimsPrincipal;
                
                // Uses the claims captured just above; same View level, two client ids and W_EVENT
                // stat as the list actions.
                if (!this.manageDomain.InitializeDomain(ref user, claims, Request, AuthDomain.Event, AuthLevel.View, new List<String>() { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "Q", optionId = "W_EVENT" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<String>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                // A placeholder view model with an empty calendarEvent is built first; one of the
                // branches below always replaces it.
                EventViewModel model = new EventViewModel();
                model.calendarEvent = new EventModel();
                // The exact string "0" asks for a new event: GET .../v1/0 returns
                // CreateDefaultEventViewModel's defaults, while any other value, "00" included
                // since the comparison is exact, is looked up by GetEventViewModelByUid.
                if (uid != "0")
                {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to get one Event Start", username = user.user.webUserID });
                    model = manageEventViewModels.GetEventViewModelByUid(user, uid);
                }
                else
                {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to Create New Event with Defaults Start", username = user.user.webUserID });
                    model = manageEventViewModels.CreateDefaultEventViewModel(user);
                }

                // success is set true before the null check so that only a missing model changes
                // it.
                response.success = true;
                response.model = model;

                if (model == null)
                {
                    // A missing event does not produce an error status: the action returns HTTP
                    // 200 with success false and a nullError entry. The list actions, Put, Delete,
                    // the template action and both patches throw a 500 in the matching case.
                    response.success = false;
                    response.error.Add("nullError", new List<String>() { "Execution Returned A Null. There may not be an Event with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be an Event with that ID.", username = user.user.webUserID });
                    // Returning from inside the try skips the success log; the catch block is not
                    // involved, and paging is not cleared on this path.
                    return response;
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerById Get Request Success", username = user.user.webUserID });
            }
            catch (Exception apiError)
            {
                // Reached for exceptions from initialization, from either service call, or from
                // the initialization failure throw above.
                response.success = false;
                List<String> errors = new List<String>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(apiError.Message);
                if (apiError.InnerException != null) errors.Add(apiError.InnerException.Message);
                response.error.Add("apiError", errors);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "EventControllerById Get Request Failure", ex = apiError, username = user.user.webUserID });
                response.paging = null;
                // Any exception ends as a 500; the null-model case above is the only non-200
                // outcome that does not come through here.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            return response;
        }
                
        /// <summary>
        /// Gets Template With Lists To Insert Update Forms.
        /// </summary>
        /// <returns>JSResponse (Object containing success, model (lists, etc.), and error list)</returns>
        [Route("~/api/events/v{version:regex(1|2)}/InsertUpdateTemplate")]
        [HttpGet]
        public JSResponse<EventInsertUpdateModel> InsertUpdateTemplate([FromBody()] EventModel eventModel)
        {
            // Web API gives the literal InsertUpdateTemplate segment precedence over the {uid}
            // parameter, so GET .../v1/InsertUpdateTemplate reaches this action rather than
            // Get(uid).
            JSResponse<EventInsertUpdateModel> response = new JSResponse<EventInsertUpdateModel>();
            UserViewModel user = new UserViewModel();
            IManageEvents manageEvent = new ManageEvents();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerById Get Request Start" });

            try
            {
                // Checks our auth settings at the user, group, and system level then adds objects to user object...
                // Should always be added inside of the controller method and include a check for UserViewModel.
                ClaimsPrincipal claims = User as ClaimsPrincipal;

                // Asks for Insert rights instead of View; the stat passed is typed C with optionId
                // W_LAWNOTE.
                if (!this.manageDomain.InitializeDomain(ref user, claims, Request, AuthDomain.Event, AuthLevel.Insert, new List<String>() { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "C", optionId = "W_LAWNOTE" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<String>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to get one Event Start", username = user.user.webUserID });
                // GetInsertUpdateTemplate receives only the initialized user; the returned
                // EventInsertUpdateModel matches the type that Post and Put accept as their body.
                EventInsertUpdateModel model = manageEvent.GetInsertUpdateTemplate(user);

                response.success = true;
                response.model = model;

                // A null template is a failure here and ends in a 500, unlike Get(uid), which
                // returns 200 with success false.
                if (model == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<String>() { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Note with that ID.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerById Get Request Success", username = user.user.webUserID });
            }
            catch (Exception apiError)
            {
                response.success = false;
                List<String> errors = new List<String>();
                // The heading reads Failed to Add Data, the same heading Post uses.
                errors.Add("Failed to Add Data");
                errors.Add(apiError.Message);
                if (apiError.InnerException != null) errors.Add(apiError.InnerException.Message);
                response.error.Add("apiError", errors);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "EventControllerById Get Request Failure", ex = apiError, username = user.user.webUserID });
                response.paging = null;
                // Every failure of this action leaves as a 500 with the response in the body.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            return response;
        }
                
        /// <summary>
        /// Creates an Event.
        /// </summary>
        /// <returns>JSResponse (Object containing success, model (lists, etc.), and error list)</returns>
        [Route("~/api/events/v{version:regex(1|2)}")]
        [HttpPost]
        public JSResponse<EventModel> Post([FromBody()] EventInsertUpdateModel eventModel)
        {
            // Shares the template ~/api/events/v{version} with PatchInsert; the verb selects
            // between them, POST here and PATCH there. The paged-list POST lives on the separate
            // /paging path, so it does not collide with this one.
            JSResponse<EventModel> response = new JSResponse<EventModel>();
            UserViewModel user = new UserViewModel();
            IManageEvents manageEvent = new ManageEvents();

            // Log text keeps the EventControllerById prefix even though this action creates an
            // event.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerById Get Request Start" });

            try
            {
                // Checks our auth settings at the user, group, and system level then adds objects to user object...
                // Should always be added inside of the controller method and include a check for UserViewModel.
                ClaimsPrincipal claims = User as ClaimsPrincipal;

                // Creating requires Insert rights; the stat is typed C with optionId W_EVENT.
                if (!this.manageDomain.InitializeDomain(ref user, claims, Request, AuthDomain.Event, AuthLevel.Insert, new List<String>() { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "C", optionId = "W_EVENT" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<String>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to get one Event Start", username = user.user.webUserID });
                // SaveEvent is called without a uid, with the user, the request body and the
                // response; Put calls the overload that also takes the uid.
                EventModel model = manageEvent.SaveEvent(user, eventModel, response);

                response.success = true;
                // The saved EventModel is returned as the model, not the insert/update wrapper
                // that was posted.
                response.model = model;

                if (model == null)
                {
                    // Like Get(uid), a null save result returns HTTP 200 with success false and a
                    // nullError entry instead of throwing; paging is left as it was.
                    response.success = false;
                    response.error.Add("nullError", new List<String>() { "Execution Returned A Null. There may not be an Event with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be an Event with that ID.", username = user.user.webUserID });
                    return response;
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerById Get Request Success", username = user.user.webUserID });
            }
            catch (Exception apiError)
            {
                // Catches failures from initialization and from SaveEvent; the heading Failed to
                // Add Data leads the apiError list.
                response.success = false;
                List<String> errors = new List<String>();
                errors.Add("Failed to Add Data");
                errors.Add(apiError.Message);
                if (apiError.InnerException != null) errors.Add(apiError.InnerException.Message);
                response.error.Add("apiError", errors);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "EventControllerById Get Request Failure", ex = apiError, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // A successful create returns HTTP 200 with the saved model.
            return response;
        }
                
        /// <summary>
        /// Updates Event.
        /// </summary>
        /// <param name="eventModel"></param>
        /// <returns>JSResponse (Object containing success, model (lists, etc.), and error list)</returns>
        [Route("~/api/events/v{version:regex(1|2)}/{uid}")]
        [HttpPut]
        public JSResponse<EventModel> Put(String uid, [FromBody()] EventInsertUpdateModel eventModel)
        {
            // Same route template as Get(uid), Delete and PatchUpdate; only the HTTP verb tells
            // them apart.
            JSResponse<EventModel> response = new JSResponse<EventModel>();
            UserViewModel user = new UserViewModel();
            IManageEvents manageEvent = new ManageEvents();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerById Get Request Start" });

            try
            {
                // Checks our auth settings at the user, group, and system level then adds objects to user object...
                // Should always be added inside of the controller method and include a check for UserViewModel.
                ClaimsPrincipal claims = User as ClaimsPrincipal;

                // Updating requires Update rights; the stat is typed U with optionId W_EVENT.
                if (!this.manageDomain.InitializeDomain(ref user, claims, Request, AuthDomain.Event, AuthLevel.Update, new List<String>() { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "U", optionId = "W_EVENT" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<String>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to get one Event Start", username = user.user.webUserID });
                // The uid from the URL path and the posted body both go to the four-argument
                // SaveEvent overload, along with the response.
                EventModel model = manageEvent.SaveEvent(user, uid, eventModel, response);

                response.success = true;
                response.model = model;

                if (model == null)
                {
                    // A null result throws a 500 here, where Post returns 200 for the same case;
                    // the catch then adds apiError.
                    response.success = false;
                    response.error.Add("nullError", new List<String>() { "Execution Returned A Null. There may not be an Event with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be an Event with that ID.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerById Get Request Success", username = user.user.webUserID });
            }
            catch (Exception apiError)
            {
                response.success = false;
                List<String> errors = new List<String>();
                // The apiError list starts with Failed to Update Data for this action.
                errors.Add("Failed to Update Data");
                errors.Add(apiError.Message);
                if (apiError.InnerException != null) errors.Add(apiError.InnerException.Message);
                response.error.Add("apiError", errors);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "EventControllerById Get Request Failure", ex = apiError, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // A successful update returns HTTP 200 with the saved model.
            return response;
        }
        
        /// <summary>
        /// Deletes an Event.
        /// </summary>
        /// <param name="uid"></param>
        /// <returns>JSResponse (Object containing success, model (lists, etc.), and error list)</returns>
        [Route("~/api/events/v{version:regex(1|2)}/{uid}")]
        [HttpDelete]
        public JSResponse<Boolean> Delete(String uid)
        {
            // The model is a Boolean, and false counts as a failure.
            JSResponse<Boolean> response = new JSResponse<Boolean>();
            UserViewModel user = new UserViewModel();
            IManageEvents manageEvent = new ManageEvents();

            // Logged before initialization, so without a username.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerDelete Get Request Start" });

            try
            {
                // Checks our auth settings at the user, group, and system level then adds objects to user object...
                // Should always be added inside of the controller method and include a check for UserViewModel.
                ClaimsPrincipal claims = User as ClaimsPrincipal;

                // Delete passes a one-element list holding App.M.ClientId, where the other writes
                // pass two ids; it asks for Delete rights and a stat typed E for W_EVENT.
                if (!this.manageDomain.InitializeDomain(ref user, claims, Request, AuthDomain.Event, AuthLevel.Delete, new List<String>() { App.M.ClientId }, new StatModel { type = "E", optionId = "W_EVENT" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<String>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to EventDelete Start", username = user.user.webUserID });
                // DeleteEvent receives only the user and the uid from the path; no request body is
                // read.
                Boolean model = manageEvent.DeleteEvent(user, uid);

                response.success = true;
                // Set before the check, so a failed delete still reports model false in the body.
                response.model = model;

                if (!model)
                {
                    // false from DeleteEvent becomes a 500 with a nullError entry, which then
                    // passes through the catch like the other checks and gains apiError.
                    response.success = false;
                    response.error.Add("nullError", new List<String>() { "Execution Returned False. There may not be an Event with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Execution Returned False. There may not be an Event with that ID.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerById Get Request Success", username = user.user.webUserID });
            }
            catch (Exception apiError)
            {
                response.success = false;
                List<String> errors = new List<String>();
                // The apiError list starts with Failed to Delete Data.
                errors.Add("Failed to Delete Data");
                errors.Add(apiError.Message);
                if (apiError.InnerException != null) errors.Add(apiError.InnerException.Message);
                response.error.Add("apiError", errors);

                // The failure log uses the EventDelete prefix, while the earlier messages in this
                // action use EventControllerDelete and EventControllerById.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "EventDelete Get Request Failure", ex = apiError, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // A successful delete returns HTTP 200 with model true.
            return response;
        }
        
        /// <summary>
        /// Updates Event With Json Data. Inserts New Record.
        /// </summary>
        /// <param name="matterModel"></param>
        /// <returns>JSResponse (Object containing success, model (lists, etc.), and error list)</returns>
        [Route("~/api/events/v{version:regex(1|2)}")]
        [HttpPatch]
        public JSResponse<EventModel> PatchInsert([FromBody()] EventCustomFieldModel matterModel)
        {
            // The body is an EventCustomFieldModel, not the EventInsertUpdateModel that Post and
            // Put take; the parameter name is matterModel but it binds to that type.
            JSResponse<EventModel> response = new JSResponse<EventModel>();
            UserViewModel user = new UserViewModel();
            IManageEvents manageEvent = new ManageEvents();

            // Logged before initialization, so without a username.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerUpdate Get Request Start" });

            try
            {
                // Checks our auth settings at the user, group, and system level then adds objects to user object...
                // Should always be added inside of the controller method and include a check for UserViewModel.
                ClaimsPrincipal claims = User as ClaimsPrincipal;

                // This checks Insert rights on the Event domain, as Post does, and records a "W_MATTER" stat.
                if (!this.manageDomain.InitializeDomain(ref user, claims, Request, AuthDomain.Event, AuthLevel.Insert, new List<String>() { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "U", optionId = "W_MATTER" }, response))
                {
                    // The checks use Insert rights on the Event domain, with a stat typed U for
                    // W_MATTER.
                    response.success = false;
                    response.error.Add("initializationError", new List<String>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to ContactControllerUpdate Start", username = user.user.webUserID });
                // The two-argument-plus-response PatchEvent overload, with no uid, serves the
                // insert case; PatchUpdate calls the overload that takes a uid.
                var model = manageEvent.PatchEvent(user, matterModel, response);

                response.success = true;
                // The result is an EventModel, set on the response before the null check.
                response.model = model;
                if (model == null)
                {
                    // A null patch result becomes a 500 with a nullError entry, then gains
                    // apiError in the catch.
                    response.success = false;
                    response.error.Add("nullError", new List<String>() { "Execution Returned A Null. There may not be a Contact with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Event with that ID.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerUpdate Get Request Success", username = user.user.webUserID });
            }
            catch (Exception apiError)
            {
                response.success = false;
                List<String> errors = new List<String>();
                // The apiError list starts with Failed to Update Data, as in Put.
                errors.Add("Failed to Update Data");
                errors.Add(apiError.Message);
                if (apiError.InnerException != null) errors.Add(apiError.InnerException.Message);
                response.error.Add("apiError", errors);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "EventControllerUpdate Get Request Failure", ex = apiError, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // A successful patch insert returns HTTP 200 with the resulting EventModel.
            return response;
        }
        
        /// <summary>
        /// Updates Event With Json Data. Updates Existing Record.
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="eventModel"></param>
        /// <returns>JSResponse (Object containing success, model (lists, etc.), and error list)</returns>
        [Route("~/api/events/v{version:regex(1|2)}/{uid}")]
        [HttpPatch]
        public JSResponse<EventModel> PatchUpdate(String uid, [FromBody()] EventCustomFieldModel eventModel)
        {
            // Shares its route template with Get(uid), Put and Delete; PATCH selects this action.
            JSResponse<EventModel> response = new JSResponse<EventModel>();
            UserViewModel user = new UserViewModel();
            IManageEvents manageEvent = new ManageEvents();

            // Logged before initialization, so without a username.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerUpdate Get Request Start" });

            try
            {
                // Checks our auth settings at the user, group, and system level then adds objects to user object...
                // Should always be added inside of the controller method and include a check for UserViewModel.
                ClaimsPrincipal claims = User as ClaimsPrincipal;

                // Rights are checked against the Event domain and the stat is recorded as
                // "W_EVENT".
                if (!this.manageDomain.InitializeDomain(ref user, claims, Request, AuthDomain.Event, AuthLevel.Update, new List<String>() { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "U", optionId = "W_EVENT" }, response))
                {
                    // Reached when the Update-level initialization fails; the response then leaves
                    // as a 500 through the catch.
                    response.success = false;
                    response.error.Add("initializationError", new List<String>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to ContactControllerUpdate Start", username = user.user.webUserID });
                // The uid from the path and the EventCustomFieldModel body go to the PatchEvent
                // overload that takes a uid, along with the response.
                var model = manageEvent.PatchEvent(user, uid, eventModel, response);

                response.success = true;
                // The model is attached before the null check, as in the other write actions.
                response.model = model;
                if (model == null)
                {
                    // A null result throws a 500 here, unlike Post and Get(uid), which return 200
                    // with success false in that case.
                    response.success = false;
                    response.error.Add("nullError", new List<String>() { "Execution Returned A Null. There may not be a Matter with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Event with that ID.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "EventControllerUpdate Get Request Success", username = user.user.webUserID });
            }
            catch (Exception apiError)
            {
                // Same error collection as PatchInsert: heading, exception message, optional inner
                // message under apiError.
                response.success = false;
                List<String> errors = new List<String>();
                errors.Add("Failed to Update Data");
                errors.Add(apiError.Message);
                if (apiError.InnerException != null) errors.Add(apiError.InnerException.Message);
                response.error.Add("apiError", errors);

                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "EventControllerUpdate Get Request Failure", ex = apiError, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // A successful patch update returns HTTP 200 with the patched EventModel.
            return response;
        }

    }
}
