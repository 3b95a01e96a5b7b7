/*
 * Serves read-only law code lookups over Web API: a full list, a list filtered by code type, one
 * entry by code type and code, and one model by uid. Each action takes the same path: build an
 * empty JSResponse and UserViewModel, log the start, let ManageDomain.InitializeDomain set up the
 * caller for View access, call a law code service, then check the result. Every failure inside the
 * try, including the HttpResponseException thrown by those checks, lands in the catch. The catch
 * appends an apiError entry, logs at FATAL and throws a 500 whose body wraps the JSResponse under
 * "message". Only a populated result returns normally with success set to true.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.LawCode.Service;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.Stat.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Http;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Authorize applies to every action, so Web API turns away unauthenticated callers before any
    /// action body runs. The version segment must match the regex constraint, but no action takes
    /// version as a parameter, so v1 and v2 reach identical code.
    /// </summary>
    [System.Web.Http.Authorize]
    [RoutePrefix("api/lawcode/v{version:regex(1|2)}")]
    public class LawCodeController : ApiController
    {
        /// <summary>
        /// Created with each controller instance and used by Get and GetLawCodesByCodeType.
        /// GetLawCodeById(codeType, code) declares a local of the same name that hides this field.
        /// </summary>
        public IManageLawCodeClientPortalViewModel manageLawCodeClientPortalViewModel = new ManageLawCodeClientPortalViewModel();
        /// <summary>
        /// Runs caller setup and the access check at the start of every action.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Shared logger. Each entry passes uvm.logLevel as the logger threshold, so the level
        /// comes from the user view model as it stands at the moment of the call.
        /// </summary>
        private Logger log = Logger.Instance;

        /// <summary>
        /// The empty template matches the prefix itself, e.g. api/lawcode/v1.
        /// </summary>
        [Route("")]
        public JSResponse<IQueryable<Dictionary<string, string>>> Get()
        {
            JSResponse<IQueryable<Dictionary<string, string>>> JSResponse = new JSResponse<IQueryable<Dictionary<string, string>>>();
            UserViewModel uvm = new UserViewModel();
            // This start message carries no username because uvm is only filled in by
            // InitializeDomain.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "LawCodeController Get Request Start" });
            // Passed to the service in its default state, because this action reads no paging
            // values from the request. Every error path sets JSResponse.paging to null before
            // sending.
            Paging paging = new Paging();

            try
            {
                // The "as" cast gives null when the principal is not a ClaimsPrincipal, and that
                // null is what InitializeDomain then receives.
                ClaimsPrincipal User = this.User as ClaimsPrincipal;

                // InitializeDomain fills uvm through ref, checks View access on the LawCode domain
                // for the listed client ids, and receives a "Q"/"W_LAWCODE" stat model. It must
                // run before any call that reads uvm.user.
                if (!manageDomain.InitializeDomain(ref uvm, User, Request, AuthDomain.LawCode, AuthLevel.View,
               new List<string> { Common.Models.App.CP.ClientId }, new StatModel() { type = "Q", optionId = "W_LAWCODE" }, JSResponse))
                {
                    // A false return is reported under initializationError. This throw sits inside
                    // the try, so the catch below also receives it, adds apiError and throws a
                    // fresh 500, and the client sees both keys.
                    JSResponse.success = false;
                    JSResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    JSResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
                }
                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "Call to LawCode Start", username = uvm.user.webUserID });
                // The service result is wrapped with AsQueryable to fit the response type. Count()
                // below enumerates it to decide whether anything came back.
                var lawCodes = manageLawCodeClientPortalViewModel.GetLawCodeViewModel(uvm, paging).AsQueryable();

                // success is set before the checks run, and each failing check below sets it back
                // to false.
                JSResponse.success = true;
                JSResponse.model = lawCodes;

                // An empty result is treated as an error. For zero rows the client gets a 500
                // whose error map holds Info with two hints and, added by the catch, apiError.
                if (lawCodes.Count() == 0)
                {
                    JSResponse.success = false;
                    JSResponse.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "Query Did Not Return Any Results", username = uvm.user.webUserID });
                    JSResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
                }

                if (lawCodes == null)
                {
                    JSResponse.success = false;
                    JSResponse.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "Execution Returned A Null", username = uvm.user.webUserID });
                    JSResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "LawCodeController Get Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                // Handles real service failures and also every HttpResponseException thrown above,
                // so the error map may already hold an entry when apiError is added.
                JSResponse.success = false;
                List<string> anInfo = new List<string>();
                anInfo.Add("Failed to Retrieve Data");
                // The exception is only logged; its messages are not sent to the client.
                JSResponse.error.Add("apiError", anInfo);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.FATAL, logLevelOfLogger = uvm.logLevel, message = "LawCodeController Get Request Failure", ex = ex, username = uvm.user.webUserID });
                JSResponse.paging = null;
                // The error body is an HttpError with one key, "message", whose value is the whole
                // JSResponse. success, error and the null paging therefore all reach the client
                // inside the 500.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
            }

            // Reached only when initialization passed and at least one row came back.
            return JSResponse;
        }

        /// <summary>
        /// The ~/ prefix makes this an absolute route that ignores RoutePrefix, so the template
        /// repeats api/lawcode/v{version} in full, e.g. api/lawcode/v2/codetype/ABC.
        /// </summary>
        [Route("~/api/lawcode/v{version:regex(1|2)}/codetype/{codeType}"), HttpGet]
        public JSResponse<IQueryable<Dictionary<string, string>>> GetLawCodesByCodeType(string codeType)
        {
            JSResponse<IQueryable<Dictionary<string, string>>> JSResponse = new JSResponse<IQueryable<Dictionary<string, string>>>();
            UserViewModel uvm = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "LawCodeController Get Request Start" });

            try
            {
                ClaimsPrincipal User = this.User as ClaimsPrincipal;
                // Passes three client ids, CP, M and CSTS, where the other actions pass CP alone.
                // The View level and stat model are the same as elsewhere.
                if (!manageDomain.InitializeDomain(ref uvm, User, Request, AuthDomain.LawCode, AuthLevel.View,
                new List<string> { Common.Models.App.CP.ClientId, Common.Models.App.M.ClientId, Common.Models.App.CSTS.ClientId }, new StatModel() { type = "Q", optionId = "W_LAWCODE" }, JSResponse))
                {
                    JSResponse.success = false;
                    JSResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    JSResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "Call to LawCode Start", username = uvm.user.webUserID });
                // codeType comes straight from the route segment and reaches the service
                // unchanged, with no check on it in this action.
                var lawCodes = manageLawCodeClientPortalViewModel.GetLawCodeViewModelByCodeType(uvm, codeType).AsQueryable();

                JSResponse.success = true;
                JSResponse.model = lawCodes;

                // Same empty-result rule as Get: zero matches for the code type produce a 500
                // rather than an empty list.
                if (lawCodes.Count() == 0)
                {
                    JSResponse.success = false;
                    JSResponse.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "Query Did Not Return Any Results", username = uvm.user.webUserID });
                    JSResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
                }

                if (lawCodes == null)
                {
                    JSResponse.success = false;
                    JSResponse.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "Execution Returned A Null", username = uvm.user.webUserID });
                    JSResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "LawCodeController Get Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                // Receives the HttpResponseExceptions thrown by the checks above as well as any
                // service exception. The earlier error key stays in the map next to apiError.
                JSResponse.success = false;
                List<string> anInfo = new List<string>();
                anInfo.Add("Failed to Retrieve Data");
                JSResponse.error.Add("apiError", anInfo);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.FATAL, logLevelOfLogger = uvm.logLevel, message = "LawCodeController Get Request Failure", ex = ex, username = uvm.user.webUserID });
                JSResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
            }

            return JSResponse;
        }

        /// <summary>
        /// Absolute route with two segments after codetype, so it does not collide with the
        /// single-segment {uid} route below.
        /// </summary>
        [Route("~/api/lawcode/v{version:regex(1|2)}/codetype/{codeType}/code/{code}"), HttpGet]
        public JSResponse<Dictionary<string, string>> GetLawCodeById(string codeType, string code)
        {
            // Single-entry response: the model is one dictionary rather than a queryable list.
            JSResponse<Dictionary<string, String>> JSResponse = new JSResponse<Dictionary<string, string>>();
            UserViewModel uvm = new UserViewModel();
            // A fresh local instance is created here and hides the field of the same name, so this
            // action does not use the field.
            IManageLawCodeClientPortalViewModel manageLawCodeClientPortalViewModel = new ManageLawCodeClientPortalViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "LawCodeController Get Request Start" });

            try
            {
                ClaimsPrincipal User = this.User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain(ref uvm, User, Request, AuthDomain.LawCode, AuthLevel.View,
                new List<string> { Common.Models.App.CP.ClientId }, new StatModel() { type = "Q", optionId = "W_LAWCODE" }, JSResponse))
                {
                    JSResponse.success = false;
                    JSResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    JSResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "Call to get one LawCode Start", username = uvm.user.webUserID });
                // The result is one dictionary for the pair. Only null is checked below, so there
                // is no empty-result rule in this action.
                var lawCode = manageLawCodeClientPortalViewModel.GetLawCodeViewModelByCodeTypeAndCode(uvm, codeType, code);

                JSResponse.success = true;
                JSResponse.model = lawCode;

                if (lawCode == null)
                {
                    JSResponse.success = false;
                    // The message echoes the route values. For codetype/X/code/42 it reports that
                    // the attempt to find X '42' was unsuccessful and that '42' may not exist.
                    JSResponse.error.Add("nullError", new List<string> { $"Execution Returned A Null.  Attempt to find {codeType} '{code}' was unsuccessful.  '{code}' may not exist. " });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = $"Execution Returned A Null.  Attempt to find {codeType} '{code}' was unsuccessful.  '{code}' may not exist. ", username = uvm.user.webUserID });
                    JSResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "LawCodeController Get Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                // As in the other actions, this catch also receives the nullError throw above, so
                // the client gets nullError and apiError together.
                JSResponse.success = false;
                List<string> anInfo = new List<string>();
                anInfo.Add("Failed to Retrieve Data");
                JSResponse.error.Add("apiError", anInfo);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.FATAL, logLevelOfLogger = uvm.logLevel, message = "LawCodeController Get Request Failure", ex = ex, username = uvm.user.webUserID });
                JSResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
            }

            return JSResponse;
        }

        /// <summary>
        /// Matches any single segment after the version, e.g. api/lawcode/v1/123. It shares its
        /// name with the action above but differs in parameters and return type.
        /// </summary>
        [Route("~/api/lawcode/v{version:regex(1|2)}/{uid}"), HttpGet]
        public JSResponse<LawCodeModel> GetLawCodeById(string uid)
        {
            JSResponse<LawCodeModel> JSResponse = new JSResponse<LawCodeModel>();
            UserViewModel uvm = new UserViewModel();
            // This action goes through ManageLawCodes instead of the client portal view model and
            // returns a typed LawCodeModel rather than a dictionary.
            IManageLawCodes manageLawCodes = new ManageLawCodes();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "LawCodeController Get Request Start" });

            try
            {
                ClaimsPrincipal User = this.User as ClaimsPrincipal;
                if (!manageDomain.InitializeDomain(ref uvm, User, Request, AuthDomain.LawCode, AuthLevel.View,
                new List<string> { Common.Models.App.CP.ClientId }, new StatModel() { type = "Q", optionId = "W_LAWCODE" }, JSResponse))
                {
                    JSResponse.success = false;
                    JSResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "Controller failed to Initialize.", username = uvm.user.webUserID });
                    JSResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "Call to get one LawCode Start", username = uvm.user.webUserID });
                // uid is passed through from the route with no parsing or check in this action.
                var lawCode = manageLawCodes.GetLawCodeByUid(uvm, uid);

                JSResponse.success = true;
                JSResponse.model = lawCode;

                // Only null counts as not found here. The result is a single model, so there is no
                // count check.
                if (lawCode == null)
                {
                    JSResponse.success = false;
                    JSResponse.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "Execution Returned A Null", username = uvm.user.webUserID });
                    JSResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = uvm.logLevel, message = "LawCodeController Get Request Success", username = uvm.user.webUserID });
            }
            catch (Exception ex)
            {
                JSResponse.success = false;
                List<string> anInfo = new List<string>();
                anInfo.Add("Failed to Retrieve Data");
                JSResponse.error.Add("apiError", anInfo);
                // The username comes from uvm.user, which InitializeDomain filled in earlier.
                // Whatever state that call left it in is what gets logged.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.FATAL, logLevelOfLogger = uvm.logLevel, message = "LawCodeController Get Request Failure", ex = ex, username = uvm.user.webUserID });
                JSResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", JSResponse } }));
            }
            // Returned with success true only when GetLawCodeByUid produced a model.
            return JSResponse;
        }
    }
}
