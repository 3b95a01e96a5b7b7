using System;
using System.Collections.Generic;
using System.Linq;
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

        // One secure payment form per test run: under Mono, a second WinForms WebBrowser in the same
        // process may fail to navigate.
        [Fact]
        public void SecurePaymentFormStaysOpenOnAPageErrorThenReturnsThePaymentMethodThePageReports()
        {
            var token = Gateway.Token();
            var page = Gateway.Url + "/PaymentMethodApp?merchantProfileId=801&token=" + token;
            var stillOpen = false;
            WhenOpen<SecurePaymentForm>(form =>
            {
                // window.external.PaymentResponse(payerId, paymentMethodId, accountNumber, expirationDate, accountType, ccName, errorId, error)
                form.PaymentResponse("", "", "", "", "", "", "E1", "Card declined");
                stillOpen = form.Visible;
                var m = Gateway.Submit(page, new Dictionary<string, string> { { "Name", "Ann Payer" }, { "AccountNumber", "4111111111111111" }, { "ExpDate", "12/30" }, { "Type", "Visa" } });
                form.PaymentResponse((string)m["payerId"], (string)m["TokenId"], (string)m["AccountNumber"], (string)m["ExpDate"], (string)m["Type"], (string)m["Name"], "", "");
            });
            string json = "";
            Assert.True(new Payment().AddPaymentMethod(Gateway.Url, token, 801, "Lee Law", "1 Main", "", "Town", "NY", "10001", "5551234", "a@b.example", "Smith", ref json), json);
            Assert.True(stillOpen, "closed by a page error");
            var response = JsonConvert.DeserializeObject<PaymentResponse>(json);
            Assert.StartsWith("PM", response.PaymentMethodId);
            Assert.Equal("****1111", response.AccountNumber);
        }

        [Fact]
        public void RegistrationOpensTheBoardingPage()
        {
            OnboardingForm shown = null;
            WhenOpen<OnboardingForm>(form => { shown = form; form.Close(); });
            Assert.True(new Registration().Apply(Gateway.Url, Gateway.Token()));
            Assert.NotNull(shown);
        }
    }
}
