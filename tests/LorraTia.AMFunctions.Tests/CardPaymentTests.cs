/*
 * Runs AMClass card operations against a local GatewayServer and the shared accounting database.
 * xUnit builds a new instance for each test, so the constructor runs before every test. It starts
 * the gateway on a free port and saves a Visa card through the gateway's payment-method form. It
 * then rewrites system_setup and ccinfo so the firm points at that gateway and client C1 holds the
 * card's token. Dispose stops the gateway after each test. Because both tables are emptied and
 * refilled each time, no test depends on card rows left by another.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;
using LorraTia.Common;
using Newtonsoft.Json.Linq;
using Npgsql;
using PaymentGateway;
using TelbeFen.Common;
using Xunit;

namespace LorraTia.AMFunctions.Tests
{
    /// <summary>
    /// Card payments through 011's gateway client against the gateway stand-in (stubs/PaymentGateway),
    /// started here on a free port; the firm is set up for the 2.0 gateway (ccprovider 6) with its URL
    /// and application id stored encrypted as the code reads them, and a client's Visa card saved on the gateway.
    /// </summary>
    [Collection("accounting")]
    public class CardPaymentTests : IDisposable
    {
        const string App = "lt-test-application";
        readonly GatewayServer gateway;
        readonly AMClass am = new AMClass(new SendGridInfo("127.0.0.1", 1, "noreply@payments.example", "", ""));

        public CardPaymentTests()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped again so that
            // GatewayServer can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            gateway = new GatewayServer(port, new[] { App });
            gateway.Start();

            // Registers salt01 with the same value that encrypts the gateway URL and the
            // application id below.
            AppSettingsStore.Instance.AddSetting("salt01", "lt-test-salt01");
            string html = new HttpClient().PostAsync(gateway.BaseUrl + "/PaymentMethodApp", new FormUrlEncodedContent(new Dictionary<string, string>
                { { "version", "2" }, { "merchantId", "MER1" }, { "payerId", "PAY1" }, { "AccountNumber", "4111111111111111" }, { "Type", "Visa" }, { "Name", "Ann Adams" }, { "ExpDate", "12/30" } }))
                .Result.Content.ReadAsStringAsync().Result;
            // The form answers with HTML. The saved method's JSON sits HTML-encoded inside the pre
            // element with id result, so it is decoded before TokenId is read.
            string token = (string)JObject.Parse(HttpUtility.HtmlDecode(Regex.Match(html, "<pre id=\"result\">(.*?)</pre>").Groups[1].Value))["TokenId"];

            using (var conn = new NpgsqlConnection(AccountingDb.ConnString))
            {
                conn.Open();
                // Clearing both tables first leaves exactly one firm row and one card row,
                // whatever ran before.
                var cmd = new NpgsqlCommand(@"DELETE FROM system_setup; DELETE FROM ccinfo;
                    INSERT INTO system_setup (company_name, cpid1, cpid2, ccprovider, transfer_cc_surcharge, apxn_status, apxnurl, apxn_merchant_id, apx_application_id)
                      VALUES ('Test Firm', 'CO1', 'MACH1', 6, true, 1, @url, 'MER1', @app);
                    INSERT INTO ccinfo (unique_identifier, client_number, account_number, account_type, ccprocessor, apx_account_number, apx_payer_id)
                      VALUES (1, 'C1', '****1111', 'Visa', 6, @token, 'PAY1');", conn);
                cmd.Parameters.AddWithValue("url", CryptAES.Encrypt(gateway.BaseUrl, "lt-test-salt01"));
                cmd.Parameters.AddWithValue("app", CryptAES.Encrypt(App, "lt-test-salt01"));
                cmd.Parameters.AddWithValue("token", token);
                cmd.ExecuteNonQuery();
            }
            am.SetConnString(AccountingDb.ConnString);
            am.SetConnSchemaString("firm1");
        }

        public void Dispose()
        {
            gateway.Dispose();
        }

        [Fact]
        public void SurchargeIsAskedOfTheGateway()
        {
            string err;
            double fee;
            // A 100 charge gets a fee of 3.
            Assert.True(am.GetSurcharge("CO1", "C1", "M1", 1, 100, true, out err, out fee));
            Assert.Equal(3.0, fee);
        }

        [Fact]
        public void CardPaymentIsChargedWithItsSurchargeAndRecorded()
        {
            string auth, txn, err;
            double original, fee;
            var invoices = new List<Invoice> { new Invoice(101, new DateTime(2026, 1, 5), null, null, 150, 100) };

            // Charges 100 against invoice 101 with the surcharge on; err is the assert message on
            // failure.
            Assert.True(am.ProcessCCPaymentAPXN("CO1", "C1", "M1", 1, 100, invoices, "One", true, out auth, out txn, out err, out original, out fee), err);

            Assert.Equal(3.0, fee);
            // The ccdetail row found by the returned transaction id records 103, that is 100 plus
            // the 3 fee, with invoice 101 and response code 1.
            var row = AccountingDb.Rows("SELECT charge_amount, invoice_number, response_code FROM ccdetail WHERE apx_transaction_id = @id", txn)[0];
            Assert.Equal(new object[] { 103m, "101", 1 }, row);
        }

        [Fact]
        public void CardWhoseNumberHasALeadingZeroIsUpdatedNotAddedTwice()
        {
            // Sets the ccinfo sequence to 2 so that its next value is 3, then inserts card 2 for
            // C2 with number 0123 by hand. If AddCreditCard inserted a new row instead of
            // updating, the card would get id 3.
            AccountingDb.Rows("SELECT setval(pg_get_serial_sequence('ccinfo', 'unique_identifier'), 2); INSERT INTO ccinfo (unique_identifier, client_number, account_number, account_type, ccprocessor) VALUES (2, 'C2', '0123', 'V', 6)");
            var cc = new CCInfo { ClientNumber = "C2", AccountType = "V", AccountNumber = "0123", CardHolderName = "Bea Brown", ApxAccountNumber = "TOK2", ApxPayerId = "PAY2", CCProcessor = 6 };
            string msg;

            // The same card, with its leading zero, is matched to row 2: CardId becomes 2 and C2
            // still has a single row.
            Assert.True(am.AddCreditCard(cc, out msg), msg);
            Assert.Equal(2, cc.CardId);
            Assert.Single(AccountingDb.Rows("SELECT apx_account_number FROM ccinfo WHERE client_number = 'C2'"));
        }
    }
}
