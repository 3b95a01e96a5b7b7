/*
 * Serves read-only HTTP endpoints that return user groups as lists of string-keyed dictionaries
 * wrapped in a JSResponse. Each action starts with an empty UserViewModel and lets
 * ManageDomain.InitializeDomain fill it from the caller's claims principal and check View access
 * on the User domain. The action then passes that user to the client-portal view model to fetch
 * the rows. Failed checks add entries to response.error and throw an HttpResponseException, which
 * the action's own catch block receives, so every action returns its JSResponse instead of an
 * error status. The POST paging route reuses the GET logic unchanged.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using Apps = LorraTia.Common.Models.App;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.UserGroup.Service;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Every route needs an authenticated caller, and the version segment accepts only 1 or 2, so a
    /// path such as api/userGroup/v3 matches no route in this controller.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/userGroup/v{version:regex(1|2)}")]
    public class UserGroupController : ApiController
    {
        /// <summary>
        /// Runs the user-group queries. It is created together with the controller, and Web API's
        /// default activator creates a controller per request, so each request gets its own
        /// instance.
        /// </summary>
        IManageUserGroupClientPortalViewModel manageUserGroupClientPortalViewModel = new ManageUserGroupClientPortalViewModel();
        /// <summary>
        /// Fills the user and runs the access check at the start of every action through
        /// InitializeDomain.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Singleton logger. Each entry passes both the message level and the user's logger level.
        /// </summary>
        private Logger log = Logger.Instance;

        // Controller for User Group
        // UserGroup Controller Constructor
        public UserGroupController(){}

        // Rest methods

        [Route("~/api/userGroup/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PagingPost([FromBody]Paging paging)
        {
            // Lets a client send the paging settings in a POST body. The result, checks and error
            // handling are exactly those of Get, because this simply returns Get's response.
            return Get(paging);
        }

        [HttpGet]
        [Route("~/api/userGroup/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<string, string>>> Get([FromBody]Paging paging)
        {
            // Created before the try so that the catch block can fill its error map and the same
            // object is returned on every path.
            var response = new JSResponse<List<Dictionary<string, string>>>();
            // Starts empty and is filled by InitializeDomain through ref. Its logLevel is passed
            // as the logger level to each log call in this method.
            UserViewModel user = new UserViewModel();

            // Logged before initialization, so user.logLevel is whatever a fresh UserViewModel
            // holds and no username is attached.
            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = user.logLevel,
                message = "UserGroupController Get Request Start"
            }); 

            try
            {
                //Initialize the necessary values to check the system for access rights
                var principal = User as System.Security.Claims.ClaimsPrincipal;

                //Using the initialize method assign values to the domain
                if(manageDomain.InitializeDomain(ref user, principal, Request, 
                    AuthDomain.User, 
                    AuthLevel.View, 
                    new List<string>() { Apps.CP.ClientId, Apps.M.ClientId }, 
                    new StatModel { 
                        type = "Q", 
                        optionId="W_USER" }, response) == false){
                    // Initialization returned false, so the request is marked failed and the
                    // reason is recorded under initializationError.
                    response.success = false;
                    response.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = user.logLevel,
                        message = "Controller failed to Initialize.",
                        username = user.user.webUserID
                    });

                    // Paging is cleared so that no paging data goes out with a failed response.
                    response.paging = null;
                    // This exception is raised inside the try, so the catch below receives it,
                    // adds an apiError entry, and the method returns response rather than this 500
                    // error response.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new System.Web.Http.HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = user.logLevel,
                    message = "Call to UserGroup Start",
                    username = user.user.webUserID
                }); 

                // Queries with the initialized user and the caller's paging settings. A missing
                // body reaches the view model as the paging value unchanged.
                List<Dictionary<string,string>> userGroups = manageUserGroupClientPortalViewModel.GetUserGroupClientPortalViewModel(user, paging);

                // Success is set before the checks so that any check that fails can switch it back
                // to false.
                response.success = true;
                response.model = userGroups;

                // Zero groups counts as a failure: the Info entry is added and the exception sends
                // the request to the catch block like any other error.
                if (userGroups.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<string>() {
                        "Query Did Not Return Any Results", "Try Different Parameters" });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = user.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = user.user.webUserID
                    });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new System.Web.Http.HttpError() { { "message", response } }));
                }
                   
                
                // Reports a null result under nullError, using the same exception path as the
                // checks above.
                if (userGroups == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string>() { "Execution Returned A Null" });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = user.logLevel,
                        message = "Execution Returned A Null",
                        username = user.user.webUserID
                    });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new System.Web.Http.HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = user.logLevel,
                    message = "UserGroupController Get Request Success",
                    username = user.user.webUserID
                });
            }
            catch (Exception ex)
            {
                // Every failure ends here, including the three checks above. The list holds a
                // fixed message, the exception message and, if there is one, the inner exception
                // message. For example, an empty result leaves success false with both an Info
                // entry and an apiError entry.
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);

                // Logged at ERROR with the exception attached, unlike the DEBUG entries on the
                // other paths.
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = user.logLevel,
                    message = "UserGroupController Get Request Failure",
                    ex = ex,
                    username = user.user.webUserID
                });
            }


            // Returned with HTTP 200 even when success is false, because the thrown error
            // responses never leave the method. Callers must read success and error.
            return response;
        }

        // GET api/UserGroup by operator v1
        [HttpGet]
        [Route("~/api/userGroup/v{version:regex(1|2)}/operator/{appOperator}")]
        public JSResponse<List<Dictionary<string, string>>> GetUserGroupsByCodeType(string appOperator)
        {
            // Same flow as Get but filtered by the appOperator route segment. For example, GET
            // api/userGroup/v1/operator/X passes X to GetUserGroupCPVMByOperator.
            var response = new JSResponse<List<Dictionary<string, string>>>();
            UserViewModel user = new UserViewModel();

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = user.logLevel,
                message = "UserGroupController Get Request Start"
            });

            // The access check passes the same arguments as Get: View on the User domain, with the
            // CP and M client IDs and the same stat model.
            try
            {
                //Initialize the necessary values to check the system for access rights

                var principal = User as System.Security.Claims.ClaimsPrincipal;

                //Using the initialize method assign values to the domain
                if (manageDomain.InitializeDomain(ref user, principal, Request,
                    AuthDomain.User,
                    AuthLevel.View,
                    new List<string>() { Apps.CP.ClientId, Apps.M.ClientId},
                    new StatModel {
                        type = "Q",
                        optionId = "W_USER" }, response) == false)
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = user.logLevel,
                        message = "Controller failed to Initialize.",
                        username = user.user.webUserID
                    });

                    response.paging = null;
                    // Caught by the catch block below, like every other throw in this try.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new System.Web.Http.HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = user.logLevel,
                    message = "Call to UserGroup Start",
                    username = user.user.webUserID
                });

                // The operator route value is passed to the view model unchanged; this controller
                // does no validation of it.
                List<Dictionary<string, string>> usergroupQueryable = manageUserGroupClientPortalViewModel.GetUserGroupCPVMByOperator(user, appOperator);

                response.success = true;
                response.model = usergroupQueryable;

                // Zero rows count as a failure and produce the same Info and apiError entries as
                // in Get.
                if (usergroupQueryable.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<string>() {
                        "Query Did Not Return Any Results", "Try Different Parameters" });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = user.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = user.user.webUserID
                    });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new System.Web.Http.HttpError() { { "message", response } }));
                }


                if (usergroupQueryable == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string>() { "Execution Returned A Null" });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = user.logLevel,
                        message = "Execution Returned A Null",
                        username = user.user.webUserID
                    });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new System.Web.Http.HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = user.logLevel,
                    message = "UserGroupController Get Request Success",
                    username = user.user.webUserID
                });
            }
            catch (Exception ex)
            {
                // Same error shape as Get: a fixed message, the exception message, then the inner
                // exception message when there is one.
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = user.logLevel,
                    message = "UserGroupController Get Request Failure",
                    ex = ex,
                    username = user.user.webUserID
                });
            }

            // Returned on every path with HTTP 200, so success and error carry the outcome.
            return response;
        }
    }
}
