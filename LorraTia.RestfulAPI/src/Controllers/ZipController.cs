/*
 * Serves read-only zip endpoints: all zips, zips filtered by a code, and one zip by its integer
 * key. Each action starts with an empty UserViewModel and lets ManageDomain.InitializeDomain fill
 * it and check View access on the Zip domain, passing only the CP client ID. The action then asks
 * IManageZips for data using that user. Failures add entries to response.error and throw an
 * HttpResponseException, which the action's own catch block receives, so every action returns its
 * JSResponse with success false instead of an HTTP error. The list actions treat zero rows as
 * failure, while the key lookup treats only null as failure.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Setting.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using LorraTia.Common;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Zip.Model;
using LorraTia.Domain.Stat.Model;
using Apps = LorraTia.Common.Models.App;
using LorraTia.Domain.Zip.Service;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Authenticated callers only. The version must be 1 or 2, so the base route is api/zip/v1 or
    /// api/zip/v2.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/zip/v{version:regex(1|2)}")]
    public class ZipController : ApiController
    {
        /// <summary>
        /// Zip service used by the two list actions. GetZipById makes its own instance instead.
        /// </summary>
        public LorraTia.Domain.Zip.Service.IManageZips manageZips = new LorraTia.Domain.Zip.Service.ManageZips();
        /// <summary>
        /// Fills the user and runs the access check at the start of every action.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Singleton logger. Each entry carries the message level and the user's logger level.
        /// </summary>
        private Logger log = Logger.Instance;

        // Controller for Zip
        // Zip Controller Constructor
        public ZipController(){}

        // Rest methods

        // GET api/zip v1
        [Route("")]
        public JSResponse<IQueryable<ZipModel>> Get()
        {
            // No verb attribute is set, so Web API maps GET to this action by its Get name prefix,
            // and Route("") makes it answer the prefix itself, for example api/zip/v1. The
            // response is built outside the try so the catch block can fill it.
            var response = new JSResponse<IQueryable<ZipModel>>();
            UserViewModel user = new UserViewModel();

            // Logged before the user is initialized, so it uses a fresh UserViewModel's logLevel
            // and carries no username.
            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = user.logLevel,
                message = "ZipController Get Request Start"
            }); 

            try
            {
                //Initialize the necessary values to check the system for access rights
                var principal = User as System.Security.Claims.ClaimsPrincipal;

                //Using the initialize method assign values to the domain
                if(manageDomain.InitializeDomain(ref user, principal, Request, 
                    AuthDomain.Zip, 
                    AuthLevel.View, 
                    new List<string>() { Apps.CP.ClientId }, 
                    new StatModel { 
                        type = "Q", 
                        optionId="W_ZIP" }, response) == false){
                    // InitializeDomain returned false. Here only Apps.CP.ClientId is passed,
                    // unlike the user-group endpoints, which also pass the M client ID.
                    response.success = false;
                    response.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = user.logLevel,
                        message = "Controller failed to Initialize.",
                        username = user.user.webUserID
                    });

                    // Paging is cleared so that a failed response carries none.
                    response.paging = null;
                    // Thrown inside the try, so this 500 response is caught below and turned into
                    // an apiError entry, and the client receives the JSResponse instead.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new System.Web.Http.HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = user.logLevel,
                    message = "Call to Zip Start",
                    username = user.user.webUserID
                }); 

                // Zips are read in the context of the initialized user. AsQueryable gives the
                // IQueryable type the response model expects.
                IQueryable<ZipModel> zipQueryable = manageZips.GetZips(user).AsQueryable();

                // Set first so the checks below can switch it back to false.
                response.success = true;
                response.model = zipQueryable;

                // An empty zip list is reported as a failure under Info and sent through the
                // exception path, so the caller sees Info and apiError together.
                if (zipQueryable.Count() == 0)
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
                   
                
                // A null result is reported under nullError through the same exception path.
                if (zipQueryable == null)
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
                    message = "ZipController Get Request Success",
                    username = user.user.webUserID
                });
            }
            catch (Exception ex)
            {
                // All thrown errors land here. The list holds a fixed text, the exception message
                // and, when present, the inner exception message. For example, an empty result
                // gives an Info entry plus an apiError list starting with "Failed to Retrieve
                // Data".
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);

                // Logged at ERROR with the exception object attached, unlike the DEBUG entries
                // above.
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = user.logLevel,
                    message = "ZipController Get Request Failure",
                    ex = ex,
                    username = user.user.webUserID
                });
            }


            // Returned with HTTP 200 on every path, so success and error carry the outcome.
            return response;
        }

        // GET api/zip by type v1
        [HttpGet]
        [Route("~/api/zip/v{version:regex(1|2)}/code/{code}")]
        public JSResponse<IQueryable<ZipModel>> GetZipsByCodeType(string code)
        {
            // Same flow as Get but filtered by the code route segment. For example,
            // api/zip/v2/code/ABC passes ABC to GetZipsByCode.
            var response = new JSResponse<IQueryable<ZipModel>>();
            UserViewModel user = new UserViewModel();

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = user.logLevel,
                message = "ZipController Get Request Start"
            });

            // The access check passes the same arguments as Get, so both list endpoints run an
            // identical check.
            try
            {
                //Initialize the necessary values to check the system for access rights

                var principal = User as System.Security.Claims.ClaimsPrincipal;

                //Using the initialize method assign values to the domain
                if (manageDomain.InitializeDomain(ref user, principal, Request,
                    AuthDomain.Zip,
                    AuthLevel.View,
                    new List<string>() { Apps.CP.ClientId },
                    new StatModel {
                        type = "Q",
                        optionId = "W_ZIP" }, response) == false)
                {
                    // Initialization failed, so the reason is recorded under initializationError
                    // before the exception path.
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
                    // Caught by this method's catch block, like every throw in the try.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new System.Web.Http.HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = user.logLevel,
                    message = "Call to Zip Start",
                    username = user.user.webUserID
                });

                // The code string from the URL is passed to the service unchanged; this controller
                // does no validation of it.
                IQueryable<ZipModel> zipQueryable = manageZips.GetZipsByCode(user, code).AsQueryable();

                response.success = true;
                response.model = zipQueryable;

                // Zero matches for the code count as a failure, giving Info plus apiError.
                if (zipQueryable.Count() == 0)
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


                // The nullError path, with the same shape as in Get.
                if (zipQueryable == null)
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
                    message = "ZipController Get Request Success",
                    username = user.user.webUserID
                });
            }
            catch (Exception ex)
            {
                // Builds the same apiError list as Get: a fixed text, the exception message and an
                // optional inner exception message.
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
                    message = "ZipController Get Request Failure",
                    ex = ex,
                    username = user.user.webUserID
                });
            }


            // Returned on every path. Callers must check success rather than the HTTP status.
            return response;
        }

        // GET api/zip by Id v1
        [HttpGet]
        [Route("~/api/zip/v{version:regex(1|2)}/{pk}")]
        public JSResponse<ZipModel> GetZipById(int pk)
        {
            // Looks up a single record, so the response wraps one ZipModel rather than a list. The
            // {pk} segment binds to the int parameter, so api/zip/v1/42 looks up key 42. That
            // route has one segment after the version, so it does not overlap code/{code}, which
            // has two.
            var response = new JSResponse<ZipModel>();
            UserViewModel user = new UserViewModel();

            // This local instance shadows the manageZips field, so this action never uses the
            // field.
            LorraTia.Domain.Zip.Service.IManageZips manageZips = new LorraTia.Domain.Zip.Service.ManageZips();

            // Logged before initialization with the default logLevel and no username.
            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = user.logLevel,
                message = "ZipController Get Request Start"
            });

            // The access check passes the same arguments as the list actions: View on Zip, the CP
            // client ID, and stat option W_ZIP.
            try
            {
                //Initialize the necessary values to check the system for access rights

                var principal = User as System.Security.Claims.ClaimsPrincipal;

                //Using the initialize method assign values to the domain
                if (manageDomain.InitializeDomain(ref user, principal, Request, 
                    AuthDomain.Zip, AuthLevel.View, new List<string>() { Apps.CP.ClientId }, 
                    new StatModel { type = "Q", optionId="W_ZIP" }, response) == false)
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

                    // Paging is cleared because a failed single-record response carries none.
                    response.paging = null;
                    // Caught below, so the caller receives the JSResponse with success false.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new System.Web.Http.HttpError() { { "message", response } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = user.logLevel,
                    message = "Call to get one Zip Start",
                    username = user.user.webUserID
                });

                // GetZipByPK receives the initialized user along with the key.
                ZipModel model = manageZips.GetZipByPK(user, pk);

                // Success is set first and reversed below if no model came back.
                response.success = true;
                response.model = model;

                // Only null is checked here, because the result is one object rather than a list.
                // A null model is reported as nullError plus apiError.
                if (model == null)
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
                    message = "ZipController Get Request Success",
                    username = user.user.webUserID
                });
            }
            catch (Exception ex)
            {
                // Every failure ends here, with the same error list shape as the list actions.
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);

                // Logged at ERROR with the exception attached.
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = user.logLevel,
                    message = "ZipController Get Request Failure",
                    ex = ex,
                    username = user.user.webUserID
                });
            }


            // Returned on every path. After a null lookup, model is null and success is false.
            return response;
        }
    }
}
