/*
 * Drives the client classes Payments, PayNow, RecurringPayments, Onboarding and Reports against
 * the gateway at Gateway.Url plus /dev, with each test taking a fresh token from Gateway.TokenV2.
 * The client methods return true or false and pass back JSON, a URL or an error text through a ref
 * string. The tests use that string as the assert message, so a failure shows the gateway's
 * answer. Steps a user would take on a hosted page, such as entering a card or approving a
 * registration, are done by Gateway.Submit on the URL the client returned. A test therefore asks
 * the client for a page URL, submits it, then checks the result through the client again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LantaDor.APXN;
using LantaDor.APXN.Models.Onboarding;
using LantaDor.APXN.Models.PayNow;
using LantaDor.Common;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LantaDor.Tests
{
    /// <summary>Gateway 2.0 jobs through 011's LantaDor.APXN classes against the gateway stand-in.</summary>
    public class ApxnTests
    {
        private static readonly string Url = Gateway.Url + "/dev";

        /// <summary>
        /// Saves a card for the given merchant and payer through the hosted payment-method page and
        /// returns its TokenId. Later calls use that value as the payment method. The card type
        /// defaults to Visa.
        /// </summary>
        private static string AddPaymentMethod(string token, string merchantId, string payerId, string type = "Visa")
        {
            string url = "";
            Assert.True(new Payments().GetPaymentMethodUrl(Url, token, merchantId, payerId, Gateway.AppId, ref url), url);
            var method = Gateway.Submit(url, new Dictionary<string, string> { { "Name", "Ann Payer" }, { "AccountNumber", "4111111111111111" }, { "ExpDate", "12/30" }, { "Type", type } });
            return (string)method["TokenId"];
        }

        [Fact]
        public void WrongTokenIsTurnedIntoAnErrorResult()
        {
            Gateway.TokenV2();
            string answer = "";
            // A bad token makes the call return false. answer then holds the gateway's 401 as
            // ErrorResponse JSON instead of staying empty.
            Assert.False(new PayNow().GetPayNowStatus(Url, "not-a-token", "x", ref answer));
            var error = JsonConvert.DeserializeObject<ErrorResponse>(answer);
            Assert.Equal(401, error.StatusCode);
            Assert.Equal("Authorization has been denied for this request.", error.Message);
        }

        [Fact]
        public void PayNowTokenIsPaidThenListedOnceAsUnsyncedPayNowPayment()
        {
            var token = Gateway.TokenV2();
            var payNow = new PayNow();
            // The firm JSON carries the merchant, amount and invoice that the pay-now token is
            // for; M-PN is the merchant queried for payments further down.
            var firm = JsonConvert.SerializeObject(new { merchantId = "M-PN", amount = 120.5, invoiceId = "INV-9" });
            string json = "";
            Assert.True(payNow.CreatePayNowToken(Url, token, "C1", "M1", "Smith", firm, "{}", "{}", "{}", ref json), json);
            // The create answer gives both the token id, used for status calls, and the page URL a
            // payer opens.
            var id = (string)JObject.Parse(json)["payNowTokenId"];
            var page = (string)JObject.Parse(json)["payNowUrl"];
            Assert.True(payNow.GetPayNowStatus(Url, token, id, ref json), json);
            Assert.Equal("Open", JsonConvert.DeserializeObject<StatusResponse>(json).Status);

            // Paying on the page moves the status from Open to Paid. PaymentDate is today's date
            // in the current culture's short format.
            Gateway.Submit(page, new Dictionary<string, string> { { "AccountNumber", "4111111111111111" } });
            Assert.True(payNow.GetPayNowStatus(Url, token, id, ref json), json);
            var status = JsonConvert.DeserializeObject<StatusResponse>(json);
            Assert.Equal("Paid", status.Status);
            Assert.Equal(DateTime.Today.ToShortDateString(), status.PaymentDate);

            // The paid token is listed exactly once among successful payments. Once its
            // transaction is flagged as synced, the same query returns an empty list, so synced
            // payments are left out.
            Assert.True(payNow.GetSuccessfulPayments(Url, token, "M-PN", ref json), json);
            var payment = JsonConvert.DeserializeObject<List<APXN.Models.PayNow.Payment>>(json).Single();
            Assert.Equal(id, payment.PayNowTokenId);
            Assert.True(payNow.SetPaymentSyncedFlag(Url, token, "M-PN", payment.TransactionId, ref json), json);
            Assert.True(payNow.GetSuccessfulPayments(Url, token, "M-PN", ref json), json);
            Assert.Empty(JsonConvert.DeserializeObject<List<APXN.Models.PayNow.Payment>>(json));
            // A token that has already been paid can no longer be deleted.
            Assert.False(payNow.DeletePayNowToken(Url, token, id, ref json));
        }

        [Fact]
        public void PaymentWithSurchargeIsProcessedVoidedAndRefunded()
        {
            var token = Gateway.TokenV2();
            var payments = new Payments();
            var method = AddPaymentMethod(token, "M-PAY", "PAYER-1");
            string json = "";
            // The surcharge on 100 is 3.
            Assert.True(payments.CalculateSurchargeAmount(Url, token, "M-PAY", method, 100, true, false, ref json), json);
            Assert.Equal(3, (double)JObject.Parse(json)["surchargeFee"]);

            // The 100 payment comes back as 103, with the 3 surcharge added. It is then voided,
            // and a refund of the voided payment is refused.
            Assert.True(payments.ProcessPayment(Url, token, "C1", 100, method, "E1", "C1", "M1", "Smith", false, "", true, ref json), json);
            var transaction = JObject.Parse(json);
            Assert.Equal(103, (double)transaction["amount"]);
            Assert.True(payments.VoidPayment(Url, token, (string)transaction["transactionId"], ref json), json);
            Assert.False(payments.RefundPayment(Url, token, (string)transaction["transactionId"], ref json));

            // With the tenth argument true, this 50 payment comes back at exactly 50 with nothing
            // added. Unlike the voided payment it can be refunded, and its status then reads
            // Refunded.
            Assert.True(payments.ProcessPayment(Url, token, "C1", 50, method, "E2", "C1", "M1", "Smith", true, "", true, ref json), json);
            var trust = JObject.Parse(json);
            Assert.Equal(50, (double)trust["amount"]);
            Assert.True(payments.RefundPayment(Url, token, (string)trust["transactionId"], ref json), json);
            Assert.True(payments.GetPaymentTransactionStatus(Url, token, (string)trust["transactionId"], ref json), json);
            Assert.Equal("Refunded", (string)JObject.Parse(json)["status"]);
        }

        [Fact]
        public void ScheduleCreatedOnItsPageYieldsRecurringPaymentsOnly()
        {
            var token = Gateway.TokenV2();
            var rp = new APXN.RecurringPayments();
            var method = AddPaymentMethod(token, "M-RP", "PAYER-2");
            string url = "";
            // Gets the schedule-creation page for payer PAYER-2 and fills it with the saved card:
            // two payments of 200, frequency 1, starting today.
            Assert.True(rp.GetPaymentScheduleCreationUrl(Url, token, "M-RP", "Firm", "PAYER-2", "MAT-1", "Smith", "U1", "Ann", "a@b.example", Gateway.AppId, false, ref url), url);
            var schedule = Gateway.Submit(url, new Dictionary<string, string>
            {
                { "PaymentMethodId", method }, { "PaymentAmount", "200" }, { "NumberOfPayments", "2" }, { "Frequency", "1" },
                { "ScheduleStartDate", DateTime.Today.ToString("yyyy-MM-dd") }, { "Description", "Retainer" }
            });
            string json = "";
            // CheckExistingSchedule answers with the bare text True, not a JSON object.
            Assert.True(rp.CheckExistingSchedule(Url, token, "PAYER-2", "M-RP", ref json), json);
            Assert.Equal("True", json);

            // An ordinary 10 payment with the same card is made and not checked. The Single below
            // then proves that it isn't listed among the recurring payments.
            new Payments().ProcessPayment(Url, token, "C1", 10, method, "E3", "C1", "M1", "Smith", false, "", false, ref json);
            // Runs the schedule once by its id; this creates the one recurring payment of 200.
            Gateway.Post("/gateway/run_schedule_payment?scheduleId=" + schedule["scheduleId"]);
            Assert.True(rp.GetSuccessfulPayments(Url, token, "M-RP", ref json), json);
            var payment = JsonConvert.DeserializeObject<List<APXN.Models.RecurringPayments.Payment>>(json).Single();
            Assert.Equal(200, payment.Amount);
            Assert.Equal("Retainer", payment.Description);
        }

        [Fact]
        public void RegistrationIsSavedAndApprovedOnItsBoardingPage()
        {
            var token = Gateway.TokenV2();
            var onboarding = new Onboarding();
            var firm = JsonConvert.SerializeObject(new { CustomerId = "CUST-1", FirmName = "Lee Law", Address1 = "1 Main", City = "Town", State = "NY", Zip = "10001", Phone = "555-1234", Email = "a@b.example", EIN = "12-3456789" });
            var contact = JsonConvert.SerializeObject(new { FirstName = "Ann", LastName = "Lee", Role = "Owner", Phone = "555-1234", Email = "a@b.example" });
            string url = "";
            // SaveRegistration returns the boarding page URL in url. CUST-1 from the firm JSON is
            // the key used for status queries.
            Assert.True(onboarding.SaveRegistration(Url, token, Gateway.AppId, firm, contact, ref url), url);
            string json = "";
            Assert.True(onboarding.GetRegistrationStatus(Url, token, "CUST-1", ref json), json);
            // The status stays Pending until the boarding page is submitted, and reads Approved
            // afterwards.
            Assert.Equal("Pending", (string)JObject.Parse(json)["status"]);
            Gateway.Submit(url, new Dictionary<string, string> { { "LegalName", "Lee Law LLP" } });
            Assert.True(onboarding.GetRegistrationStatus(Url, token, "CUST-1", ref json), json);
            Assert.Equal("Approved", (string)JObject.Parse(json)["status"]);
        }

        [Fact]
        public void TransactionReportIsWrittenToFile()
        {
            var token = Gateway.TokenV2();
            string json = "";
            var method = AddPaymentMethod(token, "M-REP", "PAYER-3");
            Assert.True(new Payments().ProcessPayment(Url, token, "C1", 42, method, "E4", "C1", "M1", "Smith", false, "", false, ref json), json);
            // The report for today's range is written to a temp file. The file is read and deleted
            // before the assert, so a failed check leaves no file behind.
            var file = Path.GetTempFileName();
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            Assert.True(new Reports().GetTransactionReport(Url, token, "M-REP", today, today, file, ref json), json);
            var report = File.ReadAllText(file);
            File.Delete(file);
            // The single 42 payment made above shows as the report's total line.
            Assert.Contains("Total,42", report);
        }

        [Fact]
        public void TrustAccountPageAnswersThroughItsHostObject()
        {
            var token = Gateway.TokenV2();
            // Acts as the trust-account page's script: on navigation it posts the form, then calls
            // the trustAccount host object with the token and bank numbers that were saved.
            // BeginInvoke queues that call on the view's thread instead of running it inside the
            // Navigated handler.
            EventHandler answer = (sender, e) =>
            {
                // Page script: the form posts, then calls chrome.webview.hostObjects.trustAccount.TrustAccount(...).
                var view = (WebView2)sender;
                var saved = Gateway.Submit(view.Source.ToString(), new Dictionary<string, string> { { "RoutingNumber", "021000021" }, { "AccountNumber", "123456789012" } });
                view.BeginInvoke((Action)(() => view.CoreWebView2.InvokeHostObject("trustAccount", "TrustAccount", (string)saved["Token"], (string)saved["RoutingNumber"], (string)saved["AccountNumber"])));
            };
            // The handler is attached only around AddTrustAccount and detached in finally, so it
            // can't answer navigations in other tests, even when the call throws.
            WebView2.Navigated += answer;
            string json = "";
            try
            {
                Assert.True(new Onboarding().AddTrustAccount(Url, token, "M-TA", ref json), json);
            }
            finally
            {
                WebView2.Navigated -= answer;
            }
            var account = JsonConvert.DeserializeObject<TrustAccountResponse>(json);
            // A routing number with a leading zero and a 12-digit account number come back as given.
            Assert.Equal("021000021", account.RoutingNumber);
            Assert.Equal("123456789012", account.AccountNumber);
            // The token issued for the account starts with TA.
            Assert.StartsWith("TA", account.Token);
        }
    }
}
