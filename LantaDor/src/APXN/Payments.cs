/*
 * Exposes to COM callers the payment operations of the remote merchant API: payment method URLs,
 * lookup and deletion; processing, voiding and refunding transactions; listing unsynced
 * transactions and flagging them synced; saving client-to-payer mappings; penny tests; and
 * surcharge calculation. Each public method builds an endpoint URL from apxUrl, sends one request
 * through ApiHelper with the token, and usually copies a single property of the JSON reply into
 * responseOut. Failures are caught and returned as false with ExceptionHelper's text in
 * responseOut. The exception is PennyTestWasProcessed, which has no responseOut and reports only a
 * bool. PayNow creates instances of this class for its unsynced-payment and sync-flag calls, and
 * no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Web;
using LantaDor.APXN.Models.Payments;
using LantaDor.APXN.UI;
using LantaDor.Common;
using LantaDor.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LantaDor.APXN
{
    [ComVisible(true)]
    [Guid("4be7b9c6-a018-4281-a3f1-25932f5950f2")]
    public class Payments : IPayments
    {
        /// <summary>
        /// Returns the paymentMethodUrl property of the reply for the given merchant and payer
        /// pair. The URL is built by plain string concatenation.
        /// </summary>
        public bool GetPaymentMethodUrl(string apxUrl, string token, string merchantId, string payerId,
            string applicationId, ref string responseOut)
        {
            try
            {
                var url = apxUrl + "/api/merchantwebapi/get_payment_method_url?merchantId=" + merchantId + "&payerId=" + payerId;
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token);
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["paymentMethodUrl"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        public bool GetPaymentMethod(string apxUrl, string token, string paymentMethodId, ref string responseOut)
        {
            try
            {
                var url = apxUrl + "/api/merchantwebapi/get_payment_method?paymentMethodId=" + paymentMethodId;
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token);
                var response = ApiHelper.GetWebResponse(request);
                // Indexes two levels deep. A reply without paymentMethod yields null at the first
                // step, so the second indexer throws, and the catch reports false. On success
                // responseOut gets the dataValues token as JSON text.
                responseOut = JObject.Parse(response)["paymentMethod"]["dataValues"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        public bool GetPaymentTransactionStatus(string apxUrl, string token, string transactionId, ref string responseOut)
        {
            try
            {
                // responseOut receives the reply's response property as text; this method does not
                // interpret the status itself.
                var url = apxUrl + "/api/merchantwebapi/get_transaction_status?transactionId=" + transactionId;
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token);
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["response"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Groups the client and matter fields into a Matter and builds a RequestProcessPayment
        /// from the arguments. It posts that object under a top-level data property and returns the
        /// reply's transaction object as JSON text.
        /// </summary>
        public bool ProcessPayment(string apxUrl, string token, string clientId, double amount, string paymentMethodId, string externalId, string clientNumber, 
            string matterNumber, string matterName, bool isTrustTransaction, string accountToken, bool transferSurcharge, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/process_payment";
                var matter = new Matter
                {
                    ClientNumber = clientNumber,
                    MatterNumber = matterNumber,
                    MatterName = matterName
                };
                var body = JsonConvert.SerializeObject(new
                {
                    data = new RequestProcessPayment(
                        amount,
                        paymentMethodId,
                        externalId,
                        clientId, 
                        isTrustTransaction, 
                        transferSurcharge, 
                        accountToken, 
                        matter)
                }, Formatting.Indented);
                
                var request = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, body);
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["transaction"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Posts an empty body with the transaction id in the query string and returns the id
        /// echoed in the reply's transactionId property.
        /// </summary>
        public bool VoidPayment(string apxUrl, string token, string transactionId, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/void_transaction?transactionId={transactionId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, "");
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["transactionId"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Same shape as VoidPayment, aimed at the refund endpoint. The echoed transactionId is
        /// what the caller receives.
        /// </summary>
        public bool RefundPayment(string apxUrl, string token, string transactionId, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/refund_transaction?transactionId={transactionId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, "");
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["transactionId"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Sends a PUT with an empty body and returns the boardingUrl property of the reply.
        /// </summary>
        public bool UpdateBankAccount(string apxUrl, string token, string paymentMethodId, string payerId, string bankAccountInfo, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/update_bank_account";
                var requestBody = "";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Put, url, token, requestBody);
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

        public bool DeletePaymentMethod(string apxUrl, string token, string paymentMethodId, ref string responseOut)
        {
            try
            {
                // Only this method URL-encodes its id before putting it in the query string. The
                // reply body is read but not used, and responseOut is left unchanged on success.
                var encodedId = HttpUtility.UrlEncode(paymentMethodId);
                var url = $"{apxUrl}/api/merchantwebapi/delete_payment_method?paymentMethodId={encodedId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Delete, url, token);
                ApiHelper.GetWebResponse(request);
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        public bool GetUnsyncedPayments(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            try
            {
                // The reply's unsyncedTransactions array is returned as JSON text;
                // PayNow.GetSuccessfulPayments deserializes exactly this text into Payment
                // objects.
                var url = $"{apxUrl}/api/merchantwebapi/get_merchant_unsynced_transactions?merchantId={merchantId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token);
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["unsyncedTransactions"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        public bool SetPaymentSyncedFlag(string apxUrl, string token, string merchantId, string transactionId, ref string responseOut)
        {
            try
            {
                // Both ids go into the query string. The post body is empty and the reply is
                // discarded, so success shows only in the true return, and responseOut is not
                // written.
                var url = $"{apxUrl}/api/merchantwebapi/set_transaction_synced_flag?transactionId={transactionId}&merchantId={merchantId}";
                var requestBody = "";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, requestBody);
                ApiHelper.GetWebResponse(request);
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Pairs clientNumbers with payerIds by index through GetMappingsList and drops blank
        /// client numbers. isLastRecord and customerId pass through unchanged into the
        /// PayerMappings body. Nothing is written to responseOut on success.
        /// </summary>
        public bool SavePayerMappings(string apxUrl, string token, string[] clientNumbers, string[] payerIds, bool isLastRecord, 
            string customerId, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/save_payer_mappings";
                var maps = GetMappingsList(clientNumbers, payerIds);
                var requestBody = JsonConvert.SerializeObject(new PayerMappings
                {
                    PayerMaps = maps,
                    IsLastRecord = isLastRecord,
                    CustomerId = customerId
                });
                var request = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, requestBody);
                ApiHelper.GetWebResponse(request);
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the request fails and the handled error text is JSON whose
        /// Message equals the exact sentence below. A request that succeeds, any other message, and
        /// a non-JSON error all end in false.
        /// </summary>
        public bool PennyTestWasProcessed(string apxUrl, string token, string merchantId)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/penny_test_url?merchantId={merchantId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, "");
                ApiHelper.GetWebResponse(request);
            }
            catch (Exception ex)
            {
                var response = ExceptionHelper.HandleException(ex);
                // This expects the handled exception text to be JSON with a "Message" field. If it
                // is not, the method returns false.
                try
                {
                    var message = JObject.Parse(response)["Message"].ToString();
                    // Ordinal, case-sensitive comparison. Any change in wording or punctuation on
                    // the server side makes this method return false.
                    if (message == "Transaction was already processed.")
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Posts to the same penny_test_url endpoint as PennyTestWasProcessed, but returns the
        /// paymentMethodUrl property of the reply.
        /// </summary>
        public bool GetPennyTestUrl(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/penny_test_url?merchantId={merchantId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, "");
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["paymentMethodUrl"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the reply's paymentMethods array has at least one entry. A false
        /// result is ambiguous on its own: the caller tells an empty list from a failure by
        /// checking whether responseOut still reads Success.
        /// </summary>
        public bool ClientHasPaymentMethods(string apxUrl, string token, string merchantId, string payerId, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/get_existing_paymentMethods?payerId={payerId}&merchantId={merchantId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token, "");
                var response = ApiHelper.GetWebResponse(request);
                // Set before parsing on purpose, so that an empty array leaves Success in place.
                // If parsing then throws, the catch overwrites it with the error text.
                responseOut = "Success";
                // The entries are only counted, so they are deserialized as plain objects without
                // any typed model.
                var paymentMethods = JsonConvert.DeserializeObject<List<object>>(JObject.Parse(response)["paymentMethods"].ToString());
                
                return paymentMethods.Count > 0;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
            }

            return false;
        }

        public bool GetExistingPaymentMethods(string apxUrl, string token, string merchantId, string payerId, ref string responseOut)
        {
            try
            {
                // Same request as ClientHasPaymentMethods, but the paymentMethods array is
                // returned as JSON text instead of being counted.
                var url = $"{apxUrl}/api/merchantwebapi/get_existing_paymentMethods?payerId={payerId}&merchantId={merchantId}";
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token, "");
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["paymentMethods"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
            }

            return false;
        }

        public bool CalculateSurchargeAmount(string apxUrl, string token, string merchantId, string paymentMethodId, double amount,
            bool transferSurcharge, bool isTrustTransaction, ref string responseOut)
        {

            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/calculate_surcharge_amount";
                // Anonymous property names are serialized as written. transferSurcharge is sent
                // under the TotalSurchargeAmount name, and amount is a double. responseOut gets
                // the reply's payment property.
                var body = JsonConvert.SerializeObject(new
                {
                    PaymentMethodId = paymentMethodId,
                    MerchantId = merchantId,
                    Amount = amount,
                    TotalSurchargeAmount = transferSurcharge,
                    IsTrustTransaction = isTrustTransaction
                });

                var request = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, body);
                var response = ApiHelper.GetWebResponse(request);
                responseOut = JObject.Parse(response)["payment"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Pairs each client number with the payer id at the same index, skipping blank client
        /// numbers. For example, {"A1", " ", "B2"} with {"p1", "p2", "p3"} gives (A1, p1) and (B2,
        /// p3), and p2 is dropped with its blank client.
        /// </summary>
        private List<PayerMap> GetMappingsList(string[] clientNumbers, string[] payerIds)
        {
            var result = new List<PayerMap>();
            for (var i = 0; i < clientNumbers.Length; i++)
            {
                // Skipping keeps index pairing intact, because the i-th payer id is always taken
                // for the i-th client number. payerIds must be at least as long as clientNumbers;
                // otherwise the indexing throws, and SavePayerMappings reports false.
                if (string.IsNullOrWhiteSpace(clientNumbers[i]))
                {
                    continue;
                }
                result.Add(new PayerMap
                {
                    ClientNumber = clientNumbers[i],
                    ApxPayerId = payerIds[i]
                });
            }

            return result;
        }
    }
}
