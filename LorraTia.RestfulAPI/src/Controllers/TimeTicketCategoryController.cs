/*
 * Serves read-only HTTP GET endpoints for time ticket categories: a list of every category view
 * model the caller may see, and a single category model fetched by uid. Both actions call
 * ManageDomain.InitializeDomain first, which populates the request's UserViewModel by ref from the
 * claims principal and checks access to AuthDomain.TimeTicketCategory at View level. After that
 * the user view goes to the matching domain service. Success returns the JSResponse directly; an
 * init failure, empty list, null item or any exception is logged and rethrown as an HTTP 500 whose
 * body holds the JSResponse under "message".
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.TimeTicketCategory.Model;
using LorraTia.Domain.TimeTicketCategory.Service;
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
    /// Authorize blocks unauthenticated requests before an action runs; the route prefix only
    /// matches version 1 or 2 through its regex constraint.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/timeticketcategory/v{version:regex(1|2)}")]
    public class TimeTicketCategoryController : ApiController
    {
        /// <summary>
        /// The list service is a public field created along with the controller, so both actions on
        /// an instance share the same object.
        /// </summary>
        public IManageTimeTicketCategoryViewModels manageTimeTicketCategoryViewModels = new ManageTimeTicketCategoryViewModels();
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// The logger reference is read once per controller; every log call also passes the current
        /// user view's logLevel.
        /// </summary>
        private Logger log = Logger.Instance;

        /// <summary>
        /// Returns all time ticket category view models for the authenticated caller, throwing a
        /// 500 instead of returning any failure.
        /// </summary>
        [Route("")]
        public JSResponse<IQueryable<TimeTicketCategoryViewModel>> Get()
        {
            JSResponse<IQueryable<TimeTicketCategoryViewModel>> result = new JSResponse<IQueryable<TimeTicketCategoryViewModel>>();
            // Starts as a blank user view; InitializeDomain replaces or fills it, so the start
            // message below only sees a default logLevel.
            UserViewModel _userView = new UserViewModel();
            
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "TimeTicketCategoryController Get Request Start" });

            try
            {
                ClaimsPrincipal cp = User as ClaimsPrincipal;
                // Checks the caller against AuthDomain.TimeTicketCategory at View level for the
                // three listed client ids and records a stat of type Q with option W_TTCATEGORY; a
                // false return aborts.
                if (!manageDomain.InitializeDomain(ref _userView, cp, Request, AuthDomain.TimeTicketCategory, AuthLevel.View, new List<string>() { Common.Models.App.CP.ClientId, Common.Models.App.M.ClientId, Common.Models.App.CSTS.ClientId }, new StatModel() { type = "Q", optionId = "W_TTCATEGORY" }, result))
                {
                    result.success = false;
                    result.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "Controller failed to Initialize.", username = _userView.user.webUserID });
                    result.paging = null;
                    // Since this throw is inside the try, the catch takes it as well and throws a
                    // fresh 500 that also holds an apiError entry.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", result } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "Call to TimeTicketCategory Start", username = _userView.user.webUserID });
                // The service result is only wrapped by AsQueryable; Count() below works on those
                // same items.
                IQueryable<TimeTicketCategoryViewModel> view = manageTimeTicketCategoryViewModels.GetTimeTicketCategoryViewModel(_userView).AsQueryable();
                result.success = true;
                result.model = view;
                // Zero categories counts as a failure: success flips back to false and the caller
                // gets a 500 carrying an "Info" hint.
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
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "TimeTicketCategoryController Get Request Success", username = _userView.user.webUserID });
            }
            catch (Exception ex)
            {
                result.success = false;
                // The error list holds "Failed to Retrieve Data", then the exception message, then
                // the inner exception message if present, so it has two or three entries.
                List<string> errorInfo = new List<string>();
                errorInfo.Add("Failed to Retrieve Data");
                errorInfo.Add(ex.Message);
                if (ex.InnerException != null)
                    errorInfo.Add(ex.InnerException.Message);
                result.error.Add("apiError", errorInfo);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = _userView.logLevel, message = "TimeTicketCategoryController Get Request Failure", ex = ex, username = _userView.user.webUserID });
                // Paging is nulled on every error path before the exception is built.
                result.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", result } }));
            }
            // Only reached after every check passed, with success true and a non-empty model.
            return result;
        }

        /// <summary>
        /// The ~ prefix makes this an absolute route, repeating the version constraint and adding
        /// the uid segment after it.
        /// </summary>
        [Route("~/api/timeticketcategory/v{version:regex(1|2)}/{uid}")]
        [HttpGet]
        public JSResponse<TimeTicketCategoryModel> GetTimeTicketCategoryById(String uid)
        {
            JSResponse<TimeTicketCategoryModel> result = new JSResponse<TimeTicketCategoryModel>();
            UserViewModel _userView = new UserViewModel();
            
            // The single-item service is created per call instead of being held in a field.
            IManageTimeTicketCategorys manageTimeTicketCategory = new ManageTimeTicketCategorys();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "TimeTicketCategoryController Get Request Start" });

            try
            {
                ClaimsPrincipal cp = User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain(ref _userView, cp, Request, AuthDomain.TimeTicketCategory, AuthLevel.View, new List<string>() { Common.Models.App.CP.ClientId, Common.Models.App.M.ClientId, Common.Models.App.CSTS.ClientId }, new StatModel() { type = "Q", optionId = "W_TTCATEGORY" }, result))
                {
                    result.success = false;
                    result.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "Controller failed to Initialize.", username = _userView.user.webUserID });
                    result.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", result } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "Call to get one TimeTicketCategory Start", username = _userView.user.webUserID });
                // Lookup is scoped by the initialized _userView, not just by uid.
                TimeTicketCategoryModel tm = manageTimeTicketCategory.GetTimeTicketCategoryByUid(_userView, uid);
                result.success = true;
                result.model = tm;
                // When no category matches the uid, the null model becomes a 500 with a nullError
                // entry.
                if (tm == null)
                {
                    result.success = false;
                    result.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "Execution Returned A Null", username = _userView.user.webUserID });
                    result.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", result } }));
                }
                // Success is logged only after the null check, so this line means a model was
                // found.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = _userView.logLevel, message = "TimeTicketCategoryController Get Request Success", username = _userView.user.webUserID });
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
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = _userView.logLevel, message = "TimeTicketCategoryController Get Request Failure", ex = ex, username = _userView.user.webUserID });
                result.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", result } }));
            }
            return result;
        }
    }
}
