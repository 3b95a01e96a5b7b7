/*
 * Checks billing activity, receivables and time-ticket reads against the records seed.sql puts in
 * the company database. Each read goes through Rows, which fails on any status but OK and returns
 * only the model element. The activity routes use another client's token and user; the time-ticket
 * reads use the default token.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LorraTia.RestfulAPI.Tests
{
    /// <summary>Billing activity, receivables and billed/unbilled time tickets of M2 (client C2, seed.sql).</summary>
    public partial class ApiTests
    {
        /// <summary>The rows a read answers, as the client portal's user (default) or with another token.</summary>
        private JToken Rows(string path, string token = null)
        {
            var (status, body) = Send(HttpMethod.Get, path, token: token);
            // The message carries the path and the raw body, so a failure names the route that
            // broke.
            Assert.True(status == HttpStatusCode.OK, path + ": " + body);
            return body["model"];
        }

        [Fact]
        public void BillingActivity_AndReceivables_OfAMatter()
        {
            // The billing activity routes serve the local on-premise install's client only (its login in seed.sql).
            string token = fx.Token("localonpreminstallotxapiclient", "<local-on-premise-ixtevex-relay-api-client-secret>", "lopi", "Lopi-Pass-1");
            // Binds the token once so every read in this test goes out as that client.
            JToken Lopi(string path) => Rows(path, token);
            JToken all = Lopi("/api/mba/v1"), m2 = Lopi("/api/mba/v1/matter/M2/client/C2"), ar = Lopi("/api/ar/v1/matter/M2/client/C2");

            Assert.Subset(all.Select(r => (string)r["matter_number"]).ToHashSet(), new[] { "M1", "M2" }.ToHashSet());
            // The single M2 row's columns are compared in order, and the balance is billed less
            // receipts: 665.00 - 300.00 = 365.00.
            Assert.Equal(new[] { "665.00", "300.00", "365.00" }, new[] { "billed", "receipts", "balance" }.Select(c => (string)m2.Single()[c]));
            Assert.Equal(new[] { "201:115.00", "202:250.00" }, ar.Select(r => (string)r["invoice_number"] + ":" + (string)r["unpaid"]));
            // The age is the whole days from the first unpaid invoice's date to today, so the
            // expected value is worked out at run time.
            Assert.Equal((DateTime.Today - new DateTime(2026, 10, 31)).Days, (int)ar[0]["age"]);
        }

        [Fact]
        public void TimeTickets_BilledOrNot_ByTimeKeeperAndDateRange()
        {
            string Texts(string path) => string.Join("|", Rows(path).Select(r => (string)r["text"]));

            Assert.Equal("Inventory of the estate|Petition filed", Texts("/api/BilledTimeTickets/v1/matter/M2/timekeeper/JD/daterange/2026-01-01/2027-12-31"));
            Assert.Equal("Petition filed", Texts("/api/BilledTimeTickets/v1/matter/M2/timekeeper/JD/daterange/2026-11-01/2026-11-30"));
            Assert.Equal("Call with the executor", Texts("/api/UnbilledTimeTickets/v1/matter/M2/timekeeper/JD/daterange/2026-12-01/2026-12-31"));
            // The unfiltered list may hold more rows than the three seeded ones, so only their
            // presence is required, and the billed ticket must be absent.
            var unbilled = Rows("/api/UnbilledTimeTickets/v1").Select(r => (string)r["text"]).ToList();
            Assert.Subset(unbilled.ToHashSet(), new[] { "Call with the executor", "Letter to the heirs", "Appraisal reviewed" }.ToHashSet());
            Assert.DoesNotContain("Petition filed", unbilled);
        }
    }
}
