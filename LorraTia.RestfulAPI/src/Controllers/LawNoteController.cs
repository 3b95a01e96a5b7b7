/*
 * Serves law notes over HTTP: it can list them by paging or by type, fetch one by uid (or a
 * default one for uid "0"), return an insert/update template, and create, save, patch and delete
 * notes. Every data action follows the same sequence: log the start, call
 * manageDomain.InitializeDomain to fill a UserViewModel and check the auth domain, required level
 * and accepted client ids, call one ManageLawNotes or ManageLawNoteViewModels method, then turn a
 * null, empty or false result into an error. Each failure throws an HttpResponseException with
 * status 500 whose body wraps the JSResponse under a "message" key. That throw happens inside the
 * try, so the catch block catches it too, adds an "apiError" entry and throws a fresh 500. Failure
 * bodies therefore carry both the specific error key and "apiError". The three versiontest actions
 * only return fixed strings for the "ver" route constraints.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.LawNote.Model;
using LorraTia.Domain.LawNote.Service;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Every action requires an authenticated caller before it runs. Routes that start with "~/"
    /// ignore this prefix, so only the Route("") action uses it, and there the version segment must
    /// be 1 or 2, as in api/lawNotes/v1.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/lawNotes/v{version:regex(1|2)}")]
    public class LawNoteController : ApiController
    {
        /// <summary>
        /// Created with each controller instance, and Web API builds a new controller per request
        /// by default, so this service object is not kept between requests.
        /// </summary>
        public IManageLawNoteViewModels manageLawNoteViewModels = new ManageLawNoteViewModels();
        /// <summary>
        /// Every data action uses this to authorize the request and to populate the UserViewModel
        /// before any service call is made.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Taken from Logger.Instance. Each log entry passes the caller's uvm.logLevel as
        /// logLevelOfLogger alongside the message's own level.
        /// </summary>
        private Logger log = Logger.Instance;

        public LawNoteController()
        {
        }

        /// <summary>
        /// The "ver" segment and its constraint only select which versiontest action answers: ver1
        /// or ver2 reaches this one, ver4 or ver7 reaches Get2, and ver3 reaches Get3. Neither the
        /// version value nor the paging body is read.
        /// </summary>
        [Route("~/api/lawNotes/ver{version:regex(1|2)}/versiontest")]    /*  THIS IS SO WE CAN TEST v and ver WITH Fiddler    */
        [HttpGet]
        public string Get1([FromBody] Paging paging)
        {
            return "Version 1";
        }

        /// <summary>
        /// Same versiontest path as Get1 but with a disjoint constraint, so ver4 and ver7 land here
        /// while ver5 matches none of the three.
        /// </summary>
        [Route("~/api/lawNotes/ver{version:regex(4|7)}/versiontest")]
        [HttpGet]
        public string Get2([FromBody] Paging paging)
        {
            // The text is fixed and does not report which of 4 or 7 was requested.
            return "Version 4 or 7: ";
        }

        [Route("~/api/lawNotes/ver{version:regex(3)}/versiontest")]
        [HttpGet]
        public string Get3([FromBody] Paging paging)
        {
            return "Version 3";
        }

        /// <summary>
        /// POST alternative to the paging GET. The Paging object arrives in the request body and is
        /// handed straight to Get(Paging), so both routes share its authorization, client id list,
        /// empty-result handling and error format.
        /// </summary>
        [Route("~/api/lawNotes/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<IQueryable<LawNoteViewModel>> Post([FromBody] Paging paging)
        {
            return Get(paging);
        }


        /// <summary>
        /// The empty template under the class prefix gives GET api/lawNotes/v1 or v2. There is no
        /// verb attribute, so Web API infers GET from the method name. The Paging argument is bound
        /// from the body and may be null.
        /// </summary>
        [Route("")]
        public JSResponse<IQueryable<LawNoteViewModel>> Get([FromBody] Paging paging)
        {
            JSResponse<IQueryable<LawNoteViewModel>> rtn = new JSResponse<IQueryable<LawNoteViewModel>>();
            // Paging starts as a new object so a successful call without paging input still
            // returns one; every failure path sets it back to null.
            rtn.paging = new Paging();
            // uvm is empty here and InitializeDomain fills it by ref, so anything read from uvm
            // before that call comes from a fresh UserViewModel.
            UserViewModel uvm = new UserViewModel();

            // Logged before InitializeDomain runs, so this entry has no username and uses the
            // default logLevel of the new UserViewModel.
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteController Get Request Start" });

            //  Use for Authentication
            //  Ideally, this is intitialized once and automatically
            try
            {
                // The as cast yields null when User is not a ClaimsPrincipal, and that null is
                // passed on to InitializeDomain unchanged.
                ClaimsPrincipal principal = this.User as ClaimsPrincipal;
                // InitializeDomain returns false when the request fails its checks. It receives
                // the auth domain, the required AuthLevel.View, the accepted client ids, a
                // StatModel whose type letter differs by kind of action ("Q" for reads here), and
                // rtn itself before this action has added anything to rtn.error.
                if (!manageDomain.InitializeDomain<IQueryable<LawNoteViewModel>>(ref uvm, principal, this.Request, AuthDomain.LawNote,
                    AuthLevel.View, new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId, App.JALNOBEX.ClientId },
                    new StatModel { type = "Q", optionId = "W_LAWNOTE" }, rtn))
                {
                    // The failure branch marks rtn unsuccessful, records "initializationError",
                    // logs, clears paging and throws. The throw lands in the catch below, which
                    // adds "apiError" and throws again.
                    rtn.success = false;
                    rtn.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    // HttpError is a string-keyed dictionary, and the whole rtn goes under
                    // "message", so the 500 body has the shape {"message": {...}} with rtn's
                    // fields inside.
                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Call to LawNoteViewModel Start", username = uvm.user.webUserID });
                // The service result is wrapped with AsQueryable so it fits the IQueryable model
                // type of this response.
                IQueryable<LawNoteViewModel> response = manageLawNoteViewModels.GetLawNoteViewModel(uvm, paging).AsQueryable();
                // A null paging argument leaves the empty Paging created at the start of the
                // method; otherwise the caller's own object is echoed back.
                if (paging != null) rtn.paging = paging;
                // Success is set before the checks below, which set it back to false on an empty
                // or null result.
                rtn.success = true;
                rtn.model = response;
                // An empty result is reported as a failure with status 500, not as an empty list.
                // For example, a query that matches nothing ends with error holding "Info" from
                // here and "apiError" added by the catch, with success false and paging null.
                if (response.Count() == 0)
                {
                    rtn.success = false;
                    rtn.error.Add("Info", new List<String>() { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Query Did Not Return Any Results", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                if (response == null)
                {
                    rtn.success = false;
                    rtn.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Execution Returned A Null", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                // Reached only when every check above passed, after which the method returns rtn
                // with success true.
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteController Get Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                rtn.success = false;
                // Details always begin with a fixed summary line and ex.Message, then add the
                // inner exception's message when there is one, so the list has two or three
                // entries. When ex is an HttpResponseException thrown above, its message sits here
                // beside the specific key that branch already added.
                List<string> details = new List<string>();
                details.Add("Failed to Retrieve Data");
                details.Add(ex.Message);
                if (ex.InnerException != null) details.Add(ex.InnerException.Message);
                rtn.error.Add("apiError", details);
                // The user name comes from uvm.user, which InitializeDomain sets. The log call
                // depends on that field being there when this runs.
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.error, logLevelOfLogger = uvm.logLevel, message = "LawNoteController Get Request Failure", ex = ex, username = uvm.user.webUserID });
                // Paging is cleared on every failure path, so error bodies never echo the caller's
                // paging.
                rtn.paging = null;

                var message = new HttpError();
                message.Add("message", rtn);

                //  This error is now caught by the WebAPI.JwtAuthentication Filter
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));

            }
            // Only the success path gets here, because every failure branch and the catch end in a
            // throw.
            return rtn;
        }

        /// <summary>
        /// GET api/lawNotes/v1/type/{type} passes the type segment to GetLawNoteViewModelByType. It
        /// uses the same logging, empty-result and null handling and error format as the paging
        /// GET, but never assigns a paging object of its own.
        /// </summary>
        [Route("~/api/lawNotes/v{version:regex(1|2)}/type/{type}")]
        [HttpGet]
        public JSResponse<IEnumerable<LawNoteViewModel>> GetLawNotesByType(string type)
        {
            JSResponse<IEnumerable<LawNoteViewModel>> rtn = new JSResponse<IEnumerable<LawNoteViewModel>>();
            UserViewModel uvm = new UserViewModel();

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteController Get Request Start" });

            //  Use for Authentication
            //  Ideally, this is intitialized once and automatically
            try
            {
                ClaimsPrincipal principal = this.User as ClaimsPrincipal;
                // The client id list here holds a single null entry, unlike the App client ids
                // passed by every other action.
                if (!manageDomain.InitializeDomain<IEnumerable<LawNoteViewModel>>(ref uvm, principal, this.Request, AuthDomain.LawNote,
                    AuthLevel.View, new List<string> { null },
                    new StatModel { type = "Q", optionId = "W_LAWNOTE" }, rtn))
                {
                    rtn.success = false;
                    rtn.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Call to LawNoteViewModelByName Start", username = uvm.user.webUserID });
                // The route's type string goes to the service unchanged, and the returned List is
                // accepted directly as the IEnumerable model.
                List<LawNoteViewModel> response = manageLawNoteViewModels.GetLawNoteViewModelByType(uvm, type);
                rtn.success = true;
                rtn.model = response;
                // An empty list becomes a 500 with the two "Info" hints, the same as in the paging
                // GET.
                if (response.Count() == 0)
                {
                    rtn.success = false;
                    rtn.error.Add("Info", new List<String>() { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Query Did Not Return Any Results", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                if (response == null)
                {
                    rtn.success = false;
                    rtn.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Execution Returned A Null", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteController Get Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                rtn.success = false;
                List<string> details = new List<string>();
                details.Add("Failed to Retrieve Data");
                details.Add(ex.Message);
                if (ex.InnerException != null) details.Add(ex.InnerException.Message);
                rtn.error.Add("apiError", details);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.error, logLevelOfLogger = uvm.logLevel, message = "LawNoteController Get Request Failure", ex = ex, username = uvm.user.webUserID });
                rtn.paging = null;

                var message = new HttpError();
                message.Add("message", rtn);

                //  This error is now caught by the WebAPI.JwtAuthentication Filter
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));

            }
            return rtn;
        }

        /// <summary>
        /// GET api/lawNotes/v1/{uid} returns one law note, or a new one built with defaults when
        /// uid is "0". Attribute routing ranks the literal InsertUpdateTemplate segment above the
        /// {uid} parameter, so that path reaches its own action instead of this one.
        /// </summary>
        [Route("~/api/lawNotes/v{version:regex(1|2)}/{uid}")]
        [HttpGet]
        public JSResponse<LawNoteViewModel> Get(string uid)
        {
            JSResponse<LawNoteViewModel> rtn = new JSResponse<LawNoteViewModel>();
            UserViewModel uvm = new UserViewModel();
            IManageLawNotes manageLawNotes = new ManageLawNotes();

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Start" });

            //  Use for Authentication
            //  Ideally, this is intitialized once and automatically
            try
            {
                ClaimsPrincipal principal = this.User as ClaimsPrincipal;
                // Reading one note needs AuthLevel.View and a "Q" stat type. The list accepts
                // three client ids and, unlike the paging GET, leaves out App.JALNOBEX.
                if (!manageDomain.InitializeDomain<LawNoteViewModel>(ref uvm, principal, this.Request, AuthDomain.LawNote, AuthLevel.View,
                    new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel { type = "Q", optionId = "W_LAWNOTE" }, rtn))
                {
                    rtn.success = false;
                    rtn.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                LawNoteViewModel response = new LawNoteViewModel();
                // The match is an exact string comparison, so only "0" takes the default branch;
                // "00" or " 0" are passed to the lookup as ordinary uids.
                if (uid != "0")
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Call to get one LawNote Start", username = uvm.user.webUserID });
                    response = manageLawNoteViewModels.GetLawNoteViewModelByUid(uvm, uid);
                }
                else
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Call to Create New LawNote with Defaults Start", username = uvm.user.webUserID });
                    // CreateDefaultLawNoteViewModel receives only uvm, so the note it returns
                    // depends on the caller and not on anything in the request.
                    response = manageLawNoteViewModels.CreateDefaultLawNoteViewModel(uvm);
                }
                rtn.success = true;
                rtn.model = response;

                // A null from either branch, including the default branch, becomes a 500 with a
                // "nullError" entry; no separate not-found status is returned.
                if (response == null)
                {
                    rtn.success = false;
                    rtn.error.Add("nullError", new List<string>() { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Execution Returned A Null. There may not be a Note with that ID.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                rtn.success = false;
                List<string> details = new List<string>();
                details.Add("Failed to Retrieve Data");
                details.Add(ex.Message);
                if (ex.InnerException != null) details.Add(ex.InnerException.Message);
                rtn.error.Add("apiError", details);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.error, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Failure", ex = ex, username = uvm.user.webUserID });
                rtn.paging = null;

                var message = new HttpError();
                message.Add("message", rtn);

                //  This error is now caught by the WebAPI.JwtAuthentication Filter
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));

            }
            return rtn;
        }

        /// <summary>
        /// GET .../InsertUpdateTemplate returns the LawNoteInsertUpdateModel built by
        /// GetInsertUpdateTemplate. That model type is what the POST, PUT and PATCH actions below
        /// accept in their bodies.
        /// </summary>
        [Route("~/api/lawNotes/v{version:regex(1|2)}/InsertUpdateTemplate")]
        [HttpGet]
        public JSResponse<LawNoteInsertUpdateModel> InsertUpdateTemplate([FromBody]LawNoteModel lawNoteModel)
        {
            JSResponse<LawNoteInsertUpdateModel> rtn = new JSResponse<LawNoteInsertUpdateModel>();
            UserViewModel uvm = new UserViewModel();
            IManageLawNotes manageLawNotes = new ManageLawNotes();

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Start" });

            //  Use for Authentication
            //  Ideally, this is intitialized once and automatically
            try
            {
                ClaimsPrincipal principal = this.User as ClaimsPrincipal;
                // Although this action is a GET, it demands AuthLevel.Insert and records a "C"
                // stat type like POST, so it is authorized as an insert rather than as a read.
                if (!manageDomain.InitializeDomain<LawNoteInsertUpdateModel>(ref uvm, principal, this.Request, AuthDomain.LawNote, AuthLevel.Insert,
                    new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel { type = "C", optionId = "W_LAWNOTE" }, rtn))
                {
                    rtn.success = false;
                    rtn.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Call to get one LawNote Start", username = uvm.user.webUserID });
                // Only uvm goes to the service. The lawNoteModel parameter has no effect on the
                // template.
                LawNoteInsertUpdateModel response = manageLawNotes.GetInsertUpdateTemplate(uvm);

                rtn.success = true;
                rtn.model = response;

                if (response == null)
                {
                    rtn.success = false;
                    rtn.error.Add("nullError", new List<string>() { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Execution Returned A Null. There may not be a Note with that ID.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                rtn.success = false;
                List<string> details = new List<string>();
                // The catch labels failures of this action as "Failed to Add Data", matching the
                // insert level it is checked against.
                details.Add("Failed to Add Data");
                details.Add(ex.Message);
                if (ex.InnerException != null) details.Add(ex.InnerException.Message);
                rtn.error.Add("apiError", details);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.error, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Failure", ex = ex, username = uvm.user.webUserID });
                rtn.paging = null;

                var message = new HttpError();
                message.Add("message", rtn);

                //  This error is now caught by the WebAPI.JwtAuthentication Filter
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }
            return rtn;
        }

        /// <summary>
        /// POST api/lawNotes/v1 saves a new note from a LawNoteInsertUpdateModel body. It does not
        /// clash with POST .../paging, which has one more segment.
        /// </summary>
        [Route("~/api/lawNotes/v{version:regex(1|2)}")]
        [HttpPost]
        public JSResponse<LawNoteModel> Post([FromBody]LawNoteInsertUpdateModel lawNoteModel)
        {
            JSResponse<LawNoteModel> rtn = new JSResponse<LawNoteModel>();
            UserViewModel uvm = new UserViewModel();
            IManageLawNotes manageLawNotes = new ManageLawNotes();

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Start" });

            //  Use for Authentication
            //  Ideally, this is intitialized once and automatically
            try
            {
                ClaimsPrincipal principal = this.User as ClaimsPrincipal;
                // Insert needs AuthLevel.Insert and a "C" stat type, and accepts the same four
                // client ids as the paging GET.
                if (!manageDomain.InitializeDomain<LawNoteModel>(ref uvm, principal, this.Request, AuthDomain.LawNote, AuthLevel.Insert,
                    new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId, App.JALNOBEX.ClientId },
                    new StatModel { type = "C", optionId = "W_LAWNOTE" }, rtn))
                {
                    rtn.success = false;
                    rtn.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Call to get one LawNote Start", username = uvm.user.webUserID });
                // This SaveLawNote overload takes no uid; it receives rtn along with the model.
                LawNoteModel response = manageLawNotes.SaveLawNote(uvm, lawNoteModel, rtn);

                // Success is set to true once the service returns, regardless of rtn's state at
                // that point, so from here only the null check below can turn the response into a
                // failure.
                rtn.success = true;
                rtn.model = response;

                if (response == null)
                {
                    rtn.success = false;
                    rtn.error.Add("nullError", new List<string>() { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Execution Returned A Null. There may not be a Note with that ID.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                rtn.success = false;
                List<string> details = new List<string>();
                details.Add("Failed to Add Data");
                details.Add(ex.Message);
                if (ex.InnerException != null) details.Add(ex.InnerException.Message);
                rtn.error.Add("apiError", details);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.error, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Failure", ex = ex, username = uvm.user.webUserID });
                rtn.paging = null;

                var message = new HttpError();
                message.Add("message", rtn);

                //  This error is now caught by the WebAPI.JwtAuthentication Filter
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }
            return rtn;
        }

        /// <summary>
        /// PUT .../{uid} saves the body against the note identified by the route uid, through the
        /// SaveLawNote overload that takes a uid.
        /// </summary>
        [Route("~/api/lawNotes/v{version:regex(1|2)}/{uid}")]
        [HttpPut]
        public JSResponse<LawNoteModel> Put(string uid, [FromBody]LawNoteInsertUpdateModel lawNoteModel)
        {
            JSResponse<LawNoteModel> rtn = new JSResponse<LawNoteModel>();
            UserViewModel uvm = new UserViewModel();
            IManageLawNotes manageLawNotes = new ManageLawNotes();

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Start" });

            //  Use for Authentication
            //  Ideally, this is intitialized once and automatically
            try
            {
                ClaimsPrincipal principal = this.User as ClaimsPrincipal;
                // Update needs AuthLevel.Update and a "U" stat type, with the three-id client
                // list.
                if (!manageDomain.InitializeDomain<LawNoteModel>(ref uvm, principal, this.Request, AuthDomain.LawNote, AuthLevel.Update,
                    new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel { type = "U", optionId = "W_LAWNOTE" }, rtn))
                {
                    rtn.success = false;
                    rtn.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Call to get one LawNote Start", username = uvm.user.webUserID });
                LawNoteModel response = manageLawNotes.SaveLawNote(uvm, uid, lawNoteModel, rtn);

                rtn.success = true;
                rtn.model = response;

                if (response == null)
                {
                    rtn.success = false;
                    rtn.error.Add("nullError", new List<string>() { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Execution Returned A Null. There may not be a Note with that ID.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                rtn.success = false;
                List<string> details = new List<string>();
                // Failures in this action are labelled "Failed to Update Data" in the apiError
                // details.
                details.Add("Failed to Update Data");
                details.Add(ex.Message);
                if (ex.InnerException != null) details.Add(ex.InnerException.Message);
                rtn.error.Add("apiError", details);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.error, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Failure", ex = ex, username = uvm.user.webUserID });
                rtn.paging = null;

                var message = new HttpError();
                message.Add("message", rtn);

                //  This error is now caught by the WebAPI.JwtAuthentication Filter
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }
            return rtn;
        }

        /// <summary>
        /// DELETE .../{uid} calls DeleteLawNote and reports the boolean it returns as the model.
        /// </summary>
        [Route("~/api/lawNotes/v{version:regex(1|2)}/{uid}")]
        [HttpDelete]
        public JSResponse<bool> Delete(string uid)
        {
            JSResponse<bool> rtn = new JSResponse<bool>();
            UserViewModel uvm = new UserViewModel();
            IManageLawNotes manageLawNotes = new ManageLawNotes();

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerDelete Get Request Start" });

            //  Use for Authentication
            //  Ideally, this is intitialized once and automatically
            try
            {
               ClaimsPrincipal principal = this.User as ClaimsPrincipal;
                // Delete needs AuthLevel.Delete and an "E" stat type, and the accepted client id
                // list holds only App.M.ClientId.
                if (!manageDomain.InitializeDomain<bool>(ref uvm, principal, this.Request, AuthDomain.LawNote, AuthLevel.Delete,
                    new List<string> { App.M.ClientId },
                    new StatModel { type = "E", optionId = "W_LAWNOTE" }, rtn))
                {
                    rtn.success = false;
                    rtn.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Call to LawNoteDelete Start", username = uvm.user.webUserID });
                bool response = manageLawNotes.DeleteLawNote(uvm, uid);

                rtn.success = true;
                rtn.model = response;

                // A false result is an error with status 500 and model false. Unlike the other
                // actions' "nullError", the key used here is "apiError".
                if (!response)
                {
                    rtn.success = false;
                    rtn.error.Add("apiError", new List<string>() { "Execution Returned False. There may not be a Note with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Execution Returned False. There may not be a Note with that ID.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                rtn.success = false;
                List<string> details = new List<string>();
                details.Add("Failed to Delete Data");
                details.Add(ex.Message);
                if (ex.InnerException != null) details.Add(ex.InnerException.Message);
                // When the false-result branch throws, it has already stored an "apiError" list,
                // so the details are appended to that list instead of adding the key a second
                // time. For example, a uid that deletes nothing ends with apiError holding the
                // branch's message, then "Failed to Delete Data" and the exception's message.
                if (rtn.error.ContainsKey("apiError")) rtn.error["apiError"].AddRange(details);
                else rtn.error.Add("apiError", details);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.error, logLevelOfLogger = uvm.logLevel, message = "LawNoteDelete Get Request Failure", ex = ex, username = uvm.user.webUserID });
                rtn.paging = null;

                var message = new HttpError();
                message.Add("message", rtn);

                //  This error is now caught by the WebAPI.JwtAuthentication Filter
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }
            return rtn;
        }


        /// <summary>
        /// PATCH api/lawNotes/v1 without a uid goes to the PatchLawNote overload that takes no uid
        /// and is checked as an insert. PATCH with a uid goes to PatchUpdate below.
        /// </summary>
        [Route("~/api/lawNotes/v{version:regex(1|2)}")]
        [HttpPatch]
        public JSResponse<LawNoteModel> PatchInsert([FromBody]LawNoteInsertUpdateModel lawNoteModel)
        {
            JSResponse<LawNoteModel> rtn = new JSResponse<LawNoteModel>();
            UserViewModel uvm = new UserViewModel();
            IManageLawNotes manageLawNotes = new ManageLawNotes();

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Start" });

            //  Use for Authentication
            //  Ideally, this is intitialized once and automatically
            try
            {
                ClaimsPrincipal principal = this.User as ClaimsPrincipal;
                // Same checks as POST, except that App.JALNOBEX is not among the accepted client
                // ids.
                if (!manageDomain.InitializeDomain<LawNoteModel>(ref uvm, principal, this.Request, AuthDomain.LawNote, AuthLevel.Insert,
                    new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel { type = "C", optionId = "W_LAWNOTE" }, rtn))
                {
                    rtn.success = false;
                    rtn.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Call to get one LawNote Start", username = uvm.user.webUserID });
                // As with SaveLawNote, rtn is passed to the service, and success is then set to
                // true once the call returns.
                LawNoteModel response = manageLawNotes.PatchLawNote(uvm, lawNoteModel, rtn);

                rtn.success = true;
                rtn.model = response;

                if (response == null)
                {
                    rtn.success = false;
                    rtn.error.Add("nullError", new List<string>() { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Execution Returned A Null. There may not be a Note with that ID.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                rtn.success = false;
                List<string> details = new List<string>();
                details.Add("Failed to Add Data");
                details.Add(ex.Message);
                if (ex.InnerException != null) details.Add(ex.InnerException.Message);
                rtn.error.Add("apiError", details);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.error, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Failure", ex = ex, username = uvm.user.webUserID });
                rtn.paging = null;

                var message = new HttpError();
                message.Add("message", rtn);

                //  This error is now caught by the WebAPI.JwtAuthentication Filter
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }
            return rtn;
        }

        /// <summary>
        /// PATCH .../{uid} sends the route uid and body to the PatchLawNote overload that takes a
        /// uid. It uses the same update level, stat type and client ids as PUT.
        /// </summary>
        [Route("~/api/lawNotes/v{version:regex(1|2)}/{uid}")]
        [HttpPatch]
        public JSResponse<LawNoteModel> PatchUpdate(string uid, [FromBody]LawNoteInsertUpdateModel lawNoteModel)
        {
            JSResponse<LawNoteModel> rtn = new JSResponse<LawNoteModel>();
            UserViewModel uvm = new UserViewModel();
            IManageLawNotes manageLawNotes = new ManageLawNotes();

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Start" });

            //  Use for Authentication
            //  Ideally, this is intitialized once and automatically
            try
            {
                ClaimsPrincipal principal = this.User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain<LawNoteModel>(ref uvm, principal, this.Request, AuthDomain.LawNote, AuthLevel.Update,
                    new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId },
                    new StatModel { type = "U", optionId = "W_LAWNOTE" }, rtn))
                {
                    rtn.success = false;
                    rtn.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Call to get one LawNote Start", username = uvm.user.webUserID });
                LawNoteModel response = manageLawNotes.PatchLawNote(uvm, uid, lawNoteModel, rtn);

                rtn.success = true;
                rtn.model = response;

                if (response == null)
                {
                    rtn.success = false;
                    rtn.error.Add("nullError", new List<string>() { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "Execution Returned A Null. There may not be a Note with that ID.", username = uvm.user.webUserID });
                    rtn.paging = null;

                    var message = new HttpError();
                    message.Add("message", rtn);

                    //  This error is now caught by the WebAPI.JwtAuthentication Filter
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.info, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                rtn.success = false;
                List<string> details = new List<string>();
                details.Add("Failed to Update Data");
                details.Add(ex.Message);
                if (ex.InnerException != null) details.Add(ex.InnerException.Message);
                rtn.error.Add("apiError", details);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.error, logLevelOfLogger = uvm.logLevel, message = "LawNoteControllerById Get Request Failure", ex = ex, username = uvm.user.webUserID });
                rtn.paging = null;

                var message = new HttpError();
                message.Add("message", rtn);

                //  This error is now caught by the WebAPI.JwtAuthentication Filter
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, message));
            }
            // Only the success path reaches this return, as in every action above.
            return rtn;
        }


    }
}
