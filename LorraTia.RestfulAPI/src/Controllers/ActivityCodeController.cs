/*
 * Exposes read-only HTTP GET endpoints for activity codes: one lists every activity code view
 * model for the caller and one fetches a single activity code by uid. Each action builds a
 * JSResponse and calls ManageDomain.InitializeDomain, which fills the caller's UserViewModel by
 * ref from the claims principal and request. Only then does it query the domain service with that
 * view. Every failure, including an empty list or a null item, ends as an HTTP 500 whose body
 * carries the JSResponse under "message".
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.ActivityCode.Model;
using LorraTia.Domain.ActivityCode.Service;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Web;
using System.Web.Http;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Web API's Authorize attribute turns away unauthenticated callers before any action runs; the
    /// prefix limits the version segment with the regex 1|2, so paths like api/activitycode/v1 or
    /// v2 reach this controller.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/activitycode/v{version:regex(1|2)}")]
    public class ActivityCodeController : ApiController
    {
        /// <summary>
        /// Public fields built when the controller is constructed; the actions use them as service
        /// objects rather than injected dependencies.
        /// </summary>
        public IManageActivityCodeViewModels manageActivityCodeViewModels = new ManageActivityCodeViewModels();
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Logger.Instance is read once per controller; each LogValue pairs a message level with
        /// the logger level taken from the current _userView.
        /// </summary>
        private Logger log = Logger.Instance;

        /// <summary>
        /// Lists activity codes for the caller: authorize, query, and then either return the
        /// populated JSResponse or throw a 500.
        /// </summary>
        [Route("")]
        public JSResponse<IQueryable<ActivityCodeViewModel>> Get()
        {
            JSResponse<IQueryable<ActivityCodeViewModel>> result = new JSResponse<IQueryable<ActivityCodeViewModel>>();
            // A fresh UserViewModel, so the start message below is logged with its default
            // logLevel; only InitializeDomain fills in the real user.
            UserViewModel _userView = new UserViewModel();
            
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "ActivityCodeController Get Request Start" });

            try
            {
                ClaimsPrincipal cp = User as ClaimsPrincipal;
                // InitializeDomain takes _userView by ref and gets result as well; it checks
                // AuthDomain.User at View level for the listed client ids and records a stat of
                // type Q with option W_USER, and a false return stops the action.
                if (!manageDomain.InitializeDomain(ref _userView, cp, Request, AuthDomain.User, AuthLevel.View, new List<string>() { Common.Models.App.CP.ClientId, Common.Models.App.M.ClientId, Common.Models.App.CSTS.ClientId }, new StatModel() { type = "Q", optionId = "W_USER" }, result))
                {
                    result.success = false;
                    result.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "Controller failed to Initialize.", username = _userView.user.webUserID });
                    result.paging = null;
                    // This throw happens inside the try, so the catch below takes it, adds an
                    // apiError entry with the exception message and throws a new 500, which leaves
                    // both initializationError and apiError in the body.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", result } }));
                }

                // AsQueryable only wraps the service's result, so Count() below counts what the
                // service already returned.
                IQueryable<ActivityCodeViewModel> view = manageActivityCodeViewModels.GetActivityCodeViewModel(_userView).AsQueryable();
                result.success = true;
                result.model = view;
                // An empty list is not a success here: the caller gets a 500 with an "Info" entry
                // and not an empty model.
                if (view.Count() == 0)
                {
                    result.success = false;
                    result.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "Query Did Not Return Any Results", username = _userView.user.webUserID });
                    result.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", result } }));
                }
                if (view == null)
                {
                    result.success = false;
                    result.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "Execution Returned A Null", username = _userView.user.webUserID });
                    result.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", result } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "ActivityCodeController Get Request Success", username = _userView.user.webUserID });
            }
            catch (Exception ex)
            {
                result.success = false;
                // Error details run general text first, then ex.Message, then the inner
                // exception's message when one exists, e.g. three strings for a wrapped exception.
                List<string> errorInfo = new List<string>();
                errorInfo.Add("Failed to Retrieve Data");
                errorInfo.Add(ex.Message);
                if (ex.InnerException != null)
                    errorInfo.Add(ex.InnerException.Message);
                result.error.Add("apiError", errorInfo);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = _userView.logLevel, message = "ActivityCodeController Get Request Failure", ex = ex, username = _userView.user.webUserID });
                // Paging is cleared before throwing so the error body carries no paging block.
                result.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", result } }));
            }
            // Reached only when nothing threw, so success is true and model holds a non-empty
            // list.
            return result;
        }

        /// <summary>
        /// The leading ~ overrides the RoutePrefix, so this template spells out the full path with
        /// the same version constraint plus the uid segment.
        /// </summary>
        [Route("~/api/activitycode/v{version:regex(1|2)}/{uid}")]
        [HttpGet]
        public JSResponse<ActivityCodeModel> GetActivityCodeById(String uid)
        {
            JSResponse<ActivityCodeModel> result = new JSResponse<ActivityCodeModel>();
            UserViewModel _userView = new UserViewModel();
            
            // A new ManageActivityCodes per request, unlike the view-model service held in a
            // field.
            IManageActivityCodes manageActivityCode = new ManageActivityCodes();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "ActivityCodeController Get Request Start" });

            try
            {
                ClaimsPrincipal cp = User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain(ref _userView, cp, Request, AuthDomain.User, AuthLevel.View, new List<string>() { Common.Models.App.CP.ClientId, Common.Models.App.M.ClientId, Common.Models.App.CSTS.ClientId }, new StatModel() { type = "Q", optionId = "W_USER" }, result))
                {
                    result.success = false;
                    result.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "Controller failed to Initialize.", username = _userView.user.webUserID });
                    result.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", result } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "Call to get one ActivityCode Start", username = _userView.user.webUserID });
                // The lookup gets the initialized _userView alongside the uid.
                ActivityCodeModel tm = manageActivityCode.GetActivityCodeByUid(_userView, uid);
                result.success = true;
                result.model = tm;
                // A uid that matches nothing gives a null model, and that is reported as a 500
                // with a nullError entry.
                if (tm == null)
                {
                    result.success = false;
                    result.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "Execution Returned A Null", username = _userView.user.webUserID });
                    result.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", result } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "ActivityCodeController Get Request Success", username = _userView.user.webUserID });
            }
            catch (Exception ex)
            {
                result.success = false;
                List<string> errorInfo = new List<string>();
                errorInfo.Add("Failed to Retrieve Data");
                errorInfo.Add(ex.Message);
                if (ex.InnerException != null)
                    errorInfo.Add(ex.InnerException.Message);
                result.error.Add("apiError", errorInfo);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = _userView.logLevel, message = "ActivityCodeController Get Request Failure", ex = ex, username = _userView.user.webUserID });
                result.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", result } }));
            }
            return result;
        }
    }
}
