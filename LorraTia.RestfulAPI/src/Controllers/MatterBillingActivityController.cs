/*
 * Serves matter billing activity, AR rows, last client payments, matters with balances, invoices
 * and tokens over ASP.NET Web API, and accepts card registrations, payments and surcharge
 * requests. Every action runs the same pipeline. It builds a fresh JSResponse and UserViewModel,
 * logs a trace line and calls manageDomain.InitializeDomain with that endpoint's auth domain,
 * level and client list. It then makes one call on the shared billing-activity service field or on
 * a ManageMatterInvoice created inside the action. Depending on the action, a failed
 * initialization, an empty or null result, or a false status becomes a 500 whose HttpError carries
 * the JSResponse under "message". Any other exception has its messages copied into an "apiError"
 * entry and is rethrown the same way, while an HttpResponseException already built passes through
 * untouched.
 */
using LorraTia.AMFunctions;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.MatterBillingActivity.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using Microsoft.Owin.Security;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;

namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// [Authorize] makes Web API reject requests without an authenticated user before any action
    /// here runs. The regex constraint is anchored, so only the literal segments v1 and v2 match;
    /// v3 or v12 find no route. No action takes a version parameter, so both versions reach
    /// identical code. Routes that start with "~/" bypass this prefix, which is how most actions
    /// below live under roots such as api/ar, api/payment and api/InvoiceByMatter.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/mba/v{version:regex(1|2)}")]
    public class MatterBillingActivityController : ApiController
    {
        /// <summary>
        /// Service behind the four actions that return dictionary rows: the unfiltered GET, the
        /// billing-activity and AR lookups by matter and client, and the last client payment. It is
        /// created with the controller. Web API builds a new controller per request by default, so
        /// each request normally gets its own instance. The field is public and can be reassigned
        /// after construction.
        /// </summary>
        public IManageMatterBillingActivity manageMatterBillingActivity = new ManageMatterBillingActivity();
        /// <summary>
        /// Does the authorization and user setup that every action calls first; its boolean result
        /// is the only thing the actions check before touching data.
        /// </summary>
        public ManageDomain manageDomain = new ManageDomain();
        /// <summary>
        /// Logger taken from Logger.Instance. Each call passes the message level together with
        /// vm.logLevel, so the level handed over before InitializeDomain runs is the one a new
        /// UserViewModel starts with.
        /// </summary>
        Logger log = LorraTia.Common.Logger.Instance;


        /// <summary>
        /// GET api/mba/v{1}
        ///</summary>
        [Route("")]
        public JSResponse<IQueryable<Dictionary<string, string>>> Get()
        {
            // The response envelope is also handed to InitializeDomain, so anything the
            // initializer writes into it travels in the error body if initialization fails.
            JSResponse<IQueryable<Dictionary<string, string>>> jsResponse = new JSResponse<IQueryable<Dictionary<string, string>>>();
            // Starts as a new instance and is passed by ref to InitializeDomain, which may fill or
            // replace it; later steps read vm.user and vm.logLevel from whatever it holds
            // afterwards.
            UserViewModel vm = new UserViewModel();
            // Logged before initialization, so no username is attached at this point.
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Trace,
                logLevelOfLogger = vm.logLevel,
                message = "MBAController Get Request Start"
            });

            try
            {
                // ApiController.User is an IPrincipal. The as-cast yields null when it is not a
                // ClaimsPrincipal, and that value goes on to InitializeDomain unchanged.
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                // Checks the caller against the Matter domain at View level. The client list holds
                // a single null entry, unlike the later endpoints that pass client-id constants. A
                // false return skips the service call entirely.
                if (!manageDomain.InitializeDomain(ref vm, principal, Request, Domain.Setting.Service.AuthDomain.Matter, Domain.Setting.Service.AuthLevel.View, new List<string>() { null }, new Domain.Stat.Model.StatModel() { type = "Q", optionId = "W_MATTER" }, jsResponse))
                {
                    // Failure path: success is forced to false, and a fixed initializationError
                    // entry is added beside anything InitializeDomain may already have put in the
                    // error collection.
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    // Logged at Trace, the same level as the progress lines. Only the general
                    // catch below logs at Error, so initialization failures do not show up at
                    // error-only logging.
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = vm.user.webUserID
                    });

                    // Paging is cleared on each failure path so the error body carries no paging
                    // data.
                    jsResponse.paging = null;
                    // HttpResponseException ends the action with this exact response: status 500
                    // and an HttpError whose "message" entry is the whole JSResponse object.
                    // Clients therefore read success and error from inside that entry, not from
                    // the top level of the body.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                // From here on, each log line carries the username from vm.user as it stands after
                // initialization.
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "Call to MBA Start",
                    username = vm.user.webUserID
                });
                // Both extra arguments are literal empty strings, and no route value feeds them.
                // AsQueryable wraps the returned sequence so it fits the IQueryable model type of
                // the envelope.
                IQueryable<Dictionary<string, string>> items = manageMatterBillingActivity.GetMBA(vm, "","").AsQueryable();


                // Success is set to true and the model attached before the result checks. Each
                // failure branch below therefore has to reset success to false itself, or the 500
                // body would report success.
                jsResponse.success = true;
                jsResponse.model = items;


                // An empty result is treated as an error. The caller gets a 500 with an "Info"
                // entry holding two hint strings, not a 200 with an empty list. Count() walks the
                // whole sequence to get the number.
                if (items.Count() == 0)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                if (items == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string>() { "Execution Returned A Null" });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Execution Returned A Null",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                // Reached only when initialization succeeded and the result held at least one
                // item.
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "MBAController Get Request Success",
                    username = vm.user.webUserID
                });
            }
            catch (HttpResponseException)
            {
                // Every deliberate 500 above is thrown as HttpResponseException inside the try.
                // This clause passes it through unchanged, so the general handler below neither
                // adds an apiError entry nor logs it a second time as a failure.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception ends here, whether it comes from initialization, the service
                // call or the Count, and is still reported as a 500.
                jsResponse.success = false;
                List<string> errList = new List<string>();
                // The list starts with this fixed text and the exception message, and the inner
                // exception's message is added only when one exists. A wrapper exception with one
                // inner exception yields three entries, and a plain exception yields two. Inner
                // exceptions deeper than the first are not read.
                errList.Add("Failed to Retrieve Data");
                errList.Add(ex.Message);
                if (ex.InnerException != null) { errList.Add(ex.InnerException.Message); };
                jsResponse.error.Add("apiError", errList);

                // Logged at Error with the exception object attached, unlike the Trace level used
                // on the other failure paths.
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = vm.logLevel,
                    message = "MBAController Get Request Failure",
                    ex = ex,
                    username = vm.user.webUserID
                });

                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
            }
            // Returned only on the success path; every failure leaves the method through a throw.
            return jsResponse;
        }

        /// <summary>
        /// GET api/mba/v{1}/matter/12345/client/{clientnum}
        ///</summary>
        // GET
        [Route("~/api/mba/v{version:regex(1|2)}/matter/{matternum}/client/{clientnum}")]
        [HttpGet]
        public JSResponse<IQueryable<Dictionary<string, string>>> GetMBAbyMatterNumAndClientNum(string matternum, string clientnum)
        {
            // Same pipeline as the unfiltered GET, but with matter and client numbers taken from
            // the URL path.
            JSResponse<IQueryable<Dictionary<string, string>>> jsResponse = new JSResponse<IQueryable<Dictionary<string, string>>>();
            UserViewModel vm = new UserViewModel();
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Trace,
                logLevelOfLogger = vm.logLevel,
                message = "GetMBAbyMatterNumAndClientNum Get Request Start"
            });

            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                // Same Matter/View check and single-null client list as the unfiltered GET; the
                // route values are not given to the initializer.
                if (!manageDomain.InitializeDomain(ref vm, principal, Request, Domain.Setting.Service.AuthDomain.Matter, Domain.Setting.Service.AuthLevel.View, new List<string>() { null }, new Domain.Stat.Model.StatModel() { type = "Q", optionId = "W_MATTER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }


                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "Call to GetMBAbyMatterNumAndClientNum Start",
                    username = vm.user.webUserID
                });
                // The service takes the client number before the matter number, the reverse of
                // their order in the route and in this method's signature. For
                // /matter/123/client/45, the call receives "45" and then "123". Both arrive as raw
                // strings with no validation in this action.
                IQueryable<Dictionary<string, string>> items = manageMatterBillingActivity.GetMBAByClientNumAndMatterNum(vm, clientnum, matternum).AsQueryable();


                jsResponse.success = true;
                jsResponse.model = items;

                // As in the unfiltered GET, no matching rows produces a 500 carrying the Info
                // hints rather than an empty 200.
                if (items.Count() == 0)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                if (items == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string>() { "Execution Returned A Null" });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Execution Returned A Null",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "GetMBAbyMatterNumAndClientNum Get Request Success",
                    username = vm.user.webUserID
                });
            }
            catch (HttpResponseException)
            {
                // Passes the deliberate 500s through so the handler below does not wrap them a
                // second time.
                throw;
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are reported with the same apiError shape as the
                // unfiltered GET, under this action's own log message.
                jsResponse.success = false;
                List<string> errList = new List<string>();
                errList.Add("Failed to Retrieve Data");
                errList.Add(ex.Message);
                if (ex.InnerException != null) { errList.Add(ex.InnerException.Message); };
                jsResponse.error.Add("apiError", errList);

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = vm.logLevel,
                    message = "GetMBAbyMatterNumAndClientNum Get Request Failure",
                    ex = ex,
                    username = vm.user.webUserID
                });

                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
            }
            return jsResponse;
        }

        /// <summary>
        /// GET api/ar/v{1}/matter/12345/client/{clientnum}
        ///</summary>
        // GET
        [Route("~/api/ar/v{version:regex(1|2)}/matter/{matternum}/client/{clientnum}")]
        [HttpGet]
        public JSResponse<IQueryable<Dictionary<string, string>>> GetARbyMatterNumAndClientNum(string matternum, string clientnum)
        {
            // Mirrors the lookup by matter and client above but is routed under api/ar, outside
            // the mba prefix, and calls GetARByClientNumAndMatterNum on the same service.
            JSResponse<IQueryable<Dictionary<string, string>>> jsResponse = new JSResponse<IQueryable<Dictionary<string, string>>>();
            UserViewModel vm = new UserViewModel();
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Trace,
                logLevelOfLogger = vm.logLevel,
                message = "GetARbyMatterNumAndClientNum Get Request Start"
            });

            try
            {
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                // Authorization matches the two matter-and-client routes above: Matter domain,
                // View level and a single-null client list.
                if (!manageDomain.InitializeDomain(ref vm, principal, Request, Domain.Setting.Service.AuthDomain.Matter, Domain.Setting.Service.AuthLevel.View, new List<string>() { null }, new Domain.Stat.Model.StatModel() { type = "Q", optionId = "W_MATTER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }


                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "Call to GetARbyMatterNumAndClientNum Start",
                    username = vm.user.webUserID
                });
                // Client number again goes first and matter number second, the opposite of the
                // route order.
                IQueryable<Dictionary<string, string>> items = manageMatterBillingActivity.GetARByClientNumAndMatterNum(vm, clientnum, matternum).AsQueryable();

                jsResponse.success = true;
                jsResponse.model = items;

                // Zero rows ends the request with a 500 and the Info hints, exactly as in the
                // billing-activity lookups.
                if (items.Count() == 0)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                if (items == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string>() { "Execution Returned A Null" });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Execution Returned A Null",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "GetARbyMatterNumAndClientNum Get Request Success",
                    username = vm.user.webUserID
                });
            }
            catch (HttpResponseException)
            {
                // Lets the deliberate 500s escape without an extra apiError entry.
                throw;
            }
            catch (Exception ex)
            {
                // Wraps any other exception into a 500 with the fixed text, the message and, if
                // present, the first inner message.
                jsResponse.success = false;
                List<string> errList = new List<string>();
                errList.Add("Failed to Retrieve Data");
                errList.Add(ex.Message);
                if (ex.InnerException != null) { errList.Add(ex.InnerException.Message); };
                jsResponse.error.Add("apiError", errList);

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = vm.logLevel,
                    message = "GetARbyMatterNumAndClientNum Get Request Failure",
                    ex = ex,
                    username = vm.user.webUserID
                });

                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
            }
            return jsResponse;
        }

        /// <summary>
        /// GET api/LastClientPayment/v{1}/matter/12345/client/{clientnum}
        ///</summary>
        // GET
        [Route("~/api/LastClientPayment/v{version:regex(1|2)}/matter/{matternum}/client/{clientnum}")]
        [HttpGet]
        public JSResponse<IQueryable<Dictionary<string, string>>> GetLastClientPaymentByClientNumAndMatterNum(string matternum, string clientnum)
        {
            // Routed under api/LastClientPayment and served by the billing-activity service like
            // the three actions above, but initialized with a client-id list.
            JSResponse<IQueryable<Dictionary<string, string>>> jsResponse = new JSResponse<IQueryable<Dictionary<string, string>>>();
            UserViewModel vm = new UserViewModel();
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Trace,
                logLevelOfLogger = vm.logLevel,
                message = "GetLastClientPaymentByClientNumAndMatterNum Get Request Start"
            });

            try
            {
                // Unlike the earlier GETs, the InitializeDomain call below passes a list holding
                // App.CP.ClientId in place of a single null. The domain, level and stat option
                // stay Matter, View and W_MATTER.
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //this api is different from the rest by needing to the accountId method to be added.
                if (!manageDomain.InitializeDomain(ref vm, principal, Request, Domain.Setting.Service.AuthDomain.Matter, Domain.Setting.Service.AuthLevel.View, new List<string>() { LorraTia.Common.Models.App.CP.ClientId }, new Domain.Stat.Model.StatModel() { type = "Q", optionId = "W_MATTER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }


                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "Call to GetLastClientPaymentByClientNumAndMatterNum Start",
                    username = vm.user.webUserID
                });
                // Arguments go in client-then-matter order; the service's result is wrapped with
                // AsQueryable like the other row queries.
                IQueryable<Dictionary<string, string>> items = manageMatterBillingActivity.GetLastClientPaymentByClientNumAndMatterNum(vm, clientnum, matternum).AsQueryable();

                jsResponse.success = true;
                jsResponse.model = items;

                // An empty result is reported as a 500 with the Info entry, so a client with no
                // recorded payment gets an error response rather than an empty list.
                if (items.Count() == 0)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                if (items == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string>() { "Execution Returned A Null" });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Execution Returned A Null",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "GetLastClientPaymentByClientNumAndMatterNum Get Request Success",
                    username = vm.user.webUserID
                });
            }
            catch (HttpResponseException)
            {
                // Deliberate 500s pass through untouched.
                throw;
            }
            catch (Exception ex)
            {
                jsResponse.success = false;
                List<string> errList = new List<string>();
                errList.Add("Failed to Retrieve Data");
                errList.Add(ex.Message);
                if (ex.InnerException != null) { errList.Add(ex.InnerException.Message); };
                jsResponse.error.Add("apiError", errList);

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = vm.logLevel,
                    message = "GetLastClientPaymentByClientNumAndMatterNum Get Request Failure",
                    ex = ex,
                    username = vm.user.webUserID
                });

                // Paging is cleared before the general failure response is thrown, as on the other
                // failure paths.
                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
            }
            return jsResponse;
        }

        #region Credit card payment methods

        /// <summary>
        /// GET api/MatterWithBalance/v{1}/clientNum/12345
        ///</summary>
        // GET
        [Route("~/api/MatterWithBalance/v{version:regex(1|2)}/clientnum/{clientnum}")]
        [HttpGet]
        public JSResponse<List<MatterWithBalance>> GetMatterWithBalance(string clientnum)
        {
            // Here the envelope carries a concrete List of MatterWithBalance rather than a
            // queryable of dictionaries.
            JSResponse<List<MatterWithBalance>> jsResponse = new JSResponse<List<MatterWithBalance>>();
            UserViewModel vm = new UserViewModel();
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Trace,
                logLevelOfLogger = vm.logLevel,
                message = "GetMatterWithBalance Get Request Start"
            });

            // A fresh invoice service is built for each call. It is created outside the try, so an
            // exception thrown while constructing it is not converted by the catch blocks below.
            IManageMatterInvoice manageMatterInvoice = new ManageMatterInvoice();

            try
            {
                // The InitializeDomain call below uses Matter/View with the App.CP.ClientId list,
                // the same inputs as the last-payment endpoint.
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //this api is different from the rest by needing to the accountId method to be added.
                if (!manageDomain.InitializeDomain(ref vm, principal, Request, Domain.Setting.Service.AuthDomain.Matter, Domain.Setting.Service.AuthLevel.View, new List<string>() { LorraTia.Common.Models.App.CP.ClientId }, new Domain.Stat.Model.StatModel() { type = "Q", optionId = "W_MATTER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }


                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "Call to GetMatterWithBalance Start",
                    username = vm.user.webUserID
                });
                // Only the client number from the route is passed; this endpoint has no matter
                // segment.
                List<MatterWithBalance> items = manageMatterInvoice.GetMatterWithBalance(vm, clientnum);


                jsResponse.success = true;
                jsResponse.model = items;


                // An empty list is turned into a 500 with the Info entry, the same as the row
                // queries above.
                if (items.Count() == 0)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Query Did Not Return Any Results",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                if (items == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string>() { "Execution Returned A Null" });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Execution Returned A Null",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "GetMatterWithBalance Get Request Success",
                    username = vm.user.webUserID
                });
            }
            catch (HttpResponseException)
            {
                // Deliberate 500s pass through without an apiError entry.
                throw;
            }
            catch (Exception ex)
            {
                // Other exceptions become a 500 headed "Failed to Retrieve Data".
                jsResponse.success = false;
                List<string> errList = new List<string>();
                errList.Add("Failed to Retrieve Data");
                errList.Add(ex.Message);
                if (ex.InnerException != null) { errList.Add(ex.InnerException.Message); };
                jsResponse.error.Add("apiError", errList);

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = vm.logLevel,
                    message = "GetMatterWithBalance Get Request Failure",
                    ex = ex,
                    username = vm.user.webUserID
                });

                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
            }
            string response = JsonConvert.SerializeObject(jsResponse.model);
            // On success, the envelope returns the list with success true.
            return jsResponse;
        }

        /// <summary>
        /// GET api/InvoiceByMatter/v{1}/clientnum/12345
        ///</summary>
        // GET
        [Route("~/api/InvoiceByMatter/v{version:regex(1|2)}/clientnum/{clientnum}")]
        [HttpGet]
        public JSResponse<InvoiceByMatter> GetInvoiceByMatter(string clientnum)
        {
            // The model is a single InvoiceByMatter object, so there is no count check here; only
            // a null result is turned into a 500.
            JSResponse<InvoiceByMatter> jsResponse = new JSResponse<InvoiceByMatter>();
            UserViewModel vm = new UserViewModel();
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Trace,
                logLevelOfLogger = vm.logLevel,
                message = "GetInvoiceByMatter Get Request Start"
            });

            IManageMatterInvoice manageMatterInvoice = new ManageMatterInvoice();

            try
            {
                // The InitializeDomain call below checks the UserClient domain with stat option
                // W_USERCLIENT rather than Matter, and keeps View level and the App.CP.ClientId
                // list.
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //this api is different from the rest by needing to the accountId method to be added.
                if (!manageDomain.InitializeDomain(ref vm, principal, Request, Domain.Setting.Service.AuthDomain.UserClient, Domain.Setting.Service.AuthLevel.View, new List<string>() { LorraTia.Common.Models.App.CP.ClientId }, new Domain.Stat.Model.StatModel() { type = "Q", optionId = "W_USERCLIENT" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }


                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "Call to GetInvoiceByMatter Start",
                    username = vm.user.webUserID
                });
                // Returns one object for the client. Any non-null result is accepted as success,
                // whatever it contains.
                InvoiceByMatter item = manageMatterInvoice.GetInvoiceByMatter(vm, clientnum);


                jsResponse.success = true;
                jsResponse.model = item;


                // Null is the only result this action rejects, and it reports it under the
                // nullError key.
                if (item == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string>() { "Execution Returned A Null" });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Execution Returned A Null",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "GetInvoiceByMatter Get Request Success",
                    username = vm.user.webUserID
                });
            }
            catch (HttpResponseException)
            {
                // Deliberate 500s are rethrown as built.
                throw;
            }
            catch (Exception ex)
            {
                // Other exceptions are reported with the standard apiError list.
                jsResponse.success = false;
                List<string> errList = new List<string>();
                errList.Add("Failed to Retrieve Data");
                errList.Add(ex.Message);
                if (ex.InnerException != null) { errList.Add(ex.InnerException.Message); };
                jsResponse.error.Add("apiError", errList);

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = vm.logLevel,
                    message = "GetInvoiceByMatter Get Request Failure",
                    ex = ex,
                    username = vm.user.webUserID
                });

                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
            }
            string response = JsonConvert.SerializeObject(jsResponse.model);
            // Reached only after a non-null invoice object was set as the model.
            return jsResponse;
        }

        /// <summary>
        /// POST api/addcreditcard/v{1}
        /// </summary>
        // POST
        [Route("~/api/addcreditcard/v{version:regex(1|2)}")]
        [HttpPost]
        public JSResponse<string> AddCreditCard([FromBody]LorraTia.AMFunctions.CCInfo ccInfo)
        {
            // This action never assigns model itself. Any model value the client sees was written
            // by InitializeDomain or the service, the only other code that receives this object.
            JSResponse<string> jsResponse = new JSResponse<string>();
            UserViewModel vm = new UserViewModel();
            // Created before the first log line and outside the try, so a failure while
            // constructing it bypasses the apiError handling.
            IManageMatterInvoice manageMatterInvoice = new ManageMatterInvoice();

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Trace,
                logLevelOfLogger = vm.logLevel,
                message = "AddCreditCard Insert Request Start"
            });

            try
            {
                // Card actions run the InitializeDomain check below against the LawNote domain at
                // Insert level. They pass three client-id constants, from App.CP, App.M and
                // App.CSTS, with stat type C instead of the Q used by the read endpoints.
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //this api is different from the rest by needing to the accountId method to be added.
                if (!manageDomain.InitializeDomain(ref vm, principal, Request, Domain.Setting.Service.AuthDomain.LawNote, Domain.Setting.Service.AuthLevel.Insert, new List<string>() { LorraTia.Common.Models.App.CP.ClientId, LorraTia.Common.Models.App.M.ClientId, LorraTia.Common.Models.App.CSTS.ClientId }, new Domain.Stat.Model.StatModel() { type = "C", optionId = "W_LAWNOTE" }, jsResponse))
                {
                    // Same initialization failure handling as the read endpoints; only the log
                    // text carries the action name.
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "AddCreditCard Controller failed to Initialize.",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }


                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "AddCreditCard Call to add a CC Payment Method Start",
                    username = vm.user.webUserID
                });
                // The service receives the card details bound from the request body and the
                // response envelope. This action does not check ccInfo, so a request with no body
                // reaches the service with a null argument.
                bool isAdded = manageMatterInvoice.AddCreditCard(vm, ccInfo, jsResponse);

                // A false return is the only failure signal. The controller adds no error entry of
                // its own here, so the 500 body carries whatever the service recorded in
                // jsResponse.
                if (!isAdded)
                {
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "AddCreditCard Execution Returned A Null. APX may have rejected the transaction",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "AddCreditCard Insert Request Success",
                    username = vm.user.webUserID
                });
            }
            catch (HttpResponseException)
            {
                // Passes the deliberate 500s through unchanged.
                throw;
            }
            catch (Exception ex)
            {
                jsResponse.success = false;
                List<string> errList = new List<string>();
                // Same error shape as the read handlers but headed "Failed to Add Data", which
                // tells write failures apart from read failures in the response.
                errList.Add("Failed to Add Data");
                errList.Add(ex.Message);
                if (ex.InnerException != null) { errList.Add(ex.InnerException.Message); };
                jsResponse.error.Add("apiError", errList);

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = vm.logLevel,
                    message = "AddCreditCard Insert Request Failure",
                    ex = ex,
                    username = vm.user.webUserID
                });

                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
            }

            // Reached only when the service reported that the card was added.
            return jsResponse;
        }

        /// <summary>
        /// POST api/payment/v{1}
        /// </summary>
        // POST
        [Route("~/api/payment/v{version:regex(1|2)}")]
        [HttpPost]
        public JSResponse<string> AddCreditCardPayment([FromBody]LorraTia.Domain.Matter.Model.MatterPaymentModel matterPaymentModel)
        {
            // Envelope for the payment call; its model is never set in this action.
            JSResponse<string> jsResponse = new JSResponse<string>();
            UserViewModel vm = new UserViewModel();
            // Built per request and outside the try, as in the card action.
            IManageMatterInvoice manageMatterInvoice = new ManageMatterInvoice();

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Trace,
                logLevelOfLogger = vm.logLevel,
                message = "AddCreditCardPayment Insert Request Start"
            });

            try
            {
                // The InitializeDomain call below uses the same LawNote/Insert check, three-client
                // list and stat type C as the card registration.
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //this api is different from the rest by needing to the accountId method to be added.
                if (!manageDomain.InitializeDomain(ref vm, principal, Request, Domain.Setting.Service.AuthDomain.LawNote, Domain.Setting.Service.AuthLevel.Insert, new List<string>() { LorraTia.Common.Models.App.CP.ClientId, LorraTia.Common.Models.App.M.ClientId, LorraTia.Common.Models.App.CSTS.ClientId }, new Domain.Stat.Model.StatModel() { type = "C", optionId = "W_LAWNOTE" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "AddCreditCardPayment Controller failed to Initialize.",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }


                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "Call to Process Payment Start",
                    username = vm.user.webUserID
                });
                // ProcessPayment takes the payment model bound from the body plus the envelope and
                // returns a bool. That bool is copied straight into success, so the flag matches
                // the service's result on both paths.
                var status = manageMatterInvoice.ProcessPayment(vm, matterPaymentModel, jsResponse);

                jsResponse.success = status;

                // On false, the HttpError value is JsonConvert.SerializeObject(jsResponse), a JSON
                // string, not the object the other actions pass. The client therefore receives the
                // envelope as text inside the "message" entry and must parse it a second time.
                if (!status)
                {
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "AddCreditCardPayment Execution Failed. Payment processing failed.  APX may have rejected the transaction or updating ZalsaLix may have failed.",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JsonConvert.SerializeObject(jsResponse) } }));
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "AddCreditCardPayment Insert Request Success",
                    username = vm.user.webUserID
                });
            }
            catch (HttpResponseException)
            {
                // Deliberate 500s, including the string-serialized one above, pass through
                // unchanged.
                throw;
            }
            catch (Exception ex)
            {
                // Other exceptions use the object form of the envelope, not the string form used
                // for a false status.
                jsResponse.success = false;
                List<string> errList = new List<string>();
                errList.Add("Failed to Add Data");
                errList.Add(ex.Message);
                if (ex.InnerException != null) { errList.Add(ex.InnerException.Message); };
                jsResponse.error.Add("apiError", errList);

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = vm.logLevel,
                    message = "AddCreditCardPayment Insert Request Failure",
                    ex = ex,
                    username = vm.user.webUserID
                });

                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
            }

            // Returned only after ProcessPayment returned true.
            return jsResponse;
        }

        /// <summary>
        /// Routed under the InvoiceByMatter root with a fixed getnewtoken segment, outside the mba
        /// prefix. It takes no input beyond the authenticated caller.
        /// </summary>
        [Route("~/api/InvoiceByMatter/v{version:regex(1|2)}/getnewtoken")]
        [HttpGet]
        public JSResponse<string> GetNewToken()
        {
            // The envelope's model is the token string returned by the service.
            JSResponse<string> jsResponse = new JSResponse<string>();
            UserViewModel vm = new UserViewModel();
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Trace,
                logLevelOfLogger = vm.logLevel,
                message = "GetNewToken Get Request Start"
            });

            IManageMatterInvoice manageMatterInvoice = new ManageMatterInvoice();

            try
            {
                // The InitializeDomain call below uses Matter/View with the App.CP.ClientId list,
                // the same inputs as the last-payment and balance endpoints.
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //this api is different from the rest by needing to the accountId method to be added.
                if (!manageDomain.InitializeDomain(ref vm, principal, Request, Domain.Setting.Service.AuthDomain.Matter, Domain.Setting.Service.AuthLevel.View, new List<string>() { LorraTia.Common.Models.App.CP.ClientId }, new Domain.Stat.Model.StatModel() { type = "Q", optionId = "W_MATTER" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Controller failed to Initialize.",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }


                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "Call to GetNewToken Start",
                    username = vm.user.webUserID
                });
                // The service gets only the view model, so the token depends on the caller set up
                // by InitializeDomain and nothing from the request itself.
                string item = manageMatterInvoice.GetNewToken(vm);


                jsResponse.success = true;
                jsResponse.model = item;


                // Only null counts as failure; any non-null string is returned as the token with
                // success true.
                if (item == null)
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("nullError", new List<string>() { "Execution Returned A Null" });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "Execution Returned A Null",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "GetNewToken Get Request Success",
                    username = vm.user.webUserID
                });
            }
            catch (HttpResponseException)
            {
                // Passes the deliberate 500 for a null token through as built.
                throw;
            }
            catch (Exception ex)
            {
                // Other exceptions are reported as "Failed to Retrieve Data" with their messages.
                jsResponse.success = false;
                List<string> errList = new List<string>();
                errList.Add("Failed to Retrieve Data");
                errList.Add(ex.Message);
                if (ex.InnerException != null) { errList.Add(ex.InnerException.Message); };
                jsResponse.error.Add("apiError", errList);

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = vm.logLevel,
                    message = "GetNewToken Get Request Failure",
                    ex = ex,
                    username = vm.user.webUserID
                });

                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
            }
            string response = JsonConvert.SerializeObject(jsResponse.model);
            // Reached only with a non-null token set as the model.
            return jsResponse;
        }

        /// <summary>
        /// POST under the payment root with a getsurcharge segment. It takes the same
        /// MatterPaymentModel body as the payment action.
        /// </summary>
        [Route("~/api/payment/v{version:regex(1|2)}/getsurcharge")]
        [HttpPost]
        public JSResponse<double> GetSurcharge([FromBody]LorraTia.Domain.Matter.Model.MatterPaymentModel matterPaymentModel)
        {
            // The controller never assigns model. The number the client sees is whatever the
            // service wrote into jsResponse, or 0.0, the default of double, if it wrote nothing.
            JSResponse<double> jsResponse = new JSResponse<double>();
            UserViewModel vm = new UserViewModel();
            // A separate invoice service instance is created here, outside the try, as in the
            // other invoice actions.
            IManageMatterInvoice manageMatterInvoice = new ManageMatterInvoice();

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Trace,
                logLevelOfLogger = vm.logLevel,
                message = "AddCreditCardPayment Insert Request Start"
            });

            try
            {
                // The InitializeDomain call below uses the same LawNote/Insert check, three-client
                // list and stat type C as the card and payment actions.
                ClaimsPrincipal principal = User as ClaimsPrincipal;

                //this api is different from the rest by needing to the accountId method to be added.
                if (!manageDomain.InitializeDomain(ref vm, principal, Request, Domain.Setting.Service.AuthDomain.LawNote, Domain.Setting.Service.AuthLevel.Insert, new List<string>() { LorraTia.Common.Models.App.CP.ClientId, LorraTia.Common.Models.App.M.ClientId, LorraTia.Common.Models.App.CSTS.ClientId }, new Domain.Stat.Model.StatModel() { type = "C", optionId = "W_LAWNOTE" }, jsResponse))
                {
                    jsResponse.success = false;
                    jsResponse.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "AddCreditCardPayment Controller failed to Initialize.",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
                }


                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "Call to Process Payment Start",
                    username = vm.user.webUserID
                });
                // GetSurcharge returns only a bool status. As with ProcessPayment, that bool is
                // copied into success, and the figure itself can only travel through jsResponse.
                var status = manageMatterInvoice.GetSurcharge(vm, matterPaymentModel, jsResponse);

                jsResponse.success = status;

                // The false branch serializes jsResponse to a JSON string before placing it in the
                // HttpError, so callers parse the "message" value as text, as with the payment
                // endpoint.
                if (!status)
                {
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Trace,
                        logLevelOfLogger = vm.logLevel,
                        message = "AddCreditCardPayment Execution Failed. Payment processing failed.  APX may have rejected the transaction or updating ZalsaLix may have failed.",
                        username = vm.user.webUserID
                    });

                    jsResponse.paging = null;
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JsonConvert.SerializeObject(jsResponse) } }));
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Trace,
                    logLevelOfLogger = vm.logLevel,
                    message = "AddCreditCardPayment Insert Request Success",
                    username = vm.user.webUserID
                });
            }
            catch (HttpResponseException)
            {
                // Deliberate 500s pass through unchanged.
                throw;
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are wrapped with the "Failed to Add Data" heading used by
                // the write actions.
                jsResponse.success = false;
                List<string> errList = new List<string>();
                errList.Add("Failed to Add Data");
                errList.Add(ex.Message);
                if (ex.InnerException != null) { errList.Add(ex.InnerException.Message); };
                jsResponse.error.Add("apiError", errList);

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = vm.logLevel,
                    message = "AddCreditCardPayment Insert Request Failure",
                    ex = ex,
                    username = vm.user.webUserID
                });

                jsResponse.paging = null;
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", jsResponse } }));
            }

            // On success the envelope carries success true and whatever surcharge value the
            // service placed in it.
            return jsResponse;
        }

        #endregion
    }
}
