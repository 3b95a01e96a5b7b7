/*
 * Serves authenticated user endpoints under api/user/v1 or v2: the caller's who-am-i model,
 * inspection of the relay token sent in the Authorization header, resetting a stored user view
 * model, and setting a user's log level. Each action follows the same sequence: log a start entry,
 * call manageDomain.InitializeDomain to fill a fresh UserViewModel from the claims principal, call
 * a user service with that model, then log success. Failures raised inside the try, including the
 * HttpResponseExceptions thrown there, reach the catch, which adds an apiError entry, logs at
 * Error level and throws a 500 whose body carries the JSResponse under "message".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using System.Web.SessionState;
using System.Web.Routing;
using LorraTia.Common.Models;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Common;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Unauthenticated requests are rejected before any action runs, and the version segment of
    /// every route is constrained to 1 or 2.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/user/v{version:regex(1|2)}")]
    public class UserController : ApiController
    {
        /// <summary>
        /// Web API normally creates a controller per request, so each request gets its own
        /// ManageDomain instance.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Shared logger instance; each call passes the message's own level together with the level
        /// held by auth.
        /// </summary>
        private Logger log = Logger.Instance;

        public UserController()
        {
        }

        // GET api/user/
        [Route("")]
        public JSResponse<WhoAmIViewModel> Get()
        {
            // The response is filled in step by step; it is returned on success or embedded in the
            // error body on failure.
            JSResponse<WhoAmIViewModel> apiResults = new JSResponse<WhoAmIViewModel>();
            // The model starts empty and InitializeDomain fills it, so the start entry below logs
            // with the model's default level and no user name.
            UserViewModel auth = new UserViewModel();

            this.log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.Detail,
                logLevelOfLogger = auth.logLevel,
                message = "UserController Get Request Start"
            });

            try
            {
                // The as-cast gives null when the principal is not a ClaimsPrincipal, and
                // InitializeDomain receives that value unchanged.
                var principle = RequestContext.Principal as ClaimsPrincipal;

                // ============================================
                // Initialize Domain from Auth.
                // ============================================
                if (!this.manageDomain.InitializeDomain<WhoAmIViewModel>(ref auth, principle, this.Request, AuthDomain.User, AuthLevel.View, new List<string>() { Common.Models.App.CP.ClientId, Common.Models.App.M.ClientId, Common.Models.App.CSTS.ClientId }, new StatModel() { type = "Q", optionId = "W_USER" }, apiResults))
                {
                    // InitializeDomain returned false for this principal, request, user domain,
                    // View level and three-entry client list, so the response is marked failed
                    // under the initializationError key.
                    apiResults.success = false;
                    apiResults.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Detail,
                        logLevelOfLogger = auth.logLevel,
                        message = "Controller failed to Initialize.",
                        username = auth.user.webUserID
                    });

                    // Paging is cleared before the response object is embedded in the HttpError
                    // body built next.
                    apiResults.paging = null;
                    var resp = new HttpError();
                    resp.Add("message", apiResults);
                    // This throw sits inside the try, so the catch below receives it, appends an
                    // apiError entry holding this exception's message, logs at Error level and
                    // throws a new 500.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, resp));
                }

                // The service's only input describing the caller is the auth model that
                // InitializeDomain filled, which it receives through ref.
                IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Detail,
                    logLevelOfLogger = auth.logLevel,
                    message = "Call to User Start",
                    username = auth.user.webUserID
                });

                var model = manageUserViewModels.GetWhoAmIViewModelByWebUserId(auth);

                // success is set before the null check, so a non-null model needs no further
                // change, while a null model flips it back to false below.
                apiResults.success = true;
                apiResults.model = model;

                // A null model counts as a failure and is answered with a 500 rather than an empty
                // success.
                if (model == null)
                {
                    apiResults.success = false;
                    apiResults.error.Add("nullError", new List<string>() { "Execution Returned A Null" });

                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Detail,
                        logLevelOfLogger = auth.logLevel,
                        message = "Execution Returned A Null",
                        username = auth.user.webUserID
                    });

                    apiResults.paging = null;
                    var resp = new HttpError();
                    resp.Add("message", apiResults);
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, resp));
                }

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Detail,
                    logLevelOfLogger = auth.logLevel,
                    message = "UserController Get Request Success",
                    username = auth.user.webUserID
                });

            }
            catch (Exception ex)
            {
                apiResults.success = false;
                // Messages are kept in a fixed order: a generic text, the exception's message,
                // then the inner exception's message when there is one. A plain failure gives two
                // entries and a wrapped one gives three.
                List<string> messageList = new List<string>();
                messageList.Add("Failed to Retrieve Data");
                messageList.Add(ex.Message);
                // Only one level of inner exception is added, so deeper causes do not appear in
                // the list.
                if (ex.InnerException != null) messageList.Add(ex.InnerException.Message);
                // The error collection is keyed by category, so after an initialization or null
                // failure it already holds that entry and apiError is added next to it.
                apiResults.error.Add("apiError", messageList);

                // This entry is logged at Error rather than Detail and carries the exception
                // object itself, not just its message.
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = auth.logLevel,
                    message = "UserController Get Request Failure",
                    ex = ex,
                    username = auth.user.webUserID
                });

                apiResults.paging = null;
                var resp = new HttpError();
                resp.Add("message", apiResults);
                // The catch always ends in a throw, so the return below is reached only when the
                // try completes without an exception.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, resp));
            }

            return apiResults;
        }

        /// <summary>
        /// The ~ route bypasses the class prefix but spells it out again, giving
        /// api/user/v1/inspectrelaytoken or api/user/v2/inspectrelaytoken.
        /// </summary>
        [Route("~/api/user/v{version:regex(1|2)}/inspectrelaytoken")]
        [HttpGet]
        public JSResponse<RelayTokenModel> InspectRelayTokenModel()
        {
            // Uses the same initialization, logging and error handling as Get, including the same
            // client list and stat values; only the service call and the result type differ.
            JSResponse<RelayTokenModel> apiResults = new JSResponse<RelayTokenModel>();
            UserViewModel auth = new UserViewModel();

            this.log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.Detail,
                logLevelOfLogger = auth.logLevel,
                message = "UserController Get Request Start"
            });

            try
            {
                var principle = RequestContext.Principal as ClaimsPrincipal;

                // ============================================
                // Initialize Domain from Auth.
                // ============================================
                if (!this.manageDomain.InitializeDomain<RelayTokenModel>(ref auth, principle, this.Request, AuthDomain.User, AuthLevel.View, new List<string>() { Common.Models.App.CP.ClientId, Common.Models.App.M.ClientId, Common.Models.App.CSTS.ClientId }, new StatModel() { type = "Q", optionId = "W_USER" }, apiResults))
                {
                    // Failed initialization gets the same handling as in Get: an
                    // initializationError entry, then a throw that the catch below turns into a
                    // second 500.
                    apiResults.success = false;
                    apiResults.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Detail,
                        logLevelOfLogger = auth.logLevel,
                        message = "Controller failed to Initialize.",
                        username = auth.user.webUserID
                    });

                    apiResults.paging = null;
                    var resp = new HttpError();
                    resp.Add("message", apiResults);
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, resp));
                }

                IManageRelayTokens manageRelayTokens = new ManageRelayTokens();

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Detail,
                    logLevelOfLogger = auth.logLevel,
                    message = "Call to User Start",
                    username = auth.user.webUserID
                });

                // Parameter is the part of the Authorization header after the scheme, so for
                // "Bearer abc" the token passed on is "abc". If the header is absent,
                // Authorization is null, and the resulting exception is handled by the catch.
                string token = this.Request.Headers.Authorization.Parameter;

                // GetRelayToken receives the initialized auth and the raw token string, and its
                // result goes straight into the response model.
                var model = manageRelayTokens.GetRelayToken(auth, token);

                apiResults.success = true;
                apiResults.model = model;

                // A null token model is treated like a failed lookup and returned as a 500.
                if (model == null)
                {
                    apiResults.success = false;
                    apiResults.error.Add("nullError", new List<string>() { "Execution Returned A Null" });

                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Detail,
                        logLevelOfLogger = auth.logLevel,
                        message = "Execution Returned A Null",
                        username = auth.user.webUserID
                    });

                    apiResults.paging = null;
                    var resp = new HttpError();
                    resp.Add("message", apiResults);
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, resp));
                }

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Detail,
                    logLevelOfLogger = auth.logLevel,
                    message = "UserController Get Request Success",
                    username = auth.user.webUserID
                });

            }
            catch (Exception ex)
            {
                apiResults.success = false;
                List<string> messageList = new List<string>();
                messageList.Add("Failed to Retrieve Data");
                messageList.Add(ex.Message);
                if (ex.InnerException != null) messageList.Add(ex.InnerException.Message);
                apiResults.error.Add("apiError", messageList);

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = auth.logLevel,
                    message = "UserController Get Request Failure",
                    ex = ex,
                    username = auth.user.webUserID
                });

                apiResults.paging = null;
                var resp = new HttpError();
                resp.Add("message", apiResults);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, resp));
            }

            return apiResults;
        }


        /// <summary>
        /// PUT action whose username and companyid path segments are passed unchanged to the
        /// service; the log text below still calls it a Get request.
        /// </summary>
        [Route("~/api/user/v{version:regex(1|2)}/resetuvm/username/{username}/companyid/{companyid}")]
        [HttpPut]
        public JSResponse<string> ResetUVM(string username, string companyid)
        {
            JSResponse<string> apiResults = new JSResponse<string>();
            UserViewModel auth = new UserViewModel();

            this.log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.Detail,
                logLevelOfLogger = auth.logLevel,
                message = "ResetUVM Get Request Start"
            });

            try
            {
                var principle = RequestContext.Principal as ClaimsPrincipal;

                // ============================================
                // Initialize Domain from Auth.
                // ============================================
                if (!this.manageDomain.InitializeDomain<string>(ref auth, principle, this.Request, AuthDomain.User, AuthLevel.Update, new List<string>() { Common.Models.App.CP.ClientId, Common.Models.App.AL.ClientId, Common.Models.App.M.ClientId, Common.Models.App.CSTS.ClientId }, new StatModel() { type = "U", optionId = "W_USER" }, apiResults))
                {
                    // Unlike the read actions, this check asks for AuthLevel.Update with stat type
                    // U and a four-entry client list that also includes App.AL.
                    apiResults.success = false;
                    apiResults.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Detail,
                        logLevelOfLogger = auth.logLevel,
                        message = "Controller failed to Initialize.",
                        username = auth.user.webUserID
                    });

                    apiResults.paging = null;
                    var resp = new HttpError();
                    resp.Add("message", apiResults);
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, resp));
                }

                // By this point InitializeDomain has filled auth, so the entry carries the
                // caller's webUserID.
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Detail,
                    logLevelOfLogger = auth.logLevel,
                    message = "Call to ResetUVM Start",
                    username = auth.user.webUserID
                });

                // ResetUserViewModel receives apiResults and the caller's userCompany from auth,
                // together with the target username and companyid, so the service itself may set
                // fields on the response.
                IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

                var result = manageUserViewModels.ResetUserViewModel(auth, username, companyid, apiResults, auth.userCompany);

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Detail,
                    logLevelOfLogger = auth.logLevel,
                    message = "ResetUVM Get Request Success",
                    username = auth.user.webUserID
                });

            }
            catch (Exception ex)
            {
                // Failures here are reported under apiError with the same message list layout as
                // the read actions.
                apiResults.success = false;
                List<string> messageList = new List<string>();
                messageList.Add("Failed to Retrieve Data");
                messageList.Add(ex.Message);
                if (ex.InnerException != null) messageList.Add(ex.InnerException.Message);
                apiResults.error.Add("apiError", messageList);

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = auth.logLevel,
                    message = "ResetUVM Get Request Failure",
                    ex = ex,
                    username = auth.user.webUserID
                });

                apiResults.paging = null;
                var resp = new HttpError();
                resp.Add("message", apiResults);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, resp));
            }

            // On success, success and model hold whatever the JSResponse defaults and
            // ResetUserViewModel left in them, since this method sets neither.
            return apiResults;
        }


        /// <summary>
        /// Extends the resetuvm path with a loglevel segment that Web API binds to the LogLevel
        /// enum parameter, for example .../loglevel/Detail. A segment that matches no LogLevel
        /// value fails binding before this code runs.
        /// </summary>
        [Route("~/api/user/v{version:regex(1|2)}/resetuvm/username/{username}/companyid/{companyid}/loglevel/{loglevel}")]
        [HttpPut]
        public JSResponse<string> SetLogLevel(string username, string companyid, LogLevel logLevel)
        {
            JSResponse<string> apiResults = new JSResponse<string>();
            // As in the other actions, auth is empty until InitializeDomain runs, so the start
            // entry below uses the model's default log level.
            UserViewModel auth = new UserViewModel();

            this.log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.Detail,
                logLevelOfLogger = auth.logLevel,
                message = "ResetUVM Get Request Start"
            });

            try
            {
                var principle = RequestContext.Principal as ClaimsPrincipal;

                // ============================================
                // Initialize Domain from Auth.
                // ============================================
                if (!this.manageDomain.InitializeDomain<string>(ref auth, principle, this.Request, AuthDomain.User, AuthLevel.Update, new List<string>() { Common.Models.App.CP.ClientId, Common.Models.App.AL.ClientId }, new StatModel() { type = "U", optionId = "W_USER" }, apiResults))
                {
                    // The client list for this check has only App.CP and App.AL, two fewer entries
                    // than ResetUVM passes, while the level and stat values are the same.
                    apiResults.success = false;
                    apiResults.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.Detail,
                        logLevelOfLogger = auth.logLevel,
                        message = "Controller failed to Initialize.",
                        username = auth.user.webUserID
                    });

                    apiResults.paging = null;
                    var resp = new HttpError();
                    resp.Add("message", apiResults);
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, resp));
                }

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Detail,
                    logLevelOfLogger = auth.logLevel,
                    message = "Call to ResetUVM Start",
                    username = auth.user.webUserID
                });

                IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

                // The target username and companyid are passed together with the bound logLevel,
                // and apiResults is handed over so the service can write into it as
                // ResetUserViewModel does.
                var result = manageUserViewModels.SetLogLevel(auth, username, companyid, logLevel, apiResults);

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Detail,
                    logLevelOfLogger = auth.logLevel,
                    message = "ResetUVM Get Request Success",
                    username = auth.user.webUserID
                });

            }
            catch (Exception ex)
            {
                apiResults.success = false;
                List<string> messageList = new List<string>();
                messageList.Add("Failed to Retrieve Data");
                messageList.Add(ex.Message);
                if (ex.InnerException != null) messageList.Add(ex.InnerException.Message);
                // On failure, the initializationError entry, if present, stays beside apiError in
                // the response sent back.
                apiResults.error.Add("apiError", messageList);

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = auth.logLevel,
                    message = "ResetUVM Get Request Failure",
                    ex = ex,
                    username = auth.user.webUserID
                });

                apiResults.paging = null;
                var resp = new HttpError();
                resp.Add("message", apiResults);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, resp));
            }

            // Returns the response as the service left it; no success flag is set here.
            return apiResults;
        }
    }
}
