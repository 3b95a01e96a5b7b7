/*
 * Serves matter records over Web API through two parallel route sets, one for versions 1 and 2 and
 * one for version 3. Between them they cover paged and filtered listings, fetching one matter or
 * building a default one, an insert template, insert, full update, partial update and delete. Each
 * action that does work builds a response envelope and a blank user, then gates on
 * manageDomain.InitializeDomain with an auth level, a client id list and a stat record. It then
 * calls a matter service and copies the result into the envelope. Failures, empty lists and null
 * results all end as a 500 whose body nests that envelope.
 */
namespace LorraTia.RestfulAPI.Controllers {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LorraTia.Common.Models;
    using static LorraTia.Common.Models.App;
    using LorraTia.Common;
    using LorraTia.Domain.Matter.Model;
    using LorraTia.Domain.Matter.Service;
    using System.Web.Http;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Net;
    using LorraTia.Domain.Setting.Service;
    using LorraTia.Domain.Stat.Model;
    using LorraTia.Domain.User.Model;
    using LorraTia.Domain.User.Service;

    /// <summary>
    /// Web API rejects requests without an authenticated user before any action here runs, so each
    /// action can read User. The claims cast inside each action still tolerates a principal of
    /// another type, because "as" produces null for it.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/matters/v{version:regex(1|2)}")]
    public class MatterController : ApiController {

        /// <summary>
        /// V3 single-matter service. GetV3(uid), InsertUpdateTemplateV3, PostV3, PutV3, both V3
        /// PATCH actions and DeleteV3 call it. The v1/v2 single-matter actions create a
        /// ManageMatters per call instead.
        /// </summary>
        private IManageMattersV3 manageMattersV3 = new ManageMattersV3();
        /// <summary>
        /// V3 list service behind the five V3 query actions: unfiltered, by who, by case number, by
        /// who and case number, and by contact uid.
        /// </summary>
        public IManageMatterViewModelsV3 manageMatterViewModelsV3 = new ManageMatterViewModelsV3();
        /// <summary>
        /// v1/v2 list service, used by the same five query shapes on the older routes. Each list
        /// call receives the user that InitializeDomain prepared.
        /// </summary>
        public IManageMatterViewModels manageMatterViewModels = new ManageMatterViewModels();
        /// <summary>
        /// Gatekeeper called at the start of every working action. Its boolean decides whether the
        /// request proceeds, and false ends it as a 500 carrying "initializationError".
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Shared logger instance. Each entry carries both the message's own level and the current
        /// user's logLevel, so the logger receives both on every call.
        /// </summary>
        private Logger log = Logger.Instance;

        /// <summary>
        /// POST twin of the v1/v2 paged listing. It hands the body's Paging to Get and returns
        /// whatever Get returns, so both verbs share the same gate, checks, log lines and error
        /// bodies. An HttpResponseException thrown in Get passes through unchanged.
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<IQueryable<MatterWithMatterExtViewModel>> Post([FromBody]Paging paging) {
            return Get(paging);
        }

        /// <summary>
        /// Unfiltered v1/v2 listing of MatterWithMatterExtViewModel rows. There is no verb
        /// attribute; Web API binds the action to GET because its name starts with "Get". Paging is
        /// read from the request body even on GET and is null when no body is sent, a case the echo
        /// step below allows for.
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}")]
        public JSResponse<IQueryable<MatterWithMatterExtViewModel>> Get([FromBody]Paging paging) {
            // The envelope exists before the try so the catch can always fill and rethrow it.
            // paging starts as an empty Paging and every error path sets it to null, so a null
            // paging in a 500 body is expected.
            JSResponse<IQueryable<MatterWithMatterExtViewModel>> response = new JSResponse<IQueryable<MatterWithMatterExtViewModel>>();
            response.paging = new Paging();
            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();

            // Logged before InitializeDomain runs, so logLevelOfLogger is whatever a newly
            // constructed UserViewModel holds and no username is attached. Later entries use the
            // user that InitializeDomain leaves behind.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterController Get Request Start" });
            try {
                // The "as" cast yields null instead of throwing when the principal is not a
                // ClaimsPrincipal, and that value is handed to InitializeDomain as is.
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                // user goes by ref, so InitializeDomain may swap in a new object; every later use
                // of user, including webUserID and logLevel in the logs, reads what it left. The
                // envelope is handed over too. Here the Matter domain is checked at View level
                // with client ids CP, M, CSTS and JALNOBEX, and a stat of type "Q" with option
                // "W_MATTER".
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.View, new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId, App.JALNOBEX.ClientId }, new StatModel { type = "Q", optionId = "W_MATTER" }, response);
                // A false return ends the request. The "initializationError" entry is added first.
                // The HttpResponseException thrown below is then caught by this method's own
                // catch, which appends "apiError" and throws a new 500, so the client's error
                // collection holds both entries.
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    // CreateErrorResponse wraps the whole envelope as the value of the "message"
                    // key in an HttpError. The body therefore looks roughly like {"message":
                    // {success: false, error: {...}, paging: null, ...}} rather than the bare
                    // envelope a success returns.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to MatterViewModel Start", username = user.user.webUserID });
                // The service gets the raw paging, null included. AsQueryable wraps the returned
                // sequence to fit the IQueryable response type. A null sequence would make
                // AsQueryable throw ArgumentNullException, which lands in the catch as "apiError".
                var matter = ( manageMatterViewModels ).GetMatterViewModel(user, paging).AsQueryable();
                // The caller's Paging object replaces the empty one only after the call, so
                // whatever state it holds once the service returns is what the client reads back.
                // With no body, the empty Paging from the start is returned.
                if(paging!=null)
                    response.paging = paging;

