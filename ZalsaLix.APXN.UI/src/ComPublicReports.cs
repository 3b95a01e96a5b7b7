/*
 * Opens the disbursement report for a merchant in a modal WebViewForm for COM clients, using the
 * URL built by LantaDor.APXN.Reports. It returns true after the window closes. It returns false,
 * with the URL-variable text or an exception message in responseOut, when no URL could be built or
 * any step throws.
 */
using System.Runtime.InteropServices;
using ZalsaLix.UI;
using ReportsLegacy = LantaDor.APXN.Reports;

namespace ZalsaLix.APXN.UI
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("4ef30014-45df-41e6-bc7f-fc96aa2586c5")]
    public interface IReports
    {
        [DispId(1)]
        bool GetDisbursementReport(string apxUrl, string token, string merchantId, ref string responseOut);
    }

    [ComVisible(true)]
    [Guid("e5744c03-a8e4-4e80-9464-119e52daa93f")]
    public class Reports : IReports
    {
        public bool GetDisbursementReport(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            try
            {
                ReportsLegacy reports = new ReportsLegacy();
                string url = "";

                if (reports.GetReportsUrl(apxUrl, token, merchantId, ref url))
                {
                    WebViewForm frm = new WebViewForm("APX - Disbursement Report", url, 1000, 1300, "", null);
                    frm.ShowDialog();
                    return true;
                }

                // Callers must check the return value, since responseOut is only written on
                // failure.
                responseOut = url;
                return false;
            }
            catch (System.Exception ex)
            {
                responseOut = ex.Message;
                return false;
            }
        }
    }
}
