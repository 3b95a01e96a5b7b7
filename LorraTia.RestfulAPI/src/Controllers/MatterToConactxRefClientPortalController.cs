/*
 * Serves matter-to-contact cross-reference rows for API versions 1 and 2, each row a
 * string-to-string dictionary. A POST to the paging route forwards to
 * GetMatterToConactxRefViaGenSQLwFilter, which does all the work: it checks the caller with
 * ManageDomain.InitializeDomain, asks the manager for rows using the posted Paging, and returns
 * them in a JSResponse. The response object is also handed to the manager, so both can write to
 * it. Any failure, including no rows, becomes HTTP 500 carrying the JSResponse with paging
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using LorraTia.Common;

using LorraTia.Common.Models;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.MatterToContactxRef.Service;
using LorraTia.Domain.Stat.Model;
using System.Security.Claims;
using LorraTia.Domain.Matter.Service;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    ///     API controller for the <see cref="MatterToContactxRefClientPortalViewModel" /> object.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/matterToContactxRefs/filteredsql/v{version:regex(1|2)}")]
    public class MatterToConactxRefClientPortalController : ApiController
    {
        /// <summary>
        /// Both workers are created with each controller instance; the manager returns the
        /// dictionary rows and manageDomain does the access check.
        /// </summary>
        public IManageMatterToContactxRefClientPortalViewModel manageMatterToConactxRefClientPortalViewModel = new ManageMatterToContactxRefClientPortalViewModel();
        public ManageDomain manageDomain                                                                     = new ManageDomain();

        private Logger log = Logger.Instance;

        /// <summary>
        ///     Retrieves a list of matter.
        /// </summary>
        /// <returns>HTTP 200 and list of matter or HTTP 500</returns>
        [Route("~/api/matterToContactxRefs/filteredsql/v{version:regex(1|2)}/paging")]
        [HttpPost]
        public JSResponse<List<Dictionary<String, String>>> PostMatterToConactxRefViaGenSQLwFilter([FromBody]Paging paging)
        {

            // The paging route only forwards the posted body, so both routes behave the same.
            return GetMatterToConactxRefViaGenSQLwFilter(paging);
        }

        /// <summary>
        ///     Retrieves a list of matter.
        /// </summary>
        /// <returns>HTTP 200 and list of matter or HTTP 500</returns>
        [Route("~/api/matterToContactxRefs/filteredsql/v{version:regex(1|2)}")]
        public JSResponse<List<Dictionary<String, String>>> GetMatterToConactxRefViaGenSQLwFilter([FromBody]Paging paging)
        {

            // The model is a list of rows, each a dictionary from column name to string value; log
            // lines in this method read "MatterClientPortalController", which is what to search
            // for in the logs.
            var response = new JSResponse<List<Dictionary<String, String>>>();

            response.paging = new Paging();
            var user = new UserViewModel();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Start" });
            try
            {
                var claimsUser = this.User as System.Security.Claims.ClaimsPrincipal;

                // Uses the MatterToContactxRef domain at View level with a different three-item
                // client id list and stat option from the matter controllers; a false result ends
                // the request with a 500.
                if (!manageDomain.InitializeDomain(ref user, claimsUser, Request, AuthDomain.MatterToContactxRef,
                    AuthLevel.View, new List<string> { App.PS.ClientId, App.CSTS.ClientId
                        ,App.M.ClientId
                    }, new StatModel
                    {
                        type = "Q",
                        optionId = "W_MATTER"
                    }, response))
                {
                    response.success = false;
                    response.error.Add("initializationError", new List<String> { "Controller failed to Initialize." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Controller failed to Initialize.", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Call to MatterClientPortalController Start", username = user.user.webUserID });

                // Unlike the matter managers, this call also receives the response, so the manager
                // can add to it before the fields below are set.
                var matters = manageMatterToConactxRefClientPortalViewModel.GetMatterToContactxRefClientPortalViewModel(user, paging, response);

                if (paging != null)
                    response.paging = paging;

                response.success = true;
                // ToList copies the rows into a new list for the response model.
                response.model = matters.ToList();

                // No rows is reported as a 500 with an "Info" entry; because that exception is
                // caught below, the final body also carries "apiError".
                if (matters.Count() == 0)
                {
                    response.success = false;
                    response.error.Add("Info", new List<String> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Query Did Not Return Any Results", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                if (matters == null)
                {
                    response.success = false;
                    response.error.Add("nullError", new List<String> { "Execution Returned A Null" });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "Execution Returned A Null", username = user.user.webUserID });
                    response.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.INFO, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Success", username = user.user.webUserID });
            }
            catch (Exception e)
            {
                // Every exception thrown in the try, including the HttpResponseException from the
                // checks above, ends here and is rethrown as a 500 with paging set to null.
                response.success = false;
                var errors = new List<string>();
                errors.Add("Failed to Retrieve Data");
                errors.Add(e.Message);
                if (e.InnerException != null) errors.Add(e.InnerException.Message);
                response.error.Add("apiError", errors);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.EXCEPTION, logLevelOfLogger = user.logLevel, message = "MatterClientPortalController Get Request Failure", ex = e, username = user.user.webUserID });
                response.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", response } }));
            }

            // Only reached when at least one row came back.
            return response;
        }
    }
}
