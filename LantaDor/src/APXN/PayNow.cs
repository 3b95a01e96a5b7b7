/*
 * Exposes to COM callers the pay-now operations of the remote merchant API: creating a pay-now
 * token from caller-supplied JSON fragments, reading its status and payment request, deleting it,
 * and filling an email template. GetCreatePaymentRequestBody assembles the token request.
 * CreatePayNowToken posts that body, and GetPayNowBody only returns it. Listing payments and
 * setting the synced flag are passed to a new Payments instance, so both classes use the same
 * endpoints. Most network methods return false and put ExceptionHelper's text in responseOut when
 * anything throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Web;
using LantaDor.APXN.Models.PayNow;
using LantaDor.APXN.UI;
using LantaDor.Common;
using LantaDor.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LantaDor.APXN
{
    using Payment = LantaDor.APXN.Models.PayNow.Payment;

    /// <summary>
    /// COM registration as in the other classes. Callers read the bool result and take the payload
    /// or the error text from responseOut.
    /// </summary>
    [ComVisible(true)]
    [Guid("6847ddd2-9d38-4c1c-a7a2-c44dfc245ada")]
    public class PayNow : IPayNow
    {
        /// <summary>
        /// responseOut receives the whole raw reply body, not one extracted property as in most
        /// other methods.
        /// </summary>
        public bool CreatePayNowToken(string apxUrl, string token, string clientNumber, string matterNumber, string matterName, string firmInfo, string tfaInfo,
            string billingInfo, string emailInfo, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/create_paynow_token";
                var requestBody = GetCreatePaymentRequestBody(clientNumber, matterNumber, matterName, firmInfo, tfaInfo, billingInfo, emailInfo);
                var request = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, requestBody);
                responseOut = ApiHelper.GetWebResponse(request);
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns exactly the JSON that CreatePayNowToken would post, without any network call.
        /// Unlike that method it catches nothing, so bad input JSON throws straight to the caller.
        /// </summary>
        public string GetPayNowBody(string clientNumber, string matterNumber, string matterName, string firmInfo, string tfaInfo,
            string billingInfo, string emailInfo)
        {
            return GetCreatePaymentRequestBody(clientNumber, matterNumber, matterName, firmInfo, tfaInfo, billingInfo, emailInfo);
        }

        public bool GetPayNowStatus(string apxUrl, string token, string payNowTokenId, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/get_paynow_status?paynowTokenId={payNowTokenId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token);
                var response = ApiHelper.GetWebResponse(request);
                var responseObj = JsonConvert.DeserializeObject<StatusResponse>(response);
                // PaymentDate is parsed back to a DateTime and rewritten as a short date in the
                // current culture, which drops the time part. A null value becomes
                // DateTime.MinValue. An unparsable value throws FormatException, which the catch
                // reports as false.
                responseObj.PaymentDate = Convert.ToDateTime(responseObj.PaymentDate).ToShortDateString();
                responseOut = JsonConvert.SerializeObject(responseObj);
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Reuses Payments.GetUnsyncedPayments, then keeps only entries that are not recurring and
        /// whose Origin is exactly PayNow, compared case-sensitively. When that call fails, its
        /// error text stays in responseOut unchanged.
        /// </summary>
        public bool GetSuccessfulPayments(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            var p = new Payments();
            var success = p.GetUnsyncedPayments(apxUrl, token, merchantId, ref responseOut);
            if (success)
            {
                // This deserialize-and-filter step sits outside any try/catch, so a reply that is
                // not a JSON array of payments throws to the caller instead of returning false.
                var payNowPayments = JsonConvert.DeserializeObject<List<Payment>>(responseOut)
                    .Where(x => !x.IsRecurringPayment && x.Origin == "PayNow").ToList();
                responseOut = JsonConvert.SerializeObject(payNowPayments);
            }

            return success;
        }

        public bool GetRequestOfPayment(string apxUrl, string token, string payNowTokenId, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/get_request_of_payment?paynowTokenId={payNowTokenId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token);
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["requestOfPayment"].ToString();
                return true;
            }
            catch (Exception e)
            {
                responseOut = ExceptionHelper.HandleException(e);
                return false;
            }
        }

        public bool DeletePayNowToken(string apxUrl, string token, string payNowTokenId, ref string responseOut)
        {
            try
            {
                // Sends an HTTP DELETE and returns the message text from the reply.
                var url = $"{apxUrl}/api/merchantwebapi/delete_paynow_token?payNowTokenId={payNowTokenId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Delete, url, token);
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["message"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the template file and replaces each {{field}} placeholder with the value at the
        /// same index. For example, fields {"Total"} and values {"10.00"} turn "Due: {{Total}}"
        /// into "Due: 10.00". values must be at least as long as fields. Any exception, such as a
        /// missing file, a null array or a short values array, yields an empty string.
        /// </summary>
        public string GetEmailBody(string filePath, string[] fields, string[] values)
        {
            try
            {
                var bodyText = File.ReadAllText(filePath);
                // Replacements run one after another over the text as it grows. A value that
                // itself contains a later placeholder is therefore replaced again when that
                // field's turn comes.
                for (var i = 0; i < fields.Length; i++)
                {
                    var field = "{{" + fields[i] + "}}";
                    bodyText = bodyText.Replace(field, values[i]);
                }

                return bodyText;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Passes straight through to a new Payments instance, so behaviour and error text match
        /// Payments.SetPaymentSyncedFlag.
        /// </summary>
        public bool SetPaymentSyncedFlag(string apxUrl, string token, string merchantId, string transactionId, ref string responseOut)
        {
            var p = new Payments();
            return p.SetPaymentSyncedFlag(apxUrl, token, merchantId, transactionId, ref responseOut);
        }

        /// <summary>
        /// firmInfo is deserialized as the whole CreatePayNowTokenRequest. The two-factor, billing,
        /// email and matter parts are then assigned over it, replacing any same-named values the
        /// firm JSON carried.
        /// </summary>
        private string GetCreatePaymentRequestBody(string clientNumber, string matterNumber, string matterName, string firmInfo,
            string tfaInfo, string billingInfo, string emailInfo)
        {
            var tfa = JsonConvert.DeserializeObject<TwoFactorAuthData>(tfaInfo);
            var billing = JsonConvert.DeserializeObject<BillingInformation>(billingInfo);
            var email = JsonConvert.DeserializeObject<EmailData>(emailInfo);
            var firm = JsonConvert.DeserializeObject<CreatePayNowTokenRequest>(firmInfo);
            firm.TwoFactorAuthData = tfa;
            firm.BillingInformation = billing;
            firm.EmailData = email;
            firm.Matter = new Matter
            {
                ClientNumber = clientNumber,
                MatterNumber = matterNumber,
                MatterName = matterName
            };
            // Unlike the registration and process-payment bodies, this body is not wrapped in a
            // data property, and it is serialized with indentation.
            return JsonConvert.SerializeObject(firm, Formatting.Indented);
        }
    }
}
