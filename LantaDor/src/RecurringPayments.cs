/*
 * Wraps the payment-schedule endpoints of a remote merchant web API in a COM-visible class, with
 * one public method per operation. Each public method builds a URL from the caller's base address,
 * the version string in _apiVersion and an operation path. It sends the request through ApiHelper
 * with the caller's token and parses the reply as JSON. On success it copies the reply's Item
 * property into responseOut as text and returns true. Any exception, whether from building,
 * sending or parsing, is turned into a message by ExceptionHelper and reported as false. The
 * create methods first serialize a schedule model through a private Get...RequestBody helper.
 */
using LantaDor.Constants;
using LantaDor.Helpers;
using LantaDor.Models.RecurringPayments;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.InteropServices;

namespace LantaDor
{
    /// <summary>
    /// The fixed GUID and ComVisible attribute expose this class to COM callers under a stable
    /// class identity, so changing the GUID changes the identity those callers bind to.
    /// </summary>
    [Guid("fd5bf897-fbe9-4ad7-bc3f-3350dd1e2148"), ComVisible(true)]
    public class RecurringPayments : IRecurringPayments
    {
        /// <summary>
        /// Read once per instance from the version map entry for the RecurringPayment feature.
        /// Every URL built below embeds this value, so all schedule calls share one API version.
        /// </summary>
        private readonly string _apiVersion = ConstantValues.Version_Map[ApxFeature.RecurringPayment];
        /// <summary>
        /// A public parameterless constructor is required for COM activation to create the object.
        /// </summary>
        public RecurringPayments() { }

