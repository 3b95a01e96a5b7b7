/*
 * Serves matter records over Web API, either as lists of string dictionaries or as a single string
 * dictionary. There is a version 1/2 family and a version 3 family, and each has a filtered list,
 * a lookup by uid and a mobile list backed by the wMatterExt service methods. Every GET action
 * follows the same path: build an empty envelope, let manageDomain authorize the caller and fill
 * the user for a fixed set of client ids, call the service, then copy the paging and rows into the
 * envelope. Each failure becomes an HttpResponseException whose body holds the envelope under a
 * "message" key, so callers get the same shape on 404 and 500 as on success. The POST actions only
 * pass the body's paging on to their GET twins.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Security.Claims;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Http.Results;


namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Authorize rejects unauthenticated callers before any action runs. Each action's own "~/"
    /// route overrides this prefix, so the real paths come from the method attributes. The version
    /// segment only has to match its constraint. No action takes version as a parameter, so v1 and
    /// v2 give the same results.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/matters/filteredsql/v{version:regex(1|2)}")]
    public class MatterClientPortalController : ApiController
    {
        /// <summary>
        /// Used only by the version 3 actions. Because these fields have initializers, each
        /// controller instance builds its own service objects.
        /// </summary>
        public IManageMatterClientPortalViewModelV3 manageMatterClientPortalViewModelV3 = new ManageMatterClientPortalViewModelV3();
        /// <summary>
        /// Service for the version 1 and 2 actions. Its list and uid methods also receive the
        /// response envelope, but its wMatterExt method does not.
        /// </summary>
        public IManageMatterClientPortalViewModel manageMatterClientPortalViewModel = new ManageMatterClientPortalViewModel();
        /// <summary>
        /// Every GET action calls this first, to authorize the caller and fill the UserViewModel
        /// through a ref argument before any data call.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Each log call passes the message level and the user's logLevel as the logger level, so
        /// whether an entry is written depends on both.
        /// </summary>
        Logger log = Logger.Instance;
        /// <summary>
        /// POST form of the filtered list, so clients can send the Paging object in a POST body. It
        /// returns, or throws, whatever GetMatterViaGenSQLwFilter returns or throws.
        /// </summary>
        [Route("~/api/matters/filteredsql/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostMatterViaGenSQLwFilter([FromBody] Paging paging)
        {
            // The paging is passed on unchanged, including null when the request has no body.
            return GetMatterViaGenSQLwFilter(paging);
        }

        /// <summary>
        /// This action returns a paged list of matters as string dictionaries. Callers from the CP,
        /// M and JALNOBEX apps are allowed. An empty result gives a 404, and any other failure gives a
        /// 500. In both cases the envelope carries the errors and its paging is null.
        /// </summary>
        [Route("~/api/matters/filteredsql/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<string, string>>> GetMatterViaGenSQLwFilter([FromBody] Paging paging)
        {
            // Paging starts as an empty Paging, so a successful call without paging in the request
            // still returns a non-null paging object. Every failure path sets it back to null.
            JSResponse<List<Dictionary<string, string>>> response = new JSResponse<List<Dictionary<string, string>>>();
            response.paging = new Paging();

            // The user starts empty and InitializeDomain fills it later. So this first log entry
            // uses the default logLevel and carries no username.
            UserViewModel user = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Start" });

            try
            {
                // The cast yields null if the principal isn't a ClaimsPrincipal, and
                // InitializeDomain receives it as it is.
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // The caller must reach View level on the Matter domain and come from one of the
                // three listed client ids. The StatModel (type "Q", optionId "W_MATTER") and the
                // envelope are passed in as well. A false return is reported as a 500, not as a
                // 401 or 403.
                if (!manageDomain.InitializeDomain(ref user, principal, Request, 
                    AuthDomain.Matter, AuthLevel.View, 
                    new List<string>() { App.CP.ClientId, App.M.ClientId, App.JALNOBEX.ClientId}, 
                    new StatModel() { type = "Q", optionId = "W_MATTER" }, response))
                {
                    response.success = false;
                    // The error key tells the caller which stage failed: initializationError here,
                    // Info for no rows, nullError for the null branch and apiError for exceptions.
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    // The whole envelope is placed in an HttpError under "message", so the error
                    // body nests success, error and the null paging inside that key. Throwing
                    // HttpResponseException is how this typed action sends a status other than
                    // 200.
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Call to MatterClientPortalController Start", username = user.user.webUserID });
                // The envelope is passed to the service too, so the service can add to it before
                // the controller sets success and model.
                IEnumerable<Dictionary<string, string>> matters = manageMatterClientPortalViewModel.GetMatterClientPortalViewModel(user, paging, response);

                // The request's paging, as it stands after the service call, replaces the empty
                // default. A null request paging keeps the default.
                if (paging != null)
                    response.paging = paging;
                response.success = true;
                // ToList turns the rows into the model before the empty check runs.
                response.model = matters.ToList();

                // Example: a filter that matches no matters gives zero rows. success becomes
                // false, Info gets its two hints, paging is cleared and the caller receives a 404
                // carrying that envelope.
                if (matters.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.NotFound, message));
                }

                // This branch records a nullError entry and answers 500 with the same envelope
                // shape as the other failures.
                if (matters == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                // Reached only when rows exist. The method then falls through to return the
                // envelope with success true.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Success", username = user.user.webUserID });
            }
            catch (HttpResponseException)
            {
                // A bare throw keeps the original exception and the response it carries.
                throw;
            }
            catch (Exception e)
            {
                // Any other exception ends here, whether it comes from InitializeDomain, the
                // service or building the model.
                response.success = false;
                List<string> exceptionMessages = new List<string>();
                exceptionMessages.Add("Failed to Retrieve Data");
                // Example: an exception "A" that wraps "B" gives apiError = ["Failed to Retrieve
                // Data", "A", "B"]. Only one level of inner exception is read.
                exceptionMessages.Add(e.Message);
                if (e.InnerException != null)
                    exceptionMessages.Add(e.InnerException.Message);
                response.error.Add("apiError", exceptionMessages);
                // Logged at DEBUG with the exception attached, unlike the INFO entries on the
                // other failure paths. The username is whatever InitializeDomain left in user.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Failure", ex = e, username = user.user.webUserID });
                response.paging = null;
                var message = new HttpError();
                message.Add("message", response);
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }

            // Only the success path returns normally. Every failure leaves by throwing.
            return response;
        }

        /// <summary>
        /// Looks up a single matter by the uid route segment and accepts only the CP client id.
        /// Paging comes from the body and is only echoed back.
        /// </summary>
        [Route("~/api/matters/filteredsql/v{version:regex(1|2)}/{uid}")]
        public JSResponse<Dictionary<string, string>> GetMatterByUid([FromBody] Paging paging, string uid)
        {
            // The model here is one dictionary rather than a list, but the envelope follows the
            // same rules as the list actions.
            JSResponse<Dictionary<string, string>> response = new JSResponse<Dictionary<string, string>>();
            response.paging = new Paging();

            UserViewModel user = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Start" });

            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Only CP is accepted here. So an M or JALNOBEX caller that can use the list route
                // fails initialization on this one and gets a 500.
                if (!manageDomain.InitializeDomain(ref user, principal, Request, 
                    AuthDomain.Matter, AuthLevel.View, 
                    new List<string>() { App.CP.ClientId }, 
                    new StatModel() { type = "Q", optionId = "W_MATTER" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Call to MatterClientPortalController Start", username = user.user.webUserID });
                // The service returns key/value pairs for the uid and, as in the list call,
                // receives the envelope.
                IEnumerable<KeyValuePair<string, string>> matters = manageMatterClientPortalViewModel.GetMatterClientPortalViewModelByUid(user, uid, response);

                if (paging != null)
                    response.paging = paging;
                response.success = true;
                // ToDictionary throws if two pairs share a key or a key is null. That exception
                // reaches the general catch and becomes a 500 apiError.
                response.model = matters.ToDictionary(e => e.Key, e => e.Value);

                // Same nullError branch as in the list action. Here it sits before the empty
                // check.
                if (matters == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                // Example: a uid with no pairs gives an empty dictionary, then a 404 with the two
                // Info hints and a null paging.
                if (matters.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.NotFound, message));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Success", username = user.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                response.success = false;
                List<string> exceptionMessages = new List<string>();
                exceptionMessages.Add("Failed to Retrieve Data");
                // The messages are built the same way as in the list action: a fixed first line,
                // the exception message and at most one inner message.
                exceptionMessages.Add(e.Message);
                if (e.InnerException != null)
                    exceptionMessages.Add(e.InnerException.Message);
                response.error.Add("apiError", exceptionMessages);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Failure", ex = e, username = user.user.webUserID });
                response.paging = null;
                var message = new HttpError();
                message.Add("message", response);
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }

            // Returns the single dictionary with success true and the echoed paging.
            return response;
        }

        /// <summary>
        /// POST form of the mobile list under api/matters/mobile. It passes the body's paging to
        /// GetMatterwMatterExt.
        /// </summary>
        [Route("~/api/matters/mobile/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string,string>>> PostMatterwMatterExtwFilter([FromBody] Paging paging)
        {
            return GetMatterwMatterExt(paging);
        }

        /// <summary>
        /// GET form of the mobile list for versions 1 and 2. It uses the same envelope rules as the
        /// filtered list.
        /// </summary>
        [Route("~/api/matters/mobile/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<string, string>>> GetMatterwMatterExt([FromBody] Paging paging)
        {
            // As in the other actions, paging starts non-null and is cleared on every failure.
            JSResponse<List<Dictionary<string, string>>> response = new JSResponse<List<Dictionary<string,string>>>();
            response.paging = new Paging();

            UserViewModel user = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Start" });

            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // The mobile list accepts the M and CSTS client ids, a different set from the
                // filtered list. A CP caller fails here with a 500.
                if (!manageDomain.InitializeDomain(ref user, principal, Request,
                    AuthDomain.Matter, AuthLevel.View,
                    new List<string>() { App.M.ClientId, App.CSTS.ClientId },
                    new StatModel() { type = "Q", optionId = "W_MATTER" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Call to MatterClientPortalController Start", username = user.user.webUserID });
                // Unlike the other service calls, this one gets no envelope, so only this
                // controller writes into response.
                IEnumerable<Dictionary<string, string>> matters = manageMatterClientPortalViewModel.GetMatterClientPortalViewModelwMatterExt(user, paging);

                if (paging != null)
                    response.paging = paging;
                response.success = true;
                // The rows are turned into the model before the empty check, as in the filtered
                // list.
                response.model = matters.ToList();

                // An empty result gives the same 404 Info envelope as the filtered list.
                if (matters.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.NotFound, message));
                }

                // This branch records nullError and answers 500 in the shared envelope shape.
                if (matters == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Success", username = user.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                response.success = false;
                List<string> exceptionMessages = new List<string>();
                exceptionMessages.Add("Failed to Retrieve Data");
                exceptionMessages.Add(e.Message);
                // Example: a failure with no inner exception gives apiError = ["Failed to Retrieve
                // Data", message], two entries.
                if (e.InnerException != null)
                    exceptionMessages.Add(e.InnerException.Message);
                response.error.Add("apiError", exceptionMessages);
                // The failure is logged at DEBUG with the exception, so a logger set above DEBUG
                // may not record it.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Failure", ex = e, username = user.user.webUserID });
                response.paging = null;
                var message = new HttpError();
                message.Add("message", response);
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }

            // Returned only when rows exist and success is true.
            return response;
        }

        /// <summary>
        /// POST form of the version 3 filtered list. The regex(3) constraint keeps these paths
        /// apart from the 1|2 routes, so each version number reaches exactly one family.
        /// </summary>
        [Route("~/api/matters/filteredsql/v{version:regex(3)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostMatterViaGenSQLwFilterV3([FromBody] Paging paging)
        {
            // The paging is passed on unchanged, including null.
            return GetMatterViaGenSQLwFilterV3(paging);
        }

        /// <summary>
        /// This is the version 3 counterpart of the filtered SQL list. It uses the V3 service and
        /// accepts only the CP and M client ids, dropping JALNOBEX.
        /// </summary>
        [Route("~/api/matters/filteredsql/v{version:regex(3)}")]
        public JSResponse<List<Dictionary<string, string>>> GetMatterViaGenSQLwFilterV3([FromBody] Paging paging)
        {
            // Same envelope setup as the version 1/2 list: paging starts empty and becomes null on
            // failure.
            JSResponse<List<Dictionary<string, string>>> response = new JSResponse<List<Dictionary<string, string>>>();
            response.paging = new Paging();

            UserViewModel user = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Start" });

            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // The domain, the level and the StatModel match the version 1/2 actions, so only
                // the client list and the service differ.
                if (!manageDomain.InitializeDomain(ref user, principal, Request,
                    AuthDomain.Matter, AuthLevel.View,
                    new List<string>() { App.CP.ClientId, App.M.ClientId},
                    new StatModel() { type = "Q", optionId = "W_MATTER" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Call to MatterClientPortalController Start", username = user.user.webUserID });
                // The V3 service receives the envelope as well, as its version 1/2 counterpart
                // does.
                IEnumerable<Dictionary<string, string>> matters = manageMatterClientPortalViewModelV3.GetMatterClientPortalViewModelV3(user, paging, response);

                // The request paging, as it stands after the call, replaces the empty default when
                // it is present.
                if (paging != null)
                    response.paging = paging;
                response.success = true;
                response.model = matters.ToList();

                // Zero rows give a 404 with the Info hints, as in the other list actions.
                if (matters.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.NotFound, message));
                }

                // This branch records nullError and answers 500 in the shared envelope shape.
                if (matters == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Success", username = user.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                response.success = false;
                List<string> exceptionMessages = new List<string>();
                exceptionMessages.Add("Failed to Retrieve Data");
                exceptionMessages.Add(e.Message);
                if (e.InnerException != null)
                    exceptionMessages.Add(e.InnerException.Message);
                response.error.Add("apiError", exceptionMessages);
                // The failure is logged at DEBUG with the exception, after apiError has been
                // filled.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Failure", ex = e, username = user.user.webUserID });
                response.paging = null;
                var message = new HttpError();
                message.Add("message", response);
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }

            // Returned only on success.
            return response;
        }

        /// <summary>
        /// Version 3 lookup by uid. It accepts only CP and uses the V3 service.
        /// </summary>
        [Route("~/api/matters/filteredsql/v{version:regex(3)}/{uid}")]
        public JSResponse<Dictionary<string, string>> GetMatterByUidV3([FromBody] Paging paging, string uid)
        {
            JSResponse<Dictionary<string, string>> response = new JSResponse<Dictionary<string, string>>();
            response.paging = new Paging();

            UserViewModel user = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Start" });

            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // A caller from any client other than CP fails initialization and gets a 500.
                if (!manageDomain.InitializeDomain(ref user, principal, Request,
                    AuthDomain.Matter, AuthLevel.View,
                    new List<string>() { App.CP.ClientId },
                    new StatModel() { type = "Q", optionId = "W_MATTER" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Call to MatterClientPortalController Start", username = user.user.webUserID });
                // The V3 service returns key/value pairs for the uid and receives the envelope.
                IEnumerable<KeyValuePair<string, string>> matters = manageMatterClientPortalViewModelV3.GetMatterClientPortalViewModelByUidV3(user, uid, response);

                if (paging != null)
                    response.paging = paging;
                response.success = true;
                // A duplicate or null key makes ToDictionary throw, which the general catch
                // reports as a 500 apiError.
                response.model = matters.ToDictionary(e => e.Key, e => e.Value);

                // Same nullError branch as in GetMatterByUid, placed before the empty check.
                if (matters == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                // Example: a uid with no pairs gives a 404 with the Info hints and a null paging.
                if (matters.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.NotFound, message));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Success", username = user.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                response.success = false;
                List<string> exceptionMessages = new List<string>();
                exceptionMessages.Add("Failed to Retrieve Data");
                exceptionMessages.Add(e.Message);
                if (e.InnerException != null)
                    exceptionMessages.Add(e.InnerException.Message);
                response.error.Add("apiError", exceptionMessages);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Failure", ex = e, username = user.user.webUserID });
                response.paging = null;
                var message = new HttpError();
                message.Add("message", response);
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }

            // Returns the dictionary with success true.
            return response;
        }

        /// <summary>
        /// POST form of the version 3 mobile list. It passes the body's paging to
        /// GetMatterwMatterExtV3.
        /// </summary>
        [Route("~/api/matters/mobile/v{version:regex(3)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostMatterwMatterExtwFilterV3([FromBody] Paging paging)
        {
            return GetMatterwMatterExtV3(paging);
        }

        /// <summary>
        /// Version 3 mobile list. It accepts the same M and CSTS clients as the version 1/2 mobile
        /// list, and only the service instance differs.
        /// </summary>
        [Route("~/api/matters/mobile/v{version:regex(3)}")]
        public JSResponse<List<Dictionary<string, string>>> GetMatterwMatterExtV3([FromBody] Paging paging)
        {
            JSResponse<List<Dictionary<string, string>>> response = new JSResponse<List<Dictionary<string, string>>>();
            response.paging = new Paging();

            UserViewModel user = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Start" });

            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Same client list as GetMatterwMatterExt. Any other client fails initialization
                // with a 500.
                if (!manageDomain.InitializeDomain(ref user, principal, Request,
                    AuthDomain.Matter, AuthLevel.View,
                    new List<string>() { App.M.ClientId, App.CSTS.ClientId },
                    new StatModel() { type = "Q", optionId = "W_MATTER" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Call to MatterClientPortalController Start", username = user.user.webUserID });
                // As in the version 1/2 mobile call, the envelope is not passed, so the service
                // cannot add errors to it.
                IEnumerable<Dictionary<string, string>> matters = manageMatterClientPortalViewModelV3.GetMatterClientPortalViewModelwMatterExtV3(user, paging);

                if (paging != null)
                    response.paging = paging;
                response.success = true;
                // The rows are turned into the model before the empty check.
                response.model = matters.ToList();

                // Zero rows give the shared 404 Info envelope.
                if (matters.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.NotFound, message));
                }

                // This branch records nullError and answers 500 in the shared envelope shape.
                if (matters == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    var message = new HttpError();
                    message.Add("message", response);
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Success", username = user.user.webUserID });
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                response.success = false;
                List<string> exceptionMessages = new List<string>();
                exceptionMessages.Add("Failed to Retrieve Data");
                exceptionMessages.Add(e.Message);
                if (e.InnerException != null)
                    exceptionMessages.Add(e.InnerException.Message);
                response.error.Add("apiError", exceptionMessages);
                // The failure is logged at DEBUG with the exception attached.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Failure", ex = e, username = user.user.webUserID });
                response.paging = null;
                var message = new HttpError();
                message.Add("message", response);
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }

            // Returned only when rows exist, with success true and the echoed paging.
            return response;
        }
    }
}
