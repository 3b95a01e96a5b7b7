/*
 * Exposes to COM callers the merchant onboarding calls of a remote web API. Each public method
 * builds an endpoint URL from apxUrl, sends one authenticated request through ApiHelper with the
 * given token, and takes a single property out of the JSON reply. Every public method returns true
 * on success and false after catching any exception, and in the false case responseOut holds the
 * text from ExceptionHelper.HandleException. Apply, AddTrustAccount and EmailNotifications also
 * show the returned URL in a modal WebViewForm and block until it closes. Apply and
 * SaveRegistration both use GetSaveRegistrationRequestBody to turn the caller's firm and contact
 * JSON into the posted body, and nothing is kept between calls.
 */
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Web;
using LantaDor.APXN.Models.Onboarding;
using LantaDor.APXN.Objects.Onboarding;
using LantaDor.APXN.UI;
using LantaDor.Common.Utils;
using LantaDor.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LantaDor.APXN
{
    /// <summary>
    /// ComVisible with a fixed Guid lets COM clients create this class; they read success from the
    /// bool return and read the payload or error text from responseOut.
    /// </summary>
    [ComVisible(true)]
    [Guid("e8609aaa-0624-451d-9a30-db7495496d5e")]
    public class Onboarding : IOnboarding
    {
        /// <summary>
        /// Sends the same save_registration request as SaveRegistration, but instead of returning
        /// boardingUrl it opens that URL in a modal WebViewForm sized 900 and 1300. On success
        /// responseOut is left as the caller passed it in.
        /// </summary>
        public bool Apply(string apxUrl, string token, string applicationId, string firmInfo, string contactInfo, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/save_registration";
                var reqBody = GetSaveRegistrationRequestBody(applicationId, firmInfo, contactInfo);
                var request = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, reqBody);
                var response = ApiHelper.GetWebResponse(request);
                // If the reply has no boardingUrl property, the JObject indexer yields null and
                // ToString throws, so the catch below reports false; the same applies to every
                // property read in this class.
                var boardingUrl = JObject.Parse(response)["boardingUrl"].ToString();
                var dialog = new WebViewForm("APX", boardingUrl, 900, 1300);
                // ShowDialog blocks until the user closes the form, so true is returned only after
                // the window is gone.
                dialog.ShowDialog();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Fetches the same trust account URL as GetTrustAccountUrl, then shows it in a modal form
        /// that is handed a TrustAccountScripting instance under the name trustAccount.
        /// </summary>
        public bool AddTrustAccount(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/get_trust_account_url?merchantId={merchantId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token);
                var response = ApiHelper.GetWebResponse(request);
                var boardingUrl = JObject.Parse(response)["trustAccountUrl"].ToString();
                var eventObject = new TrustAccountScripting();
                var dialog = new WebViewForm("APX - Add Trust Account", boardingUrl, 450, 950, "trustAccount", eventObject);
                dialog.ShowDialog();
                // TrustAccountObj is read only after ShowDialog returns. If it is still null,
                // responseOut becomes an empty string; otherwise it becomes that object's JSON. A
                // true result with empty output therefore means the object was never set.
                responseOut = eventObject.TrustAccountObj == null ? "" : JsonConvert.SerializeObject(eventObject.TrustAccountObj);
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the boardingUrl string itself in responseOut and opens no window.
        /// </summary>
        public bool GetRegistrationUrl(string apxUrl, string token, string applicationId, string customerId, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/get_registration_url?applicationId={applicationId}&applicationCustomerId={customerId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token);
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["boardingUrl"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        public bool GetRegistrationStatus(string apxUrl, string token, string customerId, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/get_registration_status?applicationCustomerId={customerId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token);
                var response = ApiHelper.GetWebResponse(request);
                // JToken.ToString gives the merchant object as indented JSON text, so the caller
                // gets a string and has to parse it again.
                responseOut = JObject.Parse(response)["merchant"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Same request as AddTrustAccount, but the URL is only returned and not shown.
        /// </summary>
        public bool GetTrustAccountUrl(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/get_trust_account_url?merchantId={merchantId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token);
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["trustAccountUrl"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        public bool SaveRegistration(string apxUrl, string token, string applicationId, string firmInfo, string contactInfo, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/save_registration";
                var reqBody = GetSaveRegistrationRequestBody(applicationId, firmInfo, contactInfo);
                var request = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, reqBody);
                var response = ApiHelper.GetWebResponse(request);
                var boardingUrl = JObject.Parse(response)["boardingUrl"].ToString();
                responseOut = boardingUrl;
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        public bool GetNotificationsUrl(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/get_notifications_url?merchantId={merchantId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token);
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["notificationsUrl"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Same request as GetNotificationsUrl, but the URL is shown in a modal form sized 800 and
        /// 1100, and responseOut is not touched on success.
        /// </summary>
        public bool EmailNotifications(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/get_notifications_url?merchantId={merchantId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token);
                var response = ApiHelper.GetWebResponse(request);
                var notificationUrl = JObject.Parse(response)["notificationsUrl"].ToString();
                var dialog = new WebViewForm("APX - Email Notifications", notificationUrl, 800, 1100);
                dialog.ShowDialog();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Deserializes firmInfo and contactInfo and copies their fields into one flat
        /// RequestSaveRegistration. ApplicationId comes from the argument and CustomerId from the
        /// firm JSON. This method has no try of its own: malformed JSON, or a JSON literal null
        /// that leaves firm or contact null, throws here, and the calling method turns that into
        /// false.
        /// </summary>
        private string GetSaveRegistrationRequestBody(string applicationId, string firmInfo, string contactInfo)
        {
            var firm = JsonConvert.DeserializeObject<FirmInfo>(firmInfo);
            var contact = JsonConvert.DeserializeObject<ContactInfo>(contactInfo);
            var requestBody = new RequestSaveRegistration
            {
                ApplicationId = applicationId,
                CustomerId = firm.CustomerId,
                FirmName = firm.FirmName,
                Address1 = firm.Address1,
                Address2 = firm.Address2,
                City = firm.City,
                State = firm.State,
                Zip = firm.Zip,
                Phone = firm.Phone.GetNumber(),
                Email = firm.Email,
                Website = firm.Website,
                EIN = firm.EIN.GetNumber(),
                FirstName = contact.FirstName,
                LastName = contact.LastName,
                Role = contact.Role,
                ContactPhone = contact.Phone.GetNumber(),
                ContactEmail = contact.Email
            };
            // Wrapping the body in an anonymous object makes the posted JSON a single top-level
            // data property that holds the registration fields.
            return JsonConvert.SerializeObject(new {data = requestBody});
        }
    }
}
