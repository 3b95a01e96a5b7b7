using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;
using APX_Service.Services;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Npgsql;
using PaymentGateway;
using TelbeFen.Common;
using Unity;

namespace APX_Service.Tests
{
    /// <summary>
    /// What the service finds on a firm's machine: its registry values (in a registry of its own,
    /// MONO_REGISTRY_PATH), the company database apx_service_tests (019's and 013's sql), a data
    /// directory with accounting/bolink.ini, and the payment-gateway stand-in on a free port.
    /// </summary>
    public static class ServiceFixture
    {
        public const string AppId = "apx-service-tests-app";
        public const string Key = "apx-service-tests-key";
        public const string Db = "apx_service_tests";
        public const string Server = "Host=127.0.0.1;Port=5432;Username=postgres;";
        /// <summary>
        /// Guards Init so that test classes running at once set everything up only once.
        /// </summary>
        private static readonly object Lock = new object();
        private static GatewayServer _gateway;

        /// <summary>
        /// Beside the test binaries; the registry's DataDir points the service here, where Reset
        /// writes bolink.ini.
        /// </summary>
        public static string DataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datadir");
        public static string GatewayUrl => _gateway.BaseUrl;

        public static void Init()
        {
            lock (Lock)
            {
                // _gateway is assigned last, so it marks a finished setup; if a step throws, the
                // next call starts again.
                if (_gateway != null) return;
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
                // On a 64-bit OS the values go under the WOW6432Node branch, otherwise under the
                // plain SOFTWARE path.
                var key = Registry.LocalMachine.CreateSubKey(Environment.Is64BitOperatingSystem
                    ? @"SOFTWARE\WOW6432Node\MelveRex\v23\APXService" : @"SOFTWARE\MelveRex\v23\APXService");
                key.SetValue("DataDir", DataDir);
                key.SetValue("CID", "CID-TEST");
                // Key and the database name are stored encrypted; Reset encrypts the application
                // id with this same Key.
                key.SetValue("Key", CryptAES.Encrypt(Key, "ENCRYPTION_KEY_PLACEHOLDER"));
                key.SetValue("Name", CryptAES.Encrypt(Db, "ENCRYPTION_KEY_PLACEHOLDER"));
                key.Flush();

                // Connects to the postgres database because the test database is dropped here;
                // FORCE ends any sessions still open on it.
                using (var conn = new NpgsqlConnection(Server + "Database=postgres"))
                {
                    conn.Open();
                    new NpgsqlCommand("DROP DATABASE IF EXISTS " + Db + " WITH (FORCE)", conn).ExecuteNonQuery();
                    new NpgsqlCommand("CREATE DATABASE " + Db, conn).ExecuteNonQuery();
                }
                foreach (var f in new[] { "tables.sql", "apxservice.sql" })
                    Exec(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", f)));

                // Binding port 0 lets the OS pick a free port; the probe is stopped so the gateway
                // can bind that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                _gateway = new GatewayServer(port, new[] { AppId });
                _gateway.Start();
            }
        }

        /// <summary>
        /// A fresh firm: system_setup for gateway 1.0 (ccProvider 5) or 2.0 (6), the service enabled,
        /// no PayNow requests or postings. Gateway 1.0's address comes from bolink.ini.
        /// </summary>
        public static void Reset(int ccProvider, string token, string apxUrl = "https://gateway.example", bool recurring = false)
        {
            Init();
            Directory.CreateDirectory(Path.Combine(DataDir, "accounting"));
            // Rewritten on each reset so the APX section's URL points at this run's gateway port.
            File.WriteAllText(Path.Combine(DataDir, "accounting", "bolink.ini"), "[APX]\nURL=" + GatewayUrl + "\n");
            Exec("TRUNCATE system_setup, lawsysini, paynowtransactions, recurringpaymentschedules, recurringpayments, " +
                 "post_client_payments, post_trust_deposits, ccdetail;" +
                 "INSERT INTO lawsysini (section, key, value) VALUES ('APXService', 'EnableService', 'True'), " +
                 "('APXService', 'RecurringPaymentsEnabled', @recurring), ('APXService', 'RestartService', 'False'), " +
                 "('APXService', 'PayNowUpdateStatusLastSuccess', ''), ('APXService', 'PayNowGetPaymentsLastSuccess', ''), " +
                 "('APXService', 'RecurringPaymentsLastSuccess', '');" +
                 "INSERT INTO system_setup (company_name, cpid1, cpid2, ccprovider, operatingdepositaccount, trustdepositaccount, " +
                 "paynowenabled, apx_status, apxurl, apx_token_cp, apx_merchant_id, apx_application_id, apx_operating_account_number, " +
                 "apxn_status, apxnurl, apxn_merchant_id) VALUES ('Lee Law', 'CUST-1', 'HW-1', @ccProvider, '1010', '1020', true, 2, " +
                 "@apxUrl, @token, '701', @appId, '9001', 2, @apxnUrl, 'M-APXN')",
                new Dictionary<string, object>
                {
                    { "recurring", recurring.ToString() }, { "ccProvider", ccProvider }, { "apxUrl", apxUrl }, { "token", token },
                    { "appId", CryptAES.Encrypt(AppId, Key) }, { "apxnUrl", GatewayUrl + "/dev" }
                });
        }

        /// <summary>Starts the service as the Topshelf host does: built by Program.Configure's container.</summary>
        public static IUnityContainer Start()
        {
            // Returns the container so a test can resolve the same services after start, as the
            // later-status test does.
            var container = Program.Configure();
            container.Resolve<APXService>().Start();
            return container;
        }

        public static void Exec(string sql, Dictionary<string, object> parameters = null)
        {
            using (var conn = new NpgsqlConnection(Server + "Database=" + Db))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sql, conn);
                // Each dictionary entry binds to the @-name of the same key; null means no
                // parameters.
                foreach (var p in parameters ?? new Dictionary<string, object>()) cmd.Parameters.AddWithValue(p.Key, p.Value);
                cmd.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, object id = null)
        {
            using (var conn = new NpgsqlConnection(Server + "Database=" + Db))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sql, conn);
                // Only one parameter, named id, can be bound. The result is the first column of
                // the first row, null when there is no row.
                if (id != null) cmd.Parameters.AddWithValue("id", id);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Submits a gateway page's form as a payer's browser would; returns its result.</summary>
        public static JObject Submit(string pageUrl, Dictionary<string, string> fields)
        {
            using (var client = new WebClient())
            {
                // Starts from the page URL's own query values, lets the given fields overwrite or
                // add to them, and posts them as a form.
                var form = new System.Collections.Specialized.NameValueCollection(HttpUtility.ParseQueryString(new Uri(pageUrl).Query));
                foreach (var f in fields) form[f.Key] = f.Value;
                var page = System.Text.Encoding.UTF8.GetString(client.UploadValues(pageUrl.Split('?')[0], "POST", form));
                // The result is JSON, HTML-encoded inside the page's pre element with id result; a
                // page without it gives an empty match and the parse throws.
                return JObject.Parse(HttpUtility.HtmlDecode(Regex.Match(page, "<pre id=\"result\">(.*?)</pre>").Groups[1].Value));
            }
        }

        public static JObject Post(string path)
        {
            using (var client = new WebClient())
                return JObject.Parse(client.UploadString(GatewayUrl + path, ""));
        }

        /// <summary>A POST with no body, as `curl -X POST` sends it: Mono answers 411 itself, the gateway still gets the call.</summary>
        public static void PostWithoutBody(string path)
        {
            using (var tcp = new TcpClient("127.0.0.1", new Uri(GatewayUrl).Port))
            using (var stream = tcp.GetStream())
            {
                // No Content-Length header is sent; ReadToEnd waits until the server closes the
                // connection, so the call returns only after the gateway has answered.
                var head = System.Text.Encoding.ASCII.GetBytes("POST " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                stream.Write(head, 0, head.Length);
                new StreamReader(stream).ReadToEnd();
            }
        }
    }
}
