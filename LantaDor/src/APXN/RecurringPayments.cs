/*
 * Exposes recurring-payment calls to COM clients. Three methods build an endpoint URL from apxUrl,
 * send it through ApiHelper with the token and copy one field of the JSON reply into responseOut.
 * The other two delegate to a new Payments instance. In the try-wrapped methods any exception puts
 * the text from ExceptionHelper.HandleException into responseOut and returns false, so callers
 * should check the result before using responseOut.
 */
using System;
using LantaDor.APXN.Models.RecurringPayments;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using LantaDor.Helpers;
using LantaDor.APXN.Models.Payments;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using LantaDor.APXN.UI;

namespace LantaDor.APXN
{
    /// <summary>
    /// The fixed Guid gives COM clients a stable class id; changing it breaks callers registered
    /// against the old one.
    /// </summary>
    [ComVisible(true)]
    [Guid("3ca7a574-b4e0-4e40-b220-70f9b91b01cb")]
    public class RecurringPayments : IRecurringPayments
    {


        /// <summary>
        /// Sends the schedule request and returns its creation URL; clientNumber becomes the payer
        /// id, and matterNumber and matterName become the entity id and name in the body.
        /// </summary>
        public bool GetPaymentScheduleCreationUrl(string apxUrl, string token, string merchantId, string firmName, string clientNumber,
            string matterNumber, string matterName, string userId, string userName, string userEmail, string applicationId,
            bool transferSurcharge, ref string responseOut)
        {
            try
            {
                var url = apxUrl + "/api/merchantwebapi/recurringpayments/get_payment_schedule_creation_url";

                // Argument order matches the builder's parameters (merchantId, payerId, firmName,
                // entityId, entityName, ...), so swapping positions silently mislabels fields.
                var body = GetRequestPaymentScheduleUrlBody(merchantId, clientNumber, firmName, matterNumber, matterName, userId, userName, userEmail, applicationId, transferSurcharge);

                var request = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, body);

                var response = ApiHelper.GetWebResponse(request);
                // A reply without paymentScheduleCreationUrl gives a null token, and ToString then
                // throws inside the try, so the method returns false.
                responseOut = JObject.Parse(response)["paymentScheduleCreationUrl"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex, null);
                return false;
            }
        }

        public bool GetAllPaymentSchedulesUrl(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            try
            {
                // merchantId is appended without URL encoding, so it must already be safe to place
                // in a query string.
                var url = apxUrl + "/api/merchantwebapi/recurringpayments/get_all_payment_schedules_url" + "?merchantId=" + merchantId;

                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token, null);
                var response = ApiHelper.GetWebResponse(request);

                responseOut = JObject.Parse(response)["allPaymentSchedulesUrl"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex, null);
                return false;
            }
        }

        /// <summary>
        /// Gets unsynced payments through Payments.GetUnsyncedPayments, keeps only those with
        /// IsRecurringPayment set and writes them back to responseOut as JSON; on failure
        /// responseOut keeps what Payments wrote.
        /// </summary>
        public bool GetSuccessfulPayments(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            var payments = new Payments();

            var paymentsSuccess = payments.GetUnsyncedPayments(apxUrl, token, merchantId, ref responseOut);

            if (paymentsSuccess)
            {
                // This step has no try, so malformed JSON throws to the caller instead of
                // returning false, and a reply of "null" gives a null list that Where then throws
                // on.
                var paymentData = JsonConvert.DeserializeObject<List<Models.RecurringPayments.Payment>>(responseOut);

                // For example, three unsynced payments with one recurring leave a one-element
                // array in responseOut.
                var filteredPaymentData = paymentData.Where(x => x.IsRecurringPayment).ToList();

                responseOut = JsonConvert.SerializeObject(filteredPaymentData);
            }

            return paymentsSuccess;
        }

        /// <summary>
        /// A direct pass-through to Payments.SetPaymentSyncedFlag with the same arguments and the
        /// same result.
        /// </summary>
        public bool SetPaymentSyncedFlag(string apxUrl, string token, string merchantId, string transactionId,
            ref string responseOut)
        {
            var payments = new Payments();

            return payments.SetPaymentSyncedFlag(apxUrl, token, merchantId, transactionId, ref responseOut);
        }

        public bool CheckExistingSchedule(string apxUrl, string token, string payerId, string merchantId, ref string responseOut)
        {
            try
            {
                // payerId and merchantId are concatenated unencoded, so both must be query-safe.
                var url = apxUrl + "/api/merchantwebapi/recurringpayments/check_existing_schedule" + "?payerId=" + payerId + "&merchantId=" + merchantId;

                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token, null);

                var response = ApiHelper.GetWebResponse(request);

                // A JSON boolean comes back as "True" or "False", since JToken.ToString uses the
                // .NET form of the value.
                responseOut = JObject.Parse(response)["activeScheduleExists"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex, null);
                return false;
            }
        }

        #region Private Methods

        /// <summary>
        /// Builds the schedule request JSON, wrapping the request object in an anonymous { item =
        /// ... } so the output reads {"item":{...}} with the attribute key names inside.
        /// </summary>
        private string GetRequestPaymentScheduleUrlBody(string merchantId, string payerId, string firmName, string entityId,
            string entityName, string userId, string userName, string userEmail, string applicationId, bool transferSurcharge)
        {
            var urlBody = new RequestPaymentScheduleUrl
            {
                ApplicationId = applicationId,
                MerchantId = merchantId,
                FirmName = firmName,
                EntityId = entityId,
                EntityName = entityName,
                PayerId = payerId,
                UserId = userId,
                UserName = userName,
                UserEmail = userEmail,
                TransferSurcharge = transferSurcharge
            };
            return JsonConvert.SerializeObject(new { item = urlBody });
        }

        #endregion
    }
}
