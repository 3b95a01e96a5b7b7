using System;
using System.Collections.Generic;
using System.Linq;
using LantaDor;
using LantaDor.Common.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using APX_Service.Interfaces;
using Unity;
using Xunit;
using static APX_Service.Tests.ServiceFixture;

namespace APX_Service.Tests
{
    /// <summary>
    /// The payment service's jobs as its start runs them (APXService.Start through Program.Configure's
    /// container), against PostgreSQL and the payment-gateway stand-in.
    /// </summary>
    [Collection("service")]
    public class ServiceTests
    {
        /// <summary>
        /// Init comes first because GatewayUrl needs the started gateway. The ref string doubles as
        /// the assert message, so a failure shows what the call left in it.
        /// </summary>
        private static string Token10()
        {
            Init();
            string token = "";
            Assert.True(new Authentication().CreateToken(GatewayUrl, "CUST-1", "Lee Law", "HW-1", AppId, ref token), token);
            return token;
        }

        private static string Token20()
        {
            Init();
            string token = "";
            Assert.True(new LantaDor.APXN.Authentication().GetToken(GatewayUrl + "/dev", AppId, ref token), token);
            return token;
        }

        /// <summary>
        /// The gateway gets the amount as 7500 and the local row 75: cents on the gateway, dollars
        /// in the database, as the core tests convert.
        /// </summary>
        private static string PayNowRequest10(string token, string invoice)
        {
            var firm = JsonConvert.SerializeObject(new { MerchantProfileId = "701", InvoiceId = invoice, Amount = 7500, HeaderTitle = "Lee Law" });
            string json = "";
            Assert.True(new PayNowNew().AddPaymentRequest(GatewayUrl, token, firm, "{}", "{}", "{}", "USA", ref json), json);
            var id = (string)JObject.Parse(json)["PayNowTokenId"];
            Exec("INSERT INTO paynowtransactions (clientnumber, matternumber, invoicenumber, amount, paynowtokenid, paynowtype) " +
                 "VALUES ('C-1', 'M-1', @invoice, 75, @id, '1.0')", new Dictionary<string, object> { { "invoice", invoice }, { "id", id } });
            return id;
        }

        private static void Pay(string pageUrl)
        {
            Submit(pageUrl, new Dictionary<string, string> { { "Name", "Ann Payer" }, { "AccountNumber", "4111111111111111" }, { "Type", "Visa" } });
        }

        [Fact]
        public void PayNow10DeletedAndPaidRequestsTakeTheirLocalStatus()
        {
            var token = Token10();
            Reset(5, token);
            var deleted = PayNowRequest10(token, "INV-1");
            var paid = PayNowRequest10(token, "INV-2");
            string json = "";
            Assert.True(new PayNowNew().DeletePaymentRequest(GatewayUrl, token, deleted, ref json), json);
            Pay(GatewayUrl + "/PayNow/" + paid);

            // One start runs the jobs: the deleted and the paid request each get their status, the
            // paid one a payment date and transaction id, and the last-success mark is set to
            // today's short date.
            Start();

            Assert.Equal((int)LocalStatus.Deleted, Scalar("SELECT localstatus FROM paynowtransactions WHERE paynowtokenid = @id", deleted));
            Assert.Equal(7, Scalar("SELECT localstatus FROM paynowtransactions WHERE paynowtokenid = @id", paid));
            Assert.Equal(DateTime.Today, Scalar("SELECT paymentdate FROM paynowtransactions WHERE paynowtokenid = @id AND transactionhistoryid <> ''", paid));
            Assert.Equal(DateTime.Today.ToShortDateString(), Scalar("SELECT value FROM lawsysini WHERE key = 'PayNowGetPaymentsLastSuccess'"));
        }

