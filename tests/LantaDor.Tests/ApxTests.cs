/*
 * Drives the payment client classes (Authentication, Payment, PayNowNew, RecurringPayments,
 * Registration, Reporting) against the one GatewayServer that Gateway starts for the run. Each
 * client call returns a bool and fills its ref string with the gateway's JSON, which the tests
 * deserialize into the response models. On a refusal that JSON parses as an ErrorResponse whose
 * StatusCode is asserted. Passing the same string as the assertion message puts the gateway's
 * answer into any failure report. Every test takes a fresh token from Gateway.Token, so no test
 * depends on another's token or on run order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LantaDor.Common;
using LantaDor.Models.Payment;
using LantaDor.Models.PayNow;
using LantaDor.Models.RecurringPayments;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LantaDor.Tests
{
    /// <summary>Gateway 1.0 jobs through 011's COM classes against the gateway stand-in.</summary>
    public class ApxTests
    {
        /// <summary>
        /// Reading Gateway.Url here starts the shared server on first use of this class, and the
        /// string stays fixed for the run.
        /// </summary>
        private static readonly string Url = Gateway.Url;

        [Fact]
        public void TokenIsCreatedAndRefreshedAndTheOldOneIsRefused()
        {
            var token = Gateway.Token();
            string refreshed = "";
            Assert.True(new Authentication().RefreshToken(Url, token, ref refreshed), refreshed);
            Assert.NotEqual(token, refreshed);

            string answer = "";
            // The token that was just refreshed is refused afterwards, so a refresh replaces the
            // old token rather than adding a second one; the gateway answers 401.
            Assert.False(new Authentication().RefreshToken(Url, token, ref answer));
            Assert.Equal(401, JsonConvert.DeserializeObject<ErrorResponse>(answer).StatusCode);
        }

        [Fact]
        public void UnknownApplicationGetsNoToken()
        {
            string answer = "";
            // The server was created knowing only Gateway.AppId, so any other application id is
            // unknown and gets 401.
            Assert.False(new Authentication().CreateToken(Url, "C100", "Firm", "M1", "not-registered", ref answer));
            Assert.Equal(401, JsonConvert.DeserializeObject<ErrorResponse>(answer).StatusCode);
        }

        [Fact]
        public void PaymentIsProcessedVoidedAndRefunded()
        {
            var token = Gateway.Token();
            var payment = new Payment();
            string json = "";
            Assert.True(payment.ProcessPayment(Url, token, "P1", "PM1", "501", 501, 2500, Gateway.AppId, ref json), json);
            var processed = JsonConvert.DeserializeObject<ProcessPaymentResponse>(json);
            var id = processed.Transaction.TransactionHistoryId.ToString();
            Assert.Equal(2500, processed.Transaction.GrossAmt);

            // The first payment of 2500 is voided, so its status reads Voided and a later refund
            // of 100 is refused with 400.
            Assert.True(payment.VoidPayment(Url, token, id, "P1", "PM1", "501", Gateway.AppId, ref json), json);
            Assert.True(payment.GetTransactionStatus(Url, token, id, ref json), json);
            Assert.Equal("Voided", JsonConvert.DeserializeObject<TransactionStatus>(json).TxnStatus);
            Assert.False(payment.RefundPayment(Url, token, id, "P1", "PM1", "501", 100, Gateway.AppId, ref json));
            Assert.Equal(400, JsonConvert.DeserializeObject<ErrorResponse>(json).StatusCode);

            // A second payment of 1000 with 400 refunded ends PartiallyRefunded, and a partly
            // refunded payment is expected to be no longer voidable.
            Assert.True(payment.ProcessPayment(Url, token, "P1", "PM1", "501", 501, 1000, Gateway.AppId, ref json), json);
            id = JsonConvert.DeserializeObject<ProcessPaymentResponse>(json).Transaction.TransactionHistoryId.ToString();
            Assert.True(payment.RefundPayment(Url, token, id, "P1", "PM1", "501", 400, Gateway.AppId, ref json), json);
            Assert.True(payment.GetTransactionStatus(Url, token, id, ref json), json);
            var status = JsonConvert.DeserializeObject<TransactionStatus>(json);
            Assert.Equal("PartiallyRefunded", status.TxnStatus);
            Assert.False(status.IsVoidable);
        }

        private static string PayNowRequest(PayNowNew payNow, string token, string invoice)
        {
            // Merchant profile 601 and amount 7500 are what the receipt checks look for; the
            // PayNowTokenId returned identifies the request in every later call.
            var firm = JsonConvert.SerializeObject(new { MerchantProfileId = "601", InvoiceId = invoice, Amount = 7500, HeaderTitle = "Firm" });
            string json = "";
            Assert.True(payNow.AddPaymentRequest(Url, token, firm, "{}", "{}", "{}", "USA", ref json), json);
            return (string)JObject.Parse(json)["PayNowTokenId"];
        }

        [Fact]
        public void PayNowRequestStaysUnpaidUntilPaidThenReportsItsReceipt()
        {
            var token = Gateway.Token();
            var payNow = new PayNowNew();
            var id = PayNowRequest(payNow, token, "INV-1");
            string json = "";
            Assert.True(payNow.GetPaymentRequestStatus(Url, token, id, ref json), json);
            Assert.Equal("Active", (string)JObject.Parse(json)["Status"]);

            // Posts the request's pay page as a payer's browser would; the request reads Active
            // until this submit.
            Gateway.Submit(Url + "/PayNow/" + id, new Dictionary<string, string> { { "Name", "Ann Payer" }, { "AccountNumber", "4111111111111111" }, { "Type", "Visa" } });

            Assert.True(payNow.GetPaymentStatus(Url, token, id, ref json), json);
            var status = JsonConvert.DeserializeObject<PaymentStatusResponse>(json);
            Assert.Equal("PaidSuccessfully", status.Status);
            // Receipt date and amount come from today's submit and the 7500 set in PayNowRequest.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), status.ReceiptEmailJson.PaymentDate);
            Assert.Equal(7500, status.ReceiptEmailJson.Amount);

            var today = DateTime.Today.ToString("yyyy-MM-dd");
            // A from/to range of today to today covers the payment just made.
            Assert.True(payNow.GetSuccessfulPayments(Url, token, today, today, ref json), json);
            Assert.Contains(JsonConvert.DeserializeObject<List<PaymentStatusResponse>>(json), p => p.PayNowTokenId == id);

            // A request that is already paid can't be deleted, unlike the unpaid one in the next
            // test.
            Assert.False(payNow.DeletePaymentRequest(Url, token, id, ref json));
        }

        [Fact]
        public void UnpaidPayNowRequestIsDeleted()
        {
            var token = Gateway.Token();
            var payNow = new PayNowNew();
            var id = PayNowRequest(payNow, token, "INV-2");
            string json = "";
            Assert.True(payNow.DeletePaymentRequest(Url, token, id, ref json), json);
            Assert.True(payNow.GetPaymentRequestStatus(Url, token, id, ref json), json);
            Assert.Equal("Deleted", (string)JObject.Parse(json)["Status"]);
        }

        [Fact]
        public void RecurringScheduleIsCreatedChargedSuspendedAndResumed()
        {
            var token = Gateway.Token();
            var rp = new RecurringPayments();
            string json = "";
            var start = DateTime.Today.ToString("yyyy-MM-dd");
            // The schedule runs from today to two months ahead; the assertions below expect three
            // payments in all, one charged for 1000 and two pending.
            Assert.True(rp.CreateMonthlyPayments(Url, token, "{\"ClientNumber\":\"C1\"}", start, DateTime.Today.AddMonths(2).ToString("yyyy-MM-dd"), 3, 3000, 1000,
                1, "PM7", "P7", 701, 701, "Smith v Jones", "INV-7", "a@b.example", "Firm", "Ann", Gateway.AppId, "USD", ref json), json);
            var id = JsonConvert.DeserializeObject<SuccessResponse>(json).PaymentSchedule.Identifier;

            // Asks the server to charge the schedule's next payment now instead of on its date, so
            // the counts below don't wait on the calendar.
            Gateway.Post("/gateway/run_schedule_payment?scheduleId=" + id);
            Assert.True(rp.GetScheduleSuccessfulPayments(Url, token, id, ref json), json);
            Assert.Single(JsonConvert.DeserializeObject<GetPaymentsDto>(json).Payments);
            Assert.True(rp.GetSchedulePendingPayments(Url, token, 701, id, ref json), json);
            Assert.Equal(2, JsonConvert.DeserializeObject<GetPaymentsDto>(json).Payments.Count);

            // Suspending from the start date puts the schedule in the list of suspended schedules
            // for merchant 701.
            Assert.True(rp.SuspendPaymentSchedule(Url, token, id, start, ref json), json);
            Assert.True(rp.GetSuspendedSchedules(Url, token, 701, ref json), json);
            Assert.Contains(JsonConvert.DeserializeObject<GetScheduleListResponse>(json).PaymentScheduleList, s => s.Identifier == id);
            // The resume date is one day past the one-month mark; the status check expects the
            // next payment at the two-month date, after the resume date.
            Assert.True(rp.ResumeSchedule(Url, token, id, DateTime.Today.AddMonths(1).AddDays(1).ToString("yyyy-MM-dd"), ref json), json);

            Assert.True(rp.GetScheduleStatus(Url, token, id, ref json), json);
            var status = JsonConvert.DeserializeObject<GetPaymentScheduleStatusDto>(json).Status;
            Assert.Equal((int)ScheduleStatus.Active, status.Status);
            Assert.Equal(1000, status.TotalAmountPaid);
            Assert.Equal(DateTime.Today.AddMonths(2).ToString("yyyy-MM-dd"), status.NextScheduledPaymentDate);
        }

        [Fact]
        public void RegistrationIsSavedAndListed()
        {
            // Customer C-REG differs from the C100 the other tests use, so the account list below
            // holds only this registration and Single can pass.
            var token = Gateway.Token("C-REG");
            string json = "";
            Assert.True(new Registration().SaveRegistration(Url, token, "Ann", "Lee", "1 Main St", "", "Town", "NY", "10001", "5551234", "", "12-3456789", "Lee Law LLP", 3, "USA", ref json), json);
            var accountId = (string)JObject.Parse(json)["AccountId"];
            Assert.True(new Registration().Accounts(Url, token, ref json), json);
            Assert.Equal(accountId, (string)JArray.Parse(json).Single()["AccountId"]);
        }

        [Fact]
        public void DetailReportIsWrittenToFile()
        {
            var token = Gateway.Token();
            string json = "";
            Assert.True(new Payment().ProcessPayment(Url, token, "P9", "PM9", "909", 909, 1234, Gateway.AppId, ref json), json);
            // The call writes the report to this temp file, and the file is deleted before its
            // text is checked.
            var file = Path.GetTempFileName();
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            Assert.True(new Reporting().GetApxDetailReport(Url, token, "<AFFILIATE_ID_USA>", "C100", "Firm", "909", "Operating", "", "", "1 Main", "", "Town", "NY", "10001", today, today, 0, file, ref json), json);
            var report = File.ReadAllText(file);
            File.Delete(file);
            Assert.Contains("AbacusBSD", report);
            // Merchant 909 is used only in this test, so the total row carries just the 1234
            // payment processed above.
            Assert.Contains("Total,1234", report);
        }
    }
}
