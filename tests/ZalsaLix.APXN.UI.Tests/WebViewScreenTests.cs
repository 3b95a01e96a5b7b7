/*
 * Drives the payment and onboarding classes that open a WebView2 form on gateway pages under
 * Gateway.Url + "/dev". While a facade call runs, WithPage hooks the static WebView2.Navigated
 * event, so each page load triggers a test step on the view's thread. That step posts fields to
 * the loaded URL through Gateway.Submit. It then either calls a host object with the reply, as the
 * page's script would, or closes the form. Each call returns a bool and fills json by ref, which
 * the tests then deserialize or compare.
 */
using System;
using System.Collections.Generic;
using LantaDor.APXN.Models.Onboarding;
using LantaDor.APXN.Models.Payments;
using LantaDor.Tests;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZalsaLix.APXN.UI.Tests
{
    /// <summary>026's COM facades: each opens 005's WebViewForm on a gateway page; the test acts as the page and its script.</summary>
    public class WebViewScreenTests
    {
        /// <summary>
        /// The development page path on the test gateway that every form is opened on.
        /// </summary>
        private static readonly string Url = Gateway.Url + "/dev";

        /// <summary>Runs call with page on the page each form loads, then lets the form finish; a failure closes the form and is rethrown.</summary>
        private static bool WithPage(Action<WebView2> page, Func<bool> call)
        {
            // Set on the UI thread by a failing page step and read after call returns.
            Exception failed = null;
            EventHandler handler = (sender, e) =>
            {
                var view = (WebView2)sender;
                // BeginInvoke runs the step after the Navigated handler returns, on the control's
                // thread.
                view.BeginInvoke((Action)(() =>
                {
                    try { page(view); }
                    catch (Exception ex) { failed = ex; view.FindForm().Close(); }
                }));
            };
            WebView2.Navigated += handler;
            try { return call(); }
            finally
            {
                // The handler is removed even when call throws, so the static event keeps no hook
                // from this test.
                WebView2.Navigated -= handler;
                // A page-step failure outranks call's result and surfaces with its original
                // exception as the inner one.
                if (failed != null) throw new Exception("The page step failed", failed);
            }
        }

        /// <summary>
        /// Posts the fields to the URL the view currently shows and returns the gateway's JSON
        /// reply.
        /// </summary>
        private static JObject Submit(WebView2 view, Dictionary<string, string> fields) => Gateway.Submit(view.Source.ToString(), fields);

        [Fact]
        public void AddPaymentMethodReturnsWhatThePageScriptReports()
        {
            var token = Gateway.TokenV2();
            string json = "";
            Assert.True(WithPage(view =>
            {
                // An empty ExpDate with a checking type makes a bank account rather than a card.
                var m = Submit(view, new Dictionary<string, string> { { "Name", "Ann Payer" }, { "AccountNumber", "000123456789" }, { "ExpDate", "" }, { "Type", "Personal Checking" } });
                // Hands the gateway reply to the paymentMethods host object's PaymentResponse,
                // which completes the facade call.
                view.CoreWebView2.InvokeHostObject("paymentMethods", "PaymentResponse", (string)m["TokenId"], (string)m["AccountNumber"], (string)m["ExpDate"], (string)m["Type"], (string)m["Name"], (bool)m["IsCreditCard"]);
            }, () => new Payments().AddPaymentMethod(Url, token, "M-26", "PAYER-26", Gateway.AppId, ref json)), json);
            // The ref json holds the method as reported; "Personal Checking" must come back as
            // Type "C", and 000123456789 as ****6789.
            var method = JsonConvert.DeserializeObject<PaymentMethod>(json);
            Assert.Equal("C", method.Type);
            Assert.False(method.IsCreditCard);
            Assert.Equal("****6789", method.AccountNumber);
        }

        [Fact]
        public void AddTrustAccountReturnsWhatThePageScriptReports()
        {
            var token = Gateway.TokenV2();
            string json = "";
            Assert.True(WithPage(view =>
            {
                var t = Submit(view, new Dictionary<string, string> { { "RoutingNumber", "021000021" }, { "AccountNumber", "987654321012" } });
                // The trust account host object gets the gateway's token along with both numbers,
                // which must come back unchanged.
                view.CoreWebView2.InvokeHostObject("trustAccount", "TrustAccount", (string)t["Token"], (string)t["RoutingNumber"], (string)t["AccountNumber"]);
            }, () => new Onboarding().AddTrustAccount(Url, token, "M-26", ref json)), json);
            var account = JsonConvert.DeserializeObject<TrustAccountResponse>(json);
            Assert.Equal("021000021", account.RoutingNumber);
            Assert.Equal("987654321012", account.AccountNumber);
        }

        [Fact]
        public void ScheduleCreatedOnTheSchedulePageExistsAfterwards()
        {
            var token = Gateway.TokenV2();
            string json = "";
            Assert.True(WithPage(view =>
            {
                Submit(view, new Dictionary<string, string>
                {
                    { "PaymentMethodId", "PM-ANY" }, { "PaymentAmount", "150" }, { "NumberOfPayments", "3" }, { "Frequency", "3" },
                    { "ScheduleStartDate", DateTime.Today.ToString("yyyy-MM-dd") }, { "Description", "Monthly retainer" }
                });
                // No host-object call is made here, so the step closes the form itself.
                view.FindForm().Close();
            }, () => new RecurringPayments().CreatePaymentSchedule(Url, token, "M-26S", "Lee Law", "PAYER-S", "MAT-1", "Smith", "U1", "Ann", "a@b.example", Gateway.AppId, false, ref json)), json);
            // The schedule is looked up by payer and merchant outside any form, and json is
            // overwritten with the answer.
            Assert.True(new LantaDor.APXN.RecurringPayments().CheckExistingSchedule(Url, token, "PAYER-S", "M-26S", ref json), json);
            Assert.Equal("True", json);
        }

        [Fact]
        public void PennyTestIsProcessedOnItsPage()
        {
            var token = Gateway.TokenV2();
            string json = "";
            // The merchant must start without a processed penny test, so the later check proves
            // the page did it.
            Assert.False(new LantaDor.APXN.Payments().PennyTestWasProcessed(Url, token, "M-PT"));
            Assert.True(WithPage(view =>
            {
                Submit(view, new Dictionary<string, string> { { "AccountNumber", "123" } });
                view.FindForm().Close();
            }, () => new Payments().PennyTest(Url, token, "M-PT", ref json)), json);
            Assert.True(new LantaDor.APXN.Payments().PennyTestWasProcessed(Url, token, "M-PT"));
        }

        [Fact]
        public void ApplyWithAWrongTokenReportsTheGatewayError()
        {
            string json = "";
            // No form is involved: the bad token is expected to fail at the gateway, with its 401
            // status in json.
            Assert.False(new Onboarding().Apply(Url, "bad-token", Gateway.AppId, "{}", "{}", ref json));
            Assert.Contains("401", json);
        }
    }
}
