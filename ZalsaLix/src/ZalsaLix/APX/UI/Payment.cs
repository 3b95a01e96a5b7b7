/*
 * A COM-visible entry point opens a modal window with an embedded browser that loads a
 * payment-method page, and returns the page's result as JSON. AddPaymentMethod creates a
 * SecurePaymentForm, and its Show builds the query URL from the firm and matter details, navigates
 * to it and blocks in ShowDialog. The page calls back into PaymentResponse through
 * ObjectForScripting. A callback with no error stores the details and closes the window, so Show
 * returns them; otherwise Show returns null.
 */
using LantaDor.Helpers;
using LantaDor.Models.Payment;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;

namespace ZalsaLix.APX.UI
{
    [ComVisible(true)]
    [Guid("31550ba0-4299-4184-a548-f637c3ee79ca")]
    public class Payment : IPayment
    {
        public bool AddPaymentMethod(string apxUrl, string token, int merchantProfileId, string firmName, string firmAddress1, string firmAddress2, string firmCity, string firmState, string firmZip, string phone, string email, string matterName, ref string responseOut)
        {
            try
            {
                var securePaymentForm = new SecurePaymentForm();
                var response = securePaymentForm.Show(apxUrl, token, merchantProfileId, firmName, firmAddress1, firmAddress2, firmCity, firmState, firmZip, phone, email, matterName);
                securePaymentForm.Dispose();

                // A window closed without a successful callback gives a null response. responseOut
                // is then empty while the method still returns true, so callers tell a cancel
                // apart by the empty output.
                responseOut = response == null ? "" : JsonConvert.SerializeObject(response);

                return true;
            }
            catch (Exception error)
            {
                // Any exception while building, showing or disposing the form returns false, with
                // the message after a fixed prefix and a newline.
                responseOut = $"Error - Failed to generate Secure Payment Form:{Environment.NewLine}{error.Message}";
                return false;
            }
        }
    }
    public partial class SecurePaymentForm : Form
    {
        private string _url;
        private PaymentResponse _paymentResponse;
        public SecurePaymentForm()
        {
            InitializeComponent();
            // Set in code after InitializeComponent, overriding the designer's 284x261 size. The
            // browser is then sized to the same width and height.
            Height = 800;
            Width = 500;
            CenterToScreen();
            webBrowser1.Height = Height;
            webBrowser1.Width = Width;
            webBrowser1.AllowWebBrowserDrop = false;
            webBrowser1.IsWebBrowserContextMenuEnabled = false;
            webBrowser1.WebBrowserShortcutsEnabled = false;
            // Exposes this form's public methods to page script; this is how the page reaches
            // PaymentResponse.
            webBrowser1.ObjectForScripting = this;
        }
        public PaymentResponse Show(string apxUrl, string token, int merchantProfileId, string firmName, string firmAddress1, string firmAddress2, string firmCity, string firmState, string firmZip, string phone, string email, string matterName, string countryCode = null)
        {
            CreateUrl(apxUrl, token, merchantProfileId, firmName, firmAddress1, firmAddress2, firmCity, firmState, firmZip, phone, email, matterName, countryCode);
            webBrowser1.Url = new BetterUri(_url);

            // Blocks until the window closes, either through a successful PaymentResponse or
            // because the user closes it.
            ShowDialog();

            return _paymentResponse;
        }
        /// <summary>
        /// When error is non-empty, nothing is stored and the window stays open, so the page can
        /// call again. Only a call with an empty or null error sets _paymentResponse and closes the
        /// window.
        /// </summary>
        public void PaymentResponse(string payerId, string paymentMethodId, string accountNumber, string expirationDate, string accountType, string ccName, string errorId, string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                _paymentResponse = new PaymentResponse
                {
                    PayerId = payerId,
                    PaymentMethodId = paymentMethodId,
                    AccountNumber = accountNumber,
                    ExpirationDate = expirationDate,
                    AccountType = accountType,
                    Name = ccName
                };
                this.Close();
            }
        }
        private void CreateUrl(
            string apxUrl, 
            string token, 
            int merchantProfileId, 
            string firmName, 
            string firmAddress1, 
            string firmAddress2, 
            string firmCity, 
            string firmState, 
            string firmZip, 
            string phone, 
            string email, 
            string matterName, 
            string countryCode)
        {
            // Every value except the integer merchantProfileId is URL-encoded, so a firm name
            // "A&B" becomes FirmName=A%26B. CountryCode is added only when it is not null, and
            // AddPaymentMethod never passes one. Token comes last and has no trailing &.
            var query = $"merchantProfileId={merchantProfileId}&";
            query += $"FirmName={HttpUtility.UrlEncode(firmName)}&";
            query += $"FirmAddress1={HttpUtility.UrlEncode(firmAddress1)}&";
            query += $"FirmAddress2={HttpUtility.UrlEncode(firmAddress2)}&";
            query += $"City={HttpUtility.UrlEncode(firmCity)}&";
            query += $"State={HttpUtility.UrlEncode(firmState)}&";
            query += $"ZIP={HttpUtility.UrlEncode(firmZip)}&";
            query += $"Phone={HttpUtility.UrlEncode(phone)}&";
            query += $"Email={HttpUtility.UrlEncode(email)}&";
            query += $"MatterNames={HttpUtility.UrlEncode(matterName)}&";
            query += countryCode != null ? $"CountryCode={HttpUtility.UrlEncode(countryCode)}&" : "";
            query += $"token={HttpUtility.UrlEncode(token)}";

            // apxUrl is used as given, so a trailing slash on it gives "//PaymentMethodApp".
            _url = $"{apxUrl}/PaymentMethodApp?{query}";
        }
    }
}
