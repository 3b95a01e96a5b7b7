/*
 * Provides heartbeat endpoints for checking that the API, a user login and a company database
 * respond. The quick check returns a plain string made from the executing assembly's version and
 * the last characters of the machine name. Each of the other three actions creates a
 * ManageHeartBeat, runs one check that also receives the JSResponse, and turns a false result into
 * a 500 HttpResponseException carrying the response. Other exceptions are logged at ERROR and
 * wrapped in the same kind of response with an apiError entry. The class has no Authorize
 * attribute.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.HeartBeat.Service;
using LorraTia.Domain.HeartBeat.Model;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.Stat.Service;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Reflection;
using System.Net;
using System.Net.Http;

namespace LorraTia.RestfulAPI.Controllers
{
    [RoutePrefix("api/heartbeat/v{version:regex(1|2)}")]
    public class HeartBeatController : ApiController
    {
        // Initialize the framework services
        public IManageStats manageStats = new ManageStats();
        public IManageUserOption manageUserOption = new ManageUserOption();

        /// <summary>
        /// Logger.Instance is a shared logger. Entries here set no logger level, unlike the contact
        /// controller, which passes the user's level.
        /// </summary>
        private Logger log = Logger.Instance;

        // GET api/heartbeat
        [Route("~/api/heartbeat/v{version:regex(1|2)}/quick")]
        [HttpGet]
        public string GetQuickHeartbeat()
        {
            string msg = "";
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            // The version is formatted by Version.ToString, so it shows the assembly's numeric
            // parts separated by dots.
            msg += $"AssemblyVersion: {version}; ";
            // Keeps at most the last seven characters of the machine name. For example,
            // WEBSRV-PROD01 (13 characters) gives Substring(6), which is -PROD01. For HOST1, 5 − 7
            // is negative, Math.Max clamps the start to 0, and the whole name is kept.
            msg += $"Server: {Environment.MachineName.Substring(Math.Max(0, Environment.MachineName.Length - 7))}; ";

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = msg, username = "System" });

            // The message goes back as a bare string, not wrapped in a JSResponse, so it needs
            // neither the database nor a request body.
            return $"RESTful API is responding !!  {msg}";
        }

        // GET api/heartbeat/v{version}
        [Route("~/api/heartbeat/v{version:regex(1|2)}")]
        [HttpPost]
        public JSResponse<HeartBeatModel> GetHeartBeat([FromBody]List<WebUserCompany> webUserCompanyList)
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "HeartBeatController Get Request Start" });
            // This fixed name stands in for the log's username because the route carries no user
            // identity.
            string requestorName = "Heartbeat Caller";
            var jsResponse = new JSResponse<HeartBeatModel>();
            try
            {
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "Call to get one HeartBeat Start", username = requestorName });

                ManageHeartBeat manageHeartBeat = new ManageHeartBeat();
                // CheckHeartBeat gets a fixed source label, the response and the posted company
                // list exactly as received.
                var result = manageHeartBeat.CheckHeartBeat("Restful API", jsResponse, webUserCompanyList);
                // if Check Failed Hearbeat
                if (!result)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("apiError", new List<string> { "Irregular Heart Beat." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "Irregular Heart Beat.", username = requestorName });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "HeartBeatController Get Request Success", username = requestorName });
            }
            catch (HttpResponseException)
            {
                // Rethrowing the 500 built above unchanged keeps the general handler below from
                // catching it and rewrapping it with an apiError entry.
                throw;
            }
            catch (Exception ex)
            {
                jsResponse.success = false;
                var msgs = new List<string>();
                msgs.Add("Failed to Retrieve Data");
                msgs.Add(ex.Message);
                if (ex.InnerException != null) msgs.Add(ex.InnerException.Message);
                jsResponse.error.Add("apiError", msgs);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, message = "HeartBeatController Get Request Failure", ex = ex, username = requestorName });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
            }
            return jsResponse;
        }

        // POST api/heartbeat/v{version}/{username}
        [Route("~/api/heartbeat/v{version:regex(1|2)}/username/{username}")]
        [HttpPost]
        public JSResponse<HeartBeatModel> PostHeartBeat_User(string username, [FromBody]WebUserCompany webUserCompany)
        {
            // This start message, like the ones below, reuses the GET wording from the other
            // actions even though the route is POST.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "HeartBeatController Get Request Start" });

            var jsResponse = new JSResponse<HeartBeatModel>();
            try
            {
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "Call to get one HeartBeat Start", username = username });

                ManageHeartBeat manageHeartBeat = new ManageHeartBeat();
                // CheckUserLogin uses the username from the route together with the posted
                // company. The same route value is the username in every log entry for this
                // action.
                var result = manageHeartBeat.CheckUserLogin("Restful API", username, webUserCompany, jsResponse);
                // if Check Failed Hearbeat
                if (!result)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("apiError", new List<string> { "Irregular Heart Beat." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "Irregular Heart Beat.", username = username });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "HeartBeatController Get Request Success", username = username });
            }
            catch (HttpResponseException)
            {
                // As in GetHeartBeat, the irregular-heartbeat 500 passes through unchanged instead
                // of gaining an apiError entry.
                throw;
            }
            catch (Exception ex)
            {
                jsResponse.success = false;
                var msgs = new List<string>();
                msgs.Add("Failed to Retrieve Data");
                msgs.Add(ex.Message);
                if (ex.InnerException != null) msgs.Add(ex.InnerException.Message);
                jsResponse.error.Add("apiError", msgs);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, message = "HeartBeatController Get Request Failure", ex = ex, username = username });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
            }
            return jsResponse;
        }


        // POST api/heartbeat/{version}/hostname
        [Route("~/api/heartbeat/v{version:regex(1|2)}/hostname/{hostname}")]
        [HttpPost]
        public JSResponse<HeartBeatModel> GetHeartBeat_Company([FromBody] WebUserCompany webUserCompany)
        {
            // The {hostname} route segment is not bound to any parameter. The host name used
            // throughout comes from the posted webUserCompany.
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "HeartBeatController Get Request Start" });

            var jsResponse = new JSResponse<HeartBeatModel>();
            try
            {
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "Call to get one HeartBeat Start", username = webUserCompany.companyHostName });

                ManageHeartBeat manageHeartBeat = new ManageHeartBeat();
                // The posted company host name is passed both as the target of the check and
                // inside the company object itself.
                var result = manageHeartBeat.CheckCompanyDBExists(webUserCompany.companyHostName, jsResponse, webUserCompany);
                // if Check Failed Hearbeat
                if (!result)
                {
                    jsResponse.success = false;
                    // Unlike the other checks, a failure here is reported under the heartbeatError
                    // key.
                    jsResponse.error.Add("heartbeatError", new List<string> { "Irregular Heart Beat." });
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "Irregular Heart Beat.", username = webUserCompany.companyHostName });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, message = "HeartBeatController Get Request Success", username = webUserCompany.companyHostName });
            }
            catch (Exception ex)
            {
                // This action has no separate handler for HttpResponseException, so the
                // irregular-heartbeat response above is caught here and replaced by a new 500 that
                // also carries apiError. A null body makes the first log call in the try block
                // throw; the null-conditional on companyHostName lets this log call still run.
                jsResponse.success = false;
                var msgs = new List<string>();
                msgs.Add("Failed to Retrieve Data");
                msgs.Add(ex.Message);
                if (ex.InnerException != null) msgs.Add(ex.InnerException.Message);
                jsResponse.error.Add("apiError", msgs);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, message = "HeartBeatController Get Request Failure", ex = ex, username = webUserCompany?.companyHostName });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
            }
            // Reached only when the database check returned true. The response then carries
            // whatever CheckCompanyDBExists wrote into it.
            return jsResponse;
        }
    }
}
