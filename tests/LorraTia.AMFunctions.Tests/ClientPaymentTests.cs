/*
 * Holds the accounting database fixture and the ClientPayment and AMClass tests that use it.
 * AccountingDb drops, recreates and seeds the database with matters and unpaid invoices, and every
 * class in the accounting collection shares it. All such tests read and write that one database
 * through Rows, so they run one after another, and rows posted by earlier tests stay in place.
 * Each ClientPayment test posts to its own matter, M1, M2 or M3, and checks post_client_payments
 * only for that matter or invoice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorraTia.AMFunctions;
using Npgsql;
using Xunit;

namespace LorraTia.AMFunctions.Tests
{
    /// <summary>
    /// The accounting database of these tests (lt_amfunctions_tests, schema firm1), made once per
    /// run from 013's sql/ files, with unpaid invoices of two matters.
    /// </summary>
    public class AccountingDb
    {
        private const string Db = "lt_amfunctions_tests";
        /// <summary>
        /// PGPORT picks the server port, 5432 if it is unset. ConnString adds the test database and
        /// sets the search path to firm1, so unqualified table names resolve in that schema.
        /// </summary>
        private static readonly string Server = "Host=127.0.0.1;Port=" + (Environment.GetEnvironmentVariable("PGPORT") ?? "5432") + ";Username=postgres;Password=postgres;";
        public static readonly string ConnString = Server + "Database=" + Db + ";Search Path=firm1";

        public AccountingDb()
        {
            using (var conn = new NpgsqlConnection(Server + "Database=postgres"))
            {
                conn.Open();
                // Ends the other sessions on the test database first, because PostgreSQL refuses
                // to drop a database that still has connections.
                new NpgsqlCommand("SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = @db AND pid <> pg_backend_pid()", conn) { Parameters = { new NpgsqlParameter("db", Db) } }.ExecuteNonQuery();
                new NpgsqlCommand("DROP DATABASE IF EXISTS " + Db, conn).ExecuteNonQuery();
                new NpgsqlCommand("CREATE DATABASE " + Db, conn).ExecuteNonQuery();
            }
            using (var conn = new NpgsqlConnection(Server + "Database=" + Db))
            {
                conn.Open();
                // search_path is set on this connection so that the objects created by the sql
                // files, run tables.sql first, land in firm1.
                new NpgsqlCommand("CREATE SCHEMA firm1; SET search_path TO firm1;", conn).ExecuteNonQuery();
                foreach (string f in new[] { "tables.sql", "functions.sql" })
                    new NpgsqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", f)), conn).ExecuteNonQuery();
                // Seeds matters M1 and M2, a last control number of 5, and invoices: 101 with 100
                // fees and 50 hard costs; 201 and 202 with 100 and 300 fees, 201 billed earlier;
                // 301 and 302 with 100 fees each.
                new NpgsqlCommand(@"INSERT INTO law3 (u_id, casenum, matter, attorney) VALUES ('AB00301', 'M1', 'One', 'AT'), ('AB00302', 'M2', 'Two', 'AT');
                    INSERT INTO financial_control_file VALUES (5);
                    INSERT INTO automatic_account_setup VALUES ('1000');
                    INSERT INTO unpaid_invoice (invoice_number, matter_number, client_number, bill_date, fees_unpaid, hard_costs_unpaid, timekeeper_1, unpaid_amount_1) VALUES
                      (101, 'M1', 'C1', '2026-01-05', 100, 50, 'AT', 100),
                      (201, 'M2', 'C1', '2026-01-05', 100, 0, 'AT', 100),
                      (202, 'M2', 'C1', '2026-02-05', 300, 0, 'AT', 300),
                      (301, 'M3', 'C1', '2026-01-05', 100, 0, 'AT', 100),
                      (302, 'M3', 'C1', '2026-02-05', 100, 0, 'AT', 100);", conn).ExecuteNonQuery();
            }
        }

        public static List<object[]> Rows(string sql, object id = null)
        {
            var rows = new List<object[]>();
            using (var conn = new NpgsqlConnection(ConnString))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sql, conn);
                if (id != null) cmd.Parameters.AddWithValue("id", id);
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }
    }

    /// <summary>
    /// As a collection fixture, AccountingDb is built once and shared by every class marked with
    /// the accounting collection, and xUnit runs those classes one at a time.
    /// </summary>
    [CollectionDefinition("accounting")]
    public class AccountingCollection : ICollectionFixture<AccountingDb> { }

    [Collection("accounting")]
    public class ClientPaymentTests
    {
        /// <summary>
        /// Every payment is for client C1 with transaction TX1, a fixed date and a 2.5 surcharge;
        /// only the matter, amount and invoices change.
        /// </summary>
        static ClientPayment Payment(string matter, decimal amount, IList<Invoice> invoices)
        {
            var mail = new SendGridInfo("127.0.0.1", 1, "noreply@payments.example", "", "");
            return new ClientPayment("C1", matter, new DateTime(2026, 3, 1), amount, "TX1", invoices, AccountingDb.ConnString, "billing@firm.example", mail, "firm1", 2.5);
        }

        [Fact]
        public void PaymentByInvoicePaysItsBucketsInTheDistributionOrder()
        {
            string msg;
            // The insert should use the last control number plus 1, for example 6 while the seeded
            // 5 is still the last. Afterwards the control file must hold that same number.
            int next = (int)AccountingDb.Rows("SELECT last_client_payment_control_number_used FROM financial_control_file")[0][0] + 1;
            Assert.True(Payment("M1", 120, new List<Invoice> { new Invoice(101, new DateTime(2026, 1, 5), null, null, 150, 120) }).Insert(out msg));

            // Hard costs come before fees: 50 to hard costs, the other 70 to fees, split to AT.
            var row = AccountingDb.Rows("SELECT hard_costs_paid, fees_paid, fee_dist_atty_1, fee_amount_1, cc_surcharge, control_number FROM post_client_payments WHERE invoice_number = 101")[0];
            Assert.Equal(new object[] { 50m, 70m, "AT", 70m, 2.5m, next }, row);
            Assert.Equal(next, AccountingDb.Rows("SELECT last_client_payment_control_number_used FROM financial_control_file")[0][0]);
        }

        [Fact]
        public void InvoicePaidInFullAfterAPartlyPaidOneGivesItsTimekeeperTheWholeFee()
        {
            string msg;
            // Invoice 301 is passed 50 and invoice 302 is passed 150 in the last argument. The
            // rows show 301 posted at 50, and 302 posted at its full 100 fees, all of it going to
            // its timekeeper.
            Assert.True(Payment("M3", 200, new List<Invoice> { new Invoice(301, new DateTime(2026, 1, 5), null, null, 100, 50),
                                                            new Invoice(302, new DateTime(2026, 2, 5), null, null, 100, 150) }).Insert(out msg));

            var rows = AccountingDb.Rows("SELECT invoice_number, fees_paid, fee_amount_1 FROM post_client_payments WHERE matter_number = 'M3' ORDER BY invoice_number");
            Assert.Equal(new object[] { 301, 50m, 50m }, rows[0]);
            Assert.Equal(new object[] { 302, 100m, 100m }, rows[1]);
        }

        [Fact]
        public void PaymentWithoutInvoicesPaysTheOldestInvoicesFirst()
        {
            string msg;
            // With no invoices given, the 200 pays the oldest bill first. 201 gets its whole 100,
            // 202 gets the remaining 100 of its 300, and only these two rows are written.
            Assert.True(Payment("M2", 200, new List<Invoice>()).Insert(out msg));

            var rows = AccountingDb.Rows("SELECT invoice_number, fees_paid, fee_amount_1 FROM post_client_payments WHERE matter_number = 'M2' ORDER BY invoice_number");
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { 201, 100m, 100m }, rows[0]);
            Assert.Equal(new object[] { 202, 100m, 100m }, rows[1]);
        }

        [Fact]
        public void AutomaticTrustCheckForTwoMattersIsNotVoidedWhilePartlyPosted()
        {
            // Sets up trust check 77, whose vendor row names invoice 101, with 200 of it posted on
            // matter T1 and 120 on T2, 320 in all.
            AccountingDb.Rows(@"CREATE TABLE IF NOT EXISTS vendor_detail (invoice_number varchar(20), description varchar(60), control_number integer);
                INSERT INTO vendor_detail VALUES ('TRUST', 'Trust money aplied to invoice: 101', 77);
                INSERT INTO post_client_payments (client_number, matter_number, trust_control_number, fees_paid) VALUES ('C9', 'T1', 77, 200), ('C9', 'T2', 77, 120);");
            // AMClass is built without mail settings, and its connection and schema are set
            // directly.
            var am = new AMClass(null) { connStr = AccountingDb.ConnString, connSchema = "firm1" };
            string msg;

            // Voiding the 500 check 77 is refused while only 320 of it is posted, and msg gives
            // the reason.
            Assert.False(am.CanVoidTrustCheck(77, 500, out msg));
            Assert.StartsWith("Cannot void", msg);
        }

        [Fact]
        public void BOLinkFileIsInTheDataSourceFolderWhenDataSourceIsNotFirst()
        {
            // Data Source is the second key in this string. The link file goes in the Accounting
            // folder next to the database file: C:\firm\db\Accounting\bolink.ini.
            var am = new AMClass(null) { connStr = @"User ID=sa;Data Source=C:\firm\db\abacus.fdb" };
            string msg;
            Assert.Equal(@"C:\firm\db\Accounting\bolink.ini", am.GetBOLinkFile(out msg));
        }
    }
}