        /// <summary>
        /// Schedules one payment on paymentDate. paymentAmount is an int here but is widened to
        /// double when passed to GetSinglePaymentRequestBody. The JSON field names and the meaning
        /// of the amount unit come from the RequestSinglePaymentSchedule model, not from this
        /// method.
        /// </summary>
        public bool CreateSinglePayment(
            string aPXURL,
            string token,
            string externalId,
            string paymentDate,
            int paymentAmount,
            string paymentMethodId,
            string payerId,
            int merchantProfileId,
            int merchantId,
            string matterNames,
            string invoiceId,
            string emailAddress,
            string firmName,
            string firmContactName,
            string applicationId,
            string currencyCode,
            ref string responseOut)
        {

            // URL building, the call and JSON parsing all sit inside the try, so the COM caller
            // gets a bool plus responseOut text instead of an exception.
            try
            {
                // aPXURL is used exactly as given. A trailing slash on it produces a doubled slash
                // before api, so callers should pass the base address without one.
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/singlePayment";
                // The helper's parameter order differs from this method's: paymentDate comes first
                // and currencyCode comes before invoiceId. Several neighbouring arguments are
                // strings, so a swap here would compile and send wrong values.
                string body = GetSinglePaymentRequestBody(paymentDate, externalId, paymentAmount, paymentMethodId, payerId, merchantProfileId, merchantId, matterNames, currencyCode, invoiceId, emailAddress, firmName, firmContactName, applicationId);
                // CreateWebRequest builds a POST that carries the token and the JSON body.
                // GetWebResponse performs the call and returns the reply text, which the next step
                // requires to be a JSON object.
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Post, url, token, body);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                // JObject.Parse throws if the reply is not a JSON object. If Item is missing, the
                // indexer yields null and ToString throws. Both cases end in the catch and return
                // false.
                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                // On failure responseOut holds ExceptionHelper's text rather than an Item payload,
                // so callers must check the return value before treating responseOut as API data.
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Creates a weekly schedule. The dates, numberOfPayments, totalAmount and paymentAmount
        /// are passed through unchanged, and nothing here checks them against each other. For
        /// example, 4 payments of 250 with a total of 900 are sent as given. Both amounts are ints
        /// widened to double by the body helper.
        /// </summary>
        public bool CreateWeeklyPayments(
            string aPXURL,
            string token,
            string externalId,
            string scheduleStartDate,
            string lastPaymentDate,
            int numberOfPayments,
            int totalAmount,
            int paymentAmount,
            int dayOfWeek,
            string paymentMethodId,
            string payerId,
            int merchantProfileId,
            int merchantId,
            string matterNames,
            string invoiceId,
            string emailAddress,
            string firmName,
            string firmContactName,
            string applicationId,
            string currencyCode,
            ref string responseOut)
        {

            try
            {
                // Only the endpoint segment, weeklyPayments, separates this call from
                // CreateBiWeeklyPayments; both send the same body shape.
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/weeklyPayments";
                // dayOfWeek is the first argument to the helper, ahead of the dates, although it
                // comes later among this method's parameters.
                string body = GetWeeklyPaymentRequestBody(dayOfWeek, scheduleStartDate, lastPaymentDate, numberOfPayments, totalAmount, externalId, paymentAmount, paymentMethodId, payerId, merchantProfileId, merchantId, matterNames, currencyCode, invoiceId, emailAddress, firmName, firmContactName, applicationId);
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Post, url, token, body);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Takes exactly the same inputs as CreateWeeklyPayments, including dayOfWeek.
        /// </summary>
        public bool CreateBiWeeklyPayments(
            string aPXURL,
            string token,
            string externalId,
            string scheduleStartDate,
            string lastPaymentDate,
            int numberOfPayments,
            int totalAmount,
            int paymentAmount,
            int dayOfWeek,
            string paymentMethodId,
            string payerId,
            int merchantProfileId,
            int merchantId,
            string matterNames,
            string invoiceId,
            string emailAddress,
            string firmName,
            string firmContactName,
            string applicationId,
            string currencyCode,
            ref string responseOut)
        {

            try
            {
                // The biWeeklyPayments segment is the only thing that selects the two-week
                // interval.
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/biWeeklyPayments";
                // The body is built by the weekly helper, so RequestWeeklyPaymentSchedule defines
                // the JSON for both weekly and bi-weekly schedules. Any change to that model
                // changes both requests.
                string body = GetWeeklyPaymentRequestBody(dayOfWeek, scheduleStartDate, lastPaymentDate, numberOfPayments, totalAmount, externalId, paymentAmount, paymentMethodId, payerId, merchantProfileId, merchantId, matterNames, currencyCode, invoiceId, emailAddress, firmName, firmContactName, applicationId);
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Post, url, token, body);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Creates a monthly schedule in which dayOfMonth picks the payment day within each month.
        /// No range check is made here, so the value is sent as given.
        /// </summary>
        public bool CreateMonthlyPayments(
            string aPXURL,
            string token,
            string externalId,
            string scheduleStartDate,
            string lastPaymentDate,
            int numberOfPayments,
            int totalAmount,
            int paymentAmount,
            int dayOfMonth,
            string paymentMethodId,
            string payerId,
            int merchantProfileId,
            int merchantId,
            string matterNames,
            string invoiceId,
            string emailAddress,
            string firmName,
            string firmContactName,
            string applicationId,
            string currencyCode,
            ref string responseOut)
        {

            try
            {
                // Apart from the endpoint segment, the request flow is the same as the weekly
                // call.
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/monthlyPayments";
                // dayOfMonth becomes the first constructor argument of
                // RequestMontlyPaymentSchedule, ahead of the dates.
                string body = GetMonthlyPaymentRequestBody(dayOfMonth, scheduleStartDate, lastPaymentDate, numberOfPayments, totalAmount, externalId, paymentAmount, paymentMethodId, payerId, merchantProfileId, merchantId, matterNames, currencyCode, invoiceId, emailAddress, firmName, firmContactName, applicationId);
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Post, url, token, body);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Creates a semi-monthly schedule. It takes a flag, isPayOnLastDayOfMonth, instead of a
        /// day number, and the flag is passed to the model as given.
        /// </summary>
        public bool CreateSemiMonthlyPayments(
            string aPXURL,
            string token,
            string externalId,
            string scheduleStartDate,
            string lastPaymentDate,
            int numberOfPayments,
            int totalAmount,
            int paymentAmount,
            bool isPayOnLastDayOfMonth,
            string paymentMethodId,
            string payerId,
            int merchantProfileId,
            int merchantId,
            string matterNames,
            string invoiceId,
            string emailAddress,
            string firmName,
            string firmContactName,
            string applicationId,
            string currencyCode,
            ref string responseOut)
        {

            try
            {
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/semiMonthlyPayments";
                // The flag is the first argument to GetSemiMonthlyPaymentRequestBody, where a day
                // number appears in the other create helpers.
                string body = GetSemiMonthlyPaymentRequestBody(isPayOnLastDayOfMonth, scheduleStartDate, lastPaymentDate, numberOfPayments, totalAmount, externalId, paymentAmount, paymentMethodId, payerId, merchantProfileId, merchantId, matterNames, currencyCode, invoiceId, emailAddress, firmName, firmContactName, applicationId);
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Post, url, token, body);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Creates a quarterly schedule, which needs both dayOfMonth and month.
        /// </summary>
        public bool CreateQuarterlyPayments(
            string aPXURL,
            string token,
            string externalId,
            string scheduleStartDate,
            string lastPaymentDate,
            int numberOfPayments,
            int totalAmount,
            int paymentAmount,
            int dayOfMonth,
            int month,
            string paymentMethodId,
            string payerId,
            int merchantProfileId,
            int merchantId,
            string matterNames,
            string invoiceId,
            string emailAddress,
            string firmName,
            string firmContactName,
            string applicationId,
            string currencyCode,
            ref string responseOut)
        {

            try
            {
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/quarterlyPayments";
                // dayOfMonth and month are both ints and are passed to the helper in that order.
                // Swapping them would still compile, so for example day 15 of month 2 would be
                // sent as day 2 of month 15.
                string body = GetQuarterlyPaymentRequestBody(dayOfMonth, month, scheduleStartDate, lastPaymentDate, numberOfPayments, totalAmount, externalId, paymentAmount, paymentMethodId, payerId, merchantProfileId, merchantId, matterNames, currencyCode, invoiceId, emailAddress, firmName, firmContactName, applicationId);
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Post, url, token, body);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Sends an HTTP DELETE with no body to the schedule's own path.
        /// </summary>
        public bool DeletePaymentSchedule(
            string aPXURL,
            string token,
            string scheduleId,
            ref string responseOut)
        {

            try
            {
                // scheduleId is appended as-is with no encoding, so it must already be a valid URL
                // path segment.
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/" + scheduleId;
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Delete, url, token);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Only the payment method, payer, email address and application id can be changed through
        /// this call.
        /// </summary>
        public bool UpdatePaymentSchedule(
            string aPXURL,
            string token,
            string scheduleId,
            string paymentMethodId,
            string payerId,
            string emailAddress,
            string applicationId,
            ref string responseOut)
        {

            try
            {
                // Unlike the create methods, the body is built inline from
                // UpdatePaymentScheduleDto rather than through a private helper.
                var dto = new UpdatePaymentScheduleDto
                {
                    PaymentMethodId = paymentMethodId,
                    PayerId = payerId,
                    EmailAddress = emailAddress,
                    ApplicationId = applicationId
                };
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/" + scheduleId;
                var body = JsonConvert.SerializeObject(dto);
                // The request is a PUT to the same path that DeletePaymentSchedule sends DELETE
                // to; only the HTTP method distinguishes the two.
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Put, url, token, body);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Suspends a schedule starting from the given date.
        /// </summary>
        public bool SuspendPaymentSchedule(
            string aPXURL,
            string token,
            string scheduleId,
            string date,
            ref string responseOut)
        {

            try
            {
                // Both scheduleId and date travel in the path, not the body. The date string is
                // inserted unencoded, so it must not contain slashes or other characters that
                // would split or break the path.
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/suspendSchedule/" + scheduleId + "/" + date;
                // An empty string is passed as the POST body because every parameter is already in
                // the URL.
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Post, url, token, "");
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Counterpart to SuspendPaymentSchedule. It takes only the schedule id, with no date.
        /// </summary>
        public bool CancelScheduleSuspension(
            string aPXURL,
            string token,
            string scheduleId,
            ref string responseOut)
        {

            try
            {
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/cancelScheduleSuspension/" + scheduleId;
                // Posts an empty body, as the suspend and resume calls do.
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Post, url, token, "");
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Resumes a schedule from the given date, using the same path shape as
        /// SuspendPaymentSchedule.
        /// </summary>
        public bool ResumeSchedule(
            string aPXURL,
            string token,
            string scheduleId,
            string date,
            ref string responseOut)
        {

            try
            {
                // As with suspension, the date is an unencoded path segment placed after
                // scheduleId.
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/resumeSchedule/" + scheduleId + "/" + date;
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Post, url, token, "");
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads a schedule's status with a GET. CreateWebRequest is called without a body
        /// argument.
        /// </summary>
        public bool GetScheduleStatus(
            string aPXURL,
            string token,
            string scheduleId,
            ref string responseOut)
        {

            try
            {
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/scheduleStatus/" + scheduleId;
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Get, url, token);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// This query is keyed by scheduleId alone. The failing, failed and pending queries also
        /// need the merchant profile.
        /// </summary>
        public bool GetScheduleSuccessfulPayments(
            string aPXURL,
            string token,
            string scheduleId,
            ref string responseOut)
        {

            try
            {
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/successfulPayments/" + scheduleId;
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Get, url, token);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }
        /// <summary>
        /// Here merchantProfileId precedes scheduleId in the path. For example, profile 12 and
        /// schedule abc give a path ending in failingPayments/12/abc.
        /// </summary>
        public bool GetScheduleFailingPayments(
            string aPXURL,
            string token,
            int merchantProfileId,
            string scheduleId,
            ref string responseOut)
        {

            try
            {
                // String interpolation produces the same concatenated form as the methods above.
                // The int merchantProfileId is formatted as plain digits.
                string url = $"{aPXURL}/api/merchantwebapi/{_apiVersion}/paymentSchedule/failingPayments/{merchantProfileId}/{scheduleId}";
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Get, url, token);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }
        /// <summary>
        /// Same path layout as GetScheduleFailingPayments, under the failedPayments segment.
        /// </summary>
        public bool GetScheduleFailedPayments(
            string aPXURL,
            string token,
            int merchantProfileId,
            string scheduleId,
            ref string responseOut)
        {

            try
            {
                string url = $"{aPXURL}/api/merchantwebapi/{_apiVersion}/paymentSchedule/failedPayments/{merchantProfileId}/{scheduleId}";
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Get, url, token);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }
        /// <summary>
        /// Same path layout as GetScheduleFailingPayments, under the pendingPayments segment.
        /// </summary>
        public bool GetSchedulePendingPayments(
            string aPXURL,
            string token,
            int merchantProfileId,
            string scheduleId,
            ref string responseOut)
        {

            try
            {
                string url = $"{aPXURL}/api/merchantwebapi/{_apiVersion}/paymentSchedule/pendingPayments/{merchantProfileId}/{scheduleId}";
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Get, url, token);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Lists schedules for one merchant profile. The profile id is the only path parameter.
        /// </summary>
        public bool GetSchedules(
            string aPXURL,
            string token,
            int merchantProfileId,
            ref string responseOut)
        {
            try
            {
                string url = $"{aPXURL}/api/merchantwebapi/{_apiVersion}/paymentSchedule/schedules/{merchantProfileId}";
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Get, url, token);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }
        /// <summary>
        /// Same as GetSchedules but under suspendedSchedules, so it returns only the profile's
        /// suspended schedules.
        /// </summary>
        public bool GetSuspendedSchedules(
            string aPXURL,
            string token,
            int merchantProfileId,
            ref string responseOut)
        {
            try
            {
                string url = $"{aPXURL}/api/merchantwebapi/{_apiVersion}/paymentSchedule/suspendedSchedules/{merchantProfileId}";
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Get, url, token);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Looks up a schedule by the externalId that was supplied to one of the create methods.
        /// </summary>
        public bool GetScheduleByExternalId(
            string aPXURL, 
            string token, 
            string externalId, 
            ref string responseOut)
        {

            try
            {
                // externalId is appended unencoded, so it must be usable as a single path segment.
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/paymentSchedule/scheduleByExternalId/" + externalId;
                var webRequest = ApiHelper.CreateWebRequest(System.Net.Http.HttpMethod.Get, url, token);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Builds the single-payment JSON by constructing the model positionally and serializing it
        /// with Json.NET's default settings. The JSON property names come from the model type.
        /// </summary>
        private string GetSinglePaymentRequestBody(
            string paymentDate,
            string externalId,
            double paymentAmount,
            string paymentMethodId,
            string payerId,
            int merchantProfileId,
            int merchantId,
            string matterNames,
            string currencyCode,
            string invoiceId,
            string emailAddress,
            string firmName,
            string firmContactName,
            string applicationId)
        {
            var request = new RequestSinglePaymentSchedule(
                paymentDate,
                externalId,
                paymentAmount,
                paymentMethodId,
                payerId,
                merchantProfileId,
                merchantId,
                matterNames,
                currencyCode,
                invoiceId,
                emailAddress,
                firmName,
                firmContactName,
                applicationId
            );
            return JsonConvert.SerializeObject(request);
        }

        /// <summary>
        /// Serves both the weekly and bi-weekly endpoints. Amounts arrive as double because the
        /// callers' int values are widened on the call.
        /// </summary>
        private string GetWeeklyPaymentRequestBody(
            int dayOfWeek,
            string scheduleStartDate,
            string lastPaymentDate,
            int numberOfPayments,
            double totalAmount,
            string externalId,
            double paymentAmount,
            string paymentMethodId,
            string payerId,
            int merchantProfileId,
            int merchantId,
            string matterNames,
            string currencyCode,
            string invoiceId,
            string emailAddress,
            string firmName,
            string firmContactName,
            string applicationId)
        {
            var request = new RequestWeeklyPaymentSchedule(
                dayOfWeek,
                scheduleStartDate,
                lastPaymentDate,
                numberOfPayments,
                totalAmount,
                externalId,
                paymentAmount,
                paymentMethodId,
                payerId,
                merchantProfileId,
                merchantId,
                matterNames,
                currencyCode,
                invoiceId,
                emailAddress,
                firmName,
                firmContactName,
                applicationId
            );
            return JsonConvert.SerializeObject(request);
        }

        /// <summary>
        /// Builds the monthly body from RequestMontlyPaymentSchedule. The type name is used as it
        /// stands.
        /// </summary>
        private string GetMonthlyPaymentRequestBody(
            int dayOfMonth,
            string scheduleStartDate,
            string lastPaymentDate,
            int numberOfPayments,
            double totalAmount,
            string externalId,
            double paymentAmount,
            string paymentMethodId,
            string payerId,
            int merchantProfileId,
            int merchantId,
            string matterNames,
            string currencyCode,
            string invoiceId,
            string emailAddress,
            string firmName,
            string firmContactName,
            string applicationId)
        {
            var request = new RequestMontlyPaymentSchedule(
                dayOfMonth,
                scheduleStartDate,
                lastPaymentDate,
                numberOfPayments,
                totalAmount,
                externalId,
                paymentAmount,
                paymentMethodId,
                payerId,
                merchantProfileId,
                merchantId,
                matterNames,
                currencyCode,
                invoiceId,
                emailAddress,
                firmName,
                firmContactName,
                applicationId
            );
            return JsonConvert.SerializeObject(request);
        }

        /// <summary>
        /// Builds the semi-monthly body, with the last-day flag in the position where a day number
        /// goes in the other helpers.
        /// </summary>
        private string GetSemiMonthlyPaymentRequestBody(
            bool isPayOnLastDayOfMonth,
            string scheduleStartDate,
            string lastPaymentDate,
            int numberOfPayments,
            double totalAmount,
            string externalId,
            double paymentAmount,
            string paymentMethodId,
            string payerId,
            int merchantProfileId,
            int merchantId,
            string matterNames,
            string currencyCode,
            string invoiceId,
            string emailAddress,
            string firmName,
            string firmContactName,
            string applicationId)
        {
            var request = new RequestSemiMonthlyPaymentSchedule(
                isPayOnLastDayOfMonth,
                scheduleStartDate,
                lastPaymentDate,
                numberOfPayments,
                totalAmount,
                externalId,
                paymentAmount,
                paymentMethodId,
                payerId,
                merchantProfileId,
                merchantId,
                matterNames,
                currencyCode,
                invoiceId,
                emailAddress,
                firmName,
                firmContactName,
                applicationId
            );
            return JsonConvert.SerializeObject(request);
        }

        /// <summary>
        /// The only helper with two scheduling values, dayOfMonth then month. They must stay in
        /// that order to match QuarterlyPaymentRequest's constructor.
        /// </summary>
        private string GetQuarterlyPaymentRequestBody(
            int dayOfMonth,
            int month,
            string scheduleStartDate,
            string lastPaymentDate,
            int numberOfPayments,
            double totalAmount,
            string externalId,
            double paymentAmount,
            string paymentMethodId,
            string payerId,
            int merchantProfileId,
            int merchantId,
            string matterNames,
            string currencyCode,
            string invoiceId,
            string emailAddress,
            string firmName,
            string firmContactName,
            string applicationId)
        {
            var request = new QuarterlyPaymentRequest(
                dayOfMonth,
                month,
                scheduleStartDate,
                lastPaymentDate,
                numberOfPayments,
                totalAmount,
                externalId,
                paymentAmount,
                paymentMethodId,
                payerId,
                merchantProfileId,
                merchantId,
                matterNames,
                currencyCode,
                invoiceId,
                emailAddress,
                firmName,
                firmContactName,
                applicationId
            );
            return JsonConvert.SerializeObject(request);
        }

    }
}
