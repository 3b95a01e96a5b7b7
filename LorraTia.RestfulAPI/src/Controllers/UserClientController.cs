/*
 * Serves REST endpoints that list, read, create, update and delete user-client records and change
 * their passwords, and each one wraps a single service call in the same JSResponse envelope. Every
 * action builds a JSResponse and a fresh UserViewModel. All but the forgot-password action then
 * run ManageDomain.InitializeDomain against the request's claims principal, which fills the view
 * model and checks rights on the UserClient domain, and then call a user-client service and test
 * its result. Inside the try blocks, a false initialization, an empty or null result, a false
 * delete or a thrown exception all end as an HTTP 500 whose body nests the JSResponse under a
 * "message" key, with paging cleared. Progress is logged at DEBUG through the Logger instance
 * using the view model's level, and exceptions are logged at ERROR.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using static LorraTia.Common.Models.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

using LorraTia.Domain.UserClient.Service;
using LorraTia.Domain.UserClient.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using Newtonsoft.Json;
using System.Dynamic;
using LorraTia.Domain.User;
using System.Web.Http.Cors;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Security.Claims;
using System.Security.Principal;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Every action requires an authenticated principal. Each action's own route template starts
    /// with ~/, which in Web API attribute routing bypasses this prefix, so the version constraint
    /// (only 1 or 2) is repeated in each template.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/userclient/v{version:regex(1|2)}")]
    public class UserClientController : ApiController
    {
        /// <summary>
        /// Only GetAllUserClientData uses this service field. The other actions create their own
        /// ManageUserClients locally for each call.
        /// </summary>
        IManageUserClientClientPortalViewModel manageUserClientClientPortalViewModel = new ManageUserClientClientPortalViewModel();
        /// <summary>
        /// All actions use this to authenticate and load the caller. InitializeDomain receives the
        /// view model by ref, so after the call uvm may be a different object than the one created
        /// in the action.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();

        /// <summary>
        /// Each LogValue hands the logger both the message level and the view model's current
        /// logLevel, so log calls made before initialization carry a fresh UserViewModel's
        /// defaults.
        /// </summary>
        private Common.Logger log = Common.Logger.Instance;
        // GET: api/userclient/v1
        [Route("~/api/userclient/v{version:regex(1|2)}")]
        public JSResponse<Dictionary<string, List<Dictionary<string, string>>>> GetAllUserClientData([FromBody]Paging paging)
        {
            // Returns the user-client data the view-model service yields for the caller, as a
            // dictionary of lists of string maps. The Get name prefix makes Web API treat this
            // action as GET. The optional Paging body is only echoed back and is never passed to
            // the query.
            var jsReturnObj = new JSResponse<Dictionary<string, List<Dictionary<string, string>>>>();
            // This view model is logged before InitializeDomain fills it, so the start line has no
            // username and uses the default logLevel.
            var uvm = new UserViewModel();
            // Default paging, which is replaced below when the client sends one.
            jsReturnObj.paging = new Paging();

            this.log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = uvm.logLevel,
                message = "UserClientController Get Request Start"
            });

            try
            {
                var AzureToken = this.User as ClaimsPrincipal;
                // InitializeDomain checks View rights on the UserClient domain and receives a
                // one-item list with the client id and a stats record typed Q for W_USERCLIENT. It
                // reports success as a bool. jsReturnObj is passed in as well, so anything
                // recorded on it there stays in the response.
                if (!manageDomain.InitializeDomain(ref uvm, AzureToken, this.Request, AuthDomain.UserClient, AuthLevel.View, new List<string>{CP.ClientId}, new StatModel
                {
                    type = "Q",
                    optionId = "W_USERCLIENT",
                }, jsReturnObj))
                {
                    // A false initialization is keyed initializationError and stops the request
                    // before any data call is made.
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });


                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });

                    jsReturnObj.paging = null;
                    // HttpResponseException derives from Exception, so this throw is caught by the
                    // catch below. That catch adds an apiError entry and throws a fresh 500, so
                    // the client sees both the initializationError and apiError keys. The same
                    // happens for every throw inside these try blocks.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Call to UserClientController Start",
                    username = uvm.user.webUserID
                });
                // The query gets only the initialized view model. Neither paging nor any filter is
                // sent to it.
                Dictionary<string, List<Dictionary<string, string>>> UserClientDetail = manageUserClientClientPortalViewModel.GetUserClientData(uvm);
                // A null paging body leaves the default Paging in place, so the success response
                // always carries a Paging object.
                if (paging != null)
                    jsReturnObj.paging = paging;

                jsReturnObj.success = true;
                jsReturnObj.model = UserClientDetail;
                // An empty dictionary counts as a failure. For example, a caller with no user
                // clients gets success false, the two Info lines and, once the catch runs, an
                // apiError list as well.
                if (UserClientDetail.Count() == 0)
                {
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("Info", new List<string> { "Query Did Not Return Any Results",
                                                                "Try Different Parameters" });
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = uvm.user.webUserID
                    });
                    jsReturnObj.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                if (UserClientDetail == null)
                {
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("nullError", new List<string> { "Execution Returned A Null" });
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null",
                        username = uvm.user.webUserID
                    });
                    jsReturnObj.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                // Reached only when a non-empty result came back, and this is the last step before
                // the normal return.
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientController Get Request Success",
                    username = uvm.user.webUserID
                });
            }
            catch (System.Exception ex)
            {
                // This block runs both for unexpected exceptions and for the
                // HttpResponseExceptions thrown above. It forces success to false whatever was set
                // earlier.
                jsReturnObj.success = false;
                List<string> errors = new List<string>();

                // The list holds a fixed label, then the exception message, then one level of
                // inner message if there is one. A rethrown response exception with no inner
                // exception therefore gives two entries.
                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);

                jsReturnObj.error.Add("apiError", errors);

                // Logged at ERROR with the exception attached, unlike the DEBUG lines on the
                // normal path.
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientController Get Request Failure",
                    ex = ex,
                    username = uvm.user.webUserID
                });
                jsReturnObj.paging = null;
                // The error body nests the whole JSResponse under "message". Clients therefore
                // read success, error and model in the same shape as on success, but without
                // paging.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
            }
            // Reached only when nothing was thrown, that is, when initialization passed and the
            // data check did not throw.
            return jsReturnObj;
        }


        // GET: api/userClients/v1/{uid}
        [Route("~/api/userClients/v{version:regex(1|2)}/{uid}")]
        [HttpGet]
        public JSResponse<UserClientModel> Get(string uid)
        {
            // Returns one user client by uid or, when uid is "0", a newly built default model. It
            // uses a local ManageUserClients instead of the view-model service field.
            var jsReturnObj = new JSResponse<UserClientModel>();
            var uvm = new UserViewModel();
            IManageUserClients muc = new ManageUserClients();

            this.log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = uvm.logLevel,
                message = "UserClientControllerById Get Request Start"
            });

            try
            {
                var AzureToken = this.User as ClaimsPrincipal;
                // Uses the same View check, client-id list and Q stats record as the list action.
                if (!manageDomain.InitializeDomain(ref uvm, AzureToken, this.Request, AuthDomain.UserClient, AuthLevel.View, new List<string>{CP.ClientId}, new StatModel
                {
                    type = "Q",
                    optionId = "W_USERCLIENT",
                }, jsReturnObj))
                {
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });

                    jsReturnObj.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                // This initial instance is always overwritten by one of the two branches below.
                UserClientModel UserClientDetail = new UserClientModel();
                // The string comparison is exact, so only the literal "0" selects the default
                // path. For example, "00" or " 0" is treated as an ordinary uid and looked up.
                if (uid != "0")
                {
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Call to get one UserClient Start",
                        username = uvm.user.webUserID
                    });
                    // The raw route string goes to the service unchanged, so any parsing of the
                    // uid or existence check happens there.
                    UserClientDetail = muc.GetUserClientByUid_HidePwdAndAccess(uvm, uid);
                }
                else
                {
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Call to Create New UserClient with Defaults Start",
                        username = uvm.user.webUserID
                    });
                    // The default builder receives only the view model, and the uid plays no part
                    // in what it returns.
                    UserClientDetail = muc.CreateDefaultUserClient(uvm);
                }

                jsReturnObj.success = true;
                jsReturnObj.model = UserClientDetail;

                // A null from either branch becomes nullError and a 500. The same missing-id
                // wording is used even when the default path produced the null.
                if (UserClientDetail == null)
                {
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a UserClient with that ID." });
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null. There may not be a UserClient with that ID.",
                        username = uvm.user.webUserID
                    });
                    jsReturnObj.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientControllerById Get Request Success",
                    username = uvm.user.webUserID
                });
            }
            catch (System.Exception ex)
            {
                // The catch has the same shape as in the list action, and the label "Failed to
                // Retrieve Data" is shared between the two reads.
                jsReturnObj.success = false;
                List<string> errors = new List<string>();

                errors.Add("Failed to Retrieve Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);

                jsReturnObj.error.Add("apiError", errors);

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientControllerById Get Request Failure",
                    ex = ex,
                    username = uvm.user.webUserID
                });
                jsReturnObj.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
            }
            // Reached only with a non-null model from the lookup or the default builder.
            return jsReturnObj;
        }

        // POST: api/userClients/v1
        [Route("~/api/userClients/v{version:regex(1|2)}")]
        [HttpPost]
        public JSResponse<UserClientModel> Post([FromBody]UserClientModel userClientModel)
        {
            // Creates a user client from the request body through the SaveUserClient overload that
            // takes no uid.
            var jsReturnObj = new JSResponse<UserClientModel>();
            var uvm = new UserViewModel();
            IManageUserClients muc = new ManageUserClients();

            this.log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = uvm.logLevel,
                message = "UserClientControllerById Get Request Start"
            });

            try
            {
                var AzureToken = this.User as ClaimsPrincipal;
                // The stats record is typed C here, while the requested permission level is View,
                // the same as for reads.
                if (!manageDomain.InitializeDomain(ref uvm, AzureToken, this.Request, AuthDomain.UserClient, AuthLevel.View, new List<string>{CP.ClientId}, new StatModel
                {
                    type = "C",
                    optionId = "W_USERCLIENT",
                }, jsReturnObj))
                {
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });

                    jsReturnObj.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Call to get one UserClient Start",
                    username = uvm.user.webUserID
                });
                // jsReturnObj is passed in, so any errors the service records on it are returned
                // too. The model the service returns, possibly null, is what the client gets back.
                UserClientModel UserClientDetail = muc.SaveUserClient(uvm, userClientModel, jsReturnObj);

                jsReturnObj.success = true;
                jsReturnObj.model = UserClientDetail;

                // A null result from the save is the only failure signal checked here. A non-null
                // model is reported as success even if the service wrote errors into jsReturnObj.
                if (UserClientDetail == null)
                {
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a UserClient with that ID." });
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null. There may not be a UserClient with that ID.",
                        username = uvm.user.webUserID
                    });
                    jsReturnObj.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientControllerById Get Request Success",
                    username = uvm.user.webUserID
                });
            }
            catch (System.Exception ex)
            {
                jsReturnObj.success = false;
                List<string> errors = new List<string>();

                // The first error entry names the operation (Add here, Update, Delete or Retrieve
                // elsewhere), so clients can tell which action failed.
                errors.Add("Failed to Add Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);

                jsReturnObj.error.Add("apiError", errors);

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientControllerById Get Request Failure",
                    ex = ex,
                    username = uvm.user.webUserID
                });
                jsReturnObj.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
            }
            return jsReturnObj;
        }

        // PUT: api/userClients/v1/{uid}
        [Route("~/api/userClients/v{version:regex(1|2)}/{uid}")]
        [HttpPut]
        public JSResponse<UserClientModel> Put(string uid, [FromBody]UserClientModel userClientModel)
        {
            // Updates the user client named by the route uid from the request body. The uid and
            // the body go to the service as separate arguments.
            var jsReturnObj = new JSResponse<UserClientModel>();
            var uvm = new UserViewModel();
            IManageUserClients muc = new ManageUserClients();

            this.log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = uvm.logLevel,
                message = "UserClientControllerById Get Request Start"
            });

            try
            {
                var AzureToken = this.User as ClaimsPrincipal;
                // The stats record is typed U, and the requested permission level is still View.
                if (!manageDomain.InitializeDomain(ref uvm, AzureToken, this.Request, AuthDomain.UserClient, AuthLevel.View, new List<string>{CP.ClientId}, new StatModel
                {
                    type = "U",
                    optionId = "W_USERCLIENT",
                }, jsReturnObj))
                {
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });

                    jsReturnObj.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Call to get one UserClient Start",
                    username = uvm.user.webUserID
                });
                // This is the uid-taking SaveUserClient overload, and it gets the same jsReturnObj
                // so that errors recorded by the service travel with the response.
                UserClientModel UserClientDetail = muc.SaveUserClient(uvm, uid, userClientModel, jsReturnObj);

                jsReturnObj.success = true;
                jsReturnObj.model = UserClientDetail;

                // As with create, a null model is the only failure condition.
                if (UserClientDetail == null)
                {
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a UserClient with that ID." });
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null. There may not be a UserClient with that ID.",
                        username = uvm.user.webUserID
                    });
                    jsReturnObj.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientControllerById Get Request Success",
                    username = uvm.user.webUserID
                });
            }
            catch (System.Exception ex)
            {
                jsReturnObj.success = false;
                List<string> errors = new List<string>();

                // The label reads Update, and the rest of the error list is built as in the other
                // actions.
                errors.Add("Failed to Update Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);

                jsReturnObj.error.Add("apiError", errors);

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientControllerById Get Request Failure",
                    ex = ex,
                    username = uvm.user.webUserID
                });
                jsReturnObj.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
            }
            return jsReturnObj;
        }

        // DELETE: api/userClients/v1/{uid}
        [Route("~/api/userClients/v{version:regex(1|2)}/{uid}")]
        [HttpDelete]
        public JSResponse<bool> Delete(string uid)
        {
            // Deletes by uid and returns the service's boolean as the model, so a successful
            // response carries true.
            var jsReturnObj = new JSResponse<bool>();
            var uvm = new UserViewModel();
            IManageUserClients muc = new ManageUserClients();

            this.log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = uvm.logLevel,
                message = "UserClientControllerDelete Get Request Start"
            });

            try
            {
                var AzureToken = this.User as ClaimsPrincipal;
                // This is the only action that asks for Delete rights, and it passes a list
                // holding a single null instead of the client id. The stats type is E.
                if (!manageDomain.InitializeDomain(ref uvm, AzureToken, this.Request, AuthDomain.UserClient, AuthLevel.Delete, new List<string>{ null }, new StatModel
                {
                    type = "E",
                    optionId = "W_USERCLIENT",
                }, jsReturnObj))
                {
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });

                    jsReturnObj.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Call to UserClientDelete Start",
                    username = uvm.user.webUserID
                });
                // The service returns a plain bool, so there is no null case here.
                bool UserClientDetail = muc.DeleteUserClient(uvm, uid);

                jsReturnObj.success = true;
                jsReturnObj.model = UserClientDetail;

                // False is handled the way null is handled elsewhere: the failure is keyed
                // nullError and becomes a 500 after the catch adds apiError.
                if (!UserClientDetail)
                {
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("nullError", new List<string> { "Execution Returned False. There may not be a UserClient with that ID." });
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned False. There may not be a UserClient with that ID.",
                        username = uvm.user.webUserID
                    });
                    jsReturnObj.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientControllerById Get Request Success",
                    username = uvm.user.webUserID
                });
            }
            catch (System.Exception ex)
            {
                jsReturnObj.success = false;
                List<string> errors = new List<string>();

                // The label reads Delete, and the rest of the error list is built as in the other
                // actions.
                errors.Add("Failed to Delete Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);

                jsReturnObj.error.Add("apiError", errors);

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientDelete Get Request Failure",
                    ex = ex,
                    username = uvm.user.webUserID
                });
                jsReturnObj.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
            }
            return jsReturnObj;
        }

        // PUT: api/userClients/v1/updatepassword
        [Route("~/api/userClients/v{version:regex(1|2)}/updatepassword")]
        [HttpPut]
        public JSResponse<UserClientModel> PutUpdatePwd([FromBody]UserClientModel userClientModel)
        {
            // Changes the caller's password using the body's webPassword and currentPassword. The
            // body's email is used only as the username in log entries.
            var jsReturnObj = new JSResponse<UserClientModel>();
            var uvm = new UserViewModel();
            IManageUserClients muc = new ManageUserClients();

            this.log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = uvm.logLevel,
                message = "UserClientControllerById Get Request Start"
            });

            // This line is evaluated before the try, so it requires a non-null body.
            var UserName = userClientModel.email;
            try
            {
                var AzureToken = this.User as ClaimsPrincipal;
                // Initialization identifies the user from the token with View rights and a U stats
                // record. The password service gets that view model, not the email from the body.
                if (!manageDomain.InitializeDomain(ref uvm, AzureToken, this.Request, AuthDomain.UserClient, AuthLevel.View, new List<string>{CP.ClientId}, new StatModel
                {
                    type = "U",
                    optionId = "W_USERCLIENT",
                }, jsReturnObj))
                {
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("initializationError", new List<string> { "Controller failed to Initialize." });
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = uvm.user.webUserID
                    });

                    jsReturnObj.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Call to get one UserClient Start",
                    username = UserName
                });
                // Both passwords are passed exactly as received, so any comparison with
                // currentPassword happens inside the service.
                UserClientModel UserClientDetail = muc.SaveUserClientPassword(uvm, userClientModel.webPassword, userClientModel.currentPassword, jsReturnObj);

                jsReturnObj.success = true;
                jsReturnObj.model = UserClientDetail;

                // A null from the password save becomes nullError and a 500, the same as in the
                // other save actions.
                if (UserClientDetail == null)
                {
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a UserClient with that ID." });
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null. There may not be a UserClient with that ID.",
                        username = UserName
                    });
                    jsReturnObj.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                // From here on, the logs use the email from the body as the username rather than
                // uvm.user.webUserID.
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientControllerById Get Request Success",
                    username = UserName
                });
            }
            catch (System.Exception ex)
            {
                // The catch logs with the body email as the username, so it does not depend on the
                // state of uvm.
                jsReturnObj.success = false;
                List<string> errors = new List<string>();

                errors.Add("Failed to Update Data");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);

                jsReturnObj.error.Add("apiError", errors);

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientControllerById Get Request Failure",
                    ex = ex,
                    username = UserName
                });
                jsReturnObj.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
            }
            return jsReturnObj;
        }

        // PUT: api/userClients/v1/updatepasswordsecure
        [Route("~/api/userClients/v{version:regex(1|2)}/updatepasswordsecure")]
        [HttpPut]
        public JSResponse<UserClientModel> PutUpdatePwdSecure([FromBody]dynamic everything)
        {

            // Sets a password for the forgot-password flow from a dynamic body holding
            // userClientModel (email, webPassword, accessLevel) and webUserCompany. With a dynamic
            // parameter, Json.NET binds the body as a JObject, so members are looked up by name at
            // run time.
            var jsReturnObj = new JSResponse<UserClientModel>();
            var uvm = new UserViewModel();
            IManageUserClients muc = new ManageUserClients();
            // Builds the view model from the body in place of the InitializeDomain call that the
            // other actions make.
            ManageUserViewModels mu = new ManageUserViewModels();

            this.log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.DEBUG,
                logLevelOfLogger = uvm.logLevel,
                message = "UserClientControllerById Get Request Start"
            });

            // This line is evaluated before the try, so the body must contain
            // userClientModel.email.
            string UserName = everything.userClientModel.email.ToString();
            try
            {
                var AzureToken = this.User as ClaimsPrincipal;

                // Round-trips the value to a typed object: the token's ToString gives its JSON
                // text, which is parsed into an ExpandoObject and serialized again before being
                // read as WebUserCompany. For example, a company object with a companyID yields
                // uvm.userCompany carrying that id.
                var webUserCompany = JsonConvert.DeserializeObject<ExpandoObject>(everything.webUserCompany.ToString());
                uvm.userCompany = JsonConvert.DeserializeObject<WebUserCompany>(JsonConvert.SerializeObject(webUserCompany));
                // Replaces uvm entirely with the view model found for the email, after
                // RemoveBlankSpaces, together with the company's companyID and the company object
                // itself. No InitializeDomain call runs here, so the identity comes only from body
                // fields.
                uvm = mu.GetUserViewModelByWebUserId(UserName.RemoveBlankSpaces(), uvm.userCompany.companyID, true, uvm.userCompany);
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Call to get one UserClient Start",
                    username = UserName
                });

                // All three user fields are converted with ToString, so each must be present. A
                // missing field raises an exception inside the try and ends in the catch as an
                // apiError.
                UserClientModel UserClientDetail = muc.SaveUserClientPasswordforForgotPassword(uvm, everything.userClientModel.email.ToString(), everything.userClientModel.webPassword.ToString(), everything.userClientModel.accessLevel.ToString(), jsReturnObj);

                jsReturnObj.success = true;
                jsReturnObj.model = UserClientDetail;

                // A null from the forgot-password save is reported as nullError with the
                // missing-id wording.
                if (UserClientDetail == null)
                {
                    jsReturnObj.success = false;
                    jsReturnObj.error.Add("nullError", new List<string> { "Execution Returned A Null. There may not be a UserClient with that ID." });
                    this.log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.DEBUG,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Execution Returned A Null. There may not be a UserClient with that ID.",
                        username = UserName
                    });
                    jsReturnObj.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
                }
                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientControllerById Get Request Success",
                    username = UserName
                });
            }
            catch (System.Exception ex)
            {
                jsReturnObj.success = false;
                List<string> errors = new List<string>();

                // Unlike the other labels, this one ends with a period and a space, and it becomes
                // the first entry of the apiError list.
                errors.Add("Failed to Update Data. ");
                errors.Add(ex.Message);
                if (ex.InnerException != null)
                    errors.Add(ex.InnerException.Message);

                jsReturnObj.error.Add("apiError", errors);

                this.log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = "UserClientControllerById Get Request Failure",
                    ex = ex,
                    username = UserName
                });
                jsReturnObj.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError { { "message", jsReturnObj } }));
            }
            // Reached only when the save returned a non-null model.
            return jsReturnObj;
        }
    }
}
