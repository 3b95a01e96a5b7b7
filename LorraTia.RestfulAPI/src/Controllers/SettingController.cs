/*
 * Exposes application settings through Web API: the whole settings model, a single setting string
 * found by application, name and optional section, and an upsert by PUT. Each action builds a
 * JSResponse and a fresh UserViewModel and calls ManageDomain.InitializeDomain with the Setting
 * domain at View level. Only when that returns true does it call the settings view-model service.
 * Failures, a null or empty result included, become an HTTP 500 whose body carries the JSResponse
 * under "message". The exception text, and any inner exception text, is added to that body's error
 * list. GetSetting forwards to GetSettingBySection with an empty section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Security.Claims;
using LorraTia.Common;
using LorraTia.Common.Models;
using static LorraTia.Common.Models.App;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.Stat.Model;
using System.Web.Http.Cors;
using AMFunctions;
using System.Web.UI;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Routes match only when the version segment is 1 or 2, and every action requires an
    /// authenticated caller.
    /// </summary>
    [Authorize, RoutePrefix("api/setting/v{version:regex(1|2)}")]
    public class SettingController : ApiController
    {
        /// <summary>
        /// Used by Get and GetSettingBySection, while Put builds its own local instance.
        /// </summary>
        public IManageSettingViewModels manageSettingViewModels = new ManageSettingViewModels();
        public ManageDomain manageDomain = new ManageDomain();
        private Logger log = Logger.Instance;

        /// <summary>
        /// Fields are initialised inline, so the constructor has nothing to set.
        /// </summary>
        public SettingController()
        {

        }

        #region "Class Request"

        /// <summary>
        /// The empty template plus the class prefix gives api/setting/v1 or v2, and the Get name
        /// maps the action to GET.
        /// </summary>
        [Route("")]
        public JSResponse<SettingViewModel> Get()
        {
            JSResponse<SettingViewModel> jsResponse = new JSResponse<SettingViewModel>();
            // The first log line reads logLevel from this fresh model, before InitializeDomain can
            // replace it through ref.
            UserViewModel userView = new UserViewModel();

            //logger starts here
            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = userView.logLevel,
                message = "SettingController Get Request Start"
            });

            try
            {

                var claimsPrincipal = User as ClaimsPrincipal;
                // The client-id list here holds three entries, while Put passes one and
                // GetSettingBySection a single null entry.
                if (!manageDomain.InitializeDomain<SettingViewModel>(
                    ref userView,
                    claimsPrincipal,
                    Request,
                    AuthDomain.Setting,
                    AuthLevel.View,
                    new List<string> { CP.ClientId, M.ClientId, CSTS.ClientId },
                    new StatModel { type = "Q", optionId = "W_SETTING" },
                    jsResponse
                    ))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = userView.logLevel,
                        message = "Controller failed to Initialize.",
                        username = userView.user.webUserID
                    });
                    jsResponse.paging = null;
                    // The throw is inside the try, so the catch below adds an apiError entry
                    // carrying this exception's message. The client therefore sees both entries
                    // under a 500.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }
                
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = userView.logLevel,
                    message = "Call to Setting Start",
                    username = userView.user.webUserID
                });

                // Success and model are set before the null check, and the check resets success to
                // false when the service returns null.
                SettingViewModel settingViewModels = manageSettingViewModels.GetSettingViewModel(userView);

                jsResponse.success = true;
                jsResponse.model = settingViewModels;

                if (settingViewModels == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = userView.logLevel,
                        message = "Execution Returned A Null",
                        username = userView.user.webUserID
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = userView.logLevel,
                    message = "SettingController Get Request Success",
                    username = userView.user.webUserID
                });

                
            }
            catch (Exception ex)
            {
                jsResponse.success = false;
                List<string> errList = new List<string>();
                errList.Add("Failed to Retrieve Data");
                // The client receives the exception message and, when present, the inner one. A
                // wrapped error thus yields three entries: the fixed text, the outer message and
                // the inner message.
                errList.Add(ex.Message);
                if (ex.InnerException != null)
                    errList.Add(ex.InnerException.Message);

                jsResponse.error.Add("apiError", errList);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = userView.logLevel,
                    message = "SettingController Get Request Failure",
                    ex = ex,
                    username = userView.user.webUserID
                });
                // Paging is cleared on every failure, so error bodies never carry paging data.
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
            }

            return jsResponse;
        }

        /// <summary>
        /// For example, GET api/setting/v2/application/app/settingname/name/section/sec binds app,
        /// name and sec to the parameters by name. The absolute ~ path repeats the class prefix.
        /// </summary>
        [Route("~/api/setting/v{version:regex(1|2)}/application/{application}/settingname/{settingName}/section/{section}"), HttpGet]
        public JSResponse<string> GetSettingBySection(string application, string settingName, string section)
        {
            JSResponse<string> jsResponse = new JSResponse<string>();
            UserViewModel userView = new UserViewModel();
            //logger starts here
            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = userView.logLevel,
                message = "GetSettingBySection Get Request Start"
            });

            try
            {

                var claimsPrincipal = User as ClaimsPrincipal;
                // The response is typed for a plain string model, matching the single value the
                // service returns.
                if (!manageDomain.InitializeDomain<string>(
                    ref userView,
                    claimsPrincipal,
                    Request,
                    AuthDomain.Setting,
                    AuthLevel.View,
                    new List<string> { null },
                    new StatModel { type = "Q", optionId = "W_SETTING" },
                    jsResponse
                    ))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = userView.logLevel,
                        message = "Controller failed to Initialize.",
                        username = userView.user.webUserID
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = userView.logLevel,
                    message = "Call to Setting Start",
                    username = userView.user.webUserID
                });

                // The argument order differs from the route: the service takes the setting name
                // first, then application, then section.
                string settingViewModel = manageSettingViewModels.GetSetting(userView, settingName, application, section);

                jsResponse.success = true;
                jsResponse.model = settingViewModel;

                // Count() here is LINQ over the string's characters, so an empty string counts 0.
                // That case is reported as no results, with two Info messages and status 500.
                if (settingViewModel.Count() == 0)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("Info", new List<string> { "Query Did Not Return Any Results", "Try Different Parameters" });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = userView.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = userView.user.webUserID
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                if (settingViewModel == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = userView.logLevel,
                        message = "Execution Returned A Null",
                        username = userView.user.webUserID
                    });
                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
                }

                // Reached only for a non-empty string, so a returned response always has success
                // true.
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = userView.logLevel,
                    message = "SettingController Get Request Success",
                    username = userView.user.webUserID
                });

                
            }
            catch (Exception ex)
            {
                jsResponse.success = false;
                List<string> errList = new List<string>();
                errList.Add("Failed to Retrieve Data");
                errList.Add(ex.Message);
                if (ex.InnerException != null)
                    errList.Add(ex.InnerException.Message);

                jsResponse.error.Add("apiError", errList);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = userView.logLevel,
                    message = "SettingController Get Request Failure",
                    ex = ex,
                    username = userView.user.webUserID
                });
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsResponse } }));
            }
            return jsResponse;
        }

        /// <summary>
        /// Without the /section segment, GET .../application/app/settingname/name runs
        /// GetSettingBySection("app", "name", ""). It returns the same responses and status codes
        /// as the longer route.
        /// </summary>
        [Route("~/api/setting/v{version:regex(1|2)}/application/{application}/settingname/{settingName}"), HttpGet]
        public JSResponse<string> GetSetting(string application, string settingName)
        {
            // The empty string stands for "no section" and is passed straight to the service.
            return GetSettingBySection(application, settingName, "");
        }
        
        /// <summary>
        /// The ~ makes this route absolute, so its path starts api/settings, plural, instead of the
        /// class prefix api/setting. It matches PUT only, at version 1 or 2.
        /// </summary>
        [Route("~/api/settings/v{version:regex(1|2)}/{uid}"), HttpPut]
        public JSResponse<SettingViewModel> Put(string uid, [FromBody] SettingViewModel settingViewModel)
        {
            JSResponse<SettingViewModel> settingViewModels = new JSResponse<SettingViewModel>();
            UserViewModel userView = new UserViewModel();
            // This local instance is used in place of the field of the same name for the rest of
            // the method.
            IManageSettingViewModels manageSettingViewModels = new ManageSettingViewModels();

            //logger starts here
            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = userView.logLevel,
                message = "SettingControllerById Get Request Start"
            });

            try
            {
                var claimsPrincipal = User as ClaimsPrincipal;
                // Same gate as the other actions: Setting domain at View level, with one client id
                // and the response object passed along.
                if (!manageDomain.InitializeDomain<SettingViewModel>(
                    ref userView,
                    claimsPrincipal,
                    Request,
                    AuthDomain.Setting,
                    AuthLevel.View,
                    new List<string> { CP.ClientId },
                    new StatModel { type = "Q", optionId = "W_SETTING" },
                    settingViewModels
                    ))
                {
                    settingViewModels.success = false;
                    settingViewModels.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = userView.logLevel,
                        message = "Controller failed to Initialize.",
                        username = userView.user.webUserID
                    });
                    settingViewModels.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", settingViewModels } }));
                }

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = userView.logLevel,
                    message = "Call to get one Setting Start",
                    username = userView.user.webUserID
                });


                // The upsert receives both the incoming model and the response object, so it can
                // write into the response.
                manageSettingViewModels.UpsertSetting(userView, settingViewModel, settingViewModels);
                settingViewModels.success = true;
                // The model returned is the request body as received, not a value read back after
                // the upsert.
                settingViewModels.model = settingViewModel;

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = userView.logLevel,
                    message = "SettingControllerById Get Request Success",
                    username = userView.user.webUserID
                });

                
            }
            catch (Exception ex)
            {
                settingViewModels.success = false;
                List<string> errList = new List<string>();
                // Failures here use "Failed to Update Data" instead of the retrieve text, followed
                // by the outer and any inner exception message.
                errList.Add("Failed to Update Data");
                errList.Add(ex.Message);
                if (ex.InnerException != null)
                    errList.Add(ex.InnerException.Message);

                settingViewModels.error.Add("apiError", errList);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = userView.logLevel,
                    message = "SettingControllerById Get Request Failure",
                    ex = ex,
                    username = userView.user.webUserID
                });
                settingViewModels.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", settingViewModels } }));
            }

            // Reached only when the upsert did not throw, so success is true and the model is the
            // submitted settings.
            return settingViewModels;
        }

        #endregion

    }
}
