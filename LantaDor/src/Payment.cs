/*
 * Sends card-style payment operations to the merchant web API for COM callers: process a charge,
 * void or refund an earlier transaction, and read a transaction's status. The write operations
 * each fill a request model from the arguments and post it as JSON. The status call is a GET with
 * the transaction id in the path. All four use the version stored for the Payment feature and the
 * caller's token. They return true with the response's Item text, or false with ExceptionHelper's
 * text in responseOut.
 */
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LantaDor.Constants;
using LantaDor.Helpers;
using LantaDor.Models.Payment;

namespace LantaDor
{
    [ComVisible(true)]
    [Guid("7185d390-db7e-4871-adff-e25620bb04c7")]
    public class Payment : IPayment
    {
        /// <summary>
        /// Read during construction, outside the try blocks, so a failed lookup is thrown from the
        /// constructor instead of being reported through responseOut.
        /// </summary>
        private readonly string _apiVersion = ConstantValues.Version_Map[ApxFeature.Payment];

        public bool ProcessPayment(string apxUrl, string token, string payerId, string paymentMethodId, string merchantProfileId, int merchantId, int amount, string applicationId, ref string responseOut)
        {
            try
            {
                var requestUrl = apxUrl + "/api/merchantwebapi/" + _apiVersion + "/payment/ProcessPayment";
                // Amount and MerchantId are passed through as integers with no range check here,
                // so zero or negative values reach the server as given.
                var requestBodyObj = new RequestProcessPayment
                {
                    Amount = amount,
                    PayerId = payerId,
                    PaymentMethodId = paymentMethodId,
                    MerchantProfileId = merchantProfileId,
                    MerchantId = merchantId,
                    ApplicationId = applicationId
                };
                var requestBody = JsonConvert.SerializeObject(requestBodyObj);
                // Every call in this class passes the caller's token. Only CreateToken, in the
                // authentication wrapper, sends without one.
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
        /// Voids target an existing transaction by its history id and carry no amount, unlike
        /// RefundPayment.
        /// </summary>
        public bool VoidPayment(string apxUrl, string token, string transactionHistoryId, string payerId, string paymentMethodId, string merchantProfileId, string applicationId, ref string responseOut)
        {
            try
            {
                var requestUrl = apxUrl + "/api/merchantwebapi/" + _apiVersion + "/payment/VoidPayment";
                var requestBodyObj = new RequestVoidPayment
                {
                    TransactionHistoryId = transactionHistoryId,
                    PayerId = payerId,
                    PaymentMethodId = paymentMethodId,
                    MerchantProfileId = merchantProfileId,
                    ApplicationId = applicationId,
                };
                var requestBody = JsonConvert.SerializeObject(requestBodyObj);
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

        public bool RefundPayment(string apxUrl, string token, string transactionHistoryId, string payerId, string paymentMethodId, string merchantProfileId, int amount, string applicationId, ref string responseOut)
        {
            try
            {
                var requestUrl = apxUrl + "/api/merchantwebapi/" + _apiVersion + "/payment/RefundPayment";
                // A refund names both the original transaction and an amount. This method does no
                // check of that amount against the original charge.
                var requestBodyObj = new RequestRefundPayment
                {
                    TransactionHistoryId = transactionHistoryId,
                    Amount = amount,
                    PayerId = payerId,
                    PaymentMethodId = paymentMethodId,
                    MerchantProfileId = merchantProfileId,
                    ApplicationId = applicationId,
                };
                var requestBody = JsonConvert.SerializeObject(requestBodyObj);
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

        public bool GetTransactionStatus(string apxUrl, string token, string transactionHistoryId, ref string responseOut)
        {
            try
            {
                // The id is appended as the final path segment, so an empty id requests the bare
                // TransactionStatus path.
                var requestUrl = apxUrl + "/api/merchantwebapi/" + _apiVersion + "/payment/TransactionStatus/" + transactionHistoryId;
                var webRequest = ApiHelper.CreateWebRequest(HttpMethod.Get, requestUrl, token, null);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                // A response that isn't a JSON object, or that lacks Item, throws here and returns
                // false with ExceptionHelper's text.
                responseOut = JObject.Parse(webResponse)["Item"].ToString();
                return true;
            }
            catch (Exception e)
            {
                responseOut = ExceptionHelper.HandleException(e, null);
                return false;
            }
        }
    }
}
