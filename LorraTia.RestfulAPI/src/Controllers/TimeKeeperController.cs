/*
 * Serves read-only HTTP GET endpoints for timekeeper records under api/timekeepers/v1 or v2: the
 * full list, lookups by name, by initials and by uid, and a rate lookup. Every action follows the
 * same sequence: it creates an empty JSResponse envelope and a UserViewModel, calls
 * manageDomain.InitializeDomain with the caller's ClaimsPrincipal and the request to authorize the
 * call and fill the user model, then asks a manager object for data and puts the result in the
 * envelope's model. Failures, and empty or null results in the list and uid lookups, become an
 * HttpResponseException with status 500 whose body holds the envelope under a "message" key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using LorraTia.Common;
using LorraTia.Common.Models;
using static LorraTia.Common.Models.App;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.TimeKeeper.Model;
using LorraTia.Domain.TimeKeeper.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System.Net.Http.Headers;


namespace LorraTia.RestfulAPI.Controllers
{
	/// <summary>
	/// Every action needs an authenticated caller. The version segment's regex constraint accepts
	/// only v1 or v2, and no action reads the version, so both versions reach the same code.
	/// </summary>
	[Authorize]
	[RoutePrefix("api/timekeepers/v{version:regex(1|2)}")]
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public class TimeKeeperController : ApiController
	{

		/// <summary>
		/// Instance fields, so each controller instance gets its own managers. The three list
		/// actions go through this field, while the uid and rate actions create their own
		/// ManageTimeKeepers locally.
		/// </summary>
		public IManageTimeKeeperViewModels manageTimeKeeperViewModels = new ManageTimeKeeperViewModels();
		/// <summary>
		/// InitializeDomain returns false when the caller may not proceed. It also takes the user
		/// model by ref and the response envelope, so it can fill in both.
		/// </summary>
		public ManageDomain manageDomain = new ManageDomain();
		/// <summary>
		/// Taken once from the static Logger.Instance. Each LogValue carries the user model's
		/// logLevel, which the logger compares against the message's own level.
		/// </summary>
		private readonly Logger log = Logger.Instance;




		/// <summary>
		/// Returns the Collection of TimeKeepers.
		/// </summary>
		[Route("")]
		public JSResponse<IQueryable<TimeKeeperViewModel>> Get()
		{

			// The model starts empty and InitializeDomain fills it later, so the start log below
			// uses a fresh model's default logLevel and has no username.
			var userModel = new UserViewModel();
			var JSResult = new JSResponse<IQueryable<TimeKeeperViewModel>>();
			// Logged before the try block, so it is written even when initialization fails.
			log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "TimeKeeperController Get Request Start" });
			try
			{

				// The cast yields null if User is not a ClaimsPrincipal, and that null is passed
				// on to InitializeDomain.
				var ctx = User as ClaimsPrincipal;

				//Initialize Domain
				if (!manageDomain.InitializeDomain(ref userModel, ctx, Request, AuthDomain.TimeKeeper, AuthLevel.View, new List<string>() { CP.ClientId }, new StatModel() { type = "Q", optionId = "W_TIMEKEEPER" }, JSResult)) {
					// This throw sits inside the try, so the catch below also handles it: the
					// envelope gains an "apiError" entry next to "initializationError", and a new
					// 500 response replaces this one.
					JSResult.success = false;
					JSResult.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
					log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Controller failed to Initialize.", username = userModel.user.webUserID });
					// Paging is cleared before each error response, so the serialized envelope
					// never carries paging data with an error.
					JSResult.paging = null;
					//Return Error
					throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
				}


				// From here on, userModel.user is expected to be filled by InitializeDomain,
				// because every log call reads its webUserID.
				log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Call to TimeKeeper Start", username = userModel.user.webUserID });
				// Returns every timekeeper visible to this user; AsQueryable only changes the
				// static type, to match the envelope's IQueryable model.
				var tkList = manageTimeKeeperViewModels.GetTimeKeeperViewModel(userModel).AsQueryable();

				// Success is set before the empty check. The checks below set it back to false, so
				// a client only sees true when the list has items.
				JSResult.success = true;
				JSResult.model = tkList;
				//Check for a null or empty response.
				if (tkList.Count() == 0) {
					// An empty list is treated as an error rather than a normal result. The client
					// gets status 500 with an "Info" entry, and the model is still set to the
					// empty list.
					JSResult.success = false;
					JSResult.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });
					log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Query Did Not Return Any Results", username = userModel.user.webUserID });
					JSResult.paging = null;
					//Return Error
					throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
				}
				if (tkList == null) {
					JSResult.success = false;
					JSResult.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
					log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Execution Returned A Null", username = userModel.user.webUserID });
					JSResult.paging = null;
					//Return Error
					throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
				}
				// Reached only when initialization passed and the query returned at least one row.
				log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "TimeKeeperController Get Request Success", username = userModel.user.webUserID });
				// Return Result
			}
			catch (Exception e)
			{
				// The catch handles failures from the manager call, and also the
				// HttpResponseExceptions thrown above, since those are raised inside the try.
				JSResult.success = false;
				var errorList = new List<string>();
				errorList.Add("Failed to Retrieve Data");
				// Only one level of InnerException is added. Deeper nested causes stay out of the
				// client message but still reach the log through ex.
				errorList.Add(e.Message);
				if (e.InnerException != null)
					errorList.Add(e.InnerException.Message);
				JSResult.error.Add("apiError", errorList);
				// Logged at Error level, unlike the Debug messages above, and includes the full
				// exception object.
				log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = userModel.logLevel, message = "TimeKeeperController Get Request Failure", ex = e, username = userModel.user.webUserID });
				// The response is always a 500 here, whatever the cause, including a denied
				// authorization.
				JSResult.paging = null;
				//Return Error
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
			}

			// Reached only on success; every other path ends in a throw.
			return JSResult;
		}



		/// <summary>
		/// Looks up timekeepers by name. `GET /api/timekeepers/v1/name/NAME
		/// </summary>
		[Route("~/api/timekeepers/v{version:regex(1|2)}/name/{name}")]
		[HttpGet]
		public JSResponse<IQueryable<TimeKeeperViewModel>> GetTimeKeepersByName(string name)
		{
			// Same flow as Get, but InitializeDomain gets a one-element list holding null instead
			// of CP.ClientId.
			var JSResult = new JSResponse<IQueryable<TimeKeeperViewModel>>();
			var userModel = new UserViewModel();
			// As in Get, this runs before initialization, so it uses the fresh model's default
			// logLevel.
			log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "GetTimeKeepersByName Get Request Start" });
			try
			{

				var ctx = User as ClaimsPrincipal;

				//Initialize Domain
				if (!manageDomain.InitializeDomain(ref userModel, ctx, Request, AuthDomain.TimeKeeper, AuthLevel.View, new List<string>() { null }, new StatModel() { type = "Q", optionId = "W_TIMEKEEPER" }, JSResult)) {
					// Failed initialization ends up in the catch below, which adds "apiError" and
					// throws a new 500.
					JSResult.success = false;
					JSResult.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
					log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Controller failed to Initialize.", username = userModel.user.webUserID });
					JSResult.paging = null;
					//Return Error
					throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
				}


				log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Call to GetTimeKeepersByName Start", username = userModel.user.webUserID });
				// The name comes unchanged from the route segment. Any matching or case rules are
				// decided inside GetTimeKeeperViewModelByName.
				var tkList = manageTimeKeeperViewModels.GetTimeKeeperViewModelByName(userModel, name).AsQueryable();

				JSResult.success = true;
				JSResult.model = tkList;
				//Check for a null or empty response.
				if (tkList.Count() == 0) {
					// No matches for the name gives status 500 with an "Info" entry, not an empty
					// success.
					JSResult.success = false;
					JSResult.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });
					log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Query Did Not Return Any Results", username = userModel.user.webUserID });
					JSResult.paging = null;
					//Return Error
					throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
				}
				if (tkList == null) {
					JSResult.success = false;
					JSResult.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
					log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Execution Returned A Null", username = userModel.user.webUserID });
					JSResult.paging = null;
					//Return Error
					throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
				}
				log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "GetTimeKeepersByName Get Request Success", username = userModel.user.webUserID });
				// Return Result
			}
			catch (Exception e)
			{
				// Builds its error list the same way as Get: a fixed text, the exception message,
				// and the inner message if there is one.
				JSResult.success = false;
				var errorList = new List<string>();
				errorList.Add("Failed to Retrieve Data");
				errorList.Add(e.Message);
				if (e.InnerException != null)
					errorList.Add(e.InnerException.Message);
				JSResult.error.Add("apiError", errorList);
				log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = userModel.logLevel, message = "GetTimeKeepersByName Get Request Failure", ex = e, username = userModel.user.webUserID });
				JSResult.paging = null;
				//Return Error
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
			}

			// Returned only when at least one timekeeper matched.
			return JSResult;
		}

		/// <summary>
		/// Looks up timekeepers by initials. `GET /api/timekeepers/v1/timekeeperinitials/INITIALS
		/// </summary>
		[Route("~/api/timekeepers/v{version:regex(1|2)}/timekeeperinitials/{TimeKeeperInitials}")]
		[HttpGet]
		public JSResponse<IQueryable<TimeKeeperViewModel>> GetTimeKeepersByTimeKeeperInitials(string TimeKeeperInitials)
		{
			// Mirrors GetTimeKeepersByName, but filters by initials and also passes a null client
			// id list.
			var JSResult = new JSResponse<IQueryable<TimeKeeperViewModel>>();
			var userModel = new UserViewModel();
			log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "GetTimeKeepersByTimeKeeperInitials Get Request Start" });
			try
			{

				var ctx = User as ClaimsPrincipal;

				//Initialize Domain
				if (!manageDomain.InitializeDomain(ref userModel, ctx, Request, AuthDomain.TimeKeeper, AuthLevel.View, new List<string>() { null }, new StatModel() { type = "Q", optionId = "W_TIMEKEEPER" }, JSResult)) {
					JSResult.success = false;
					JSResult.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
					log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Controller failed to Initialize.", username = userModel.user.webUserID });
					JSResult.paging = null;
					//Return Error
					throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
				}


				log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Call to GetTimeKeepersByTimeKeeperInitials Start", username = userModel.user.webUserID });
				// The initials come straight from the route segment.
				var tkList = manageTimeKeeperViewModels.GetTimeKeeperViewModelByTimeKeeperInitials(userModel, TimeKeeperInitials).AsQueryable();

				JSResult.success = true;
				JSResult.model = tkList;
				//Check for a null or empty response.
				if (tkList.Count() == 0) {
					// With no matching initials, the response is a 500 with an "Info" entry.
					JSResult.success = false;
					JSResult.error.Add("Info", new List<string>() { "Query Did Not Return Any Results", "Try Different Parameters" });
					log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Query Did Not Return Any Results", username = userModel.user.webUserID });
					JSResult.paging = null;
					//Return Error
					throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
				}
				if (tkList == null) {
					JSResult.success = false;
					JSResult.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
					log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Execution Returned A Null", username = userModel.user.webUserID });
					JSResult.paging = null;
					//Return Error
					throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
				}
				log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "GetTimeKeepersByTimeKeeperInitials Get Request Success", username = userModel.user.webUserID });
				// Return Result
			}
			catch (Exception e)
			{
				// Also catches the HttpResponseExceptions raised above, so their envelopes gain an
				// "apiError" entry.
				JSResult.success = false;
				var errorList = new List<string>();
				errorList.Add("Failed to Retrieve Data");
				errorList.Add(e.Message);
				if (e.InnerException != null)
					errorList.Add(e.InnerException.Message);
				JSResult.error.Add("apiError", errorList);
				log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = userModel.logLevel, message = "GetTimeKeepersByTimeKeeperInitials Get Request Failure", ex = e, username = userModel.user.webUserID });
				JSResult.paging = null;
				//Return Error
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
			}

			// Returned only when the initials matched at least one row.
			return JSResult;
		}




		/// <summary>
		/// Looks up a timekeeper by ID. `GET /api/timekeepers/v1/UID
		/// </summary>
		[Route("~/api/timekeepers/v{version:regex(1|2)}/{uid}")]
		[HttpGet]
		public JSResponse<TimeKeeperModel> GetTimeKeepersByUid(string uid)
		{
			// This action returns one TimeKeeperModel rather than a list, so its only result check
			// is for null.
			var JSResult = new JSResponse<TimeKeeperModel>();
			var userModel = new UserViewModel();
			// Created per request, unlike the shared view-model manager field. The rate action
			// does the same.
			IManageTimeKeepers manageTimeKeepers = new ManageTimeKeepers();
			log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "GetTimeKeepersByUID Get Request Start" });
			try
			{

				var ctx = User as ClaimsPrincipal;

				//Initialize Domain
				if (!manageDomain.InitializeDomain(ref userModel, ctx, Request, AuthDomain.TimeKeeper, AuthLevel.View, new List<string>() { CP.ClientId }, new StatModel() { type = "Q", optionId = "W_TIMEKEEPER" }, JSResult)) {
					// Uses the same client id list as Get (CP.ClientId), not the null list used by
					// the name and initials lookups.
					JSResult.success = false;
					JSResult.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
					log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Controller failed to Initialize.", username = userModel.user.webUserID });
					JSResult.paging = null;
					//Return Error
					throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
				}


				log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Call to Get on TimeKeeper By Uid Start", username = userModel.user.webUserID });
				// A uid with no record is expected to come back as null, which the check below
				// turns into a 500.
				var timeKeeperModel = manageTimeKeepers.GetTimeKeeperByUid(userModel, uid);

				// Set before the null check, which sets it back to false when no record is found.
				JSResult.success = true;
				JSResult.model = timeKeeperModel;
				//Check for a null response.
				if (timeKeeperModel == null) {
					// A null model gives status 500 with a "nullError" entry; the catch then adds
					// "apiError" as well.
					JSResult.success = false;
					JSResult.error.Add("nullError", new List<string>() { "Execution Returned A Null" });
					log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Execution Returned A Null", username = userModel.user.webUserID });
					JSResult.paging = null;
					//Return Error
					throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
				}
				log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "GetTimeKeepersByUID Get Request Success", username = userModel.user.webUserID });
				// Return Result
			}
			catch (Exception e)
			{
				// Gets the same apiError treatment as the other actions.
				JSResult.success = false;
				var errorList = new List<string>();
				errorList.Add("Failed to Retrieve Data");
				errorList.Add(e.Message);
				if (e.InnerException != null)
					errorList.Add(e.InnerException.Message);
				JSResult.error.Add("apiError", errorList);
				log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = userModel.logLevel, message = "GetTimeKeepersByUID Get Request Failure", ex = e, username = userModel.user.webUserID });
				JSResult.paging = null;
				//Return Error
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
			}

			// Returned only when a record was found for the uid.
			return JSResult;
		}


		/// <summary>
		/// Gets Timekeeper Rate
		/// </summary>
		[Route("~/api/timekeepers/v{version:regex(1|2)}/activityCode/{activityCode}/matterNum/{matterNum}/timeKeeperInitials/{timeKeeperInitials}/dateOfService/{dateOfService}")]
		[HttpGet]
		public JSResponse<decimal> GetTimeKeeperRate(string activityCode, string matterNum, string timeKeeperInitials, DateTime? dateOfService)
		{
			// The model is a non-nullable decimal, so it starts at zero and stays zero unless the
			// manager call succeeds.
			var JSResult = new JSResponse<decimal>();
			var userModel = new UserViewModel();
			// Also created locally instead of using a shared field.
			IManageTimeKeepers manageTimeKeepers = new ManageTimeKeepers();
			log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "GetTimeKeeperRate Get Request Start" });
			try
			{

				var ctx = User as ClaimsPrincipal;

				//Initialize Domain
				if (!manageDomain.InitializeDomain(ref userModel, ctx, Request, AuthDomain.TimeKeeper, AuthLevel.View, new List<string>() { null }, new StatModel() { type = "Q", optionId = "W_TIMEKEEPER" }, JSResult)) {
					// Initialization uses the null client id list, as in the name and initials
					// lookups.
					JSResult.success = false;
					JSResult.error.Add("initializationError", new List<string>() { "Controller failed to Initialize." });
					log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Controller failed to Initialize.", username = userModel.user.webUserID });
					JSResult.paging = null;
					//Return Error
					throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
				}


				log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "Call to Get on TimeKeeper Rate Start", username = userModel.user.webUserID });
				// The route requires all four segments; dateOfService is bound as a nullable
				// DateTime from its segment and passed on unchanged.
				var timeKeeperRate = manageTimeKeepers.GetTimeKeeperRate(userModel, activityCode, matterNum, timeKeeperInitials, dateOfService);

				// There is no empty or null check here, so whatever rate the manager returns,
				// including zero, is sent as a success.
				JSResult.success = true;
				JSResult.model = timeKeeperRate;
				log.Log(new LogValue { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = userModel.logLevel, message = "GetTimeKeeperRate Get Request Success", username = userModel.user.webUserID });
				// Return Result
			}
			catch (Exception e)
			{
				// Exceptions from the rate lookup, as well as from initialization, end here and
				// produce a 500.
				JSResult.success = false;
				var errorList = new List<string>();
				errorList.Add("Failed to Retrieve Data");
				errorList.Add(e.Message);
				if (e.InnerException != null)
					errorList.Add(e.InnerException.Message);
				JSResult.error.Add("apiError", errorList);
				log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = userModel.logLevel, message = "GetTimeKeeperRate Get Request Failure", ex = e, username = userModel.user.webUserID });
				JSResult.paging = null;
				//Return Error
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError() { { "message", JSResult } }));
			}

			// The only path that returns normally, with success true and the rate in model.
			return JSResult;
		}
	}
}
