/*
 * Exposes the secure payment-method form and the penny test page to COM clients. Both methods get
 * a URL from LantaDor.APXN.Payments and show it in a modal WebViewForm only when that call returns
 * true. A false return or an exception puts the URL-variable text or exception message in
 * responseOut and returns false. AddPaymentMethod also passes a PaymentMethodScripting object into
 * the window and returns what it captured.
 */
using System.Runtime.InteropServices;
using ZalsaLix.APXN.UI.Objects;
using ZalsaLix.UI;
using LantaDor.APXN.Models;
using LantaDor.APXN.Models.Payments;
using Newtonsoft.Json;

using PaymentsLegacy = LantaDor.APXN.Payments;

namespace ZalsaLix.APXN.UI
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("ae11942d-bbb7-48f7-8b74-8b97a43a5c35")]
    public interface IPayments
    {
        [DispId(1)]
        bool AddPaymentMethod(string apxUrl, string token, string merchantId, string payerId, string applicationId, ref string responseOut);

        [DispId(2)]
        bool PennyTest(string apxUrl, string token, string merchantId, ref string responseOut);
    }

    [ComVisible(true)]
    [Guid("290af760-7c92-4774-9a14-a51a47f5e558")]
    public class Payments : IPayments
    {
        public bool AddPaymentMethod(string apxUrl, string token, string merchantId, string payerId, string applicationId, ref string responseOut)
        {
            try
            {
                PaymentsLegacy obApp = new PaymentsLegacy();
                string url = "";

                // payerId and applicationId go only into building the URL; nothing in this method
                // uses them again.
                if (obApp.GetPaymentMethodUrl(apxUrl, token, merchantId, payerId, applicationId, ref url))
                {
                    PaymentMethodScripting obj = new PaymentMethodScripting();
                    ZalsaLix.UI.WebViewForm frm = new ZalsaLix.UI.WebViewForm("APX Secure Payment Form", 
                        url, 900, 1045, "paymentMethods", obj);
                    frm.ShowDialog();

                    // An empty string with true means the window closed without PaymentResponse
                    // having been called; otherwise the captured method is returned as JSON.
                    responseOut = obj.PaymentMethod == null ? "" : JsonConvert.SerializeObject(obj.PaymentMethod);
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

        public bool PennyTest(string apxUrl, string token, string merchantId, ref string responseOut)
        {
            try
            {
                PaymentsLegacy obApp = new PaymentsLegacy();
                string url = "";

                if (obApp.GetPennyTestUrl(apxUrl, token, merchantId, ref url))
                {
                    // The penny test returns no data; true only means the page was shown and then
                    // closed.
                    WebViewForm frm = new WebViewForm("APX", url, 940, 1100, "", null);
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
