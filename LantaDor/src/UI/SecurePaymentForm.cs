/*
 * Modal browser window that collects a payment method. Show builds a query-string URL, navigates,
 * and blocks in ShowDialog. Page script calls back into PaymentResponse through
 * ObjectForScripting, which stores the result and closes the form. Show then returns that stored
 * result.
 */
using LantaDor.Helpers;
using LantaDor.Models.Payment;
using System.Windows.Forms;

namespace LantaDor.UI
{
    public partial class SecurePaymentForm : Form
    {
        public SecurePaymentForm()
        {
            InitializeComponent();
            this.Height = 800;
            this.Width = 500;
            CenterToScreen();
            webBrowser1.Height = Height;
            webBrowser1.Width = Width;
            // The user cannot drop files to navigate, open the browser context menu, or use
            // browser shortcuts.
            webBrowser1.AllowWebBrowserDrop = false;
            webBrowser1.IsWebBrowserContextMenuEnabled = false;
            webBrowser1.WebBrowserShortcutsEnabled = false;
            // Public methods such as PaymentResponse become callable from the page's script as
            // window.external.
            webBrowser1.ObjectForScripting = this;
        }

        private string _url;
        private PaymentResponse _paymentResponse;


        public PaymentResponse Show(string apxUrl, string token, int merchantProfileId, string firmName, string firmAddress1, string firmAddress2, string firmCity, string firmState, string firmZip, string phone, string email, string matterName, string countryCode = null)
        {
            CreateUrl(apxUrl, token, merchantProfileId, firmName, firmAddress1, firmAddress2, firmCity, firmState, firmZip, phone, email, matterName, countryCode);
            webBrowser1.Url = new BetterUri(_url);
            // Blocks until the form closes. Without a successful callback, a fresh form returns
            // null.
            ShowDialog();
            return _paymentResponse;
        }

        public void PaymentResponse(string payerId, string paymentMethodId, string accountNumber, string expirationDate, string accountType, string ccName, string errorId, string error)
        {
            // A callback that carries an error leaves the form open and the stored response
            // unchanged.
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
                Close();
            }
        }

        private void CreateUrl(string apxUrl, string token, int merchantProfileId, string firmName, string firmAddress1, string firmAddress2, string firmCity, string firmState, string firmZip, string phone, string email, string matterName, string countryCode)
        {
            // Each value is URL-encoded. For example, merchantProfileId 7 and firmName "A & B"
            // start the query as merchantProfileId=7&FirmName=A+%26+B&. The keys City, ZIP and
            // MatterNames differ from the parameter names.
            string queryString = string.Format("merchantProfileId={0}&", merchantProfileId);
            queryString += "FirmName=" + System.Web.HttpUtility.UrlEncode(firmName) + "&";
            queryString += "FirmAddress1=" + System.Web.HttpUtility.UrlEncode(firmAddress1) + "&";
            queryString += "FirmAddress2=" + System.Web.HttpUtility.UrlEncode(firmAddress2) + "&";
            queryString += "City=" + System.Web.HttpUtility.UrlEncode(firmCity) + "&";
            queryString += "State=" + System.Web.HttpUtility.UrlEncode(firmState) + "&";
            queryString += "ZIP=" + System.Web.HttpUtility.UrlEncode(firmZip) + "&";
            queryString += "Phone=" + System.Web.HttpUtility.UrlEncode(phone) + "&";
            queryString += "Email=" + System.Web.HttpUtility.UrlEncode(email) + "&";
            queryString += "MatterNames=" + System.Web.HttpUtility.UrlEncode(matterName) + "&";
            // A null countryCode leaves the key out entirely, but an empty string still sends
            // CountryCode=.
            queryString += countryCode != null ? "CountryCode=" + System.Web.HttpUtility.UrlEncode(countryCode) + "&" : "";
            // The token comes last, so it has no trailing &.
            queryString += "token=" + System.Web.HttpUtility.UrlEncode(token);

            _url = apxUrl + "/PaymentMethodApp?" + queryString;
        }

    }
}
