using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using System.Windows.Forms;
using LantaDor.Models.Payment;
using LantaDor.Tests;
using Newtonsoft.Json;
using Xunit;
using ZalsaLix.APX.UI;

namespace ZalsaLix.Tests
{
    /// <summary>022's WinForms screens against the gateway stand-in; the test answers as the page's script would.</summary>
    public class ScreenTests
    {
        /// <summary>Runs act on the first shown form of type T once the modal loop is running.</summary>
        private static Timer WhenOpen<T>(Action<T> act) where T : Form
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Stop();
                act(form);
            };
            timer.Start();
            return timer;
        }

        /// <summary>The page address the form built from its input and sent its browser to. Under Mono the WinForms
        /// WebBrowser has no engine (the window stays blank and its Url reads null), so the test opens the page itself.</summary>
        private static string PageOf(Form form) => (string)form.GetType().GetField("_url", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        // One secure payment form per test run: under Mono, a second WinForms WebBrowser in the same
        // process may fail to navigate.
        [Fact]
        public void SecurePaymentFormStaysOpenOnAPageErrorThenReturnsThePaymentMethodThePageReports()
        {
            var token = Gateway.Token();
            string page = null;
            var stillOpen = false;
            WhenOpen<SecurePaymentForm>(form =>
            {
                page = PageOf(form);
                // window.external.PaymentResponse(payerId, paymentMethodId, accountNumber, expirationDate, accountType, ccName, errorId, error)
                form.PaymentResponse("", "", "", "", "", "", "E1", "Card declined");
                stillOpen = form.Visible;
                var m = Gateway.Submit(page, new Dictionary<string, string> { { "Name", "Ann Payer" }, { "AccountNumber", "4111111111111111" }, { "ExpDate", "12/30" }, { "Type", "Visa" } });
                form.PaymentResponse((string)m["payerId"], (string)m["TokenId"], (string)m["AccountNumber"], (string)m["ExpDate"], (string)m["Type"], (string)m["Name"], "", "");
            });
            string json = "";
            Assert.True(new Payment().AddPaymentMethod(Gateway.Url, token, 801, "Lee Law", "1 Main", "", "Town", "NY", "10001", "5551234", "a@b.example", "Smith", ref json), json);
            Assert.True(stillOpen, "closed by a page error");
            Assert.StartsWith(Gateway.Url + "/PaymentMethodApp?", page);
            var query = HttpUtility.ParseQueryString(new Uri(page).Query);
            Assert.Equal(new[] { "801", "Lee Law", "1 Main", "", "Town", "NY", "10001", "5551234", "a@b.example", "Smith", token },
                new[] { "merchantProfileId", "FirmName", "FirmAddress1", "FirmAddress2", "City", "State", "ZIP", "Phone", "Email", "MatterNames", "token" }.Select(k => query[k]));
            var response = JsonConvert.DeserializeObject<PaymentResponse>(json);
            Assert.StartsWith("PM", response.PaymentMethodId);
            Assert.Equal("****1111", response.AccountNumber);
        }

        [Fact]
        public void RegistrationOpensTheBoardingPage()
        {
            string page = null;
            WhenOpen<OnboardingForm>(form => { page = PageOf(form); form.Close(); });
            var token = Gateway.Token();
            Assert.True(new Registration().Apply(Gateway.Url, token));
            Assert.Equal(Gateway.Url + "/boarding", new Uri(page).GetLeftPart(UriPartial.Path));
            Assert.Equal(token, HttpUtility.ParseQueryString(new Uri(page).Query)["token"]);
            using (var client = new WebClient())
                Assert.Contains("<title>Merchant boarding</title>", client.DownloadString(page));
        }
    }
}
