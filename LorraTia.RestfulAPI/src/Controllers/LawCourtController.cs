/*
 * Serves read-only HTTP GET endpoints for law court data: the full list as view models, one court
 * by uid, and one court by court id. Each action follows the same sequence. It logs the start,
 * then calls ManageDomain.InitializeDomain to fill the per-request UserViewModel, passing the View
 * level for the LawCourt domain. It then fetches data with that UserViewModel and wraps the result
 * in a JSResponse. Failures are collected into the response's error collection and, except for the
 * empty-list case, sent back as a 500 response whose body holds the JSResponse under a "message"
 * key.
 */
using LorraTia.Domain.Setting.Service;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using LorraTia.Domain.User.Service;
using System.Security.Claims;
using LorraTia.Domain.LawCourt.Model;
using LorraTia.Domain.LawCourt.Service;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Authorize turns away unauthenticated callers before any action runs; the prefix constraint
    /// admits only version segment 1 or 2, and no action reads the version value itself.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/lawcourt/v{version:regex(1|2)}")]
    public class LawCourtController : ApiController
    {
        /// <summary>
        /// Builds the view model list for Get; as an instance field it is created anew with each
        /// controller instance, which Web API makes per request.
        /// </summary>
        public IManageLawCourtViewModels manageLawCourtViewModels = new ManageLawCourtViewModels();
        /// <summary>
        /// Shared by all three actions for the InitializeDomain gate that must pass before any data
        /// is fetched.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        #region Instance and Local Variables
        /// <summary>
        /// Log calls pass both the message level and uvm.logLevel, so the UserViewModel in hand at
        /// call time supplies the logger level.
        /// </summary>
        Logger log = Logger.Instance;
        #endregion

        /// <summary>
        /// An empty template maps this action to the prefix itself, e.g. GET api/lawcourt/v1.
        /// </summary>
        [Route("")]
        public JSResponse<IQueryable<LawCourtViewModel>> Get()
        {
            JSResponse<IQueryable<LawCourtViewModel>> js = new JSResponse<IQueryable<LawCourtViewModel>>();
            // Created empty so the start log has a level to pass; InitializeDomain receives it by
            // ref and may fill or replace it, so the later logs and the data call see the
            // initialized state.
            UserViewModel uvm = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "LawCourtController Get Request Start" });
            try
            {
                ClaimsPrincipal user = User as ClaimsPrincipal;

                // Receives the domain, the View level, the accepted client ids, a stat record and
                // js itself; a false result stops the action before any data access.
                if (!manageDomain.InitializeDomain(
                        ref uvm,
                        user,
                        Request,
                        AuthDomain.LawCourt,
                        AuthLevel.View,
                        new List<string> { App.CP.ClientId, App.M.ClientId },
                        new StatModel { type = "Q", optionId = "W_LAWCOURT" },
                        js
                    ))
                {
                    // Display Error if Initialization Fails
                    js.success = false;
                    js.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    js.paging = null;
                    // This throw sits inside the try, so the catch below also handles it, adding
                    // an apiError entry to the same js and throwing a second 500 response, which
                    // is the one the caller receives.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", js } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Call to LawCourt Start", username = uvm.user.webUserID });
                // AsQueryable makes the service result fit the response type; Count() below then
                // enumerates it.
                IQueryable<LawCourtViewModel> court = manageLawCourtViewModels.GetLawCourtViewModel(uvm).AsQueryable();

                // Setup Response
                js.success = true;
                // The model is set before the checks, so an empty result still goes back with its
                // empty collection beside the error.
                js.model = court;


                // If Query Did Not Return Any Results, Then Handle It
                if (court.Count() == 0)
                {
                    // An empty list is not an HTTP error here: the action returns normally, so the
                    // client gets status 200 with success false and an Info entry, unlike the
                    // single-court actions, which answer a missing result with 500.
                    js.success = false;
                    js.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Query Did Not Return Any Results", username = uvm.user.webUserID });
                    return js;
                }

                // If Execution Returned A Null, Then Handle It
                if (court == null)
                {
                    js.success = false;
                    js.error.Add("apiError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Query Did Not Return Any Results", username = uvm.user.webUserID });
                    return js;
                }
                // Reached only when the list has at least one item, since the empty case returned
                // above.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "LawCourtController Get Request Success", username = uvm.user.webUserID });
            }

            catch (Exception e)
            {
                js.success = false;
                // Reads the exception chain one level deep: an exception wrapping an inner one
                // yields three strings, the fixed text, the outer message and the inner message;
                // inner exceptions further down are not read.
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(e.Message);
                if (e.InnerException != null)
                    errors.Add(e.InnerException.Message);
                js.error.Add("apiError", errors);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = "LawCourtController Get Request Failure", ex = e, username = uvm.user.webUserID });
                js.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", js } }));
            }

            // Only the non-empty list path gets here; every other path has either returned or
            // thrown.
            return js;
        }


        /// <summary>
        /// The leading ~ bypasses the RoutePrefix, so the full template with its version constraint
        /// is repeated; e.g. GET api/lawcourt/v2/abc binds uid to "abc".
        /// </summary>
        [Route("~/api/lawcourt/v{version:regex(1|2)}/{uid}")]
        [HttpGet]
        public JSResponse<LawCourtModel> GetLawCourtByUid(string uid)
        {
            JSResponse<LawCourtModel> js = new JSResponse<LawCourtModel>();
            UserViewModel uvm = new UserViewModel();
            // Created per call, unlike manageLawCourtViewModels, and used only for the
            // single-court lookup.
            IManageLawCourts mlc = new ManageLawCourts();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "LawCourtController Get Request Start" });
            try
            {
                ClaimsPrincipal user = User as ClaimsPrincipal;

                // Same gate and arguments as Get, so a single court needs the same View access and
                // records the same stat entry as the list.
                if (!manageDomain.InitializeDomain(
                        ref uvm,
                        user,
                        Request,
                        AuthDomain.LawCourt,
                        AuthLevel.View,
                        new List<string> { App.CP.ClientId, App.M.ClientId },
                        new StatModel { type = "Q", optionId = "W_LAWCOURT" },
                        js
                    ))
                {
                    // Display Error if Initialization Fails
                    js.success = false;
                    js.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    js.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", js } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Call to get one LawCourt Start", username = uvm.user.webUserID });
                // Passes the initialized uvm and the raw uid string; no format check happens
                // before the lookup.
                LawCourtModel court = mlc.GetLawCourtByUid(uvm, uid);

                // Setup Response
                js.success = true;
                js.model = court;


                // Unlike the list action, a missing court counts as a failure; the throw is caught
                // below, so the caller's 500 body carries both a nullError and an apiError entry.
                if (court == null)
                {
                    js.success = false;
                    js.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Execution Returned A Null", username = uvm.user.webUserID });
                    js.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", js } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "LawCourtController Get Request Success", username = uvm.user.webUserID });
            }

            catch (Exception e)
            {
                js.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(e.Message);
                if (e.InnerException != null)
                    errors.Add(e.InnerException.Message);
                // Same error layout as the list action, so clients can read apiError the same way
                // from every endpoint.
                js.error.Add("apiError", errors);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "LawCourtController Get Request Failure", ex = e, username = uvm.user.webUserID });
                js.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", js } }));
            }

            return js;
        }

        /// <summary>
        /// The literal courtid segment keeps this route apart from the uid route: GET
        /// api/lawcourt/v1/courtid/42 binds courtid to "42", while api/lawcourt/v1/42 goes to
        /// GetLawCourtByUid.
        /// </summary>
        [Route("~/api/lawcourt/v{version:regex(1|2)}/courtid/{courtid}")]
        [HttpGet]
        public JSResponse<LawCourtModel> GetLawCourtByCourtId(string courtid)
        {
            JSResponse<LawCourtModel> js = new JSResponse<LawCourtModel>();
            UserViewModel uvm = new UserViewModel();
            IManageLawCourts mlc = new ManageLawCourts();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "GetLawCourtByCourtId Get Request Start" });
            try
            {
                ClaimsPrincipal user = User as ClaimsPrincipal;

                if (!manageDomain.InitializeDomain(
                        ref uvm,
                        user,
                        Request,
                        AuthDomain.LawCourt,
                        AuthLevel.View,
                        new List<string> { App.CP.ClientId, App.M.ClientId },
                        new StatModel { type = "Q", optionId = "W_LAWCOURT" },
                        js
                    ))
                {
                    // Display Error if Initialization Fails
                    js.success = false;
                    js.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    js.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", js } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Call to GetLawCourtByCourtId Start", username = uvm.user.webUserID });
                // Same flow as the uid lookup, but the service searches by court id through
                // GetLawCourtById.
                LawCourtModel court = mlc.GetLawCourtById(uvm, courtid);

                // Setup Response
                js.success = true;
                js.model = court;


                // A null result goes down the same path as the uid lookup: nullError is added, the
                // throw is caught, apiError is appended and a 500 goes back.
                if (court == null)
                {
                    js.success = false;
                    js.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Execution Returned A Null", username = uvm.user.webUserID });
                    js.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", js } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "GetLawCourtByCourtId Get Request Success", username = uvm.user.webUserID });
            }

            catch (Exception e)
            {
                js.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(e.Message);
                if (e.InnerException != null)
                    errors.Add(e.InnerException.Message);
                js.error.Add("apiError", errors);
                // This action logs its failure at ERROR, matching Get, while the uid lookup logs
                // its failure at DEBUG.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = "GetLawCourtByCourtId Get Request Failure", ex = e, username = uvm.user.webUserID });
                js.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", js } }));
            }

            return js;
        }
    }
}