        [Fact]
        public void PayNow10LaterStatusRunDoesNotUndoAPayment()
        {
            var token = Token10();
            Reset(5, token);
            // Started before the request exists, so the start's own job run finds nothing; the
            // jobs are then driven by hand through the named PayNow service.
            var container = Start();
            var id = PayNowRequest10(token, "INV-4");
            // Sets the row to status 6 by hand so the first status run starts from that value.
            Exec("UPDATE paynowtransactions SET localstatus = 6 WHERE paynowtokenid = @id", new Dictionary<string, object> { ["id"] = id });
            var payNow = container.Resolve<IProcessPayNow>("PayNowAPX");

            // Order matters: status run, payment, payment run, status run again; the last run must
            // leave the status the payment run set.
            payNow.UpdatePaymentRequestStatuses();
            Pay(GatewayUrl + "/PayNow/" + id);
            payNow.ProcessNewSuccessfulPayments();
            payNow.UpdatePaymentRequestStatuses();

            Assert.Equal(7, Scalar("SELECT localstatus FROM paynowtransactions WHERE paynowtokenid = @id", id));
        }

        [Fact]
        public void PayNow20PaidRequestIsPendingAndSyncedOnTheGateway()
        {
            var token = Token20();
            Reset(6, token);
            var firm = JsonConvert.SerializeObject(new { merchantId = "M-APXN", amount = 120.5, invoiceId = "INV-9" });
            string json = "";
            var payNow = new LantaDor.APXN.PayNow();
            Assert.True(payNow.CreatePayNowToken(GatewayUrl + "/dev", token, "C-1", "M-1", "Smith", firm, "{}", "{}", "{}", ref json), json);
            var id = (string)JObject.Parse(json)["payNowTokenId"];
            Exec("INSERT INTO paynowtransactions (amount, paynowtokenid, paynowtype, expirydate) VALUES (120.5, @id, '2.0', CURRENT_DATE + 7)",
                new Dictionary<string, object> { { "id", id } });
            Pay((string)JObject.Parse(json)["payNowUrl"]);

            Start();

            // A paid 2.0 request ends Pending with its transaction id filled, and the gateway's
            // list of successful payments is empty afterwards.
            Assert.Equal((int)LocalStatus.Pending, Scalar("SELECT localstatus FROM paynowtransactions WHERE paynowtokenid = @id AND transactionhistoryid <> ''", id));
            Assert.True(payNow.GetSuccessfulPayments(GatewayUrl + "/dev", token, "M-APXN", ref json), json);
            Assert.Equal("[]", JToken.Parse(json).ToString(Formatting.None));
        }

        [Fact]
        public void Recurring10ScheduleIsCopiedAndItsPaymentBookedAsClientPayment()
        {
            var token = Token10();
            Reset(5, token, recurring: true);
            string json = "";
            // Serialising twice and trimming the outer quotes gives the JSON with each quote
            // escaped, e.g. {\"Matter\":\"M-7\",...}, which is the form this call takes.
            var matter = JsonConvert.SerializeObject(JsonConvert.SerializeObject(new { Matter = "M-7", Client = "C-7", Atty = "AT" })).Trim('"');
            // The asserts expect the 30000 here as a total of 300 and the 10000 as a booked
            // payment of 100.
            Assert.True(new RecurringPayments().CreateMonthlyPayments(GatewayUrl, token, matter, DateTime.Today.ToString("yyyy-MM-dd"),
                DateTime.Today.AddMonths(2).ToString("yyyy-MM-dd"), 3, 30000, 10000, 1, "PM7", "P7", 701, 701, "Smith", "INV-7",
                "a@b.example", "Lee Law", "Ann", AppId, "USD", ref json), json);
            var schedule = (string)JObject.Parse(json)["PaymentSchedule"]["Identifier"];
            // Runs one payment of the schedule at the gateway with a success outcome, sent without
            // a body.
            PostWithoutBody("/gateway/run_schedule_payment?scheduleId=" + schedule + "&outcome=success");

            Start();

            // The schedule is copied with its matter, one payment row is stored, and it is booked
            // as a client payment to operating account 1010 with no trust deposit.
            Assert.Equal("M-7", Scalar("SELECT matternumber FROM recurringpaymentschedules WHERE identifier = @id AND totalamount = 300", schedule));
            Assert.Equal(1L, Scalar("SELECT count(*) FROM recurringpayments WHERE scheduleidentifier = @id", schedule));
            Assert.Equal(100m, Scalar("SELECT fees_paid FROM post_client_payments WHERE deposit_gl_account = '1010' AND client_number = 'C-7'"));
            Assert.Equal(0L, Scalar("SELECT count(*) FROM post_trust_deposits"));
        }

