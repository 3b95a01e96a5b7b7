using LantaDor.Helpers;
using System.Web;
using System.Windows.Forms;

namespace ZalsaLix.APX.UI
{
    /// <summary>
    /// Opens the gateway's boarding (merchant application) page for the firm's token and blocks
    /// until the user closes it, as SecurePaymentForm does for payment methods.
    /// </summary>
    public class OnboardingForm : Form
    {
        private readonly WebBrowser webBrowser1;
        private string _url;

        public OnboardingForm()
        {
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, MinimumSize = new System.Drawing.Size(20, 20), Name = "webBrowser1" };
            Controls.Add(webBrowser1);
            Text = "Merchant Application";
            MaximizeBox = false;
            MinimizeBox = false;
            Height = 900;
            Width = 1300;
            CenterToScreen();
        }

        public void Show(string apxUrl, string token)
        {
            _url = $"{apxUrl}/boarding?token={HttpUtility.UrlEncode(token)}";
            webBrowser1.Url = new BetterUri(_url);
            ShowDialog();
        }
    }
}