                // success and model are set before the checks, so on the empty path the 500 body
                // still carries the empty model next to success = false.
                response.success = true;
                response.model = matter;

                // Count() enumerates the result. Zero rows count as a failure: an "Info" entry
                // with two hint strings is added, paging is nulled, and a 500 is returned instead
                // of a 200 with an empty list. A client can recognise this case by the "Info"
                // entry, which sits beside the "apiError" entry the catch adds.
                if (matter.Count() == 0) {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (matter == null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex) {
                // Every exception from the try arrives here, including the guard
                // HttpResponseExceptions above. The list holds a fixed lead line, ex.Message, and
                // the inner exception's message when there is one; only one level of inner
                // exception is read. Example: a wrapped data error gives three strings, "Failed to
                // Retrieve Data", the wrapper's message and the inner message.
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                // Logged at ERROR with the exception attached. It comes after any DEBUG line a
                // guard already wrote, so a guarded failure leaves two log entries for one
                // request.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterController Get Request Failure", ex = ex, username = user.user.webUserID });
                response.paging = null;
                // This throw is outside the try, so it leaves the method and Web API sends its
                // Response as the reply. The return below runs only when no guard fired and
                // nothing threw.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// POST twin of the v1/v2 by-who listing. The route's who value and the body's Paging go
        /// straight to GetMattersByWho, so the two verbs produce identical results and errors.
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}/who/{who}/paging")]
        [HttpPost]
        public JSResponse<IQueryable<MatterViewModel>> PostByWho(string who, [FromBody]Paging paging) {
            return GetMattersByWho(who, paging);
        }

        /// <summary>
        /// v1/v2 listing filtered by the who path segment, reading optional Paging from the body
        /// like the unfiltered listing. It returns MatterViewModel rows, a different type from the
        /// unfiltered listing's rows.
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}/who/{who}")]
        [HttpGet]
        public JSResponse<IQueryable<MatterViewModel>> GetMattersByWho(string who, [FromBody]Paging paging) {
            JSResponse<IQueryable<MatterViewModel>> response = new JSResponse<IQueryable<MatterViewModel>>();
            // The envelope again starts with an empty Paging, so a successful reply to a request
            // without a body still carries a paging object.
            response.paging = new Paging();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByWho Get Request Start" });

            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                // The client id list here is a one-element list whose only entry is null, not an
                // empty list and not a named id. The level is View and the stat is "Q" with option
                // "W_MATTER".
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.View, new List<string> { null }, new StatModel { type = "Q", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to GetMattersByWho Start", username = user.user.webUserID });

                // who arrives URL-decoded from the path, so "a%20b" reaches
                // GetMatterViewModelByName as "a b". paging is forwarded as received, null
                // included.
                var matterViewModelList = ( manageMatterViewModels ).GetMatterViewModelByName(user, who, paging).AsQueryable();
                // Echo of the caller's Paging, done after the query just as in the unfiltered
                // listing.
                if(paging!=null)
                    response.paging = paging;


                response.success = true;
                response.model = matterViewModelList;

                // No match for the name counts as a failure: "Info" is recorded, paging is
                // cleared, and the catch's 500 follows.
                if (matterViewModelList.Count() == 0) {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (matterViewModelList == null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByWho Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex) {
                // The catch rebuilds the failure as a new 500 even when a guard above already
                // built one, so the guard's response object is replaced by this one, which carries
                // the same envelope.
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                // The failure log names GetMattersByWho, which separates these failures in the log
                // from the other listings that share the envelope layout.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "GetMattersByWho Get Request Failure", ex = ex, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// v1/v2 lookup by case number. No paging is read or forwarded: the service receives only
        /// user and caseNum, and a successful reply keeps the empty Paging set at the start. The
        /// result stays an IEnumerable, with no AsQueryable wrapping.
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}/casenum/{caseNum}")]
        [HttpGet]
        public JSResponse<IEnumerable<MatterViewModel>> GetMattersByCaseNum(string caseNum) {
            JSResponse<IEnumerable<MatterViewModel>> response = new JSResponse<IEnumerable<MatterViewModel>>();
            response.paging = new Paging();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByCaseNum Get Request Start" });

            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                // Same gate as the by-who listing: View level, the { null } client id list, stat
                // "Q" with option "W_MATTER".
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.View, new List<string> { null }, new StatModel { type = "Q", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to GetMattersByCaseNum Start", username = user.user.webUserID });

                // caseNum is the decoded path segment. Without AsQueryable, a null sequence from
                // the service reaches the Count() call below, where Enumerable.Count throws
                // ArgumentNullException and the catch produces the 500.
                var matterViewModelList = ( manageMatterViewModels ).GetMatterViewModelByCaseNum(user, caseNum);
                response.success = true;
                response.model = matterViewModelList;

                // The model is a sequence, so several matters sharing a case number can all be
                // returned. Zero matches end as a 500 with "Info".
                if (matterViewModelList.Count() == 0) {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (matterViewModelList == null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByCaseNum Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex) {
                // The lead line "Failed to Retrieve Data" marks a read failure. The write actions
                // put "Failed to Add Data", "Failed to Update Data" or "Failed to Delete Data" in
                // the same slot.
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "GetMattersByCaseNum Get Request Failure", ex = ex, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// v1/v2 lookup by both name and case number. The template names its segment {casenum}
        /// while the parameter is caseNum. Web API matches route values to parameter names ignoring
        /// case, so the value still binds. No paging is passed or echoed, and the envelope keeps
        /// the empty Paging on success.
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}/who/{who}/casenum/{casenum}")]
        [HttpGet]
        public JSResponse<IEnumerable<MatterViewModel>> GetMattersByNameAndCaseNum(string who, string caseNum) {
            JSResponse<IEnumerable<MatterViewModel>> response = new JSResponse<IEnumerable<MatterViewModel>>();
            response.paging = new Paging();
            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByNameAndCaseNum Get Request Start" });

            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                // Gate as for the other filtered lookups: View level, the { null } client id list,
                // stat "Q" with option "W_MATTER".
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.View, new List<string> { null }, new StatModel { type = "Q", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to GetMattersByNameAndCaseNum Start", username = user.user.webUserID });

                // Both path values go to GetMatterViewModelByNameAndCaseNum unchanged; how they
                // combine is decided inside that service.
                var matterViewModelList = ( manageMatterViewModels ).GetMatterViewModelByNameAndCaseNum(user, who, caseNum);
                response.success = true;
                response.model = matterViewModelList;

                // Zero rows end as a 500 with "Info", as in the single-criterion lookups.
                if (matterViewModelList.Count() == 0) {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (matterViewModelList == null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByNameAndCaseNum Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                // The log text here is the generic "MatterController Get Request Failure" string,
                // not this action's name, so search for that text when tracing failures of this
                // route.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterController Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;

        }

        /// <summary>
        /// POST twin of the v1/v2 contact listing. It forwards the route's contactuid and the body
        /// Paging to GetMattersByContactUid and returns its result or lets its exception pass.
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}/contactuid/{contactuid}/paging")]
        [HttpPost]
        public JSResponse<IQueryable<MatterViewModel>> PostByContactUid(string contactuid, [FromBody]Paging paging) {
            return GetMattersByContactUid(contactuid, paging);
        }

        /// <summary>
        /// v1/v2 listing of matters linked to one contact uid, with optional body paging. Its
        /// client id list names only CP; the other v1/v2 listings take four ids or the { null }
        /// list.
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}/contactuid/{contactuid}")]
        [HttpGet]
        public JSResponse<IQueryable<MatterViewModel>> GetMattersByContactUid(string contactuid, [FromBody]Paging paging) {
            JSResponse<IQueryable<MatterViewModel>> response = new JSResponse<IQueryable<MatterViewModel>>();
            response.paging = new Paging();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByContactUid Get Request Start" });

            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                // Gate: View level, client id CP alone, stat "Q" with option "W_MATTER".
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.View, new List<string> { App.CP.ClientId }, new StatModel { type = "Q", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to GetMattersByContactUid Start", username = user.user.webUserID });

                // contactuid goes through as the raw path string together with paging. The
                // service's sequence is wrapped with AsQueryable to match the response type.
                var matterViewModelList = ( manageMatterViewModels ).GetMatterViewModelByContactUID(user, contactuid, paging).AsQueryable();
                if(paging!=null)
                    response.paging = paging;

                response.success = true;
                response.model = matterViewModelList;

                // As in the other paged listings, a contact with no matters yields a 500 with
                // "Info" and paging null, not an empty page.
                if (matterViewModelList.Count() == 0) {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (matterViewModelList == null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByContactUid Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterController Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// v1/v2 fetch of one matter by uid, with one special value: uid "0" asks for a new matter
        /// filled with defaults instead of a stored one. Example: GET api/matters/v2/0 calls
        /// CreateDefaultMatter, while GET api/matters/v2/ab12 calls GetMatterByUID with "ab12".
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}/{uid}")]
        [HttpGet]
        public JSResponse<MatterModel> Get(string uid) {
            // Single-item envelope. Unlike the listings, paging is never filled here; it is only
            // set to null on the error paths.
            JSResponse<MatterModel> response = new JSResponse<MatterModel>();
            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            // A new ManageMatters for this request serves both branches below. Each v1/v2
            // single-matter action creates its own this way rather than using a field.
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerById Get Request Start" });
            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                // View level. CP, M and JALNOBEX are listed here, while the V3 read below lists only
                // CP and M.
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.View, new List<string> { App.CP.ClientId, App.M.ClientId, App.JALNOBEX.ClientId }, new StatModel { type = "Q", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                // The placeholder MatterModel never reaches the client, because both branches
                // overwrite it. A null from either service call is therefore what the null check
                // below sees.
                MatterModel matter = new MatterModel();
                // This is an exact, case-sensitive string comparison: only "0" itself takes the
                // default branch, so "00" or "0 " are looked up as ordinary uids.
                if (uid != "0") {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to get one Matter Start", username = user.user.webUserID });
                    matter = ( control ).GetMatterByUID(user, uid);
                } else {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to Create New Matter with Defaults Start", username = user.user.webUserID });
                    matter = ( control ).CreateDefaultMatter(user);
                }

                response.success = true;
                response.model = matter;

                // A null result, such as one for an unknown uid, is reported as a 500 with
                // "nullError" rather than a 404, and the envelope's model is null in that body.
                if (matter==null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Matter with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Matter with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerById Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterControllerById Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// v1/v2 template for matter writes. It returns a MatterInsertUpdateModel, the same body
        /// type the v1/v2 Post and Put actions accept, produced by GetInsertUpdateTemplate. The
        /// route is declared GET with a body-bound MatterModel parameter.
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}/InsertUpdateTemplate")]
        [HttpGet]
        public JSResponse<MatterInsertUpdateModel> InsertUpdateTemplate([FromBody]MatterModel matterModel) {
            JSResponse<MatterInsertUpdateModel> response = new JSResponse<MatterInsertUpdateModel>();
            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerById Get Request Start" });
            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                // Stricter gate than the reads: Insert level and client ids CP, M and CSTS. The
                // stat record has type "C" with option "W_LAWNOTE", not the "W_MATTER" option used
                // elsewhere in this controller.
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.Insert, new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId }, new StatModel { type = "C", optionId = "W_LAWNOTE" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to get one Matter Start", username = user.user.webUserID });
                // The template depends only on the prepared user passed here.
                var matter = ( control ).GetInsertUpdateTemplate(user);
               
                response.success = true;
                response.model = matter;

                if (matter == null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Note with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerById Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                // The failure lead line reads "Failed to Add Data", the same text the insert
                // action uses.
                list.Add("Failed to Add Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterControllerById Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// v1/v2 insert of a matter from a MatterInsertUpdateModel body. Its template is the same
        /// as the unfiltered listing's; HttpPost keeps the two apart, since the listing is bound to
        /// GET by its name. Gate: Insert level, client ids CP and M, stat "C" with option
        /// "W_MATTER".
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}")]
        [HttpPost]
        public JSResponse<MatterModel> Post([FromBody]MatterInsertUpdateModel matterModel) {
            JSResponse<MatterModel> response = new JSResponse<MatterModel>();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerInsert Get Request Start" });
            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.Insert, new List<string> { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "C", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to get one Matter Start", username = user.user.webUserID });
                // The SaveMatter overload without a uid is called with the user, the body and the
                // envelope itself. success is then set true regardless of anything SaveMatter
                // recorded, and turns false only if the returned matter is null.
                var matter = ( control ).SaveMatter(user, matterModel, response);
                response.success = true;
                response.model = matter;

                // A null return is reported as "nullError", and the 500 follows through the catch
                // with the "Failed to Add Data" lead line.
                if (matter==null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Matter with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Matter with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerInsert Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                // The insert's catch differs from the listings only in this lead line; the
                // exception and inner messages follow in the same order.
                list.Add("Failed to Add Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterControllerInsert Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// v1/v2 full update: the uid path value and a whole MatterInsertUpdateModel body go to the
        /// SaveMatter overload that takes a uid. It shares the {uid} template with the single
        /// fetch, the PATCH update and the delete, and the HTTP verb chooses among them. Gate:
        /// Update level, stat "U" with option "W_MATTER".
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}/{uid}")]
        [HttpPut]
        public JSResponse<MatterModel> Put(string uid, [FromBody]MatterInsertUpdateModel matterModel) {
            JSResponse<MatterModel> response = new JSResponse<MatterModel>();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Start" });
            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                // Stat type "U". JALNOBEX is not listed here, although it is listed for both PATCH
                // routes.
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.Update, new List<string> { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "U", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to MatterControllerUpdate Start", username = user.user.webUserID });

                // uid is passed through as given. Unlike the single-matter GET there is no "0"
                // special case here, so "0" is handed to SaveMatter like any other uid.
                var matter = ( control ).SaveMatter(user, uid, matterModel, response);
                // As in the insert, success is forced true after the save and reverted only for a
                // null result.
                response.success = true;
                response.model = matter;

                if (matter==null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Matter with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Matter with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                // The lead line "Failed to Update Data" is shared by the PUT and both PATCH
                // actions.
                list.Add("Failed to Update Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// PATCH on the bare collection route for v1/v2. It forwards the body to
        /// PatchInsertWithOptions with UpdateOptions.None as the options value, so the options
        /// route's gate, checks and logging apply unchanged.
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}")]
        [HttpPatch]
        public JSResponse<MatterModel> PatchInsert([FromBody]MatterCustomFieldModel matterModel) { 
            return PatchInsertWithOptions(matterModel, UpdateOptions.None);
        }

        /// <summary>
        /// The {optionsenum} path segment binds to UpdateOptions. Update level, apps CP, M and
        /// JALNOBEX, stat "U".
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}/options/{optionsenum}")]
        [HttpPatch]
        public JSResponse<MatterModel> PatchInsertWithOptions([FromBody]MatterCustomFieldModel matterModel, UpdateOptions optionsenum) {
            JSResponse<MatterModel> response = new JSResponse<MatterModel>();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Start" });

            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.Update, new List<string> { App.CP.ClientId, App.M.ClientId, App.JALNOBEX.ClientId }, new StatModel { type = "U", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                //this is set here because it is requested to be handled per call and not globally for the user
                if (optionsenum.HasFlag(UpdateOptions.DisableAutoNumberingForMatters)) {
                    // Disable is tested first, so an optionsenum with both flags set takes this
                    // branch and leaves numbering off; Enable alone reaches the else branch.
                    // Either assignment must come after InitializeDomain, because user may be
                    // replaced there through ref and a change made earlier would be lost.
                    user.userCompany.autoIncrementMatterNumber = false;
                } else if (optionsenum.HasFlag(UpdateOptions.EnableAutoNumberingForMatters)) {
                    user.userCompany.autoIncrementMatterNumber = true;
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to MatterControllerUpdate Start", username = user.user.webUserID });

                // PatchMatter sees the user with any override in place, plus the body and the
                // envelope.
                var results = ( control ).PatchMatter(user, matterModel, response);
                // The display model is constructed before the null check, from whatever
                // PatchMatter returned, null included. An exception from its constructor would
                // reach the catch as "apiError" ahead of the "nullError" path.
                var display = new MatterDisplayViewModel(results);
                response.success = true;
                response.model = results;

                // A null from PatchMatter becomes "nullError" and a 500 with the "Failed to Update
                // Data" lead line.
                if (results==null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Matter with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Matter with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Update Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// v1/v2 PATCH of the matter named by uid from a MatterCustomFieldModel body, through the
        /// PatchMatter overload that takes a uid. This route has no options segment, so the
        /// company's auto-numbering setting stays as InitializeDomain loaded it.
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}/{uid}")]
        [HttpPatch]
        public JSResponse<MatterModel> PatchUpdate(string uid, [FromBody]MatterCustomFieldModel matterModel) {
            JSResponse<MatterModel> response = new JSResponse<MatterModel>();

            // setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential
            UserViewModel user = new UserViewModel();
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Start" });
            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;

                // Update level, apps CP, M and JALNOBEX, stat "U", the same as the PATCH insert.
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.Update, new List<string> { App.CP.ClientId, App.M.ClientId, App.JALNOBEX.ClientId }, new StatModel { type = "U", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to MatterControllerUpdate Start", username = user.user.webUserID });

                // uid and body go through unchanged with the envelope. The result is wrapped in a
                // MatterDisplayViewModel before the null check, as in the PATCH insert.
                var results = (control).PatchMatter(user, uid, matterModel, response);
                var display = new MatterDisplayViewModel(results);
                response.success = true;
                response.model = results;

                if (results==null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Matter with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Matter with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Update Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// v1/v2 delete by uid. Gate: Delete level, the { null } client id list, stat "E" with
        /// option "W_MATTER". The service's boolean becomes the model, and false is turned into a
        /// 500 with a "nullError" entry, so any 200 reply carries model true.
        /// </summary>
        [Route("~/api/matters/v{version:regex(1|2)}/{uid}")]
        [HttpDelete]
        public JSResponse<bool> Delete(string uid) {
            JSResponse<bool> response = new JSResponse<bool>();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerDelete Get Request Start" });
            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;

                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.Delete, new List<string> { null }, new StatModel { type = "E", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }


                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to MatterDelete Start", username = user.user.webUserID });


                // DeleteMatter returns a bool rather than an object, so the check below compares
                // with false instead of null. An exception from it still goes to the catch.
                var results = (control).DeleteMatter(user, uid);
                response.success = true;
                response.model = results;

                if (results ==false) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned False. There may not be a Matter with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned False. There may not be a Matter with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterDelete Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                // The lead line "Failed to Delete Data" marks failures of this route in the error
                // collection.
                list.Add("Failed to Delete Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterDelete Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        #region V3

            
        /// <summary>
        /// V3 POST twin of the paged listing, forwarding to GetV3(paging). regex(3) admits only
        /// version 3, so this and the other V3 templates never overlap the v1/v2 ones even where
        /// the rest of the path is the same.
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}/paging")]
        [HttpPost]
        public JSResponse<IQueryable<MatterWithMatterExtViewModel>> PostV3([FromBody]Paging paging) {
            return GetV3(paging);
        }

        /// <summary>
        /// V3 unfiltered listing, bound to GET by its "Get" name prefix like the v1/v2 one. The
        /// flow matches the v1/v2 listing step for step, but the query runs through
        /// manageMatterViewModelsV3.
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}")]
        public JSResponse<IQueryable<MatterWithMatterExtViewModel>> GetV3([FromBody]Paging paging) {
            JSResponse<IQueryable<MatterWithMatterExtViewModel>> response = new JSResponse<IQueryable<MatterWithMatterExtViewModel>>();
            response.paging = new Paging();
            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterController Get Request Start" });
            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                // The v1/v2 list also admits JALNOBEX. This V3 list names CP, M and CSTS only.
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.View, new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId }, new StatModel { type = "Q", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to MatterViewModel Start", username = user.user.webUserID });
                // GetMatterViewModelV3 receives the possibly null paging. The sequence is wrapped
                // with AsQueryable, and the caller's Paging is echoed afterwards if one was sent.
                var matter = ( manageMatterViewModelsV3 ).GetMatterViewModelV3(user, paging).AsQueryable();
                if(paging!=null)
                    response.paging = paging;


                response.success = true;
                response.model = matter;

                // An empty V3 result gets "Info", paging null and a 500, as in v1/v2.
                if (matter.Count() == 0) {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (matter == null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterController Get Request Failure", ex = ex, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// V3 POST twin of the by-who listing; forwards who and the body Paging to
        /// GetMattersByWhoV3.
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}/who/{who}/paging")]
        [HttpPost]
        public JSResponse<IQueryable<MatterViewModel>> PostByWhoV3(string who, [FromBody]Paging paging) {
            return GetMattersByWhoV3(who, paging);
        }

        /// <summary>
        /// V3 by-who listing with optional body paging. Its gate and checks match the v1/v2
        /// version, including the { null } client id list; only the service differs,
        /// GetMatterViewModelByNameV3.
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}/who/{who}")]
        [HttpGet]
        public JSResponse<IQueryable<MatterViewModel>> GetMattersByWhoV3(string who, [FromBody]Paging paging) {
            JSResponse<IQueryable<MatterViewModel>> response = new JSResponse<IQueryable<MatterViewModel>>();
            response.paging = new Paging();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByWho Get Request Start" });

            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.View, new List<string> { null }, new StatModel { type = "Q", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to GetMattersByWho Start", username = user.user.webUserID });

                // who arrives decoded from the path and goes to the V3 service with paging as
                // received.
                var matterViewModelList = ( manageMatterViewModelsV3 ).GetMatterViewModelByNameV3(user, who, paging).AsQueryable();
                if(paging!=null)
                    response.paging = paging;

                response.success = true;
                response.model = matterViewModelList;

                // A name with no matches ends in a 500 carrying "Info" and, after the catch,
                // "apiError".
                if (matterViewModelList.Count() == 0) {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (matterViewModelList == null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByWho Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "GetMattersByWho Get Request Failure", ex = ex, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// V3 case-number lookup. Like its v1/v2 counterpart it takes no paging, keeps the empty
        /// Paging on success, and returns an IEnumerable without AsQueryable.
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}/casenum/{caseNum}")]
        [HttpGet]
        public JSResponse<IEnumerable<MatterViewModel>> GetMattersByCaseNumV3(string caseNum) {
            JSResponse<IEnumerable<MatterViewModel>> response = new JSResponse<IEnumerable<MatterViewModel>>();
            response.paging = new Paging();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByCaseNum Get Request Start" });

            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.View, new List<string> { null }, new StatModel { type = "Q", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to GetMattersByCaseNum Start", username = user.user.webUserID });

                // A null sequence here would make Count() below throw ArgumentNullException into
                // the catch.
                var matterViewModelList = ( manageMatterViewModelsV3 ).GetMatterViewModelByCaseNumV3(user, caseNum);
                response.success = true;
                response.model = matterViewModelList;

                // Zero matches for the case number give an "Info" entry, paging null and a 500.
                if (matterViewModelList.Count() == 0) {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (matterViewModelList == null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByCaseNum Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "GetMattersByCaseNum Get Request Failure", ex = ex, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// V3 lookup by name and case number. As in v1/v2, the {casenum} segment binds to caseNum
        /// because route value names match parameters ignoring case. No paging is involved.
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}/who/{who}/casenum/{casenum}")]
        [HttpGet]
        public JSResponse<IEnumerable<MatterViewModel>> GetMattersByNameAndCaseNumV3(string who, string caseNum) {
            JSResponse<IEnumerable<MatterViewModel>> response = new JSResponse<IEnumerable<MatterViewModel>>();
            response.paging = new Paging();
            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByNameAndCaseNum Get Request Start" });

            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.View, new List<string> { null }, new StatModel { type = "Q", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to GetMattersByNameAndCaseNum Start", username = user.user.webUserID });

                // Both path values go unchanged to GetMatterViewModelByNameAndCaseNumV3.
                var matterViewModelList = ( manageMatterViewModelsV3 ).GetMatterViewModelByNameAndCaseNumV3(user, who, caseNum);
                response.success = true;
                response.model = matterViewModelList;

                if (matterViewModelList.Count() == 0) {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (matterViewModelList == null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByNameAndCaseNum Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                // Failures are logged under the generic "MatterController Get Request Failure"
                // text, like the v1/v2 counterpart.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterController Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;

        }

        /// <summary>
        /// V3 POST twin of the contact listing; forwards contactuid and the body Paging to
        /// GetMattersByContactUidV3.
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}/contactuid/{contactuid}/paging")]
        [HttpPost]
        public JSResponse<IQueryable<MatterViewModel>> PostByContactUidV3(string contactuid, [FromBody]Paging paging) {
            return GetMattersByContactUidV3(contactuid, paging);
        }

        /// <summary>
        /// V3 listing by contact uid with optional body paging. The gate names CP alone, as in
        /// v1/v2, and the rows come from the V3 service GetMatterViewModelByContactUIDV3.
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}/contactuid/{contactuid}")]
        [HttpGet]
        public JSResponse<IQueryable<MatterViewModel>> GetMattersByContactUidV3(string contactuid, [FromBody]Paging paging) {
            JSResponse<IQueryable<MatterViewModel>> response = new JSResponse<IQueryable<MatterViewModel>>();
            response.paging = new Paging();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByContactUid Get Request Start" });

            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.View, new List<string> { App.CP.ClientId }, new StatModel { type = "Q", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to GetMattersByContactUid Start", username = user.user.webUserID });

                // contactuid goes as the raw path string and paging as received. The result is
                // wrapped for the IQueryable response type.
                var matterViewModelList = ( manageMatterViewModelsV3 ).GetMatterViewModelByContactUIDV3(user, contactuid, paging).AsQueryable();
                if(paging!=null)
                    response.paging = paging;

                response.success = true;
                response.model = matterViewModelList;

                if (matterViewModelList.Count() == 0) {
                    response.success = false;
                    response.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (matterViewModelList == null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "GetMattersByContactUid Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterController Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// V3 fetch of one matter, where uid "0" again means a new matter built from defaults.
        /// Reads go through the manageMattersV3 field: GetMatterByUIDV3 for a real uid,
        /// CreateDefaultMatterV3 for "0". Example: GET api/matters/v3/0 returns the default matter,
        /// and GET api/matters/v3/ab12 looks up "ab12".
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}/{uid}")]
        [HttpGet]
        public JSResponse<MatterModel> GetV3(string uid) {
            JSResponse<MatterModel> response = new JSResponse<MatterModel>();
            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerById Get Request Start" });
            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.View, new List<string> { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "Q", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                // This placeholder is overwritten by either branch, as in the v1/v2 fetch.
                MatterModel matter = new MatterModel();
                // Same exact string match as v1/v2: only "0" takes the default branch.
                if (uid != "0") {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to get one Matter Start", username = user.user.webUserID });
                    matter = ( manageMattersV3 ).GetMatterByUIDV3(user, uid);
                } else {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to Create New Matter with Defaults Start", username = user.user.webUserID });
                    matter = ( manageMattersV3 ).CreateDefaultMatterV3(user);
                }

                response.success = true;
                response.model = matter;

                // A null from either V3 call, such as one for an unknown uid, becomes "nullError"
                // and a 500.
                if (matter==null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Matter with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Matter with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerById Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Retrieve Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterControllerById Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// V3 write template. It has the same gate as the v1/v2 template: Insert level with CP, M
        /// and CSTS, and stat "C" with option "W_LAWNOTE". The template itself comes from
        /// GetInsertUpdateTemplateV3.
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}/InsertUpdateTemplate")]
        [HttpGet]
        public JSResponse<MatterInsertUpdateModel> InsertUpdateTemplateV3([FromBody]MatterModel matterModel) {
            JSResponse<MatterInsertUpdateModel> response = new JSResponse<MatterInsertUpdateModel>();
            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerById Get Request Start" });
            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.Insert, new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId }, new StatModel { type = "C", optionId = "W_LAWNOTE" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to get one Matter Start", username = user.user.webUserID });
                // The template depends on the prepared user only.
                var matter = ( manageMattersV3 ).GetInsertUpdateTemplateV3(user);
               
                response.success = true;
                response.model = matter;

                if (matter == null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Note with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerById Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Add Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterControllerById Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// V3 insert from a MatterInsertUpdateModel body through SaveMatterV3 without a uid. It
        /// shares its template with GetV3(paging) and is kept apart from it by HttpPost. Gate:
        /// Insert level, CP and M, stat "C" with option "W_MATTER".
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}")]
        [HttpPost]
        public JSResponse<MatterModel> PostV3([FromBody]MatterInsertUpdateModel matterModel) {
            JSResponse<MatterModel> response = new JSResponse<MatterModel>();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerInsert Get Request Start" });
            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.Insert, new List<string> { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "C", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to get one Matter Start", username = user.user.webUserID });
                // SaveMatterV3 gets the user, the body and the envelope. success is forced true
                // afterwards and reverted only when the returned matter is null.
                var matter = ( manageMattersV3 ).SaveMatterV3(user, matterModel, response);
                response.success = true;
                response.model = matter;

                if (matter==null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Matter with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Matter with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerInsert Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Add Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterControllerInsert Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// V3 full update of the matter named by uid, through the SaveMatterV3 overload that takes
        /// a uid. Gate: Update level, CP and M, stat "U" with option "W_MATTER". The HTTP verb
        /// separates it from GetV3(uid), PatchUpdateV3 and DeleteV3 on the same template.
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}/{uid}")]
        [HttpPut]
        public JSResponse<MatterModel> PutV3(string uid, [FromBody]MatterInsertUpdateModel matterModel) {
            JSResponse<MatterModel> response = new JSResponse<MatterModel>();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Start" });
            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.Update, new List<string> { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "U", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to MatterControllerUpdate Start", username = user.user.webUserID });

                // There is no "0" special case here; uid goes through unchanged.
                var matter = ( manageMattersV3 ).SaveMatterV3(user, uid, matterModel, response);
                response.success = true;
                response.model = matter;

                if (matter==null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Matter with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Matter with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Update Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// V3 PATCH on the collection route. V3 has no options route, so no auto-numbering override
        /// is applied and PatchMatterV3 runs with the company setting that InitializeDomain loaded.
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}")]
        [HttpPatch]
        public JSResponse<MatterModel> PatchInsertV3([FromBody]MatterCustomFieldModel matterModel) {
            JSResponse<MatterModel> response = new JSResponse<MatterModel>();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Start" });

            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;
                // Apps CP and M only. The v1/v2 PATCH routes also list JALNOBEX.
                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.Update, new List<string> { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "U", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to MatterControllerUpdate Start", username = user.user.webUserID });

                // PatchMatterV3 is called without a uid. Its result also feeds the
                // MatterDisplayViewModel before the null check, as in the v1/v2 PATCH actions.
                var results = ( manageMattersV3 ).PatchMatterV3(user, matterModel, response);
                var display = new MatterDisplayViewModel(results);
                response.success = true;
                response.model = results;

                if (results==null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Matter with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Matter with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Update Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// V3 PATCH of the matter named by uid, through PatchMatterV3 with a uid. Gate: Update
        /// level, CP and M, stat "U" with option "W_MATTER", the same as the V3 PATCH insert.
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}/{uid}")]
        [HttpPatch]
        public JSResponse<MatterModel> PatchUpdateV3(string uid, [FromBody]MatterCustomFieldModel matterModel) {
            JSResponse<MatterModel> response = new JSResponse<MatterModel>();

            // setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential
            UserViewModel user = new UserViewModel();
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Start" });
            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;

                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.Update, new List<string> { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "U", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to MatterControllerUpdate Start", username = user.user.webUserID });

                // uid, body and envelope go to PatchMatterV3, and a null result becomes
                // "nullError" and a 500.
                var results = ( manageMattersV3 ).PatchMatterV3(user, uid, matterModel, response);
                var display = new MatterDisplayViewModel(results);
                response.success = true;
                response.model = results;

                if (results==null) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Matter with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Matter with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Update Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }

        /// <summary>
        /// V3 delete by uid through DeleteMatterV3. The gate is as in v1/v2: Delete level, the {
        /// null } client id list, stat "E" with option "W_MATTER". False becomes a 500 with
        /// "nullError", so a 200 reply always carries model true.
        /// </summary>
        [Route("~/api/matters/v{version:regex(3)}/{uid}")]
        [HttpDelete]
        public JSResponse<bool> DeleteV3(string uid) {
            JSResponse<bool> response = new JSResponse<bool>();

            /* Setup user domain object first before doing anything. User object will contain contol user's DB and the restfull token user credential */
            UserViewModel user = new UserViewModel();
            IManageMatters control = new ManageMatters();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterControllerDelete Get Request Start" });
            try {
                ClaimsPrincipal claimsUserInputFromToken = User as ClaimsPrincipal;

                bool controllerInitialized = manageDomain.InitializeDomain(ref user, claimsUserInputFromToken, Request, LorraTia.Domain.Setting.Service.AuthDomain.Matter, LorraTia.Domain.Setting.Service.AuthLevel.Delete, new List<string> { null }, new StatModel { type = "E", optionId = "W_MATTER" }, response);
                if (!controllerInitialized) {
                    response.success = false;
                    response.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }


                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to MatterDelete Start", username = user.user.webUserID });


                // The boolean is checked against false below. An exception from DeleteMatterV3 is
                // reported through the catch with "Failed to Delete Data".
                var results = ( manageMattersV3 ).DeleteMatterV3(user, uid);
                response.success = true;
                response.model = results;

                if (results ==false) {
                    response.success = false;
                    response.error.Add("nullError", new List<string> { "Execution Returned False. There may not be a Matter with that ID." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned False. There may not be a Matter with that ID.", username = user.user.webUserID });

                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "MatterDelete Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex) {
                response.success = false;
                List<string> list = new List<string>();
                list.Add("Failed to Delete Data");
                list.Add(ex.Message);
                if (ex.InnerException != null)
                    list.Add(ex.InnerException.Message);
                response.error.Add("apiError", list);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "MatterDelete Get Request Failure", ex = ex, username = user.user.webUserID });

                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }
            return response;
        }
        #endregion
    }
}