        [Fact]
        public void Recurring20PaymentIsBookedWithItsCardDetailAndSynced()
        {
            var token = Token20();
            Reset(6, token, recurring: true);
            string url = "", json = "";
            var dev = GatewayUrl + "/dev";
            // Registers a card for payer PAYER-2 through the payment-method page; the TokenId it
            // returns funds the schedule.
            Assert.True(new LantaDor.APXN.Payments().GetPaymentMethodUrl(dev, token, "M-APXN", "PAYER-2", AppId, ref url), url);
            var method = (string)Submit(url, new Dictionary<string, string> { { "Name", "Ann Payer" }, { "AccountNumber", "4111111111111111" }, { "ExpDate", "12/30" }, { "Type", "Visa" } })["TokenId"];
            var recurring = new LantaDor.APXN.RecurringPayments();
            Assert.True(recurring.GetPaymentScheduleCreationUrl(dev, token, "M-APXN", "Lee Law", "PAYER-2", "MAT-2", "Smith", "U1", "Ann", "a@b.example", AppId, false, ref url), url);
            var schedule = Submit(url, new Dictionary<string, string>
            {
                { "PaymentMethodId", method }, { "PaymentAmount", "200" }, { "NumberOfPayments", "2" }, { "Frequency", "1" },
                { "ScheduleStartDate", DateTime.Today.ToString("yyyy-MM-dd") }, { "Description", "Retainer" }
            });
            Post("/gateway/run_schedule_payment?scheduleId=" + schedule["scheduleId"]);

            Start();

            // The 200 shows up both as the card detail and as the client payment with the Retainer
            // description.
            Assert.Equal(200m, Scalar("SELECT charge_amount FROM ccdetail WHERE gl_account_number = '1010'"));
            Assert.Equal(200m, Scalar("SELECT fees_paid FROM post_client_payments WHERE description = 'APX Automatic Payment - Retainer'"));
            Assert.True(recurring.GetSuccessfulPayments(dev, token, "M-APXN", ref json), json);
            Assert.Equal("[]", JToken.Parse(json).ToString(Formatting.None));
        }

        [Fact]
        public void Refused20TokenIsReplacedWithANewOne()
        {
            // No real token here: the stored one is refused, and after start system_setup must
            // hold a new one that the gateway accepts.
            Reset(6, "expired-token");

            Start();

            var token = (string)Scalar("SELECT apx_token_cp FROM system_setup");
            Assert.NotEqual("expired-token", token);
            string json = "";
            Assert.True(new LantaDor.APXN.PayNow().GetSuccessfulPayments(GatewayUrl + "/dev", token, "M-APXN", ref json), json);
        }

        [Fact]
        public void InvalidSystemSetupStopsTheServiceBeforeAnyJob()
        {
            var token = Token10();
            // An empty apxurl makes the setup invalid; the request is deleted at the gateway so a
            // job run would change its status.
            Reset(5, token, apxUrl: "");
            var id = PayNowRequest10(token, "INV-3");
            string json = "";
            Assert.True(new PayNowNew().DeletePaymentRequest(GatewayUrl, token, id, ref json), json);

            Start();

            // Start still records the machine name, but the request stays Active because no job
            // ran.
            Assert.Equal(Environment.MachineName, Scalar("SELECT value FROM lawsysini WHERE key = 'MachineName'"));
            Assert.Equal((int)LocalStatus.Active, Scalar("SELECT localstatus FROM paynowtransactions WHERE paynowtokenid = @id", id));
        }
    }
}
