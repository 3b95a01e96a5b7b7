/*
 * Serves law email records over HTTP under api/lawEmails/v1 or v2: a paged list (by GET or POST),
 * lookups by case number and by contact number, one record by uid, an insert/update template, and
 * create, update and delete. Each action except the paging POST runs the same sequence: build a
 * JSResponse, log the start, call manageDomain.InitializeDomain with the auth domain, required
 * level, client list and a StatModel, then call a service and check its result. Most failures
 * become an HTTP 500 whose body holds the JSResponse under the key "message", with success false,
 * an error map and paging set to null. Only the two service objects and the logger are shared
 * fields; each request's response, user model and results stay local to the action.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using LorraTia.Common;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System.Security.Claims;
using System.Collections.Generic;
using LorraTia.Domain.LawEmail.Service;
using LorraTia.Domain.LawEmail.Model;
using System.Linq;
using LorraTia.Common.Models;
using LorraTia.Domain.Stat.Model;

namespace LorraTia.RestfulAPI.Controllers
{

    /// <summary>
    /// The Authorize attribute covers every action, so Web API turns away unauthenticated callers
    /// before any action body runs. The version segment only accepts 1 or 2, and no action reads
    /// it, so both versions run the same code.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/lawEmails/v{version:regex(1|2)}")]
    public class LawEmailController : ApiController
    {

        #region Fields

        /// <summary>
        /// View-model service used by the paged list, the case number and contact number lookups,
        /// and the single-record read. The template, save and delete calls instead go through a
        /// ManageLawEmails created inside each action.
        /// </summary>
        public IManageLawEmailViewModels manageLawEmailViewModels = new ManageLawEmailViewModels();
        /// <summary>
        /// Each action calls this first for authorization and setup. It receives uvm by ref and
        /// also receives the response object, and a false return makes the action abort with a 500.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Shared logger. Each entry carries the message's own level and uvm.logLevel, so entries
        /// written after InitializeDomain use whatever level it left in uvm.
        /// </summary>
        Logger log = Logger.Instance;

        #endregion Fields

        #region Actions

        /// <summary>
        /// POST variant of the paged list, for clients that send the Paging object in a request
        /// body.
        /// </summary>
        [Route("~/api/lawEmails/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<IQueryable<LawEmailViewModel>> Post([FromBody] Paging paging)
        {
            // Hands the same Paging object to Get, so the response, the error entries and the
            // status codes are identical to the GET route.
            return Get(paging);
        }

        /// <summary>
        /// The empty route maps to GET api/lawEmails/v1 or v2. Paging is read from the body and may
        /// be null, in which case the service is called with null and a successful response keeps
        /// the blank Paging created below.
        /// </summary>
        [Route("")]
        public JSResponse<IQueryable<LawEmailViewModel>> Get([FromBody] Paging paging)
        {
            var rv = new JSResponse<IQueryable<LawEmailViewModel>>();
            // Starts as an empty Paging so a successful call sent without paging still returns a
            // paging object. Every error path sets it to null before throwing.
            rv.paging = new Paging();
            UserViewModel uvm = new UserViewModel();

            // This is logged before InitializeDomain, so it uses the log level of a freshly
            // constructed UserViewModel and carries no username.
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Write,
                logLevelOfLogger = uvm.logLevel,
                message = "LawEmailController Get Request Start"
            });
            try
            {
                // User is converted with as, so a principal of any other type reaches
                // InitializeDomain as null rather than throwing here.
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //Initialize
                if (!manageDomain.InitializeDomain(ref uvm, principal, Request, AuthDomain.LawEmail, AuthLevel.View, new List<string> { App.CP.ClientId }, new StatModel() { type = "Q", optionId = "W_LAWEMAIL" }, rv))
                {
                    // Reached when InitializeDomain returns false for the View level in the
                    // LawEmail domain, with a one-item client list holding App.CP.ClientId and a
                    // StatModel of type "Q" under W_LAWEMAIL.
                    rv.success = false;
                    rv.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    // HttpResponseException derives from Exception, so this throw lands in the
                    // catch below, which adds an apiError entry and throws a new 500. The client
                    // therefore sees both initializationError and apiError.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Call to LawEmailViewModel Start",
                    username = uvm.user.webUserID
                });

                // The service result is wrapped with AsQueryable. Queryable.AsQueryable throws
                // ArgumentNullException on a null source, so a null result goes straight to the
                // catch and becomes a 500 with apiError.
                var listVM = (manageLawEmailViewModels.GetLawEmailViewModel(uvm, paging)).AsQueryable();

                // The request's own Paging object is echoed back, so any values the service set on
                // it during the call are what the client receives.
                if (paging!=null) rv.paging = paging;
                rv.success = true;
                rv.model = listVM;

                // An empty list is treated as an error. For example, a page with no matching rows
                // returns a 500 carrying nullError plus the catch's apiError, not an empty
                // success.
                if (listVM.Count() == 0)
                {
                    rv.success = false;
                    rv.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null",
                        username = uvm.user.webUserID
                    });
                    // Clearing paging means error bodies never carry a paging object, even though
                    // one was created at the start.
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }


                if (listVM == null)
                {
                    rv.success = false;
                    rv.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailController Get Request Success",
                    username = uvm.user.webUserID
                });
            }
            catch (Exception ex)
            {
                rv.success = false;
                // The list holds a fixed summary, then the exception message, then one level of
                // inner exception message when present. For example, a wrapped failure yields
                // three entries, and anything nested deeper than the first inner exception is
                // dropped.
                var ll = new List<string>(); ll.Add("Failed to Retrieve Data"); ll.Add(ex.Message);
                if (ex.InnerException != null)
                    ll.Add(ex.InnerException.Message);
                // The catch also receives the HttpResponseExceptions thrown inside the try, so
                // those paths end up with two keys in rv.error.
                rv.error.Add("apiError", ll);
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailController Get Request Failure",
                    ex = ex,
                    username = uvm.user.webUserID
                });
                rv.paging = null;
                // The rebuilt response always uses status 500, whatever the original failure was,
                // and nests the whole JSResponse under the "message" key of the HttpError.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
            }
            // Reached only with a non-empty list, since every failure above leaves through a
            // thrown HttpResponseException.
            return rv;

        }

        /// <summary>
        /// Lists the records for one case number taken from the URL path. Because this route has
        /// two segments after the version, it never competes with the single-segment uid route.
        /// </summary>
        [Route("~/api/lawEmails/v{version:regex(1|2)}/casenum/{casenum}")]
        [HttpGet]
        public JSResponse<IEnumerable<LawEmailViewModel>> GetLawEmailsByCaseNum(string casenum)
        {
            // No Paging is created here, so the response carries whatever paging value JSResponse
            // starts with.
            var rv = new JSResponse<IEnumerable<LawEmailViewModel>>();
            UserViewModel uvm = new UserViewModel();

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Write,
                logLevelOfLogger = uvm.logLevel,
                message = "LawEmailController Get Request Start"
            });
            try
            {
                // Unlike the paged list, InitializeDomain here receives a list holding a single
                // null entry instead of App.CP.ClientId.
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //Initialize
                if (!manageDomain.InitializeDomain(ref uvm, principal, Request, AuthDomain.LawEmail, AuthLevel.View, new List<string> { null }, new StatModel() { type = "Q", optionId = "W_LAWEMAIL" }, rv))
                {
                    rv.success = false;
                    rv.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Call to LawEmailViewModelByName Start",
                    username = uvm.user.webUserID
                });

                // The result is used as returned, without AsQueryable. A null result makes Count()
                // below throw ArgumentNullException, which the catch reports as apiError.
                var listVM = manageLawEmailViewModels.GetLawEmailViewModelByCaseNum(uvm, casenum);

                rv.success = true;
                rv.model = listVM;
                // Zero records gives a 500 with nullError and apiError, the same as in the paged
                // list.
                if (listVM.Count() == 0)
                {
                    rv.success = false;
                    rv.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }


                if (listVM == null)
                {
                    rv.success = false;
                    rv.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailController Get Request Success",
                    username = uvm.user.webUserID
                });
            }
            catch (Exception ex)
            {
                rv.success = false;
                var ll = new List<string>(); ll.Add("Failed to Retrieve Data"); ll.Add(ex.Message);
                if (ex.InnerException != null)
                    ll.Add(ex.InnerException.Message);
                rv.error.Add("apiError", ll);
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailController Get Request Failure",
                    ex = ex,
                    username = uvm.user.webUserID
                });
                rv.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
            }
            // Reached only when the case number lookup returned at least one record.
            return rv;

        }

        /// <summary>
        /// Lists the records for the contact number taken from the path, through
        /// GetLawEmailViewModelByContactNum. Its setup, empty-result handling and error handling
        /// match the case number lookup, including the one-null-entry client list.
        /// </summary>
        [Route("~/api/lawEmails/v{version:regex(1|2)}/contactnum/{contactnum}")]
        [HttpGet]
        public JSResponse<IEnumerable<LawEmailViewModel>> GetLawEmailsByWhoAndWhen(string contactnum)
        {
            var rv = new JSResponse<IEnumerable<LawEmailViewModel>>();
            UserViewModel uvm = new UserViewModel();

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Write,
                logLevelOfLogger = uvm.logLevel,
                message = "LawEmailController Get Request Start"
            });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //Initialize
                if (!manageDomain.InitializeDomain(ref uvm, principal, Request, AuthDomain.LawEmail, AuthLevel.View, new List<string> { null }, new StatModel() { type = "Q", optionId = "W_LAWEMAIL" }, rv))
                {
                    rv.success = false;
                    rv.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Call to LawEmailViewModelByNameAndDate Start",
                    username = uvm.user.webUserID
                });

                var listVM = manageLawEmailViewModels.GetLawEmailViewModelByContactNum(uvm, contactnum);

                rv.success = true;
                rv.model = listVM;
                // Count() enumerates the result once here, and Web API enumerates it again when
                // serializing the response.
                if (listVM.Count() == 0)
                {
                    rv.success = false;
                    rv.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }


                if (listVM == null)
                {
                    rv.success = false;
                    rv.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailController Get Request Success",
                    username = uvm.user.webUserID
                });
            }
            catch (Exception ex)
            {
                rv.success = false;
                var ll = new List<string>(); ll.Add("Failed to Retrieve Data"); ll.Add(ex.Message);
                if (ex.InnerException != null)
                    ll.Add(ex.InnerException.Message);
                rv.error.Add("apiError", ll);
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailController Get Request Failure",
                    ex = ex,
                    username = uvm.user.webUserID
                });
                rv.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
            }
            // Reached only when the contact number lookup returned at least one record.
            return rv;

        }


        /// <summary>
        /// Returns one record by uid, or a new default record when uid is "0". This is the only
        /// action that reports a missing result in the body instead of throwing.
        /// </summary>
        [Route("~/api/lawEmails/v{version:regex(1|2)}/{uid}")]
        [HttpGet]
        public JSResponse<LawEmailViewModel> Get(string uid)
        {
            var rv = new JSResponse<LawEmailViewModel>();
            UserViewModel uvm = new UserViewModel();

            var manageLawEmails = new ManageLawEmails();
            // This logs with the fresh UserViewModel's level for the same reason as in the paged
            // list, before InitializeDomain has run.
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Write,
                logLevelOfLogger = uvm.logLevel,
                message = "LawEmailControllerById Get Request Start"
            });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //Initialize
                if (!manageDomain.InitializeDomain(ref uvm, principal, Request, AuthDomain.LawEmail, AuthLevel.View, new List<string> { App.CP.ClientId }, new StatModel() { type = "Q", optionId = "W_LAWEMAIL" }, rv))
                {
                    rv.success = false;
                    rv.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }

                LawEmailViewModel itemVM = new LawEmailViewModel();
                itemVM.lawEmail = new LawEmailModel();
                // The uid "0" is reserved: it asks the service for a new record filled with
                // defaults, so no stored record can be fetched under that id.
                if (uid != "0")
                {
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Call to get one LawEmail Start",
                        username = uvm.user.webUserID
                    });
                    // Any uid other than "0" is passed to the lookup as the raw path string.
                    itemVM = manageLawEmailViewModels.GetLawEmailViewModelByUid(uvm, uid);
                }
                else
                {
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Call to Create New LawEmail with Defaults Start",
                        username = uvm.user.webUserID
                    });
                    // The default record is built from the initialized user model alone, since
                    // only uvm is passed.
                    itemVM = manageLawEmailViewModels.CreateDefaultLawEmailViewModel(uvm);
                }

                rv.success = true;
                // The model is set before the null check, so a null result leaves rv.model null in
                // the body returned below.
                rv.model = itemVM;

                //Check for and handle null
                if (itemVM == null)
                {
                    // Unlike every other action, a missing record is not thrown. The method
                    // returns normally, so the client gets a 200 response with success false and
                    // nullError in the body.
                    rv.success = false;
                    rv.error.Add("nullError", new List<string>() { "Execution Returned A Null. There may not be a LawEmail with that ID." });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null. There may not be a LawEmail with that ID.",
                        username = uvm.user.webUserID
                    });
                    // Returning here skips the success log entry but still goes through no catch,
                    // so no apiError entry is added.
                    return rv;
                }
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailControllerById Get Request Success",
                    username = uvm.user.webUserID
                });
            }
            catch (Exception ex)
            {
                rv.success = false;
                // Exceptions from either branch, including InitializeDomain failure, still end as
                // a 500 with apiError.
                var ll = new List<string>(); ll.Add("Failed to Retrieve Data"); ll.Add(ex.Message);
                if (ex.InnerException != null)
                    ll.Add(ex.InnerException.Message);
                rv.error.Add("apiError", ll);
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailControllerById Get Request Failure",
                    ex = ex,
                    username = uvm.user.webUserID
                });
                rv.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
            }
            // Reached with a found or default record, or after the null path above returned early.
            return rv;
        }

        /// <summary>
        /// Returns the LawEmailInsertUpdateModel that ManageLawEmails.GetInsertUpdateTemplate
        /// builds for the current user. This GET path would also fit the {uid} route, but attribute
        /// routing ranks a literal segment ahead of a parameter, so it is handled here.
        /// </summary>
        [Route("~/api/lawEmails/v{version:regex(1|2)}/InsertUpdateTemplate")]
        [HttpGet]
        public JSResponse<LawEmailInsertUpdateModel> InsertUpdateTemplate([FromBody]LawEmailModel lawEmailModel)
        {
            var rv = new JSResponse<LawEmailInsertUpdateModel>();
            UserViewModel uvm = new UserViewModel();

            var manageLawEmails = new ManageLawEmails();
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Write,
                logLevelOfLogger = uvm.logLevel,
                message = "LawEmailControllerById Get Request Start"
            });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //Initialize
                if (!manageDomain.InitializeDomain(ref uvm, principal, Request, AuthDomain.LawEmail, AuthLevel.Insert, new List<string> { App.CP.ClientId }, new StatModel() { type = "C", optionId = "W_LAWNOTE" }, rv))
                {
                    // This setup asks for Insert rights rather than View, and passes a StatModel
                    // of type "C" with optionId W_LAWNOTE, unlike the W_LAWEMAIL used by the other
                    // actions.
                    rv.success = false;
                    rv.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Call to get one LawEmail Start",
                    username = uvm.user.webUserID
                });
                // Only uvm reaches the service call, so the returned template varies only with the
                // initialized user and whatever the service holds.
                var itemVM = manageLawEmails.GetInsertUpdateTemplate(uvm);

                rv.success = true;
                rv.model = itemVM;

                //Check for and handle null
                if (itemVM == null)
                {
                    // A null template is thrown as a 500 with nullError, which the catch then
                    // extends with apiError.
                    rv.success = false;
                    rv.error.Add("nullError", new List<string>() { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null. There may not be a Note with that ID.",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailControllerById Get Request Success",
                    username = uvm.user.webUserID
                });
            }
            catch (Exception ex)
            {
                rv.success = false;
                // The summary reads "Failed to Add Data" because the catch is shared in form with
                // the create action.
                var ll = new List<string>(); ll.Add("Failed to Add Data"); ll.Add(ex.Message);
                if (ex.InnerException != null)
                    ll.Add(ex.InnerException.Message);
                rv.error.Add("apiError", ll);
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailControllerById Get Request Failure",
                    ex = ex,
                    username = uvm.user.webUserID
                });
                rv.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
            }
            // Reached only with a non-null template.
            return rv;
        }


        /// <summary>
        /// Creates a record from the request body at the base route. It needs Insert rights and
        /// passes a StatModel of type "C" under W_LAWEMAIL.
        /// </summary>
        [Route("~/api/lawEmails/v{version:regex(1|2)}")]
        [HttpPost]
        public JSResponse<LawEmailModel> Post([FromBody]LawEmailModel lawEmailModel)
        {
            var rv = new JSResponse<LawEmailModel>();
            UserViewModel uvm = new UserViewModel();

            // This service instance handles the save for this request only and is discarded when
            // the action ends.
            var manageLawEmails = new ManageLawEmails();
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Write,
                logLevelOfLogger = uvm.logLevel,
                message = "LawEmailControllerById Get Request Start"
            });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //Initialize
                if (!manageDomain.InitializeDomain(ref uvm, principal, Request, AuthDomain.LawEmail, AuthLevel.Insert, new List<string> { App.CP.ClientId }, new StatModel() { type = "C", optionId = "W_LAWEMAIL" }, rv))
                {
                    rv.success = false;
                    rv.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Call to get one LawEmail Start",
                    username = uvm.user.webUserID
                });
                // The bound LawEmailModel is cast explicitly to LawEmailInsertUpdateModel before
                // saving. If that cast fails, the resulting exception ends as a 500 with apiError
                // like any service exception. rv is passed in as well, so SaveLawEmail works on
                // the same response object that is returned.
                var itemVM = manageLawEmails.SaveLawEmail(uvm, (LawEmailInsertUpdateModel)lawEmailModel, rv);

                // success is set to true after the save, overwriting any success value
                // SaveLawEmail placed on rv. Error entries it added stay in rv.error, because
                // nothing clears the error map here.
                rv.success = true;
                rv.model = itemVM;

                //Check for and handle null
                if (itemVM == null)
                {
                    // A null save result is thrown as a 500 with nullError plus the catch's
                    // apiError.
                    rv.success = false;
                    rv.error.Add("nullError", new List<string>() { "Execution Returned A Null. There may not be a LawEmail with that ID." });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null. There may not be a LawEmail with that ID.",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailControllerById Get Request Success",
                    username = uvm.user.webUserID
                });
            }
            catch (Exception ex)
            {
                rv.success = false;
                var ll = new List<string>(); ll.Add("Failed to Add Data"); ll.Add(ex.Message);
                if (ex.InnerException != null)
                    ll.Add(ex.InnerException.Message);
                rv.error.Add("apiError", ll);
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailControllerById Get Request Failure",
                    ex = ex,
                    username = uvm.user.webUserID
                });
                rv.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
            }
            // Returns the model produced by SaveLawEmail, with paging left at whatever JSResponse
            // starts with.
            return rv;
        }

        /// <summary>
        /// Updates the record named by the uid path segment with the request body. It needs Update
        /// rights and passes a StatModel of type "U" under W_LAWEMAIL.
        /// </summary>
        [Route("~/api/lawEmails/v{version:regex(1|2)}/{uid}")]
        [HttpPut]
        public JSResponse<LawEmailModel> Put(string uid, [FromBody]LawEmailModel lawEmailModel)
        {
            var rv = new JSResponse<LawEmailModel>();
            // A successful update returns this empty Paging, whereas the create action leaves
            // paging unset.
            rv.paging = new Paging();
            UserViewModel uvm = new UserViewModel();

            var manageLawEmails = new ManageLawEmails();
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Write,
                logLevelOfLogger = uvm.logLevel,
                message = "LawEmailControllerById Get Request Start"
            });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //Initialize
                if (!manageDomain.InitializeDomain(ref uvm, principal, Request, AuthDomain.LawEmail, AuthLevel.Update, new List<string> { App.CP.ClientId }, new StatModel() { type = "U", optionId = "W_LAWEMAIL" }, rv))
                {
                    rv.success = false;
                    rv.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Call to get one LawEmail Start",
                    username = uvm.user.webUserID
                });
                // Uses the SaveLawEmail overload that takes uid. The same cast and shared rv apply
                // as in the create action, and success is likewise forced to true after the call.
                var itemVM = manageLawEmails.SaveLawEmail(uvm, uid, (LawEmailInsertUpdateModel)lawEmailModel, rv);

                rv.success = true;
                rv.model = itemVM;

                //Check for and handle null
                if (itemVM == null)
                {
                    // A null result from the update is thrown as a 500 with nullError and
                    // apiError, not returned as a 200.
                    rv.success = false;
                    rv.error.Add("nullError", new List<string>() { "Execution Returned A Null. There may not be a LawEmail with that ID." });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null. There may not be a LawEmail with that ID.",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailControllerById Get Request Success",
                    username = uvm.user.webUserID
                });
            }
            catch (Exception ex)
            {
                rv.success = false;
                // The summary text "Failed to Update Data" is the only difference from the create
                // action's catch.
                var ll = new List<string>(); ll.Add("Failed to Update Data"); ll.Add(ex.Message);
                if (ex.InnerException != null)
                    ll.Add(ex.InnerException.Message);
                rv.error.Add("apiError", ll);
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailControllerById Get Request Failure",
                    ex = ex,
                    username = uvm.user.webUserID
                });
                rv.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
            }
            // Reached only with a non-null result from the update.
            return rv;
        }

        /// <summary>
        /// Deletes by uid. It requires Delete rights, passes a StatModel of type "E", and, like the
        /// number lookups, passes a one-null-entry client list.
        /// </summary>
        [Route("~/api/lawEmails/v{version:regex(1|2)}/{uid}")]
        [HttpDelete]
        public JSResponse<bool> Delete(string uid)
        {
            var rv = new JSResponse<bool>();
            UserViewModel uvm = new UserViewModel();

            var manageLawEmails = new ManageLawEmails();
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Write,
                logLevelOfLogger = uvm.logLevel,
                message = "LawEmailControllerDelete Get Request Start"
            });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //Initialize
                if (!manageDomain.InitializeDomain(ref uvm, principal, Request, AuthDomain.LawEmail, AuthLevel.Delete, new List<string> { null }, new StatModel() { type = "E", optionId = "W_LAWEMAIL" }, rv))
                {
                    rv.success = false;
                    rv.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Call to LawEmailDelete Start",
                    username = uvm.user.webUserID
                });
                // DeleteLawEmail returns a bool rather than a model, so the check below is on
                // false, not null.
                var itemVM = manageLawEmails.DeleteLawEmail(uvm, uid);

                rv.success = true;
                rv.model = itemVM;

                //Check for and handle failure
                if (!itemVM)
                {
                    // A false result is reported as a 500 whose apiError text says the uid may not
                    // exist. Because of the rethrow clause below, this is the only error entry the
                    // client sees.
                    rv.success = false;
                    rv.error.Add("apiError", new List<string>() { "Execution Returned False. There may not be a LawEmail with that ID." });
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Write,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned False. There may not be a LawEmail with that ID.",
                        username = uvm.user.webUserID
                    });
                    rv.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
                }
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Write,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailControllerById Get Request Success",
                    username = uvm.user.webUserID
                });
            }
            catch (HttpResponseException)
            {
                // Rethrows the 500 built above unchanged, so initialization and false-result
                // failures reach the client with only their own error entry. This clause must stay
                // before catch (Exception), which would otherwise wrap them again, and C# rejects
                // a general catch placed ahead of a more specific one.
                throw;
            }
            catch (Exception ex)
            {
                rv.success = false;
                // Only exceptions that are not HttpResponseException reach here, such as failures
                // thrown inside DeleteLawEmail.
                var ll = new List<string>(); ll.Add("Failed to Delete Data"); ll.Add(ex.Message);
                if (ex.InnerException != null)
                    ll.Add(ex.InnerException.Message);
                rv.error.Add("apiError", ll);
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = uvm.logLevel,
                    message = "LawEmailDelete Get Request Failure",
                    ex = ex,
                    username = uvm.user.webUserID
                });
                rv.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", rv } }));
            }
            // rv.model is true here, since a false result never reaches this line.
            return rv;

        }
        #endregion Actions

    }
}
