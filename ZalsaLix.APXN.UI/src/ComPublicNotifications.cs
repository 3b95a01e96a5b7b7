/*
 * Gives COM clients late-bound access to creating and listing recurring payment schedules in a
 * browser window. Each method asks a LantaDor.APXN.RecurringPayments instance for a page URL. Only
 * when that call returns true does it show the URL in a modal WebViewForm and return true. On a
 * false return, the text the call left in the URL variable goes back through responseOut. Any
 * exception is caught and its message returned the same way, so none crosses the COM boundary.
 */
using System.Runtime.InteropServices;
using ZalsaLix.APXN.UI.Objects;
using ZalsaLix.UI;
using OnboardingLegacy = LantaDor.APXN.Onboarding;

namespace ZalsaLix.APXN.UI
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("7a89f77f-abe0-4c4e-a534-498d65ec376b")]
    public interface IRecurringPayments
    {
        /// <summary>
        /// Late-bound callers may address these members by dispatch ID, so existing numbers should
        /// stay fixed when members are added.
        /// </summary>
        [DispId(1)]
        bool CreatePaymentSchedule(string apxUrl, string token, string merchantId, string firmName, string clientNumber, string matterNumber, string matterName, 
            string userId, string userName, string userEmail, string applicationId, bool transferSurcharge, ref string responseOut);

        [DispId(2)]
        bool GetPaymentSchedules(string apxUrl, string token, string merchantId, ref string responseOut);
    }

    /// <summary>
    /// COM clients create this object by its class GUID, so changing it breaks callers registered
    /// against the current value.
    /// </summary>
    [ComVisible(true)]
    [Guid("e0cf4805-cdf4-4ff7-8671-144857d8f1bd")]
    public class RecurringPayments : IRecurringPayments
    {
        public bool CreatePaymentSchedule(string apxUrl, string token, string merchantId, string firmName, string clientNumber, string matterNumber, string matterName,
            string userId, string userName, string userEmail, string applicationId, bool transferSurcharge, ref string responseOut)
        {
            try
            {
                LantaDor.APXN.RecurringPayments recurringPayments = new LantaDor.APXN.RecurringPayments();
                string url = "";

                if (recurringPayments.GetPaymentScheduleCreationUrl(apxUrl, token, merchantId, firmName, clientNumber, matterNumber, matterName, userId, userName, userEmail, applicationId, transferSurcharge, ref url))
                {
                    WebViewForm frm = new WebViewForm("APX - Payment Schedules", url, 1000, 1300, "", null);
                    // ShowDialog blocks until the window closes, so the COM call does not return
                    // until the user is done; responseOut is left untouched on this path.
                    frm.ShowDialog();
                    return true;
                }

                responseOut = url;
                return false;
            }
            catch (System.Exception ex)
            {
                responseOut = ex.Message;
                return false;
            }
        }

        public bool GetPaymentSchedules(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            try
            {
                LantaDor.APXN.RecurringPayments recurringPayments = new LantaDor.APXN.RecurringPayments();
                string url = "";

                if (recurringPayments.GetAllPaymentSchedulesUrl(apxUrl, token, merchantId, ref url))
                {
                    WebViewForm frm = new WebViewForm("APX - Payment Schedules", url, 1000, 1300, "", null);
                    frm.ShowDialog();
                    return true;
                }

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
