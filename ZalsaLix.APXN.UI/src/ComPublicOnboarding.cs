/*
 * Exposes three onboarding pages to COM clients: firm registration, adding a trust account and
 * email notification settings. Each method gets a URL from LantaDor.APXN.Onboarding and shows it
 * in a modal WebViewForm when that call succeeds. Otherwise it returns false, with the call's
 * URL-variable text or an exception message in responseOut. Only AddTrustAccount passes a
 * scripting object into the window and reads a result back from it after the dialog closes.
 */
using System.Runtime.InteropServices;
using ZalsaLix.APXN.UI.Objects;
using ZalsaLix.UI;
using LantaDor.APXN.Models.Onboarding;
using Newtonsoft.Json;
using OnboardingLegacy = LantaDor.APXN.Onboarding;

namespace ZalsaLix.APXN.UI
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("b7a92433-2141-4028-9dd4-32561adc429c")]
    public interface IOnboarding
    {
        [DispId(1)]
        bool Apply(string apxUrl, string token, string applicationId, string firmInfo, string contactInfo, ref string responseOut);

        [DispId(2)]
        bool AddTrustAccount(string apxUrl, string token, string merchantId, ref string responseOut);

        [DispId(3)]
        bool EmailNotifications(string apxUrl, string token, string merchantId, ref string responseOut);
    }

    [ComVisible(true)]
    [Guid("65891a35-01bd-41ff-a2ea-769b00ead731")]
    public class Onboarding : IOnboarding
    {
        public bool Apply(string apxUrl, string token, string applicationId, string firmInfo, string contactInfo, ref string responseOut)
        {
            try
            {
                OnboardingLegacy obApp = new OnboardingLegacy();
                string url = "";

                // SaveRegistration receives the firm and contact strings exactly as the caller
                // sent them; this class does not parse or validate them.
                if (obApp.SaveRegistration(apxUrl, token, applicationId, firmInfo, contactInfo, ref url))
                {
                    WebViewForm frm = new WebViewForm("APX", url, 900, 1300, "", null);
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

        public bool AddTrustAccount(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            try
            {
                OnboardingLegacy obApp = new OnboardingLegacy();
                string url = "";

                if (obApp.GetTrustAccountUrl(apxUrl, token, merchantId, ref url))
                {
                    // A fresh scripting object is made on each call, so a result from an earlier
                    // window cannot carry into this response.
                    TrustAccountScripting obj = new TrustAccountScripting();
                    WebViewForm frm = new WebViewForm("APX - Add Trust Account", url, 450, 950, "trustAccount", obj);
                    frm.ShowDialog();

                    // This runs only after the window has closed. An empty string with a true
                    // return means TrustAccount was never called on the scripting object;
                    // otherwise the caller gets the TrustAccountResponse as JSON.
                    responseOut = obj.TrustAccountObj == null ? "" : JsonConvert.SerializeObject(obj.TrustAccountObj);
                    return true;
                }

                // On failure, the caller's only detail is whatever GetTrustAccountUrl left in url,
                // which stays empty if it assigned nothing.
                responseOut = url;
                return false;
            }
            catch (System.Exception ex)
            {
                responseOut = ex.Message;
                return false;
            }
        }

        public bool EmailNotifications(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            try
            {
                OnboardingLegacy obApp = new OnboardingLegacy();
                string url = "";

                if (obApp.GetNotificationsUrl(apxUrl, token, merchantId, ref url))
                {
                    WebViewForm frm = new WebViewForm("APX - Email Notifications", url, 800, 1100, "", null);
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
