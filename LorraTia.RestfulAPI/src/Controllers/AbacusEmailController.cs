/*
 * Exposes four authenticated POST endpoints under api/abacusemails/v1 or v2 that each pass an
 * email payload to an IManageAbacusEmails service and wrap the outcome in a JSResponse. Every
 * action builds a response with fresh paging and a new UserViewModel, logs, calls the service with
 * that same response, and copies the service's boolean result into response.success. The two
 * notification actions first call manageDomain.InitializeDomain, which receives the user by ref
 * along with the claims principal and request. The plain and secure send actions skip that step.
 * Every failure path ends as an HTTP 500 whose body holds the whole response under the "message"
 * key.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Mime;
using System.Security.Claims;
using System.Web;
using System.Web.Http;
using System.Collections.Generic;
using LorraTia.Common.Models;
using LorraTia.Domain.AbacusEmail.Model;
using LorraTia.Domain.AbacusEmail.Service;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Common;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Authorize applies to every action, and the prefix's regex admits only version 1 or 2, so a
    /// v3 URL matches no route; each action's "~/" route bypasses the prefix and repeats the same
    /// template.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/abacusemails/v{version:regex(1|2)}")]
    public class AbacusEmailController : ApiController
    {
        /// <summary>
        /// Both collaborators are created with each controller instance; as public fields they can
        /// be reassigned before an action runs.
        /// </summary>
        public IManageAbacusEmails manageAbacusEmails = new ManageAbacusEmails();
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Shared singleton logger; each call passes the user's logLevel so the logger can compare
        /// it with the message level.
        /// </summary>
        private Logger log = Logger.Instance;

        public AbacusEmailController()
        {
        }

        [Route("~/api/abacusemails/v{version:regex(1|2)}/send")]
        [HttpPost]
        public JSResponse<AbacusEmailModel> SendAbacusEmail([FromBody] AbacusEmailModel email)
        {
            // Paging starts as an empty object and is set to null on every error path before the
            // response is serialized into the 500 body.
            JSResponse<AbacusEmailModel> response = new JSResponse<AbacusEmailModel>();
            response.paging = new LorraTia.Common.Models.Paging();
            // No InitializeDomain call fills this user in this action, so the log calls and the
            // service see whatever the default constructor sets.
            UserViewModel user = new UserViewModel();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "AbacusEmailController Get Request Start" });
            try
            {
                var claimsPrincipal = User as ClaimsPrincipal;

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to AbacusEmailController Start", username = user.user.webUserID});

                // The service also gets the response object, so it may add data or errors to it
                // before success is assigned here.
                var success = manageAbacusEmails.SendAbacusEmail(user, email, response);

                response.success = success;
                // A false result adds "EmailError" and throws; because the throw sits inside the
                // try, the catch below also runs and throws a second 500.
                if (!success)
                {
                    response.success = false;
                    response.error.Add("EmailError", new List<string>() { "Failed to send email" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Failed to send email", username = user.user.webUserID });
                    response.paging = null;
                    throw (new HttpResponseException(Request.CreateErrorResponse((HttpStatusCode)500, new HttpError() { { "message", response } })));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "AbacusEmailController Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex)
            {
                response.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                // Only one level of inner exception is reported; deeper causes appear only in the
                // logged ex.
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);
                response.error.Add("apiError", errors);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "AbacusEmailController Get Request Failure", ex = ex, username = user.user.webUserID });
                response.paging = null;
                throw (new HttpResponseException(Request.CreateErrorResponse((HttpStatusCode)500, new HttpError() { { "message", response } })));
            }
            // Reached only when the service returned true and nothing threw.
            return response;
        }

        /// <summary>
        /// Same flow as the plain send, but it takes a payload type carrying encrypted items and
        /// calls the matching service method; the response type stays
        /// JSResponse&lt;AbacusEmailModel&gt;.
        /// </summary>
        [Route("~/api/abacusemails/v{version:regex(1|2)}/sendsecure")]
        [HttpPost]
        public JSResponse<AbacusEmailModel> SendSecureAbacusEmail([FromBody] AbacusEmailModelwEncryptedItems email)
        {
            JSResponse<AbacusEmailModel> response = new JSResponse<AbacusEmailModel>();
            response.paging = new LorraTia.Common.Models.Paging();
            UserViewModel user = new UserViewModel();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "AbacusEmailController Get Request Start" });
            try
            {
                var claimsPrincipal = User as ClaimsPrincipal;

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to AbacusEmailController Start", username = user.user.webUserID});

                // As in the plain send, the user passed here has not been through
                // InitializeDomain.
                var success = manageAbacusEmails.SendAbacusEmailwEncryptedItems(user, email, response);

                response.success = success;
                // On failure this produces the same EmailError-then-apiError sequence as the plain
                // send action.
                if (!success)
                {
                    response.success = false;
                    response.error.Add("EmailError", new List<string>() { "Failed to send email" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Failed to send email", username = user.user.webUserID });
                    response.paging = null;
                    throw (new HttpResponseException(Request.CreateErrorResponse((HttpStatusCode)500, new HttpError() { { "message", response } })));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "AbacusEmailController Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex)
            {
                // The error text mirrors the plain send action, so clients cannot tell the two
                // endpoints apart from the error body alone.
                response.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);
                response.error.Add("apiError", errors);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "AbacusEmailController Get Request Failure", ex = ex, username = user.user.webUserID });
                response.paging = null;
                throw (new HttpResponseException(Request.CreateErrorResponse((HttpStatusCode)500, new HttpError() { { "message", response } })));
            }
            return response;
        }

        /// <summary>
        /// Send email after save
        /// </summary>
        [Route("~/api/abacusemails/v{version:regex(1|2)}/savedrecordnotification")]
        [HttpPost]
        public JSResponse<AbacusAfterSaveNotificationEmailModel> SendAbacusEmailAfterAddedRecord([FromBody] AbacusAfterSaveNotificationEmailModel email)
        {
            // The response is typed to the notification model, unlike the two send actions.
            JSResponse<AbacusAfterSaveNotificationEmailModel> response = new JSResponse<AbacusAfterSaveNotificationEmailModel>();
            response.paging = new LorraTia.Common.Models.Paging();
            UserViewModel user = new UserViewModel();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "AbacusEmailController Get Request Start" });
            try
            {
                ClaimsPrincipal claimsPrincipal = User as ClaimsPrincipal;

                // InitializeDomain gets the user by ref, so it can replace the instance used
                // below. It also receives the AbacusEmail domain, the Insert level, a list of the
                // CP and AL client ids, and a stat record with type "Q" and option "W_LAWEMAIL".
                // Its false result is the only gate before sending.
                if (!manageDomain.InitializeDomain<AbacusAfterSaveNotificationEmailModel>(ref user, claimsPrincipal, Request, AuthDomain.AbacusEmail, AuthLevel.Insert, new List<string> { Common.Models.App.CP.ClientId, Common.Models.App.AL.ClientId }, new StatModel() { type = "Q", optionId = "W_LAWEMAIL" }, response))
                {
                    response.success = false;
                    // After this throw, the catch still adds an apiError entry, so a failed
                    // initialization returns both initializationError and apiError.
                    response.error.Add("initializationError", new List<string>() { "Controller failed to Initialize."});
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw (new HttpResponseException(Request.CreateErrorResponse((HttpStatusCode)500, new HttpError() { { "message", response } })));
                }

                // From here on, user is whatever InitializeDomain left in it, so log entries can
                // carry the populated webUserID.
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to AbacusEmailController Start", username = user.user.webUserID });

                // Unlike the two send actions, the service receives the user prepared by
                // InitializeDomain.
                var success = manageAbacusEmails.SendAbacusAfterSaveNotificationEmail(user, email, response);

                response.success = success;
                if (!success)
                {
                    response.success = false;
                    // The message text carries trailing spaces, which clients receive as-is in the
                    // error list.
                    response.error.Add("EmailError", new List<string>() { "Failed to send email.  "});
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Failed to send email", username = user.user.webUserID });
                    response.paging = null;
                    throw (new HttpResponseException(Request.CreateErrorResponse((HttpStatusCode)500, new HttpError() { { "message", response } })));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "AbacusEmailController Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex)
            {
                // The catch leads with "Failed to Send Email." rather than "Failed to Retrieve
                // Data", which is the only difference from the earlier catch blocks.
                response.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Send Email.  ");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);
                response.error.Add("apiError", errors);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "AbacusEmailController Get Request Failure", ex = ex, username = user.user.webUserID });
                response.paging = null;
                throw (new HttpResponseException(Request.CreateErrorResponse((HttpStatusCode)500, new HttpError() { { "message", response } })));
            }
            // Returned with success true and whatever the service put into the response.
            return response;
        }

        /// <summary>
        /// Send email after malware check
        /// </summary>
        [Route("~/api/abacusemails/v{version:regex(1|2)}/malwarenotification")]
        [HttpPost]
        public JSResponse<AbacusAfterSaveNotificationEmailModel> SendAbacusEmailAfterMalwareCheck([FromBody] AbacusAfterSaveNotificationEmailModel email)
        {
            // Same model and the same initialization as the saved-record notification; only the
            // service method called differs.
            JSResponse<AbacusAfterSaveNotificationEmailModel> response = new JSResponse<AbacusAfterSaveNotificationEmailModel>();
            response.paging = new LorraTia.Common.Models.Paging();
            UserViewModel user = new UserViewModel();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "AbacusEmailController Get Request Start" });
            try
            {
                ClaimsPrincipal claimsPrincipal = User as ClaimsPrincipal;

                // Same authorization inputs as the saved-record action, so any caller allowed one
                // of these notifications passes this check too.
                if (!manageDomain.InitializeDomain<AbacusAfterSaveNotificationEmailModel>(ref user, claimsPrincipal, Request, AuthDomain.AbacusEmail, AuthLevel.Insert, new List<string> { Common.Models.App.CP.ClientId, Common.Models.App.AL.ClientId }, new StatModel() { type = "Q", optionId = "W_LAWEMAIL" }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw (new HttpResponseException(Request.CreateErrorResponse((HttpStatusCode)500, new HttpError() { { "message", response } })));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Call to AbacusEmailController Start", username = user.user.webUserID });

                // Calls the after-malware-check send; the shape of the success or failure handling
                // is the same as in the saved-record notification.
                var success = manageAbacusEmails.SendAbacusAfterMalwareCheckEmail(user, email, response);

                response.success = success;
                if (!success)
                {
                    response.success = false;
                    response.error.Add("EmailError", new List<string>() { "Failed to send email.  " });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "Failed to send email", username = user.user.webUserID });
                    response.paging = null;
                    throw (new HttpResponseException(Request.CreateErrorResponse((HttpStatusCode)500, new HttpError() { { "message", response } })));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, logLevelOfLogger = user.logLevel, message = "AbacusEmailController Get Request Success", username = user.user.webUserID });

            }
            catch (Exception ex)
            {
                // Collects the same three-part error list as the other notification action, with
                // the inner exception included only when present.
                response.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Send Email.  ");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);
                response.error.Add("apiError", errors);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "AbacusEmailController Get Request Failure", ex = ex, username = user.user.webUserID });
                response.paging = null;
                throw (new HttpResponseException(Request.CreateErrorResponse((HttpStatusCode)500, new HttpError() { { "message", response } })));
            }
            // Only a true service result with no exception reaches this return.
            return response;
        }
    }
}
