/*
 * Serves HTTP endpoints that list custom table dictionary entries, fetch one entry by uid, page
 * through the rows of a named custom table, and insert or update a row of that table. Every result
 * is wrapped in a JSResponse envelope. Each action follows the same path: build an empty envelope
 * and UserViewModel, and log a start entry. It then calls InitializeDomain with the caller's
 * claims, the required auth domain and level, the accepted client ids and a StatModel, and passes
 * the filled UserViewModel to a domain service whose result becomes the envelope's model. The read
 * actions ask for View on the User domain and the two PATCH actions ask for Update on the Matter
 * domain. Every failure, including the controller's own checks, leaves as an HttpResponseException
 * with status 500 and the envelope under a "message" key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.LawDictCustomTable.Model;
using LorraTia.Domain.LawDictCustomTable.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;
using System.Web;
using System.Web.Http.Cors;
using Newtonsoft.Json;
using LorraTia.Domain.CustomTable.Service;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using System.Net;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Web API turns away unauthenticated callers before any action runs. The version segment only
    /// limits matching to 1 or 2; no action takes it as a parameter, so v1 and v2 behave the same.
    /// </summary>
    [System.Web.Http.Authorize]
    [RoutePrefix("api/customtabledictionary/v{version:regex(1|2)}")]
    public class LawDictCustomTableController : System.Web.Http.ApiController {

        /// <summary>
        /// Serves only the list action. It is a public field typed by an interface, so code outside
        /// can assign another implementation; otherwise each controller instance gets its own
        /// ManageLawDictCustomTableViewModels.
        /// </summary>
        public IManageLawDictCustomTableViewModels manageLawDictCustomTableViewModels
            = new ManageLawDictCustomTableViewModels();

        /// <summary>
        /// Shared by all five actions to check the caller and fill the UserViewModel.
        /// InitializeDomain also receives the response envelope, so it may write into it before the
        /// action sets the model.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();

        /// <summary>
        /// Each entry written through this logger carries both the message level and the level
        /// taken from the UserViewModel.
        /// </summary>
        Logger log = Logger.Instance;

        // GET api/customtabledictionary/v1

        [Route("")]
        public JSResponse<IQueryable<LawDictCustomTableViewModel>> Get()
        {
            // Created first so that InitializeDomain, the service and every failure branch write
            // into one envelope. That envelope is also what the catch block places in the error
            // response.
            JSResponse<IQueryable<LawDictCustomTableViewModel>> jsResponse
                = new JSResponse<IQueryable<LawDictCustomTableViewModel>>();

            // Starts empty, and InitializeDomain fills it through the ref argument. Until then it
            // holds only what its constructor sets, which is why the start entry below has no
            // username.
            UserViewModel userDomain = new UserViewModel();

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUGGER,
                logLevelOfLogger = userDomain.logLevel,
                message = "LawDictCustomTableController Get Request Start",
            });
            // Every check that throws sits inside this try, so the controller's own
            // HttpResponseExceptions are caught again by the catch below.
            try
            {
                // The cast gives null when User is not a ClaimsPrincipal, and that null is passed
                // to InitializeDomain as it is.
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Checks the principal against the User domain at View level and the three listed
                // client ids, and is given the StatModel. A false result ends the request here.
                if (!manageDomain.InitializeDomain(ref userDomain, principal, Request, AuthDomain.User,
                    AuthLevel.View, new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel {type = "Q", optionId = "W_USER" }, jsResponse))
                {
                    // The flag and error go into jsResponse because the envelope itself is what
                    // the client receives inside the error response.
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUGGER,
                        logLevelOfLogger = userDomain.logLevel,
                        message = "Controller failed to Initialize.",
                        username = userDomain.user.webUserID,
                    });
                    jsResponse.paging = null;
                    // This exception is caught by the catch block below, which adds an apiError
                    // entry and throws a fresh 500. A failed initialization therefore reaches the
                    // client with both initializationError and apiError in its errors.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        new HttpError { { "message", jsResponse } }));
                }

                IQueryable<LawDictCustomTableViewModel> executionIQueryable
                    = manageLawDictCustomTableViewModels.GetLawDictCustomTableViewModel(userDomain)
                        .AsQueryable();

                // success is set to true before the checks, and each failure branch below resets
                // it to false before throwing.
                jsResponse.success = true;
                jsResponse.model = executionIQueryable;

                // Query Did Not return any results
                if (executionIQueryable.Count() == 0)
                {
                    // An empty result counts as a failure, so the client gets a 500 with an Info
                    // entry instead of an empty successful list.
                    jsResponse.success = false;
                    jsResponse.error.Add("Info", new List<string> { "Query Did Not Return Any Results",
                    "Try Different Parameters"});
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUGGER,
                        logLevelOfLogger = userDomain.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = userDomain.user.webUserID,
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        new HttpError { { "message", jsResponse } }));
                }

                // Execution return a null
                if (executionIQueryable == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null", });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUGGER,
                        logLevelOfLogger = userDomain.logLevel,
                        message = "Execution Returned A Null",
                        username = userDomain.user.webUserID,
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUGGER,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "LawDictCustomTableController Get Request Success",
                    username = userDomain.user.webUserID,
                });

            }
            catch (Exception e)
            {
                // Every exception from the try ends here, whether it came from InitializeDomain,
                // the service or one of the HttpResponseExceptions above. It leaves as a new 500
                // response.
                jsResponse.success = false;
                List<string> initialStrings = new List<string>();
                initialStrings.Add("Failed to Retrieve Data");
                initialStrings.Add(e.Message);
                // The apiError list holds two or three strings: the fixed summary, the exception
                // message and, when there is one, the inner exception message. For example, an
                // exception with an inner exception gives three entries and one without gives two.
                if (e.InnerException != null) initialStrings.Add(e.InnerException.Message);
                jsResponse.error.Add("apiError", initialStrings);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "LawDictCustomTableController Get Request Failure",
                    ex = e,
                    username = userDomain.user.webUserID,
                });
                // paging is cleared before every throw, so no paging data goes out with an error.
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                    new HttpError { { "message", jsResponse } }));
            }
            // Reached only when every check passed, so this envelope has success true and a model
            // with at least one item.
            return jsResponse;
        }

        // GET api/customtabledictionary/v1/[uid]
        [Route("~/api/customtabledictionary/v{version:regex(1|2)}/{uid}")]
        [HttpGet]
        public JSResponse<LawDictCustomTableModel> GetLawDictCustomTableById(long uid)
        {

            JSResponse <LawDictCustomTableModel> jsResponse
                = new JSResponse<LawDictCustomTableModel>();

            UserViewModel userDomain = new UserViewModel();

            // Unlike the list service, this one is created inside the action on each call instead
            // of being held in a field, so it cannot be assigned from outside.
            IManageLawDictCustomTables manageLawDictCustomTables
                = new ManageLawDictCustomTables();

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUGGER,
                logLevelOfLogger = userDomain.logLevel,
                message = "LawDictCustomTableController Get Request Start",
            });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Same domain, level, client ids and StatModel as the list action.
                if (!manageDomain.InitializeDomain(ref userDomain, principal, Request, AuthDomain.User,
                    AuthLevel.View, new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel { type = "Q", optionId = "W_USER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUGGER,
                        logLevelOfLogger = userDomain.logLevel,
                        message = "Controller failed to Initialize.",
                        username = userDomain.user.webUserID,
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUGGER,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "Call to get one LawDictCustomTable Start",
                    username = userDomain.user.webUserID,
                });

                // uid is taken from the route. A null result is reported below as nullError with
                // status 500; there is no separate not-found status.
                LawDictCustomTableModel executionResults
                    = manageLawDictCustomTables.GetLawDictCustomTableByUid(userDomain, uid);

                // As in the list action, success is set first and is cleared only by the null
                // branch.
                jsResponse.success = true;
                jsResponse.model = executionResults;

                // Execution return a null
                if (executionResults == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null", });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUGGER,
                        logLevelOfLogger = userDomain.logLevel,
                        message = "Execution Returned A Null",
                        username = userDomain.user.webUserID,
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUGGER,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "LawDictCustomTableController Get Request Success",
                    username = userDomain.user.webUserID,
                });

            }
            catch (Exception e)
            {
                jsResponse.success = false;
                List<string> initialStrings = new List<string>();
                initialStrings.Add("Failed to Retrieve Data");
                initialStrings.Add(e.Message);
                if (e.InnerException != null) initialStrings.Add(e.InnerException.Message);
                jsResponse.error.Add("apiError", initialStrings);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "LawDictCustomTableController Get Request Failure",
                    ex = e,
                    username = userDomain.user.webUserID,
                });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                    new HttpError { { "message", jsResponse } }));
            }
            // Only a null model is rejected here; unlike the list action, there is no check for an
            // empty result.
            return jsResponse;
        }


        /// <summary>
        /// The leading ~ makes this route ignore the controller's RoutePrefix, so it lives under
        /// api/customtable. It is declared as POST so that the Paging object can be read from the
        /// body.
        /// </summary>
        [Route("~/api/customtable/v{version:regex(1|2)}/tablename/{tablename}/PAGING")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> GetCustomTableByTableName([FromBody] Paging paging, string tablename)
        {
            // Each item in the model list is one row as a string-keyed dictionary of strings.
            JSResponse<List<Dictionary<string, string>>> jsResponse
                = new JSResponse<List<Dictionary<string, string>>>();

            UserViewModel userDomain = new UserViewModel();

            // The same custom table service backs this action and both PATCH actions, and each
            // action creates its own instance.
            var manageCustomTable = new ManageCustomTableClientPortalViewModel();

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUGGER,
                logLevelOfLogger = userDomain.logLevel,
                message = "LawDictCustomTableController Get Request Start",
            });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // This client list adds JALNOBEX to the three accepted by the dictionary actions.
                // Rights are still View on the User domain.
                if (!manageDomain.InitializeDomain(ref userDomain, principal, Request, AuthDomain.User,
                   AuthLevel.View, new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId, App.JALNOBEX.ClientId },
                   new StatModel { type = "Q", optionId = "W_USER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUGGER,
                        logLevelOfLogger = userDomain.logLevel,
                        message = "Controller failed to Initialize.",
                        username = userDomain.user.webUserID,
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUGGER,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "Call to get one LawDictCustomTable Start",
                    username = userDomain.user.webUserID,
                });

                // tablename comes from the route and paging from the body. jsResponse is passed in
                // as well, so what the service writes into it stays in place, but success is
                // overwritten right after.
                var executionResults = manageCustomTable.GetCustomTableClientPortalViewModel(userDomain, tablename, paging, jsResponse);

                // Setting success to true here replaces any success value the service may have
                // written into the envelope.
                jsResponse.success = true;
                jsResponse.model = executionResults;

                // Execution return a null
                if (executionResults == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null", });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUGGER,
                        logLevelOfLogger = userDomain.logLevel,
                        message = "Execution Returned A Null",
                        username = userDomain.user.webUserID,
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUGGER,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "LawDictCustomTableController Get Request Success",
                    username = userDomain.user.webUserID,
                });

            }
            catch (Exception e)
            {
                jsResponse.success = false;
                List<string> initialStrings = new List<string>();
                initialStrings.Add("Failed to Retrieve Data");
                initialStrings.Add(e.Message);
                if (e.InnerException != null) initialStrings.Add(e.InnerException.Message);
                jsResponse.error.Add("apiError", initialStrings);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "LawDictCustomTableController Get Request Failure",
                    ex = e,
                    username = userDomain.user.webUserID,
                });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                    new HttpError { { "message", jsResponse } }));
            }
            // Any non-null list, even an empty one, returns here with success true.
            return jsResponse;
        }


        /// <summary>
        /// This route has one segment fewer than PatchUpdate's, so the two PATCH routes never match
        /// the same URL. Without a uid, the service receives only the table name and the body.
        /// </summary>
        [Route("~/api/customtable/v{version:regex(1|2)}/tablename/{tablename}")]
        [HttpPatch]
        public JSResponse<Dictionary<string, string>> PatchInsert([FromBody] ExpandoObject incomingModel, String tablename)
        {
            // The model is a single string dictionary, unlike the list returned by the paging
            // action. The ExpandoObject body accepts any JSON object's properties without a fixed
            // shape.
            JSResponse<Dictionary<string, string>> jsResponse
               = new JSResponse<Dictionary<string, string>>();

            UserViewModel userDomain = new UserViewModel();

            // A fresh service instance per call, as in the paging action.
            ManageCustomTableClientPortalViewModel manageCustomTable
                = new ManageCustomTableClientPortalViewModel();

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUGGER,
                logLevelOfLogger = userDomain.logLevel,
                message = "CustomTableControllerUpdate Get Request Start",
            });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Writing needs Update rights on the Matter domain, not the User domain, and only
                // the CP and JALNOBEX client applications may call it. The StatModel values differ
                // from the read actions and are passed on unchanged.
                if (!manageDomain.InitializeDomain(ref userDomain, principal, Request, AuthDomain.Matter,
                    AuthLevel.Update, new List<string> { App.CP.ClientId, App.JALNOBEX.ClientId },
                    new StatModel { type = "U", optionId = "W_MATTER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUGGER,
                        logLevelOfLogger = userDomain.logLevel,
                        message = "Controller failed to Initialize.",
                        username = userDomain.user.webUserID,
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUGGER,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "Call to CustomTableControllerUpdate Start",
                    username = userDomain.user.webUserID,
                });
                // The result is typed dynamic, so the assignment to model below converts at run
                // time. If the service returns something that is not a Dictionary<string, string>,
                // a RuntimeBinderException is thrown there and ends in the catch block as a 500.
                dynamic executionResult = manageCustomTable
                        .PatchCustomTable(userDomain, incomingModel, tablename, jsResponse);

                jsResponse.success = true;
                // success is set to true before the null check, so the null branch must clear it
                // again.
                jsResponse.model = executionResult;

                // Execution return a null
                if (executionResult == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Custom Table with that ID."});
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUGGER,
                        logLevelOfLogger = userDomain.logLevel,
                        message = "Execution Returned A Null. There may not be a Custom Table with that ID.",
                        username = userDomain.user.webUserID,
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUGGER,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "CustomTableControllerUpdate Get Request Success",
                    username = userDomain.user.webUserID,
                });

            }
            catch (Exception e)
            {
                // Same catch path as the read actions, so a controller throw above also gains an
                // apiError entry.
                jsResponse.success = false;
                List<string> initialStrings = new List<string>();
                // The summary says Update instead of Retrieve, which sets errors from the write
                // actions apart from errors of the read actions.
                initialStrings.Add("Failed to Update Data");
                initialStrings.Add(e.Message);
                if (e.InnerException != null) initialStrings.Add(e.InnerException.Message);
                jsResponse.error.Add("apiError", initialStrings);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "CustomTableControllerUpdate Get Request Failure",
                    ex = e,
                    username = userDomain.user.webUserID,
                });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                    new HttpError { { "message", jsResponse } }));
            }
            return jsResponse;
        }


        /// <summary>
        /// uid and tablename both come from the route. The overload called below takes uid, then
        /// tablename, then the body, while PatchInsert passes the body before tablename, so keep
        /// each argument order as written.
        /// </summary>
        [Route("~/api/customtable/v{version:regex(1|2)}/tablename/{tablename}/{uid}")]
        [HttpPatch]
        public JSResponse<Dictionary<string, string>> PatchUpdate(long uid, String tablename, [FromBody] ExpandoObject incomingModel)
        {
            JSResponse<Dictionary<string, string>> jsResponse
               = new JSResponse<Dictionary<string, string>>();

            UserViewModel userDomain = new UserViewModel();

            ManageCustomTableClientPortalViewModel manageCustomTable
                = new ManageCustomTableClientPortalViewModel();

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUGGER,
                logLevelOfLogger = userDomain.logLevel,
                message = "CustomTableControllerUpdate Get Request Start",
            });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Same Matter domain, Update level, client ids and StatModel as PatchInsert. The
                // two write paths accept the same callers only while these lists match.
                if (!manageDomain.InitializeDomain(ref userDomain, principal, Request, AuthDomain.Matter,
                    AuthLevel.Update, new List<string> { App.CP.ClientId, App.JALNOBEX.ClientId },
                    new StatModel { type = "U", optionId = "W_MATTER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUGGER,
                        logLevelOfLogger = userDomain.logLevel,
                        message = "Controller failed to Initialize.",
                        username = userDomain.user.webUserID,
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUGGER,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "Call to CustomTableControllerUpdate Start",
                    username = userDomain.user.webUserID,
                });
                // The same run-time conversion as in PatchInsert applies when this dynamic result
                // is assigned to model.
                dynamic executionResult = manageCustomTable
                        .PatchCustomTable(userDomain, uid, tablename, incomingModel, jsResponse);

                jsResponse.success = true;
                jsResponse.model = executionResult;

                // Execution return a null
                if (executionResult == null)
                {
                    jsResponse.success = false;
                    // A null result gives the same nullError text as in PatchInsert, so the client
                    // cannot tell which write path produced it.
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Custom Table with that ID." });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUGGER,
                        logLevelOfLogger = userDomain.logLevel,
                        message = "Execution Returned A Null. There may not be a Custom Table with that ID.",
                        username = userDomain.user.webUserID,
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUGGER,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "CustomTableControllerUpdate Get Request Success",
                    username = userDomain.user.webUserID,
                });

            }
            catch (Exception e)
            {
                jsResponse.success = false;
                List<string> initialStrings = new List<string>();
                // A failure here reports the same summary as PatchInsert.
                initialStrings.Add("Failed to Update Data");
                initialStrings.Add(e.Message);
                if (e.InnerException != null) initialStrings.Add(e.InnerException.Message);
                jsResponse.error.Add("apiError", initialStrings);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = userDomain.logLevel,
                    message = "CustomTableControllerUpdate Get Request Failure",
                    ex = e,
                    username = userDomain.user.webUserID,
                });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                    new HttpError { { "message", jsResponse } }));
            }
            // Reached only after a non-null result converted to Dictionary<string, string>, so
            // success is true here.
            return jsResponse;
        }



    }

}
