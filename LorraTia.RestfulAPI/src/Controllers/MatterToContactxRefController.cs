/*
 * Serves REST endpoints for the records that link a matter to a contact: read one record, list
 * them by matter or by contact, fetch an insert/update template, insert, update and delete. Every
 * action runs the same sequence: build an empty response envelope, a UserViewModel and a new
 * domain service; log the start; call manageDomain.InitializeDomain with an auth level, the
 * allowed client IDs and a stat record; then make one domain call and put its result in the
 * envelope. A failed initialization or a null or false domain result is thrown as an
 * HttpResponseException inside the try block, and the same method's catch block catches it. So
 * every failure ends as a 500 whose body carries the envelope with all the error entries collected
 * so far, and only the success path returns the envelope normally.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Net.Http;
using Owin;
using System.Security.Claims;
using System.Web.Http.Filters;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Service;
using LorraTia.Common;
using LorraTia.Domain.User.Model;
using System.Net;
using LorraTia.Domain.MatterToContactxRef.Service;
using LorraTia.Domain.MatterToContactxRef.Model;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Web API controller whose actions share only the two fields below. Each action creates its
    /// own response envelope, view model and domain service on every call, so no request data is
    /// kept between actions.
    /// </summary>
    public class MatterToContactxRefController : ApiController
    {
        /// <summary>
        /// Used by every action to authorize the caller and fill vm before any domain call is made.
        /// It is a public instance field, created together with the controller.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();

        /// <summary>
        /// Receives the start, success and failure messages. Each call passes vm.logLevel as the
        /// logger level, and after initialization it also passes vm.user.webUserID as the username.
        /// </summary>
        private Logger log = Logger.Instance;

        /// <summary>
        /// Get the Matter To Contactx Reference by the UID
        /// </summary>
        /// <param name="uid">MatterToContactxRef UID</param>
        /// <returns></returns>
        [Authorize]
        [Route("~/api/matterToContactxRefs/v{version:regex(1|2)}/{uid}")]
        [HttpGet]
        public Common.Models.JSResponse<MatterToContactxRefModel> Get(string uid)
        {
            // Returned as the body on success. On every failure it is embedded under the "message"
            // key of the HttpError, so any error entries added along the way reach the client.
            Common.Models.JSResponse<MatterToContactxRefModel> jsResponse = new Common.Models.JSResponse<MatterToContactxRefModel>();
            // Starts empty and is filled by InitializeDomain through the ref argument. The domain
            // calls below then receive it as the caller's context.
            UserViewModel vm = new UserViewModel();
            // A fresh domain service per request. The controller only calls it through the
            // IManageMatterToContactxRefs interface.
            IManageMatterToContactxRefs domain = new ManageMatterToContactxRefs();
            // Logged before initialization, so vm.logLevel holds whatever a new UserViewModel
            // carries and no username is attached yet.
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "MatterToContactxRefControllerById Get Request Start" });
            try
            {
                // The as cast yields null when the request principal is not a ClaimsPrincipal.
                // InitializeDomain receives that value unchanged.
                var identity = User as ClaimsPrincipal;

                // View-level access for the PS, CSTS and M clients only. JALNOBEX may use the list
                // endpoint but not this one. The stat type "Q" records the call as a query on
                // W_MATTER.
                if (!manageDomain.InitializeDomain(ref vm, identity, this.Request, AuthDomain.MatterToContactxRef, AuthLevel.View, new List<string> { Common.Models.App.PS.ClientId, Common.Models.App.CSTS.ClientId, Common.Models.App.M.ClientId }, new Domain.Stat.Model.StatModel { type = "Q", optionId = "W_MATTER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Controller failed to Initialize.", username = vm.user.webUserID });
                    jsResponse.paging = null;
                    // Thrown inside the try, so the catch below intercepts it, appends an
                    // "apiError" entry and throws a new 500. The client therefore sees both
                    // "initializationError" and "apiError" in the same envelope.
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                MatterToContactxRefModel matter = new MatterToContactxRefModel();
                // For example, /api/matterToContactxRefs/v1/0 skips the lookup and returns the
                // model built by CreateDefaultMatterToContactxRef, while
                // /api/matterToContactxRefs/v1/ABC looks up the UID ABC. The comparison is an
                // exact string match, so "00" is treated as an ordinary UID.
                if (uid != "0") //UID of 0 means return defaults for new contact ID.
                {
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Call to get one Matter Start", username = vm.user.webUserID });
                    matter = domain.GetMatterToContactxRefByUID(vm, uid);
                }
                else
                {
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Call to Create New Matter with Defaults Start", username = vm.user.webUserID });
                    matter = domain.CreateDefaultMatterToContactxRef(vm);
                }
                // success is set before the null check and is set back to false just below when
                // the domain returned null. The order only matters for which value the envelope
                // holds when it is thrown.
                jsResponse.success = true;
                jsResponse.model = matter;


                // A missing record takes the same route to a 500 as an initialization failure: the
                // message goes under "nullError", and the catch then adds "apiError".
                if (matter == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Matter To Contact xRef with that ID." });
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Execution Returned A Null. There may not be a Contact/Matter association with that ID.", username = vm.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "MatterControllerById Get Request Success", username = vm.user.webUserID });
            }
            catch (System.Exception ex)
            {
                // Catches every exception raised in the try, including the HttpResponseExceptions
                // thrown above. The message list holds a fixed text, the exception message and,
                // when one exists, the message of one level of inner exception only.
                jsResponse.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);
                jsResponse.error.Add("apiError", errors);
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = vm.logLevel, message = "MatterToContactxRefControllerById Get Request Failure", ex = ex, username = vm.user.webUserID });
                jsResponse.paging = null;
                // The new exception carries the same jsResponse object, so error keys added before
                // the failure stay next to "apiError". paging is cleared on every failure path
                // before the envelope is sent.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));

            }
            // Reached only when initialization succeeded and the domain returned a non-null
            // record.
            return jsResponse;
        }

        /// <summary>
        /// Get all of the contact/matter association records for a given Matter or Contact UID
        /// </summary>
        /// <param name="contactORmatter"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        [Route("~/api/matterToContactxRefs/v{version:regex(1|2)}/{contactORmatter}/{uid}")]
        [HttpGet]
        public Common.Models.JSResponse<List<MatterToContactxRefModel>> Get(string contactORmatter, string uid)
        {
            // Same envelope pattern as the single-record Get, except that the model is a list of
            // associations.
            Common.Models.JSResponse<List<MatterToContactxRefModel>> jsResponse = new Common.Models.JSResponse<List<MatterToContactxRefModel>>();
            UserViewModel vm = new UserViewModel();
            IManageMatterToContactxRefs domain = new ManageMatterToContactxRefs();
            // The start message is the same text as in the single-record Get, so the log line
            // alone does not tell the two actions apart.
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "MatterToContactxRefControllerById Get Request Start" });
            try
            {
                var identity = User as ClaimsPrincipal;

                // This client list is wider than the single-record Get: JALNOBEX is added to PS, CSTS
                // and M.
                if (!manageDomain.InitializeDomain(ref vm, identity, this.Request, AuthDomain.MatterToContactxRef, AuthLevel.View, new List<string> { Common.Models.App.PS.ClientId, Common.Models.App.CSTS.ClientId, Common.Models.App.M.ClientId, Common.Models.App.JALNOBEX.ClientId }, new Domain.Stat.Model.StatModel { type = "Q", optionId = "W_MATTER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Controller failed to Initialize.", username = vm.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                // This empty list is always replaced by the domain result on one of the two
                // branches below.
                List<MatterToContactxRefModel> matter = new List<MatterToContactxRefModel>();

                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Call to get one Matter Start", username = vm.user.webUserID });
                // For example, "matter", "Matter" and "MATTER" all upper-case to MATTER and query
                // by matter UID. "contact", or any other word such as "foo", falls through to the
                // contact lookup, so the segment itself is never rejected.
                if (contactORmatter.ToUpper() == "MATTER")
                    matter = domain.GetMatterToContactxRefsByMatterUID(vm, uid);
                else
                    matter = domain.GetMatterToContactxRefsByContactUID(vm, uid);
                jsResponse.success = true;
                jsResponse.model = matter;


                // Only a null list counts as a failure. An empty list passes this check and is
                // returned with success set to true.
                if (matter == null)
                {
                    jsResponse.success = false;
                    // The route segment is echoed into the message exactly as the client sent it,
                    // for example "...with that contact ID.".
                    jsResponse.error.Add("nullError", new List<string> { string.Format("Execution Returned A Null. There may not be a Matter To Contact xRef with that {0} ID.", contactORmatter) });
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = string.Format("Execution Returned A Null. There may not be a Matter/Contact Association with that {0} ID.", contactORmatter), username = vm.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "MatterControllerById Get Request Success", username = vm.user.webUserID });
            }
            catch (System.Exception ex)
            {
                // Same wrapping as in the single-record Get: the "apiError" entry is added on top
                // of whatever the try block already put in the envelope.
                jsResponse.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);
                jsResponse.error.Add("apiError", errors);
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = vm.logLevel, message = "MatterToContactxRefControllerById Get Request Failure", ex = ex, username = vm.user.webUserID });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));

            }
            // Reached only after initialization succeeded and the lookup returned a non-null list.
            return jsResponse;
        }


        /// <summary>
        /// Gets the insert update template for the Contact/Mmatter Association
        /// </summary>
        /// <returns></returns>
        [Route("~/api/matterToContactxRefs/v{version:regex(1|2)}/InsertUpdateTemplate")]
        [HttpGet]
        public Common.Models.JSResponse<MatterToContactxRefInsertUpdateModel> InsertUpdateTemplate([FromBody]MatterToContactxRefModel matterToContactxRefModel)
        {
            // Returns a MatterToContactxRefInsertUpdateModel, the same type that Post and Put take
            // as their body. The literal segment InsertUpdateTemplate makes Web API attribute
            // routing rank this route ahead of the {uid} route of the single-record Get, so the
            // text is not read as a UID.
            Common.Models.JSResponse<MatterToContactxRefInsertUpdateModel> jsResponse = new Common.Models.JSResponse<MatterToContactxRefInsertUpdateModel>();
            UserViewModel vm = new UserViewModel();
            IManageMatterToContactxRefs domain = new ManageMatterToContactxRefs();
            // Logged before initialization, so it uses the log level of a new UserViewModel and
            // has no username.
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "MatterToContactxRefControllerById Get Request Start" });
            try
            {
                var identity = User as ClaimsPrincipal;

                // Requires Insert level and records the call with stat type "C", as Post does. The
                // client list is PS, CSTS and M, so JALNOBEX may post a new record but may not
                // fetch this template.
                if (!manageDomain.InitializeDomain(ref vm, identity, this.Request, AuthDomain.MatterToContactxRef, AuthLevel.Insert, new List<string> { Common.Models.App.PS.ClientId, Common.Models.App.CSTS.ClientId, Common.Models.App.M.ClientId }, new Domain.Stat.Model.StatModel { type = "C", optionId = "W_MATTER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Controller failed to Initialize.", username = vm.user.webUserID });
                    jsResponse.paging = null;
                    // As in the other actions, this throw is caught by the catch below, which adds
                    // "apiError" before the final 500 is sent.
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Call to get one MatterToContactxRef Start", username = vm.user.webUserID });
                // The domain builds the template from vm alone; no UID and no request value are
                // passed to it.
                MatterToContactxRefInsertUpdateModel matter = domain.GetInsertUpdateTemplate(vm);
                jsResponse.success = true;
                jsResponse.model = matter;


                // A null template is reported through the same "nullError" path as a missing
                // record.
                if (matter == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Execution Returned A Null. There may not be a Contact/Matter association with that ID.", username = vm.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                // Success is logged only after the null check, so a null template never produces
                // this line.
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "MatterToContactxRefControllerById Get Request Success", username = vm.user.webUserID });
            }
            catch (System.Exception ex)
            {
                // The catch adds "apiError" to the same envelope and rethrows it as a 500, as in
                // the read actions.
                jsResponse.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Add Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);
                jsResponse.error.Add("apiError", errors);
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = vm.logLevel, message = "MatterControllerById Get Request Failure", ex = ex, username = vm.user.webUserID });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));

            }
            // Reached only when a non-null template came back.
            return jsResponse;
        }





        /// <summary>
        /// Save a new Matter To Contactx Reference
        /// </summary>
        /// <param name="matterToContactxRefModel"></param>
        /// <returns></returns>
        [Route("~/api/matterToContactxRefs/v{version:regex(1|2)}")]
        [HttpPost]
        public Common.Models.JSResponse<MatterToContactxRefModel> Post([FromBody]MatterToContactxRefInsertUpdateModel matterToContactxRefModel)
        {
            // The response is typed on MatterToContactxRefModel while the body is a
            // MatterToContactxRefInsertUpdateModel. The saved record therefore comes back in the
            // same shape the Get actions return.
            Common.Models.JSResponse<MatterToContactxRefModel> jsResponse = new Common.Models.JSResponse<MatterToContactxRefModel>();
            UserViewModel vm = new UserViewModel();
            IManageMatterToContactxRefs domain = new ManageMatterToContactxRefs();
            // Logged before InitializeDomain has filled vm, so no username is attached.
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "MatterToContactxRefControllerInsert Get Request Start" });
            try
            {
                var identity = User as ClaimsPrincipal;

                // Insert access for PS, CSTS, M and JALNOBEX, which is the same client set as the list
                // endpoint.
                if (!manageDomain.InitializeDomain(ref vm, identity, this.Request, AuthDomain.MatterToContactxRef, AuthLevel.Insert, new List<string> { Common.Models.App.PS.ClientId, Common.Models.App.CSTS.ClientId, Common.Models.App.M.ClientId, Common.Models.App.JALNOBEX.ClientId }, new Domain.Stat.Model.StatModel { type = "C", optionId = "W_MATTER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Controller failed to Initialize.", username = vm.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Call to get one MatterToContactxRef Start", username = vm.user.webUserID });
                // This overload takes no UID; Put calls the overload that does. jsResponse is
                // passed in, so the domain may add to it before the controller sets success and
                // model.
                MatterToContactxRefModel matter = domain.SaveMatterToContactxRef(vm, matterToContactxRefModel, jsResponse);
                // success is set here and set back to false below if the save returned null.
                jsResponse.success = true;
                jsResponse.model = matter;

                // A null result from the save is turned into a 500 carrying "nullError", and the
                // catch then adds "apiError".
                if (matter == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Matter with that ID." });
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Execution Returned A Null. There may not be a Contact/Matter association with that ID.", username = vm.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "MatterControllerInsert Get Request Success", username = vm.user.webUserID });
            }
            catch (System.Exception ex)
            {
                // Any failure in the save or in the checks above ends here. The message list holds
                // "Failed to Add Data", the exception message and, if present, the inner exception
                // message.
                jsResponse.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Add Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);
                jsResponse.error.Add("apiError", errors);
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = vm.logLevel, message = "MatterControllerInsert Get Request Failure", ex = ex, username = vm.user.webUserID });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));

            }
            // Reached only when the save returned a record. The client receives it with success
            // true.
            return jsResponse;
        }

        /// <summary>
        /// Edit an existing Matter To Contactx Reference
        /// </summary>
        /// <param name="uid">MatterToContactxRef UID</param>
        /// <param name="matterToContactxRefModel"></param>
        /// <returns></returns>
        [Route("~/api/matterToContactxRefs/v{version:regex(1|2)}/{uid}")]
        [HttpPut]
        public Common.Models.JSResponse<MatterToContactxRefModel> Put(string uid, [FromBody]MatterToContactxRefInsertUpdateModel matterToContactxRefModel)
        {
            // Same envelope type as Post: the updated record is returned in the read shape.
            Common.Models.JSResponse<MatterToContactxRefModel> jsResponse = new Common.Models.JSResponse<MatterToContactxRefModel>();
            UserViewModel vm = new UserViewModel();
            IManageMatterToContactxRefs domain = new ManageMatterToContactxRefs();
            // Logged before initialization, so the username is not yet known.
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "MatterToContactxRefControllerById Get Request Start" });
            try
            {
                var identity = User as ClaimsPrincipal;

                // Update has a client list of its own: CP, M and CSTS. PS and JALNOBEX are not on it,
                // unlike the read and insert actions.
                if (!manageDomain.InitializeDomain(ref vm, identity, this.Request, AuthDomain.MatterToContactxRef, AuthLevel.Update, new List<string> { Common.Models.App.CP.ClientId, Common.Models.App.M.ClientId, Common.Models.App.CSTS.ClientId }, new Domain.Stat.Model.StatModel { type = "U", optionId = "W_MATTER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Controller failed to Initialize.", username = vm.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }
                // Logged only after authorization passed, so it carries the caller's webUserID.
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Call to get one MatterToContactxRef Start", username = vm.user.webUserID });
                // The route uid is passed as its own argument next to the body, which selects the
                // update overload rather than the insert overload used by Post. jsResponse is
                // passed as well, so the domain may write errors into it.
                MatterToContactxRefModel matter = domain.SaveMatterToContactxRef(vm, uid, matterToContactxRefModel, jsResponse);
                jsResponse.success = true;
                jsResponse.model = matter;


                // A null result is handled as in Post: "nullError" in the envelope, then a 500
                // that the catch below wraps again.
                if (matter == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Execution Returned A Null. There may not be a Contact/Matter association with that ID.", username = vm.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "MatterToContactxRefControllerById Get Request Success", username = vm.user.webUserID });
            }
            catch (System.Exception ex)
            {
                // On any failure in the try, the catch builds the error list with "Failed to
                // Update Data" and rethrows it as a 500.
                jsResponse.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Update Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);
                jsResponse.error.Add("apiError", errors);
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = vm.logLevel, message = "MatterToContactxRefControllerById Get Request Failure", ex = ex, username = vm.user.webUserID });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));

            }
            // Reached only after a successful update that returned a record.
            return jsResponse;
        }

        /// <summary>
        /// Delete a Matter To Contactx Reference
        /// </summary>
        /// <param name="uid">MatterToContactxRef UID</param>
        /// <returns></returns>
        [Route("~/api/matterToContactxRefs/v{version:regex(1|2)}/{uid}")]
        [HttpDelete]
        public Common.Models.JSResponse<bool> Delete(string uid)
        {
            // The model is the bool result of the delete rather than a record.
            Common.Models.JSResponse<bool> jsResponse = new Common.Models.JSResponse<bool>();
            UserViewModel vm = new UserViewModel();
            IManageMatterToContactxRefs domain = new ManageMatterToContactxRefs();
            // As in the other actions, this start message is logged before vm is filled.
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "MatterToContactxRefControllerDelete Get Request Start" });
            try
            {
                var identity = User as ClaimsPrincipal;

                // Delete is the narrowest action: M is the only client on the list, and it
                // requires Delete level with stat type "E".
                if (!manageDomain.InitializeDomain(ref vm, identity, this.Request, AuthDomain.MatterToContactxRef, AuthLevel.Delete, new List<string> { Common.Models.App.M.ClientId }, new Domain.Stat.Model.StatModel { type = "E", optionId = "W_MATTER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Controller failed to Initialize.", username = vm.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Call to MatterToContactxRefDelete Start", username = vm.user.webUserID });
                // The domain returns a bool and also receives jsResponse, so it may add entries
                // before the controller sets success and model.
                bool matterDelete = domain.DeleteMatterToContactxRef(vm, uid, jsResponse);
                // success is set to true here and set back to false below when the delete returned
                // false.
                jsResponse.success = true;
                jsResponse.model = matterDelete;


                // A false result becomes a 500 rather than a 404. The error is stored under
                // "nullError"; the catch below then adds "apiError".
                if (!matterDelete)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned False. There may not be a Note with that ID." });
                    log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "Execution Returned False. There may not be a Contact/Matter association with that ID.", username = vm.user.webUserID });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Message, logLevelOfLogger = vm.logLevel, message = "MatterToContactxRefControllerById Get Request Success", username = vm.user.webUserID });
            }
            catch (System.Exception ex)
            {
                // Both a domain exception and the HttpResponseException thrown above for a false
                // result end here with the fixed text "Failed to Delete Data".
                jsResponse.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Delete Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);
                jsResponse.error.Add("apiError", errors);
                log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = vm.logLevel, message = "MatterToContactxRefDelete Get Request Failure", ex = ex, username = vm.user.webUserID });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));

            }
            // Only a true result reaches this return, so a successful response always carries true
            // in model.
            return jsResponse;
        }
    }
}
