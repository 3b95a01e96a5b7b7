/*
 * Serves lists of extended matter records over HTTP, with one set of actions for API versions 1
 * and 2 and another for version 3. Every route forwards to one of two worker methods, Get for
 * v1/v2 and GetV3 for v3, which differ only in the manager object they query. Each worker checks
 * the caller through ManageDomain.InitializeDomain, asks its manager for records using the posted
 * Paging, and wraps them in a JSResponse. Every failure, including an empty result, is reported as
 * HTTP 500 with the JSResponse, paging cleared, inside the error body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.Stat.Model;
using System.Security.Claims;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    ///     API controller for the <see cref="MatterExtModel" /> object.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/matterext/v{version:regex(1|2)}")]
    public class MatterExtController : ApiController
    {
        /// <summary>
        /// Worker objects are created with each controller instance; manageMattersExtV3 serves only
        /// GetV3, manageMattersExt serves only Get, and manageDomain does the access check for
        /// both.
        /// </summary>
        public IManageMattersExtV3 manageMattersExtV3 = new ManageMattersExtV3();
        public IManageMattersExt manageMattersExt = new ManageMattersExt();
        public ManageDomain manageDomain          = new ManageDomain();
        /// <summary>
        /// Logger.Instance is a single shared logger, so every request writes through the same
        /// object.
        /// </summary>
        private Logger log                        = Logger.Instance;
        /// <summary>
        ///     Retrieves a list of matters.
        /// </summary>
        /// <returns>HTTP 200 and list of matters or HTTP 500</returns>

        [Route("~/api/matterext/v{version:regex(3)}/paging")]
        [HttpPost]
        public JSResponse<IQueryable<MatterExtModel>> PostPagingV3([FromBody]Paging paging)
        {

            // Hands the posted body straight to GetV3, so POST to v3/paging returns exactly what
            // GetV3 returns.
            return GetV3(paging);
        }

        /// <summary>
        ///     Retrieves a list of matters.
        /// </summary>
        /// <returns>HTTP 200 and list of matters or HTTP 500</returns>

        [Route("~/api/matterext/v{version:regex(3)}")]
        public JSResponse<IQueryable<MatterExtModel>> PostV3([FromBody]Paging paging)
        {

            // The route starts with "~", so it ignores the class RoutePrefix, which matches only
            // v1 or v2; PostV3 and GetV3 share this template, and Web API picks between them by
            // the HTTP verb implied by each method name's prefix.
            return GetV3(paging);
        }

        /// <summary>
        ///     Retrieves a list of matters.
        /// </summary>
        /// <returns>HTTP 200 and list of matters or HTTP 500</returns>

        [Route("~/api/matterext/v{version:regex(3)}")]
        public JSResponse<IQueryable<MatterExtModel>> GetV3([FromBody]Paging paging)
        {

            // One response object is filled in step by step, and the error paths throw it inside
            // the 500 body.
            var response = new JSResponse<IQueryable<MatterExtModel>>();

            // Paging starts as an empty object and is replaced by the request's paging when one
            // was posted, or set to null on any error.
            response.paging = new Paging();
            // The user stays a blank view model until InitializeDomain fills it, so the log call
            // just below uses its default logLevel.
            var user = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterExtController Get Request Start" });
            try
            {
                // The "as" cast yields null rather than throwing when the principal is not a
                // ClaimsPrincipal, and that null is passed on to InitializeDomain.
                var claimsUser = this.User as System.Security.Claims.ClaimsPrincipal;

                // Passes the claims, request, MatterExt domain with View level, three client ids,
                // a stat record and the response; user goes by ref so the call can fill it in for
                // the logging that follows, and a false result stops the request.
                if (!manageDomain.InitializeDomain(ref user, claimsUser, Request, AuthDomain.MatterExt,
                    AuthLevel.View, new List<string>
                        {
                            App.CP.ClientId,
                            App.M.ClientId,
                            App.CSTS.ClientId
                        }, new StatModel
                        {
                            type = "Q",
                            optionId = "W_MATTEREXT"
                        }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<String> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    // HttpResponseException derives from Exception, so this throw is caught by the
                    // catch below, which adds an apiError entry and throws a fresh 500.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Call to GetMattersExt Start", username = user.user.webUserID });

                // The same Paging instance passed to the manager is the one echoed back below.
                var matterexts = manageMattersExtV3.GetMattersExtV3(user, paging);

                // A null body leaves the empty Paging made at the start in the response.
                if (paging != null)
                    response.paging = paging;

                response.success = true;
                // AsQueryable only wraps the result to fit the IQueryable model type.
                response.model = matterexts.AsQueryable();

                // No records counts as a failure, not an empty 200: the client gets a 500 whose
                // body holds an "Info" error with two messages.
                if (matterexts.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<String> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (matterexts == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<String> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterExtController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception e)
            {
                // Reached by manager exceptions and by the HttpResponseException thrown above, so
                // those responses also end up with an "apiError" list beside their own entry.
                response.success = false;
                var errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(e.Message);
                // Only one level of inner exception is reported; deeper causes appear only through
                // the logged exception.
                if (e.InnerException != null) errors.Add(e.InnerException.Message);
                response.error.Add("apiError", errors);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.EXCEPTION, logLevelOfLogger = user.logLevel, message = "MatterExtController Get Request Failure", ex = e, username = user.user.webUserID });
                response.paging = null;
                // Every error leaves through this throw as HTTP 500, whatever the cause.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // Only reached when records were found, so success is true here.
            return response;
        }

        /// <summary>
        ///     Retrieves a list of Matters.
        /// </summary>
        /// <returns>HTTP 200 and list of matters or HTTP 500</returns>
        [Route("~/api/matterext/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<IQueryable<MatterExtModel>> PostPaging([FromBody]Paging paging)
        {

            // Version 1 and 2 paging posts go to Get, which uses manageMattersExt rather than the
            // v3 manager.
            return Get(paging);
        }


        /// <summary>
        ///     Retrieves a list of matters.
        /// </summary>
        /// <returns>HTTP 200 and list of matters or HTTP 500</returns>
        [Route("")]
        public JSResponse<IQueryable<MatterExtModel>> Post([FromBody]Paging paging)
        {

            // The empty route resolves to the class prefix itself, api/matterext/v1 or v2, and
            // this POST action shares it with Get.
            return Get(paging);
        }

        /// <summary>
        ///     Retrieves a list of matters.
        /// </summary>
        /// <returns>HTTP 200 and list of matters or HTTP 500</returns>
        [Route("")]
        public JSResponse<IQueryable<MatterExtModel>> Get([FromBody]Paging paging)
        {

            // Same steps and error rules as GetV3; only the manager call differs.
            var response = new JSResponse<IQueryable<MatterExtModel>>();

            response.paging = new Paging();
            var user = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterExtController Get Request Start" });
            try
            {
                var claimsUser = this.User as System.Security.Claims.ClaimsPrincipal;

                if (!manageDomain.InitializeDomain(ref user, claimsUser, Request, AuthDomain.MatterExt,
                    AuthLevel.View, new List<string>
                        {
                            App.CP.ClientId,
                            App.M.ClientId,
                            App.CSTS.ClientId
                        }, new StatModel
                        {
                            type = "Q",
                            optionId = "W_MATTEREXT"
                        }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<String> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Call to GetMattersExt Start", username = user.user.webUserID });

                // The v1/v2 manager takes the same user and paging that the v3 manager takes.
                var matterexts = manageMattersExt.GetMattersExt(user, paging);

                if (paging != null)
                    response.paging = paging;

                response.success = true;
                response.model = matterexts.AsQueryable();

                // As in GetV3, no records produces a 500 with an "Info" entry, and the catch below
                // then adds "apiError".
                if (matterexts.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<String> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (matterexts == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<String> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterExtController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception e)
            {
                // Also catches the HttpResponseException thrown inside the try, so every error
                // response is rebuilt here with paging cleared.
                response.success = false;
                var errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(e.Message);
                if (e.InnerException != null) errors.Add(e.InnerException.Message);
                response.error.Add("apiError", errors);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.EXCEPTION, logLevelOfLogger = user.logLevel, message = "MatterExtController Get Request Failure", ex = e, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // Only returned when at least one record came back.
            return response;
        }
    }
}
