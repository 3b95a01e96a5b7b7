/*
 * Downloads transaction and chargeback reports as bytes and saves them to a file, and looks up a
 * reports page URL, for COM clients. Both report methods build a query URL, call the API, decode
 * item.data to bytes, then write them to reportPath. They use two separate try blocks, so a failed
 * download and a failed file write leave different messages in responseOut. On failure every
 * method returns false with the handled exception text.
 */
using LantaDor.APXN.Models;
using LantaDor.APXN.Models.Reports;
using System;
using LantaDor.Helpers;
using Newtonsoft.Json;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;

namespace LantaDor.APXN
{
    [ComVisible(true)]
    [Guid("a3d1b29e-979c-40e7-8ba1-8293bb342d94")]
    public class Reports : IReports
    {

        /// <summary>
        /// On success responseOut is never assigned, so the caller's value passes through
        /// unchanged.
        /// </summary>
        public bool GetTransactionReport(string apxUrl, string token, string merchantId, string fromDate, string toDate,
            string reportPath, ref string responseOut)
        {
            // The dates and merchantId go into the query as given, unencoded, and no format is
            // checked here.
            var url = apxUrl + "/api/merchantwebapi/transaction_report" + "?merchantId=" + merchantId + "&fromDate=" + fromDate + "&toDate=" + toDate;

            byte[] data;

            try
            {
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token, null);

                var response = ApiHelper.GetWebResponse(request);

                // A missing item or data key gives a null token and throws inside the try; a
                // base64 string value becomes the raw file bytes.
                data = JObject.Parse(response)["item"]["data"].ToObject<byte[]>();
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex, null);
                return false;
            }

            try
            {
                // WriteAllBytes creates or overwrites the file; a missing folder or a locked file
                // lands in this catch.
                File.WriteAllBytes(reportPath, data);
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex, "Failed to create report file.");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Same flow as GetTransactionReport, against the chargeback_report endpoint.
        /// </summary>
        public bool GetChargebackReport(string apxUrl, string token, string merchantId, string fromDate, string toDate,
            string reportPath, ref string responseOut)
        {
            var url = apxUrl + "/api/merchantwebapi/chargeback_report" + "?merchantId=" + merchantId + "&fromDate=" + fromDate + "&toDate=" + toDate;

            byte[] data;

            try
            {
                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token, null);

                var response = ApiHelper.GetWebResponse(request);

                data = JObject.Parse(response)["item"]["data"].ToObject<byte[]>();
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex, null);
                return false;
            }

            try
            {
                File.WriteAllBytes(reportPath, data);
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex, "Failed to create report file.");
                return false;
            }
            return true;
        }

        public bool GetReportsUrl(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            try
            {
                var url = apxUrl + "/api/merchantwebapi/get_reports_url" + "?merchantId=" + merchantId;

                var request = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token, null);
                var response = ApiHelper.GetWebResponse(request);

                // Like the other URL lookups, a missing merchantReportsUrl key throws inside the
                // try and the method returns false.
                responseOut = JObject.Parse(response)["merchantReportsUrl"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex, null);
                return false;
            }
        }
    }
}
