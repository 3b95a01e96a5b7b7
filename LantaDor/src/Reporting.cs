/*
 * Downloads billing-statement and chargeback reports from the merchant web API and writes them to
 * a local file. The three public methods differ only in the report name they pass to GetApxReport.
 * GetApxReport posts a JSON request built by GetReportRequestBody and streams the raw reply into
 * the path given by reportOutput. Unlike the other API wrappers, the reply is never parsed as
 * JSON. On success responseOut is left unchanged and the written file is the result.
 */
using LantaDor.Constants;
using LantaDor.Helpers;
using LantaDor.Models.Reporting;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace LantaDor
{
    /// <summary>
    /// The fixed GUID and ComVisible attribute give COM callers a stable class identity.
    /// </summary>
    [Guid("9f9fb140-aa5f-4f66-9d14-91cc90131543"), ComVisible(true)]
    public class Reporting : IReporting
    {
        /// <summary>
        /// Read from the version map entry for the Reporting feature and embedded in the report
        /// URL.
        /// </summary>
        private readonly string _apiVersion = ConstantValues.Version_Map[ApxFeature.Reporting];
        public Reporting()
        {
        }

        #region Public
        public bool GetApxDetailReport(
            string aPXURL,
            string token,
            string affiliateId,
            string customerId,
            string firmName,
            string merchantAccountId1,
            string accountName1,
            string merchantAccountId2,
            string accountName2,
            string firmAddress1,
            string firmAddress2,
            string firmCity,
            string firmState,
            string firmZip,
            string startDate,
            string endDate,
            int sort,
            string reportOutput,
            ref string responseOut)
        {

            // Selects the detail report. The ReportNames constant is used as it is spelled.
            var reportName = ReportNames.CreditCard_ACH_BillingStatmement_Detail;
            return GetApxReport(reportName, aPXURL, token, affiliateId, customerId, firmName, merchantAccountId1, accountName1, merchantAccountId2, accountName2, firmAddress1, firmAddress2, firmCity, firmState, firmZip, startDate, endDate, sort, reportOutput, ref responseOut);
        }

        public bool GetApxSummaryReport(
            string aPXURL,
            string token,
            string affiliateId,
            string customerId,
            string firmName,
            string merchantAccountId1,
            string accountName1,
            string merchantAccountId2,
            string accountName2,
            string firmAddress1,
            string firmAddress2,
            string firmCity,
            string firmState,
            string firmZip,
            string startDate,
            string endDate,
            int sort,
            string reportOutput,
            ref string responseOut)
        {

            // Selects the summary report; all other inputs are forwarded unchanged.
            var reportName = ReportNames.CreditCard_ACH_BillingStatmement_Summary;
            return GetApxReport(reportName, aPXURL, token, affiliateId, customerId, firmName, merchantAccountId1, accountName1, merchantAccountId2, accountName2, firmAddress1, firmAddress2, firmCity, firmState, firmZip, startDate, endDate, sort, reportOutput, ref responseOut);
        }

        public bool GetApxChargebackReport(
            string aPXURL,
            string token,
            string affiliateId,
            string customerId,
            string firmName,
            string merchantAccountId1,
            string accountName1,
            string merchantAccountId2,
            string accountName2,
            string firmAddress1,
            string firmAddress2,
            string firmCity,
            string firmState,
            string firmZip,
            string startDate,
            string endDate,
            int sort,
            string reportOutput,
            ref string responseOut)
        {

            // Selects the chargeback report; the request otherwise matches the billing reports.
            var reportName = ReportNames.ChargeBack;
            return GetApxReport(reportName, aPXURL, token, affiliateId, customerId, firmName, merchantAccountId1, accountName1, merchantAccountId2, accountName2, firmAddress1, firmAddress2, firmCity, firmState, firmZip, startDate, endDate, sort, reportOutput, ref responseOut);
        }
        #endregion
        #region Private

        /// <summary>
        /// Uses two separate try blocks so that a failed request and a failed file write both
        /// return false, with the second adding its own context message to ExceptionHelper's
        /// output.
        /// </summary>
        private bool GetApxReport(
            string reportName,
            string aPXURL,
            string token,
            string affiliateId,
            string customerId,
            string firmName,
            string merchantAccountId1,
            string accountName1,
            string merchantAccountId2,
            string accountName2,
            string firmAddress1,
            string firmAddress2,
            string firmCity,
            string firmState,
            string firmZip,
            string startDate,
            string endDate,
            int sort,
            string reportOutput,
            ref string responseOut)
        {

            // Declared outside the first try so that the second block can read the response.
            WebResponse webResponse;
            try
            {
                string url = aPXURL + "/api/merchantwebapi/" + _apiVersion + "/reporting/report";
                string body = GetReportRequestBody(affiliateId, customerId, firmName, merchantAccountId1, accountName1, merchantAccountId2, accountName2, firmAddress1, firmAddress2, firmCity, firmState, firmZip, reportName, startDate, endDate, sort);
                var webRequest = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, body);
                // GetResponse is called directly rather than through ApiHelper.GetWebResponse, so
                // the body stays a raw stream that can be copied as bytes instead of read as text.
                webResponse = webRequest.GetResponse();
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }

            try
            {
                // reportOutput is treated as a file path. Errors such as a missing directory or a
                // locked file are caught below.
                CreateReportFromBytes(reportOutput, webResponse);
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex, "Failed to create report file.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file at reportPath. If the response has no
        /// stream, no file is written and GetApxReport still returns true. The response stream is
        /// disposed when copying ends.
        /// </summary>
        private void CreateReportFromBytes(string reportPath, WebResponse response)
        {
            using (var stream = response.GetResponseStream())
            {
                if (stream != null)
                {
                    using (var outputStream = new FileStream(reportPath, FileMode.Create))
                    {
                        // CopyTo moves the bytes unchanged, so the file holds exactly what the
                        // server sent, in whatever format the API returns.
                        stream.CopyTo(outputStream);
                    }
                }
            }
        }

        /// <summary>
        /// reportName is the 13th argument to the RequestReport constructor, which is positional.
        /// The result is serialized with Json.NET's default settings.
        /// </summary>
        private string GetReportRequestBody(
            string affiliateId,
            string customerId,
            string firmName,
            string merchantAccountId1,
            string accountName1,
            string merchantAccountId2,
            string accountName2,
            string firmAddress1,
            string firmAddress2,
            string firmCity,
            string firmState,
            string firmZip,
            string reportName,
            string startDate,
            string endDate,
            int sort)
        {
            var request = new RequestReport(
                affiliateId,customerId, firmName, merchantAccountId1, accountName1,
                merchantAccountId2, accountName2, firmAddress1, firmAddress2,
                firmCity, firmState, firmZip, reportName, startDate, endDate, sort);

            return JsonConvert.SerializeObject(request);
        }
        #endregion
    }
}
