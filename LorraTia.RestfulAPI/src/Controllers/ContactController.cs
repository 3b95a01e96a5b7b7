/*
 * Serves contact records over HTTP to authenticated callers: paged and filtered listings,
 * single-contact reads, a blank template, and create, replace, patch and delete operations. Each
 * action takes the same path: build a JSResponse, pass it to ManageDomain.InitializeDomain with
 * the action's permission domain, level, allowed client ids and stat tag, then call a contact
 * manager and wrap its result. List and lookup actions use the shared ManageContactViewModels
 * field, while single-contact actions create their own ManageContacts per call. Any failure,
 * including an empty or null result, is sent as HTTP 500 whose "message" entry holds the whole
 * JSResponse with success false.
 */
using System;
using System.Linq;
using System.Web.Http;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Common;
using System.Collections.Generic;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.Stat.Service;
using LorraTia.Common.Models;
using LorraTia.Domain.Stat.Model;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http.Cors;
using LorraTia.Domain.User.Model;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Every action needs an authenticated principal because of [Authorize]. The version segment
    /// must match the regex constraint, so api/contacts/v1 and api/contacts/v2 route here and v3
    /// does not. No action takes a version parameter, so both versions run the same code. Most
    /// routes start with "~/", which ignores the prefix, but they spell out the same
    /// api/contacts/v{version} path again.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/contacts/v{version:regex(1|2)}")]
    public class ContactController : ApiController
    {
        #region Declarations       

        /// <summary>
        /// Built once for each controller instance. Only the listing and lookup actions use it: the
        /// paged list, lookups by who, by contact id and by matter uid. The single-contact actions
        /// create a separate ManageContacts inside each method instead.
        /// </summary>
        public IManageContactViewModels manageContactViewModels = new ManageContactViewModels();
        /// <summary>
        /// Runs the initialization gate at the start of every action. A false return from
        /// InitializeDomain stops the action before any contact data is read or written.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Every log call passes the message's own level and the current user's logLevel as
        /// logLevelOfLogger. Before InitializeDomain has run, that level comes from a freshly built
        /// UserViewModel.
        /// </summary>
        Logger log = Logger.Instance;
        #endregion

        #region Constructors

        /// <summary>
        /// The constructor is parameterless and empty, so the default Web API activator can create
        /// the controller. The field initializers above provide all the collaborators.
        /// </summary>
        public ContactController()
        {

        }
        #endregion

        #region Post
        
        /// <summary>
        /// Offers the paged listing as POST .../paging, where the Paging object travels in an
        /// ordinary request body. Authorization, logging, the empty-result 500 and the error body
        /// all come from Get(paging), so this route behaves exactly like the GET listing.
        /// </summary>
        [Route("~/api/contacts/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<IQueryable<ContactViewModel>> Post([FromBody]Paging paging)
        {
            return Get(paging);
        }

        #endregion

        #region Get

        /// <summary>
        /// With the prefix and an empty template, this is GET api/contacts/v1 or v2. The verb is
        /// inferred from the method name. Paging is bound from the body, so a GET sent without a
        /// body reaches the manager with paging as null.
        /// </summary>
        [Route("")]
        public JSResponse<IQueryable<ContactViewModel>> Get([FromBody]Paging paging)
        {
            // The response is created outside the try block so the catch can still write into it.
            // success, model, error and paging build up on this object as the method runs, and
            // every error path serializes it.
            var returnResponse = new JSResponse<IQueryable<ContactViewModel>>();
            // This is a placeholder until InitializeDomain fills or replaces it through the ref
            // parameter. Later log calls read user.user.webUserID from whatever object that call
            // leaves here.
            UserViewModel user = new UserViewModel();
            // This start entry is logged before initialization, so it carries no username and uses
            // the placeholder user's logLevel.
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactController Get Request Start" });
            try
            {
                // The "as" cast yields null when the current principal is not a ClaimsPrincipal.
                // That null is passed straight to InitializeDomain.
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // The gate for the listing asks for View rights on the Contact domain. It allows
                // four client ids (CP, M, CSTS, JALNOBEX), tags the call with stat type "Q" and
                // option "W_CONTACT", and gets returnResponse so it can work with the same object
                // that is sent back.
                if (!manageDomain.InitializeDomain<IQueryable<ContactViewModel>>(ref user, principal, Request, AuthDomain.Contact, AuthLevel.View, new List<string> { App.CP.ClientId, App.M.ClientId, App.CSTS.ClientId, App.JALNOBEX.ClientId }, new StatModel { type = "Q", optionId = "W_CONTACT" }, returnResponse))
                {
                    returnResponse.success = false;
                    // "initializationError" is the key a client can check to tell a failed gate
                    // apart from a data problem.
                    returnResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    // Paging is cleared on every error path, so error bodies never include the
                    // paging block.
                    returnResponse.paging = null;
                    // This throw is inside the try, so the catch below handles it. The body the
                    // client receives therefore also has an "apiError" list, whose second entry is
                    // this exception's own message.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Call to ContactViewModel Start", username = user.user.webUserID });
                // AsQueryable adapts whatever sequence the manager returns to the IQueryable type
                // of the response model. Filtering and paging are left to GetContactViewModel,
                // which receives both the initialized user and the paging object.
                IQueryable<ContactViewModel> q = manageContactViewModels.GetContactViewModel(user, paging).AsQueryable();
                // The paging object sent back is the same instance the manager received, so any
                // values it wrote onto that object reach the client. A null paging leaves the
                // response's paging untouched.
                if (paging != null) returnResponse.paging = paging;

                // success and model are set before the emptiness check. The check below switches
                // success back to false when there are no rows.
                returnResponse.success = true;
                returnResponse.model = q;
                // An empty listing counts as an error. For example, a filter that matches nothing
                // returns HTTP 500 with success false, an "Info" entry holding two hint strings,
                // and the "apiError" entry the catch adds.
                if (q.Count() == 0)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                if (q == null)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }
                // This line is reached only when the gate passed and at least one contact came
                // back.
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex)
            {
                // This catch handles unexpected failures and every HttpResponseException thrown in
                // the try above. That is why each failure in this method ends up in this block.
                returnResponse.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                // Only one level of InnerException is unpacked. Deeper causes reach the client
                // only through the exception passed to the logger.
                if (ex.InnerException != null) errors.Add(ex.InnerException.Message);
                returnResponse.error.Add("apiError", errors);
                // Failures are logged at Error level with the exception attached. The earlier
                // diagnostic entries in this method are Debug only.
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "ContactController Get Request Failure", ex = ex, username = user.user.webUserID });
                returnResponse.paging = null;
                // The catch always throws again, so an error never returns normally. The client
                // gets a new 500 whose "message" holds the response with all the error keys
                // collected so far.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
            }
            // Reached only on success. The body then has success true, a non-empty model and, if
            // the caller sent it, the paging object.
            return returnResponse;
        }

        /// <summary>
        /// GET .../who/{who} takes the search text from the path and returns an unpaged list. The
        /// route has two more segments than {uid}, so it does not clash with Get(uid).
        /// </summary>
        [Route("~/api/contacts/v{version:regex(1|2)}/who/{who}")]
        [HttpGet]
        public JSResponse<IEnumerable<ContactViewModel>> GetContactsByWho(string who)
        {
            // The model type here is IEnumerable, not IQueryable, because the manager returns a
            // List that is assigned directly without AsQueryable.
            var returnResponse = new JSResponse<IEnumerable<ContactViewModel>>();
            UserViewModel user = new UserViewModel();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactController Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Unlike the paged listing, this gate gets a client list holding a single null
                // entry rather than named client ids. The domain, level and stat tag match the
                // listing.
                if (!manageDomain.InitializeDomain<IEnumerable<ContactViewModel>>(ref user, principal, Request, AuthDomain.Contact, AuthLevel.View, new List<string> { null }, new StatModel { type = "Q", optionId = "W_CONTACT" }, returnResponse))
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Call to ContactViewModelByName Start", username = user.user.webUserID });
                // GetContactViewModelByName receives the raw path value of who and the initialized
                // user. No paging is passed, so the manager decides how many rows come back.
                List<ContactViewModel> c = manageContactViewModels.GetContactViewModelByName(user, who);

                returnResponse.success = true;
                returnResponse.model = c;
                // An empty match list ends in the same 500 with the "Info" hints as the paged
                // listing. Paging is never set in this method, so it stays at the response's
                // default on success.
                if (c.Count() == 0)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                if (c == null)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex)
            {
                // The error list begins with "Failed to Retrieve Data", followed by the exception
                // message and, if present, one inner message.
                returnResponse.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null) errors.Add(ex.InnerException.Message);
                returnResponse.error.Add("apiError", errors);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "ContactController Get Request Failure", ex = ex, username = user.user.webUserID });
                returnResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
            }
            // On success the body carries the List built by GetContactViewModelByName, typed as
            // IEnumerable.
            return returnResponse;
        }

        /// <summary>
        /// GET .../contactid/{id} looks up contacts by a contact id given as a string. The result
        /// is still a list, so a client reads the first element for the single contact.
        /// </summary>
        [Route("~/api/contacts/v{version:regex(1|2)}/contactid/{id}")]
        [HttpGet]
        public JSResponse<IEnumerable<ContactViewModel>> GetContactById(string id)
        {
            var returnResponse = new JSResponse<IEnumerable<ContactViewModel>>();
            UserViewModel user = new UserViewModel();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactController Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Uses the same single-null client list, View level and "Q"/"W_CONTACT" stat tag
                // as the lookup by who.
                if (!manageDomain.InitializeDomain<IEnumerable<ContactViewModel>>(ref user, principal, Request, AuthDomain.Contact, AuthLevel.View, new List<string> { null }, new StatModel { type = "Q", optionId = "W_CONTACT" }, returnResponse))
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Call to ContactViewModelByContactId Start", username = user.user.webUserID });
                // The id goes to GetContactViewModelByContactId unparsed. Any format check on it
                // happens there.
                List<ContactViewModel> c = manageContactViewModels.GetContactViewModelByContactId(user, id);

                returnResponse.success = true;
                returnResponse.model = c;
                // An unknown id produces an empty list. That is reported as HTTP 500 with the
                // "Info" hints, not as 404.
                if (c.Count() == 0)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                if (c == null)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex)
            {
                // Every failure in this lookup, including the empty-result throw, reaches this
                // catch and comes back with "apiError".
                returnResponse.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null) errors.Add(ex.InnerException.Message);
                returnResponse.error.Add("apiError", errors);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "ContactController Get Request Failure", ex = ex, username = user.user.webUserID });
                returnResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
            }
            // The success body holds the matching contacts and no paging block.
            return returnResponse;
        }

        /// <summary>
        /// POST on the matter uid path forwards the uid and the body's Paging to
        /// GetContactByMatterUid. The POST and GET forms therefore return identical responses.
        /// </summary>
        [Route("~/api/contacts/v{version:regex(1|2)}/matteruid/{matteruid}")]
        [HttpPost]
        public JSResponse<IQueryable<ContactViewModel>> PostByWho(string matteruid, [FromBody]Paging paging)
        {
            // The forwarded call does its own authorization and error handling. This wrapper adds
            // nothing to the response.
            return GetContactByMatterUid(matteruid, paging);
        }

        /// <summary>
        /// GET .../matteruid/{matteruid} lists the contacts tied to one matter. The method also
        /// accepts a Paging body, which the POST form above supplies more reliably.
        /// </summary>
        [Route("~/api/contacts/v{version:regex(1|2)}/matteruid/{matteruid}")]
        [HttpGet]
        public JSResponse<IQueryable<ContactViewModel>> GetContactByMatterUid(string matteruid, [FromBody]Paging paging)
        {
            var returnResponse = new JSResponse<IQueryable<ContactViewModel>>();
            UserViewModel user = new UserViewModel();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactController Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // This gate allows only the CP client id. A caller that passes the other listings
                // under a different client id can still be refused here.
                if (!manageDomain.InitializeDomain<IQueryable<ContactViewModel>>(ref user, principal, Request, AuthDomain.Contact, AuthLevel.View, new List<string> { App.CP.ClientId }, new StatModel { type = "Q", optionId = "W_CONTACT" }, returnResponse))
                {

                    returnResponse.success = false;
                    returnResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Call to GetContactViewModelByMatterUID Start", username = user.user.webUserID });
                // The manager gets the matter uid and the paging object together, so filtering by
                // matter and paging both happen inside GetContactViewModelByMatterUID.
                IQueryable<ContactViewModel> q = manageContactViewModels.GetContactViewModelByMatterUID(user, matteruid, paging).AsQueryable();
                // Unlike the plain listing, this method does not copy paging onto the response, so
                // clients get no paging block back here.
                returnResponse.success = true;
                returnResponse.model = q;
                // A matter with no linked contacts is reported as HTTP 500 with the "Info" hints.
                if (q.Count() == 0)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                if (q == null)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex)
            {
                // The catch works as in the other lookups: "Failed to Retrieve Data", the
                // exception message, an optional inner message, then a fresh 500.
                returnResponse.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null) errors.Add(ex.InnerException.Message);
                returnResponse.error.Add("apiError", errors);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "ContactController Get Request Failure", ex = ex, username = user.user.webUserID });
                returnResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
            }
            // On success the model holds the matter's contacts as an IQueryable.
            return returnResponse;
        }

        /// <summary>
        /// GET .../{uid} returns one ContactModel. The same path serves PUT, PATCH and DELETE, and
        /// the HTTP verb decides which action runs.
        /// </summary>
        [Route("~/api/contacts/v{version:regex(1|2)}/{uid}")]
        [HttpGet]
        public JSResponse<ContactModel> Get(string uid)
        {
            var returnResponse = new JSResponse<ContactModel>();
            // A new ManageContacts is created for each request rather than kept in a field, so no
            // state carries over between calls.
            IManageContacts manageContacts = new ManageContacts();
            UserViewModel user = new UserViewModel();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerById Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Allows three client ids (CP, M, JALNOBEX). CSTS, which the paged listing
                // accepts, is not in this list.
                if (!manageDomain.InitializeDomain<ContactModel>(ref user, principal, Request, AuthDomain.Contact, AuthLevel.View, new List<string> { App.CP.ClientId, App.M.ClientId, App.JALNOBEX.ClientId }, new StatModel { type = "Q", optionId = "W_CONTACT" }, returnResponse))
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                // This initial object is always replaced by one of the two branches below, so it
                // never reaches the response.
                ContactModel c = new ContactModel();
                // The literal uid "0" means "new contact". GET .../v1/0 returns the defaults from
                // CreateDefaultContact, while any other value, such as .../v1/abc, is looked up
                // with GetContactByUid.
                if (uid != "0")
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Call to get one Contact Start", username = user.user.webUserID });
                    c = manageContacts.GetContactByUid(user, uid);
                }
                else
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Call to Create New Contact with Defaults Start", username = user.user.webUserID });
                    c = manageContacts.CreateDefaultContact(user);
                }

                returnResponse.success = true;
                // The model is assigned before the null check. On failure the error body still
                // includes this null model next to the error keys.
                returnResponse.model = c;
                // A null from either branch becomes a 500 under "nullError". For a real uid, this
                // is the only sign that no contact matched.
                if (c == null)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Contact with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Contact with that ID.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerById Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex)
            {
                // The failure path has the same shape as the listings, with this method's own log
                // text for searching the logs.
                returnResponse.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null) errors.Add(ex.InnerException.Message);
                returnResponse.error.Add("apiError", errors);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "ContactControllerById Get Request Failure", ex = ex, username = user.user.webUserID });
                returnResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
            }
            // The success body contains the fetched contact or a new default contact, depending on
            // the uid branch.
            return returnResponse;
        }

        /// <summary>
        /// GET .../InsertUpdateTemplate returns an empty ContactInsertUpdateModel for building a
        /// create or update request. In Web API attribute routing a literal segment outranks the
        /// {uid} parameter, so this path does not reach Get(uid).
        /// </summary>
        [Route("~/api/contacts/v{version:regex(1|2)}/InsertUpdateTemplate")]
        [HttpGet]
        public JSResponse<ContactInsertUpdateModel> InsertUpdateTemplate([FromBody]ContactModel contactModel)
        {
            var returnResponse = new JSResponse<ContactInsertUpdateModel>();
            UserViewModel user = new UserViewModel();
            IManageContacts manageContacts = new ManageContacts();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerById Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Even though it only reads a template, this gate requires Insert rights on the
                // Contact domain for the CP or M client ids. It tags the call with stat type "C"
                // and option "W_LAWNOTE".
                if (!manageDomain.InitializeDomain<ContactInsertUpdateModel>(ref user, principal, Request, AuthDomain.Contact, AuthLevel.Insert, new List<string> { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "C", optionId = "W_LAWNOTE" }, returnResponse))
                {

                    returnResponse.success = false;
                    returnResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Call to get one Contact Start", username = user.user.webUserID });
                // The template depends only on the initialized user. No request value is passed to
                // GetInsertUpdateTemplate.
                ContactInsertUpdateModel c = manageContacts.GetInsertUpdateTemplate(user);

                returnResponse.success = true;
                returnResponse.model = c;
                // A null template ends in a 500 under "nullError", with the message text shown
                // here.
                if (c == null)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Note with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Note with that ID.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerById Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex)
            {
                returnResponse.success = false;
                List<string> errors = new List<string>();
                // The catch for this action reports "Failed to Add Data" rather than the retrieve
                // wording used by the read actions.
                errors.Add("Failed to Add Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null) errors.Add(ex.InnerException.Message);
                returnResponse.error.Add("apiError", errors);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "ContactControllerById Get Request Failure", ex = ex, username = user.user.webUserID });
                returnResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
            }
            // On success the model is the template object from the manager.
            return returnResponse;
        }


        #endregion

        #region Post

        /// <summary>
        /// POST to the base path creates a contact from a ContactInsertUpdateModel body. It shares
        /// its URL with the GET listing and with PatchInsert, and the verb selects the action.
        /// </summary>
        [Route("~/api/contacts/v{version:regex(1|2)}")]
        [HttpPost]
        public JSResponse<ContactModel> Post([FromBody]ContactInsertUpdateModel contactModel)
        {
            var returnResponse = new JSResponse<ContactModel>();
            UserViewModel user = new UserViewModel();
            IManageContacts manageContacts = new ManageContacts();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerById Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Creation requires Insert rights on the Contact domain, allows only the CP and M
                // client ids, and is tagged with stat type "C" and option "W_CONTACT".
                if (!manageDomain.InitializeDomain<ContactModel>(ref user, principal, Request, AuthDomain.Contact, AuthLevel.Insert, new List<string> { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "C", optionId = "W_CONTACT" }, returnResponse))
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Call to get one Contact Start", username = user.user.webUserID });
                // returnResponse is passed to SaveContact along with the body, so the manager
                // works with the same response object that is serialized later.
                ContactModel c = manageContacts.SaveContact(user, contactModel, returnResponse);

                // success is set to true here no matter what earlier calls left on the response.
                // Only the null check below sets it back to false.
                returnResponse.success = true;
                returnResponse.model = c;
                // A null from SaveContact is the only save failure this action detects without an
                // exception, and it becomes a 500 under "nullError".
                if (c == null)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Contact with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Contact with that ID.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerById Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex)
            {
                returnResponse.success = false;
                List<string> errors = new List<string>();
                // Exceptions from the save are reported under "apiError" as "Failed to Add Data",
                // with the exception and inner messages.
                errors.Add("Failed to Add Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null) errors.Add(ex.InnerException.Message);
                returnResponse.error.Add("apiError", errors);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "ContactControllerById Get Request Failure", ex = ex, username = user.user.webUserID });
                returnResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
            }
            // On success the body carries the ContactModel that SaveContact returned.
            return returnResponse;
        }

        #endregion

        #region Put

        /// <summary>
        /// PUT .../{uid} saves a ContactInsertUpdateModel body against an existing uid, using the
        /// SaveContact overload that takes the uid.
        /// </summary>
        [Route("~/api/contacts/v{version:regex(1|2)}/{uid}")]
        [HttpPut]
        public JSResponse<ContactModel> Put(string uid, [FromBody]ContactInsertUpdateModel contactModel)
        {
            var returnResponse = new JSResponse<ContactModel>();
            IManageContacts manageContacts = new ManageContacts();
            UserViewModel user = new UserViewModel();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerById Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Requires Update rights on the Contact domain, allows only the CP and M client
                // ids, and is tagged with stat type "U".
                if (!manageDomain.InitializeDomain<ContactModel>(ref user, principal, Request, AuthDomain.Contact, AuthLevel.Update, new List<string> { App.CP.ClientId, App.M.ClientId }, new StatModel { type = "U", optionId = "W_CONTACT" }, returnResponse))
                {

                    returnResponse.success = false;
                    returnResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Call to get one Contact Start", username = user.user.webUserID });
                // This overload receives the path uid and the body separately, so any link between
                // the two is handled inside SaveContact.
                ContactModel c = manageContacts.SaveContact(user, uid, contactModel, returnResponse);

                // As in the create action, success becomes true as soon as the save returns. Only
                // a null result sets it back.
                returnResponse.success = true;
                returnResponse.model = c;
                if (c == null)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Contact with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Contact with that ID.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerById Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex)
            {
                returnResponse.success = false;
                List<string> errors = new List<string>();
                // Save exceptions here are labelled "Failed to Update Data".
                errors.Add("Failed to Update Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null) errors.Add(ex.InnerException.Message);
                returnResponse.error.Add("apiError", errors);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "ContactControllerById Get Request Failure", ex = ex, username = user.user.webUserID });
                returnResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
            }
            // On success the body carries the ContactModel returned by the update.
            return returnResponse;
        }

        #endregion

        #region Patch

        /// <summary>
        /// PATCH to the base path sends a ContactCustomFieldModel to PatchContact without a uid.
        /// The parameter is named matterModel but holds contact custom-field data.
        /// </summary>
        [Route("~/api/contacts/v{version:regex(1|2)}")]
        [HttpPatch]
        public JSResponse<ContactModel> PatchInsert([FromBody]ContactCustomFieldModel matterModel)
        {
            var returnResponse = new JSResponse<ContactModel>();
            UserViewModel user = new UserViewModel();
            IManageContacts manageContacts = new ManageContacts();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerUpdate Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // This gate checks Update rights on AuthDomain.Matter, not Contact, and tags the
                // call with option "W_MATTER". Callers need matter update permission to use it.
                if (!manageDomain.InitializeDomain<ContactModel>(ref user, principal, Request, AuthDomain.Matter, AuthLevel.Update, new List<string> { App.CP.ClientId, App.M.ClientId, App.JALNOBEX.ClientId }, new StatModel { type = "U", optionId = "W_MATTER" }, returnResponse))
                {

                    returnResponse.success = false;
                    returnResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Call to ContactControllerUpdate Start", username = user.user.webUserID });
                // PatchContact's result is held as dynamic, so every later use of result is bound
                // at run time rather than compile time.
                dynamic result = manageContacts.PatchContact(user, matterModel, returnResponse);

                dynamic dr = new ContactDisplayViewModel(result);

                returnResponse.success = true;
                // Assigning a dynamic to the ContactModel model is converted at run time. A value
                // that cannot convert raises a binder exception, which the catch turns into a 500
                // "apiError".
                returnResponse.model = result;
                // A null result becomes a 500 under "nullError", following the same pattern as the
                // other write actions.
                if (result == null)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Contact with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Contact with that ID.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerUpdate Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex)
            {
                returnResponse.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Update Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null) errors.Add(ex.InnerException.Message);
                returnResponse.error.Add("apiError", errors);
                // The failure log entry for this action uses the text "MatterControllerUpdate", so
                // search for that string when tracing its errors.
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "MatterControllerUpdate Get Request Failure", ex = ex, username = user.user.webUserID });
                returnResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
            }
            // On success the model is whatever PatchContact returned, converted to ContactModel.
            return returnResponse;
        }

        /// <summary>
        /// PATCH .../{uid} applies a ContactCustomFieldModel to one existing contact through the
        /// PatchContact overload that takes the uid.
        /// </summary>
        [Route("~/api/contacts/v{version:regex(1|2)}/{uid}")]
        [HttpPatch]
        public JSResponse<ContactModel> PatchUpdate(string uid, [FromBody]ContactCustomFieldModel contactModel)
        {
            var returnResponse = new JSResponse<ContactModel>();
            UserViewModel user = new UserViewModel();
            IManageContacts manageContacts = new ManageContacts();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerUpdate Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Like PatchInsert, this checks Update rights on AuthDomain.Matter, but it tags
                // the stat with option "W_CONTACT".
                if (!manageDomain.InitializeDomain<ContactModel>(ref user, principal, Request, AuthDomain.Matter, AuthLevel.Update, new List<string> { App.CP.ClientId, App.M.ClientId, App.JALNOBEX.ClientId }, new StatModel { type = "U", optionId = "W_CONTACT" }, returnResponse))
                {

                    returnResponse.success = false;
                    returnResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Call to ContactControllerUpdate Start", username = user.user.webUserID });
                // The result is dynamic here too, so the model assignment below is bound at run
                // time.
                dynamic result = manageContacts.PatchContact(user, uid, contactModel, returnResponse);

                dynamic dr = new ContactDisplayViewModel(result);

                returnResponse.success = true;
                returnResponse.model = result;
                // A null result gives a 500 under "nullError", with message text that refers to a
                // Matter.
                if (result == null)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a Matter with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null. There may not be a Matter with that ID.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerUpdate Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex)
            {
                // Patch exceptions are reported as "Failed to Update Data" along with the
                // exception and inner messages.
                returnResponse.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Update Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null) errors.Add(ex.InnerException.Message);
                returnResponse.error.Add("apiError", errors);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "ContactControllerUpdate Get Request Failure", ex = ex, username = user.user.webUserID });
                returnResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
            }
            // On success the body holds the patched contact.
            return returnResponse;
        }

        #endregion

        #region Delete

        /// <summary>
        /// DELETE .../{uid} removes one contact. The model is the bool from DeleteContact, and the
        /// client only sees true, because false leads to an error.
        /// </summary>
        [Route("~/api/contacts/v{version:regex(1|2)}/{uid}")]
        [HttpDelete]
        public JSResponse<bool> Delete(string uid)
        {
            var returnResponse = new JSResponse<bool>();
            UserViewModel user = new UserViewModel();
            IManageContacts manageContacts = new ManageContacts();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerDelete Get Request Start" });
            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                // Deletion is the narrowest gate in this controller: Delete rights on the Contact
                // domain, only the CP client id, and stat type "E".
                if (!manageDomain.InitializeDomain<bool>(ref user, principal, Request, AuthDomain.Contact, AuthLevel.Delete, new List<string> { App.CP.ClientId }, new StatModel { type = "E", optionId = "W_CONTACT" }, returnResponse))
                {

                    returnResponse.success = false;
                    returnResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Call to ContactDelete Start", username = user.user.webUserID });
                // DeleteContact reports the outcome as a bool, not through a null, so this action
                // checks for false instead of null.
                bool c = manageContacts.DeleteContact(user, uid);

                returnResponse.success = true;
                returnResponse.model = c;
                // A false result goes out as a 500 under "nullError". The catch then adds
                // "apiError" to the same dictionary.
                if (!c)
                {
                    returnResponse.success = false;
                    returnResponse.error.Add("nullError", new List<string> { "Execution Returned False. There may not be a Contact with that ID." });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "Execution Returned False. There may not be a Contact with that ID.", username = user.user.webUserID });
                    returnResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
                }
                // The success log reuses the "ContactControllerById" text, while the start and
                // failure entries use delete-specific wording.
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = user.logLevel, message = "ContactControllerById Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex)
            {
                returnResponse.success = false;
                List<string> errors = new List<string>();
                // Delete failures are labelled "Failed to Delete Data" in the "apiError" list.
                errors.Add("Failed to Delete Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null) errors.Add(ex.InnerException.Message);
                returnResponse.error.Add("apiError", errors);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = user.logLevel, message = "ContactDelete Get Request Failure", ex = ex, username = user.user.webUserID });
                returnResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", returnResponse } }));
            }
            // Returns true on success, since every false or exception path throws a 500 instead.
            return returnResponse;
        }
        #endregion
    }
}
