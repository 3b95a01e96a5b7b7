using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Web.Http;

using LorraTia.Common;
using LorraTia.Common.Models;
using static LorraTia.Common.Models.App;
using LorraTia.Domain.Document.Model;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Document.Service;

using System.Net.Http;


namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Every route here needs an authenticated caller. The version segment accepts only 1 or 2, so
    /// /v3 does not match any action.
    /// </summary>
    [Authorize]
    //to access the method use /api/documents/sql/v1
    [RoutePrefix("api/documents/sql/v{version:regex(1|2)}")]
    public class DocumentClientPortalController : ApiController
    {

        /// <summary>
        /// One instance per controller. Web API creates a controller per request, so these fields
        /// are not shared between requests.
        /// </summary>
        public IManageDocumentClientPortalViewModel manageDocumentClientPortalViewModel = new ManageDocumentClientPortalViewModel();
        public ManageDomain manageDomain = new ManageDomain();

        /// <summary>
        /// A shared logger instance; every action logs at DEBUG for start, init failure, empty
        /// result and success, and at ERROR only in the catch.
        /// </summary>
        private Logger log = Logger.Instance;


        // This is a general Api Call no Using Selected One
        // GET api/documents
        [Route("~/api/documents/sql/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> Post([FromBody] Paging paging)
        {
            // The POST route exists so clients can send the Paging body with POST. It runs exactly
            // the same logic as the GET action.
            return Get(paging);
        }

        /// <summary>
        /// Empty route, so this answers the prefix itself, api/documents/sql/v1 or v2. Paging comes
        /// from the request body and may be null.
        /// </summary>
        [Route("")]
        public JSResponse<List<Dictionary<string, string>>> Get([FromBody] Paging paging)
        {

            //JSResponse
            JSResponse<List<Dictionary<string, string>>> jsr = new JSResponse<List<Dictionary<string, string>>>();

            //let the return output handle the show of paging if exists
            jsr.paging = new Paging();

            //View Model
            UserViewModel model = new UserViewModel();

            // Written before InitializeDomain runs, so this uses the logLevel of a freshly
            // constructed UserViewModel and has no username yet.
            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = model.logLevel,
                message = "DocumentClientPortalController Get Request Start"
            });
            // Any HttpResponseException thrown inside this try, including the ones for
            // initialization failure and empty results, is caught by the catch below. The catch
            // then adds an "apiError" entry and throws a new 500 response. So the client sees both
            // the specific error entry and "apiError".
            try
            {
                //Initialize the Domain using the ClaimsPrincipal and IMyAuthorizationFilter Type (WebApi, MVC, etc)
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                //Pass in the Permissions for a BackOffice Desk
                if (!manageDomain.InitializeDomain(
                    uvm: ref model,
                    claimsPrincipal: principal,
                    httpRequestMessage: Request,
                    authDomain: AuthDomain.Document,
                    authLevel: AuthLevel.View,
                    authApp: new List<string> { App.CP.ClientId },
                    statmodel: new StatModel { @type = "Q", optionId = "W_DOCUMENT" },
                    jsr: jsr))
                {
                    // InitializeDomain returning false means the principal lacks View rights on
                    // the Document domain for the given client ids, or the domain could not be set
                    // up. No query is run in that case.
                    jsr.success = false;
                    jsr.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    // model is the out value from InitializeDomain at this point, so model.user
                    // must be set even when initialization fails, or this line throws inside the
                    // try.
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = model.logLevel,
                        message = "Controller failed to Initialize.",
                        username = model.user.webUserID
                    });


                    // Paging is cleared on every failure path, so a client never receives paging
                    // values with an error response.
                    jsr.paging = null;//as this should be returned empty to prevent search??
                    // Failures are sent as HTTP 500 with the whole jsr under "message", not as the
                    // method's return value. Clients must read the error body to get the error
                    // entries.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsr } }));
                }

                // From here on, model holds the initialized user and settings that the view model
                // uses to build the query.
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = model.logLevel,
                    message = "Call to DocumentClientPortalController Start",
                    username = model.user.webUserID
                });


                //call and return result
                IEnumerable<Dictionary<string, string>> result =
                manageDocumentClientPortalViewModel.GetDocumentClientPortalViewModel(model, paging).AsEnumerable();

                //Update the Response if there is a paging if there is no paging then this will be false but still initialized
                if (paging != null)
                    jsr.paging = paging;

                //assign the success
                jsr.success = true;
                // The model is assigned before the empty check, but on the empty path the thrown
                // response still carries this empty list.
                jsr.model = (List<Dictionary<string, string>>)result;

                // An empty result is reported as a failure (500 with an "Info" entry) rather than
                // an empty successful list. Clients cannot tell "no rows" from an error by status
                // code alone.
                if (result.Count() == 0)
                {
                    // success was set to true just above, so it is reset here before the error
                    // response is built.
                    jsr.success = false;
                    jsr.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = model.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = model.user.webUserID
                    });


                    jsr.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsr } }));
                }

                if (result == null)
                {
                    jsr.success = false;
                    jsr.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = model.logLevel,
                        message = "Execution Returned A Null",
                        username = model.user.webUserID
                    });


                    jsr.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsr } }));
                }

                // Reached only when the result is non-empty. The response is then returned
                // normally with success true.
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = model.logLevel,
                    message = "DocumentClientPortalController Get Request Success",
                    username = model.user.webUserID
                });
            }
            catch (Exception ex)
            {
                // The jsr errors collected before the failure stay in place, and this entry is
                // added beside them. "apiError" is added only here, once per request.
                jsr.success = false;
                List<string> error = new List<string>();
                error.Add("Failed to Retrieve Data");
                // The exception is only logged; its messages are not sent to the client.
                jsr.error.Add("apiError", error);
                // model may still be the fresh UserViewModel if the failure came before
                // InitializeDomain assigned it. The username then comes from that default
                // instance.
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = model.logLevel,
                    message = "DocumentClientPortalController Get Request Failure",
                    ex = ex,
                    username = model.user.webUserID
                });

                jsr.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsr } }));
            }

            // Only the success path reaches this return. Every other outcome leaves through an
            // HttpResponseException.
            return jsr;

        }



        /// <summary>
        /// GenSQL call with Paging Parameters
        /// GET api/documents
        /// </summary>
        /// <param name="paging"></param>
        /// <returns></returns>
        [Route("~/api/documents/gensql/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostDocumentViaGenSQLwPaging([FromBody] Paging paging)
        {
            // POST alias for the generated-query action; the behaviour and errors are identical to
            // the GET route.
            return GetDocumentViaGenSQL(paging);
        }

        /// <summary>
        /// Gets a Document by Using Begin, End, Filter, Search, SearchBy, as well as Sorting Them by Fields
        /// In the Paging you can call all functions using one call
        /// GenSQL call
        /// GET api/documents
        /// </summary>
        /// <param name="paging"></param>
        /// <returns></returns>
        [Route("~/api/documents/gensql/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<string, string>>> GetDocumentViaGenSQL([FromBody] Paging paging)
        {

            //JSResponse
            JSResponse<List<Dictionary<string, string>>> jsr = new JSResponse<List<Dictionary<string, string>>>();

            //let the return output handle the show of paging if exists
            jsr.paging = new Paging();

            //View Model
            UserViewModel model = new UserViewModel();

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = model.logLevel,
                message = "DocumentClientPortalController Get Request Start"
            });
            // Same flow as Get, but the query goes through
            // GetDocumentClientPortalViewModelwPaging. Empty results and failures are reported the
            // same way.
            try
            {
                //Initialize the Domain using the ClaimsPrincipal and IMyAuthorizationFilter Type (WebApi, MVC, etc)
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                //Pass in the Permissions for a BackOffice Desk
                if (!manageDomain.InitializeDomain(
                    uvm: ref model,
                    claimsPrincipal: principal,
                    httpRequestMessage: Request,
                    authDomain: AuthDomain.Document,
                    authLevel: AuthLevel.View,
                    authApp: new List<string> { null },
                    statmodel: new StatModel { @type = "Q", optionId = "W_DOCUMENT" },
                    jsr: jsr))
                {
                    // Unlike the other two actions, InitializeDomain here receives a client id
                    // list holding a single null instead of App.CP.ClientId.
                    jsr.success = false;
                    jsr.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = model.logLevel,
                        message = "Controller failed to Initialize.",
                        username = model.user.webUserID
                    });


                    jsr.paging = null;//as this should be returned empty to prevent search??
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsr } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = model.logLevel,
                    message = "Call to DocumentClientPortalController Start",
                    username = model.user.webUserID
                });


                //call and return result
                IEnumerable<Dictionary<string, string>> result =
                manageDocumentClientPortalViewModel.GetDocumentClientPortalViewModelwPaging(model, paging).AsEnumerable();

                //Update the Response if there is a paging if there is no paging then this will be false but still initialized
                if (paging != null)
                    jsr.paging = paging;

                //assign the success
                jsr.success = true;
                // Paging set on jsr above is the same object the view model received, so any
                // values it wrote back into paging are returned to the client.
                jsr.model = (List<Dictionary<string, string>>)result;

                // An empty result is a 500 with an "Info" entry here too, and the catch adds
                // "apiError" on top.
                if (result.Count() == 0)
                {
                    jsr.success = false;
                    jsr.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = model.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = model.user.webUserID
                    });


                    jsr.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsr } }));
                }

                if (result == null)
                {
                    jsr.success = false;
                    jsr.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = model.logLevel,
                        message = "Execution Returned A Null",
                        username = model.user.webUserID
                    });


                    jsr.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsr } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = model.logLevel,
                    message = "DocumentClientPortalController Get Request Success",
                    username = model.user.webUserID
                });
            }
            catch (Exception ex)
            {
                // Same error shape as Get: "Failed to Retrieve Data" only.
                jsr.success = false;
                List<string> error = new List<string>();
                error.Add("Failed to Retrieve Data");
                jsr.error.Add("apiError", error);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = model.logLevel,
                    message = "DocumentClientPortalController Get Request Failure",
                    ex = ex,
                    username = model.user.webUserID
                });

                jsr.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsr } }));
            }

            return jsr;

        }




        /// <summary>
        /// GenSQL call with Paging Parameters
        /// GET api/documents
        /// </summary>
        /// <param name="paging"></param>
        /// <returns></returns>
        [Route("~/api/documents/filteredsql/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostDocumentViaGenSQLwFilter([FromBody] Paging paging)
        {
            // POST alias for the multi-table filtered action; the behaviour and errors are
            // identical to the GET route.
            return GetDocumentViaGenSQLwFilter(paging);
        }

        /// <summary>
        /// Gets a Document by Using Begin, End, Filter, Search, SearchBy, as well as Sorting Them by Fields
        /// In the Paging you can call all functions using one call
        /// GenSQL call
        /// GET api/documents
        /// </summary>
        /// <param name="paging"></param>
        /// <returns></returns>
        [Route("~/api/documents/filteredsql/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<string, string>>> GetDocumentViaGenSQLwFilter([FromBody] Paging paging)
        {

            //JSResponse
            JSResponse<List<Dictionary<string, string>>> jsr = new JSResponse<List<Dictionary<string, string>>>();

            //let the return output handle the show of paging if exists
            jsr.paging = new Paging();

            //View Model
            UserViewModel model = new UserViewModel();

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = model.logLevel,
                message = "DocumentClientPortalController Get Request Start"
            });
            // Same flow as Get, with App.CP.ClientId, but the query goes through
            // GetDocumentClientPortalViewModelwMultiTablePaging.
            try
            {
                //Initialize the Domain using the ClaimsPrincipal and IMyAuthorizationFilter Type (WebApi, MVC, etc)
                ClaimsPrincipal principal = User as ClaimsPrincipal;
                //Pass in the Permissions for a BackOffice Desk
                if (!manageDomain.InitializeDomain(
                    uvm: ref model,
                    claimsPrincipal: principal,
                    httpRequestMessage: Request,
                    authDomain: AuthDomain.Document,
                    authLevel: AuthLevel.View,
                    authApp: new List<string> { App.CP.ClientId },
                    statmodel: new StatModel { @type = "Q", optionId = "W_DOCUMENT" },
                    jsr: jsr))
                {
                    jsr.success = false;
                    jsr.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = model.logLevel,
                        message = "Controller failed to Initialize.",
                        username = model.user.webUserID
                    });


                    jsr.paging = null;//as this should be returned empty to prevent search??
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsr } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = model.logLevel,
                    message = "Call to DocumentClientPortalController Start",
                    username = model.user.webUserID
                });


                //call and return result
                IEnumerable<Dictionary<string, string>> result =
                manageDocumentClientPortalViewModel.GetDocumentClientPortalViewModelwMultiTablePaging(model, paging).AsEnumerable();

                //Update the Response if there is a paging if there is no paging then this will be false but still initialized
                if (paging != null)
                    jsr.paging = paging;

                //assign the success
                jsr.success = true;
                // Paging set on jsr above is the same object the view model received, so any
                // values it wrote back into paging are returned to the client.
                jsr.model = (List<Dictionary<string, string>>)result;

                // An empty multi-table result is reported as a 500 failure, like the other two
                // actions.
                if (result.Count() == 0)
                {
                    jsr.success = false;
                    jsr.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = model.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = model.user.webUserID
                    });


                    jsr.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsr } }));
                }

                if (result == null)
                {
                    jsr.success = false;
                    jsr.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = model.logLevel,
                        message = "Execution Returned A Null",
                        username = model.user.webUserID
                    });


                    jsr.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsr } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = model.logLevel,
                    message = "DocumentClientPortalController Get Request Success",
                    username = model.user.webUserID
                });
            }
            catch (Exception ex)
            {
                // Same error shape as the other actions, so clients can handle all three routes
                // with one parser.
                jsr.success = false;
                List<string> error = new List<string>();
                error.Add("Failed to Retrieve Data");
                jsr.error.Add("apiError", error);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = model.logLevel,
                    message = "DocumentClientPortalController Get Request Failure",
                    ex = ex,
                    username = model.user.webUserID
                });

                jsr.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsr } }));
            }

            return jsr;

        }


    }
}
