/*
 * Serves a paged, filtered event query over Web API in two versions. The version 3 routes call one
 * event view-model service and the version 1 and 2 routes call another; apart from that the logic
 * is the same. Each POST action passes its body straight to the matching Get action. That action
 * builds a response envelope, initializes the domain from the caller's claims principal, runs the
 * service with the Paging body, and returns the rows as string dictionaries. On each failure path
 * it clears the envelope's paging, logs, and throws an HttpResponseException with status 500 that
 * carries the envelope.
 */
using System;
using LorraTia.Common;
using LorraTia.Common.Models;
using System.Web.Http;
using System.Net.Http;
using System.Linq;
using System.Collections.Generic;
using LorraTia.Domain.Event.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// api/events/filteredsql/v{$version}?/paging
    /// </summary>
    [System.Web.Http.Authorize]
    [RoutePrefix("api/events/filteredsql/v1")]
    public class EventClientPortalController : ApiController
    {
        /// <summary>
        /// Service used only by GetEventViaGenSQLwFilterV3; it is created along with each
        /// controller instance.
        /// </summary>
        private IManageEventClientPortalViewModelV3 manageEventClientPortalViewModelV3 = new ManageEventClientPortalViewModelV3();
        /// <summary>
        /// Service used only by GetEventViaGenSQLwFilter, the version 1 and 2 implementation.
        /// </summary>
        public IManageEventClientPortalViewModel manageEventClientPortalViewModel = new ManageEventClientPortalViewModel();
        /// <summary>
        /// Runs the authorization and user setup that both Get actions need before any query is
        /// made.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Shared logger instance; each call below passes the message level together with the
        /// current user's level as logLevelOfLogger.
        /// </summary>
        private Logger log = Logger.Instance;


        /// <summary>
        ///This get request is used to return a single generated SQL query. using both paging object and filtered Sql object.
        /// </summary>
        /// <param name="paging">{ 
        /// "sortBy":{ "Value":0,"Name":"FIRST_NAME","Text":"Last Name" }, 
        /// "descending":false, "page":1, "rowsPerPage":10,"rowsNumber":40, 
        /// "filter":{ "searchFilter":{ "StartDate":"2014-02-14","EndDate":"2014-02-16","ZipCode":"20706",
        /// "SearchCriteriaList":[{"Name":"LOCATION_NAME","Value":"Location A"},
        /// {"Name":"COUNTY_NAME","Value":"Prince George's County"},{"Name":"REGION","Value":"NE3ER"},
        /// {"Name":"WAIT_TIME","Value":"WAIT_TIME_N"},{"Name":"WAIT_TIME","Value":"WAIT_TIME_F"}]},
        /// "addtionalSearchFilter":{"AdditionalFilters":[{"SearchCriteriaList":
        /// [{"Name":"LOCATION_NAME","Value":"Location B"}]},{"SearchCriteriaList":
        /// [{"Name":"COUNTY_NAME","Value":"Bronx County"},{"Name":"REGION","Value":"NYC"}]}]}}}</param>
        [Route("~/api/events/filteredsql/v{version:regex(3)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostEventViaGenSQLwFilterV3([FromBody]Paging paging)
        {
            // The leading "~" in the route overrides the class RoutePrefix, so this answers POST
            // on the v3 paging path and shares one implementation and one error path with the Get
            // action.
            return this.GetEventViaGenSQLwFilterV3(paging);
        }


        /// <summary>
        ///This get request is used to return a single generated SQL query. using both paging object and filtered Sql object.
        /// </summary>
        /// <param name="paging">{ 
        /// "sortBy":{ "Value":0,"Name":"FIRST_NAME","Text":"Last Name" }, 
        /// "descending":false, "page":1, "rowsPerPage":10,"rowsNumber":40, 
        /// "filter":{ "searchFilter":{ "StartDate":"2014-02-14","EndDate":"2014-02-16","ZipCode":"20706",
        /// "SearchCriteriaList":[{"Name":"LOCATION_NAME","Value":"Location A"},
        /// {"Name":"COUNTY_NAME","Value":"Prince George's County"},{"Name":"REGION","Value":"NE3ER"},
        /// {"Name":"WAIT_TIME","Value":"WAIT_TIME_N"},{"Name":"WAIT_TIME","Value":"WAIT_TIME_F"}]},
        /// "addtionalSearchFilter":{"AdditionalFilters":[{"SearchCriteriaList":
        /// [{"Name":"LOCATION_NAME","Value":"Location B"}]},{"SearchCriteriaList":
        /// [{"Name":"COUNTY_NAME","Value":"Bronx County"},{"Name":"REGION","Value":"NYC"}]}]}}}</param>
        [Route("~/api/events/filteredsql/v{version:regex(3)}")]
        public JSResponse<List<Dictionary<string, string>>> GetEventViaGenSQLwFilterV3([FromBody]Paging paging)
        {

            // Envelope returned on success and embedded in the HttpError on failure. Because the
            // method name starts with "Get", Web API convention maps it to GET, with Paging still
            // read from the body.
            JSResponse<List<Dictionary<string, string>>> response = new JSResponse<List<Dictionary<string, string>>>();
            response.paging = new Paging();

            // A fresh user supplies the log level for the start message below; InitializeDomain
            // receives it by ref and may replace or fill it before the later log calls.
            UserViewModel user = new UserViewModel();

            this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "EventClientPortalController Get Request Start" });

            try
            {

                // The "as" cast yields null when the principal is not a ClaimsPrincipal, and that
                // value is passed on unchanged.
                var principal = User as System.Security.Claims.ClaimsPrincipal;
                // Passes the event domain at view level, two permitted client ids from App, a
                // StatModel with type "Q" and option "W_EVENT", and the response itself so
                // initialization can write into it; a false result stops the request here.
                if (this.manageDomain.InitializeDomain<List<Dictionary<string, string>>>(ref user, principal,
                    this.Request, Domain.Setting.Service.AuthDomain.Event, Domain.Setting.Service.AuthLevel.View,
                    new List<string>() { App.CP.ClientId, Common.Models.App.M.ClientId },
                    new Domain.Stat.Model.StatModel() { type = "Q", optionId = "W_EVENT" }, response) == false)
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    // The catch block below also receives this exception, adds an "apiError"
                    // entry, and throws a second 500 response carrying both error entries.
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to ContactClientPortalController Start", username = user.user.webUserID });

                // The service also receives the response, so it can set fields on it before this
                // method does; AsEnumerable hands back the same object, not a copy.
                var dictionaryReturned = this.manageEventClientPortalViewModelV3.GetEventClientPortalViewModelwMultiTablePagingV3(user, paging, response).AsEnumerable();

                // With no bound body, the empty Paging created above stays on the response.
                if (paging != null)
                    response.paging = paging;
                response.success = true;
                // The cast works only when the service's result is a List at runtime; any other
                // type raises InvalidCastException, which the catch turns into a 500 with
                // "apiError".
                response.model = (List<Dictionary<string, string>>)dictionaryReturned;

                // An empty result counts as failure: a body asking for page 1 with 10 rows per
                // page that matches no rows gives success false, an "Info" entry, null paging and
                // status 500, not an empty list.
                if (dictionaryReturned.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });
                    this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (dictionaryReturned == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                // Reached only when rows came back, so the envelope now holds success true, the
                // rows and the request's paging.
                this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "ContactClientPortalController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex)
            {
                // Every exception from the try ends here, including the HttpResponseExceptions
                // thrown above, so the client always receives the response built in this block.
                response.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                // The inner message is added only when present, so the list holds two or three
                // strings: the fixed text, the outer message, then the inner one.
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);
                response.error.Add("apiError", errors);
                // Logged at ERROR with the exception attached, unlike the DEBUG messages on the
                // other paths.
                this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "ContactClientPortalController Get Request Failure", ex = ex, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // Reached only after initialization succeeded and rows came back; Web API serializes
            // the envelope with status 200.
            return response;
        }


        /// <summary>
        ///This get request is used to return a single generated SQL query. using both paging object and filtered Sql object.
        /// </summary>
        /// <param name="paging">{ 
        /// "sortBy":{ "Value":0,"Name":"FIRST_NAME","Text":"Last Name" }, 
        /// "descending":false, "page":1, "rowsPerPage":10,"rowsNumber":40, 
        /// "filter":{ "searchFilter":{ "StartDate":"2014-02-14","EndDate":"2014-02-16","ZipCode":"20706",
        /// "SearchCriteriaList":[{"Name":"LOCATION_NAME","Value":"Location A"},
        /// {"Name":"COUNTY_NAME","Value":"Prince George's County"},{"Name":"REGION","Value":"NE3ER"},
        /// {"Name":"WAIT_TIME","Value":"WAIT_TIME_N"},{"Name":"WAIT_TIME","Value":"WAIT_TIME_F"}]},
        /// "addtionalSearchFilter":{"AdditionalFilters":[{"SearchCriteriaList":
        /// [{"Name":"LOCATION_NAME","Value":"Location B"}]},{"SearchCriteriaList":
        /// [{"Name":"COUNTY_NAME","Value":"Bronx County"},{"Name":"REGION","Value":"NYC"}]}]}}}</param>
        [Route("~/api/events/filteredsql/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostEventViaGenSQLwFilter([FromBody]Paging paging)
        {
            // Same forwarding as the version 3 POST, but the route constraint accepts version
            // segment 1 or 2, so both older versions share this one implementation.
            return this.GetEventViaGenSQLwFilter(paging);
        }


        /// <summary>
        ///This get request is used to return a single generated SQL query. using both paging object and filtered Sql object.
        /// </summary>
        /// <param name="paging">{ 
        /// "sortBy":{ "Value":0,"Name":"FIRST_NAME","Text":"Last Name" }, 
        /// "descending":false, "page":1, "rowsPerPage":10,"rowsNumber":40, 
        /// "filter":{ "searchFilter":{ "StartDate":"2014-02-14","EndDate":"2014-02-16","ZipCode":"20706",
        /// "SearchCriteriaList":[{"Name":"LOCATION_NAME","Value":"Location A"},
        /// {"Name":"COUNTY_NAME","Value":"Prince George's County"},{"Name":"REGION","Value":"NE3ER"},
        /// {"Name":"WAIT_TIME","Value":"WAIT_TIME_N"},{"Name":"WAIT_TIME","Value":"WAIT_TIME_F"}]},
        /// "addtionalSearchFilter":{"AdditionalFilters":[{"SearchCriteriaList":
        /// [{"Name":"LOCATION_NAME","Value":"Location B"}]},{"SearchCriteriaList":
        /// [{"Name":"COUNTY_NAME","Value":"Bronx County"},{"Name":"REGION","Value":"NYC"}]}]}}}</param>
        [Route("~/api/events/filteredsql/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<string, string>>> GetEventViaGenSQLwFilter([FromBody]Paging paging)
        {

            // Mirrors GetEventViaGenSQLwFilterV3 step for step; only the service called for the
            // rows differs, so a change to the error handling must be made in both methods.
            JSResponse<List<Dictionary<string, string>>> response = new JSResponse<List<Dictionary<string, string>>>();
            response.paging = new Paging();

            // As in version 3, the new user's default log level is used until InitializeDomain may
            // replace it through the ref parameter.
            UserViewModel user = new UserViewModel();

            this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "EventClientPortalController Get Request Start" });

            try
            {

                var principal = User as System.Security.Claims.ClaimsPrincipal;
                // Same domain, level, client ids and StatModel as version 3, so both versions
                // share the same authorization and statistics settings.
                if (this.manageDomain.InitializeDomain<List<Dictionary<string, string>>>(ref user, principal,
                    this.Request, Domain.Setting.Service.AuthDomain.Event, Domain.Setting.Service.AuthLevel.View,
                    new List<string>() { App.CP.ClientId, Common.Models.App.M.ClientId },
                    new Domain.Stat.Model.StatModel() { type = "Q", optionId = "W_EVENT" }, response) == false)
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
                    this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    // Caught by the catch below, which appends "apiError" and throws again with
                    // status 500.
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Call to ContactClientPortalController Start", username = user.user.webUserID });

                // The older service receives the same user, paging and response as the version 3
                // service, and its result goes through the same cast and empty check.
                var dictionaryReturned = this.manageEventClientPortalViewModel.GetEventClientPortalViewModelwMultiTablePaging(user, paging, response).AsEnumerable();

                if (paging != null)
                    response.paging = paging;
                response.success = true;
                // Needs a List at runtime, exactly as in version 3; any other type ends in the
                // catch.
                response.model = (List<Dictionary<string, string>>)dictionaryReturned;

                // Zero rows gives status 500 with an "Info" entry and null paging, matching
                // version 3.
                if (dictionaryReturned.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });
                    this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (dictionaryReturned == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
                    this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = user.logLevel, message = "ContactClientPortalController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception ex)
            {
                // Builds the same "apiError" list as version 3: a fixed text, the exception
                // message, and the inner message when there is one.
                response.success = false;
                List<string> errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);
                response.error.Add("apiError", errors);
                this.log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = user.logLevel, message = "ContactClientPortalController Get Request Failure", ex = ex, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // Only a fully successful request with at least one row returns normally.
            return response;
        }


    }
}
