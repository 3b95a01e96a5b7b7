/*
 * Drives the PayNow payment-request lifecycle through the merchant web API for COM callers: it
 * creates a request, deletes it, and queries the request status, a single payment's status, or
 * successful payments in a date range. Every network method follows the same pattern. It joins the
 * base URL with the version stored for the PayNow feature, sends the call through ApiHelper, and
 * returns true with the Item text, or false with ExceptionHelper's text. Creating a request relies
 * on GetCreatePaymentRequestBody, which merges several JSON fragments into one body.
 * GetPaymentRequestBody exposes that same merge without sending anything.
 */
using LantaDor.Constants;
using LantaDor.Helpers;
using LantaDor.Models;
using LantaDor.Models.PayNow;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace LantaDor
{
    [ComVisible(true)]
    [Guid("e060eb08-5920-4e56-b74f-b5b205113298")]
    public class PayNowNew : IPayNowNew
    {
        private readonly string _apiVersion = ConstantValues.Version_Map[ApxFeature.PayNow];

        public bool AddPaymentRequest(string apxUrl, string token, string firmInfo, string tfaInfo, string billingInfo, string emailInfo, string countryCode, ref string responseOut)
        {
            try
            {
                var requestUrl = apxUrl + "/api/merchantwebapi/" + _apiVersion + "/paynow/paymentrequest";
                // Building the body inside the try means malformed JSON input or a failed currency
                // lookup is reported as false, like a network failure.
                var requestBody = GetCreatePaymentRequestBody(firmInfo, tfaInfo, billingInfo, emailInfo, countryCode);
                var webRequest = ApiHelper.CreateWebRequest(HttpMethod.Post, requestUrl, token, requestBody);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                responseOut = JObject.Parse(webResponse)["Item"].ToString();
                return true;
            }
            catch (Exception e)
            {
                responseOut = ExceptionHelper.HandleException(e, null);
                return false;
            }
        }

        /// <summary>
        /// Lets a caller see the exact JSON that AddPaymentRequest would post. Errors come back as
        /// text, not as a flag.
        /// </summary>
        public string GetPaymentRequestBody(string firmInfo, string tfaInfo, string billingInfo, string emailInfo, string countryCode)
        {
            try
            {
                return GetCreatePaymentRequestBody(firmInfo, tfaInfo, billingInfo, emailInfo, countryCode);
            }
            catch (Exception e)
            {
                // A null InnerException interpolates as empty, so the caller then receives just
                // "Error " with no detail.
                return $"Error {e.InnerException}";
            }
        }

        public bool DeletePaymentRequest(string apxUrl, string token, string payNowTokenID, ref string responseOut)
        {
            try
            {
                // The token id travels as a query parameter on the same resource path that
                // AddPaymentRequest posts to.
                var url = apxUrl + "/api/merchantwebapi/" + _apiVersion + "/paynow/paymentrequest/?payNowTokenId=" + payNowTokenID;
                var webRequest = ApiHelper.CreateWebRequest(HttpMethod.Delete, url, token, null);
                var webResponse = ApiHelper.GetWebResponse(webRequest);
                responseOut = JObject.Parse(webResponse)["Item"].ToString();
                return true;
            }
            catch (Exception e)
            {
                responseOut = ExceptionHelper.HandleException(e, null);
                return false;
            }
        }

        public bool GetPaymentRequestStatus(string apxUrl, string token, string payNowTokenID, ref string responseOut)
        {
            try
            {
                var url = apxUrl + "/api/merchantwebapi/" + _apiVersion + "/paynow/paymentrequest/status/?payNowTokenId=" + payNowTokenID;
                var webRequest = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token, null);
                var webResponse = ApiHelper.GetWebResponse(webRequest);
                responseOut = JObject.Parse(webResponse)["Item"].ToString();
                return true;
            }
            catch (Exception e)
            {
                responseOut = ExceptionHelper.HandleException(e, null);
                return false;
            }
        }

        public bool GetPaymentStatus(string apxUrl, string token, string payNowTokenID, ref string responseOut)
        {
            try
            {
                var requestUrl = apxUrl + "/api/merchantwebapi/" + _apiVersion + "/paynow/payment/status/?payNowTokenId=" + payNowTokenID;
                var webRequest = ApiHelper.CreateWebRequest(HttpMethod.Get, requestUrl, token, null);
                var webResponse = ApiHelper.GetWebResponse(webRequest);
                var parsedResponse = JObject.Parse(webResponse)["Item"].ToString();
                // Drops the first and last characters of the Item text. For example, an Item of
                // [{"Status":1}] becomes {"Status":1}, which can then be read as one object. Text
                // shorter than two characters makes Substring throw, which ends as false.
                var item = parsedResponse.Substring(1, parsedResponse.Length -2);
                var itemDto = JsonConvert.DeserializeObject<PaymentStatusResponse>(item);
                // Passing the text through PaymentStatusResponse and back means the output carries
                // only that model's properties, serialized in its shape, not the raw server text.
                responseOut =  JsonConvert.SerializeObject(itemDto);
                   
                return true;
            }
            catch (Exception e)
            {
                responseOut = ExceptionHelper.HandleException(e, null);
                return false;
            }
        }

        public bool GetSuccessfulPayments(string apxUrl, string token, string startDate, string endDate, ref string responseOut)
        {
            try
            {
                // Reuses the status endpoint filtered to PaidSuccessfully, passing the enum's integer
                // value; dates go into the query string exactly as the caller formats them.
                var requestUrl = $"{apxUrl}/api/merchantwebapi/{_apiVersion}/paynow/payment/status/?startDateTime={startDate}&endDate={endDate}&payNowStatus={(int)PayNowStatus.PaidSuccessfully}";
                var webRequest = ApiHelper.CreateWebRequest(HttpMethod.Get, requestUrl, token, null);
                var webResponse = ApiHelper.GetWebResponse(webRequest);
                // Unlike GetPaymentStatus, the Item text is returned unchanged, with no trimming
                // or reshaping.
                responseOut = JObject.Parse(webResponse)["Item"].ToString();
                return true;
            }
            catch (Exception e)
            {
                responseOut = ExceptionHelper.HandleException(e, null);
                return false;
            }
        }

        /// <summary>
        /// The firmInfo JSON supplies the base request. The other fragments are deserialized
        /// separately and attached as nested objects, replacing any values firmInfo held for those
        /// properties.
        /// </summary>
        private string GetCreatePaymentRequestBody(string firmInfo, string tfaInfo, string billingInfo, string emailInfo, string countryCode)
        {
            var tfaObj = JsonConvert.DeserializeObject<TwoFactorAuthData>(tfaInfo);
            var billingObj = JsonConvert.DeserializeObject<BillingInformation>(billingInfo);
            var emailObj = JsonConvert.DeserializeObject<EmailData>(emailInfo);

            // If firmInfo is the JSON literal null, this yields null and the next assignment
            // throws.
            var firmInfoObj = JsonConvert.DeserializeObject<CreatePaymentRequest>(firmInfo);
            firmInfoObj.CountryCode = countryCode;
            firmInfoObj.TwoFactorAuthData = tfaObj;
            firmInfoObj.BillingInformation = billingObj;
            firmInfoObj.EmailData = emailObj;
            // The currency is derived from the same countryCode set above, so callers never supply
            // it directly.
            firmInfoObj.CurrencyCode = ConstantValues.CurrencyCode_Map[countryCode];
            // Indented formatting makes the preview from GetPaymentRequestBody readable; the
            // server receives the same indented text.
            return JsonConvert.SerializeObject(firmInfoObj, Formatting.Indented);
        }
    }
}
