/*
 * Builds one isolated customer for the sync service's tests: a schema in a shared PostgreSQL
 * database filled from sql/tables.sql and sql/functions.sql, a mail folder under the temp path,
 * and a JSON value under the registry key the scheduler reads. The database is created once per
 * process. Each world takes its own schema and value name from the time of day and a counter.
 * UseEws or UseGraph store the user's sync settings in lawpersist, Register writes the registry
 * value, and Pass then runs one scheduler pass whose log lines collect in Log. Dispose removes
 * only the registry value.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Win32;
using Newtonsoft.Json;
using Npgsql;

namespace TeltaLix.Tests
{
    /// <summary>
    /// One customer for a test: its own schema in the test database (013's company tables), a
    /// mailbox in its own stand-in folder, and its value under the service's registry key.
    /// </summary>
    public sealed class SyncWorld : IDisposable
    {
        const string Db = "lt_teltalix_tests";
        const string Conn = "Host=127.0.0.1;Port=5432;Username=postgres;Password=x;";
        internal const string RegKeyPath = @"SOFTWARE\WOW6432Node\Abacus Data Systems\v23\ExchangePG";
        /// <summary>
        /// Set after the first CreateDatabase, so later worlds in the same process reuse the
        /// database instead of dropping it again.
        /// </summary>
        static bool created;
        /// <summary>
        /// Numbers the schemas, so two worlds made in the same second still get different names.
        /// </summary>
        static int counter;

        public readonly string Schema;
        /// <summary>
        /// Written both to the ServerIDs row and to the registry value, so the two match until a
        /// test changes one of them.
        /// </summary>
        public readonly string Guid = System.Guid.NewGuid().ToString("N");
        public readonly string MailRoot;
        public readonly string Mailbox = "jdoe@firm.test";
        public readonly string ValueName;
        public readonly System.Text.StringBuilder Log = new System.Text.StringBuilder();

        /// <summary>
        /// Runs once, before the first world. It points the service's settings at a temp log folder
        /// and the local EWS address, and deletes every CUST: value under the registry key.
        /// </summary>
        static SyncWorld()
        {
            // The settings made for this machine (TeltaLix.exe.config holds the same for tries).
            var settings = Properties.Settings.Default;
            settings["PasswordKey"] = "5Hk3F+MXgHauoo55HeqJsIfeDL3Teiupz8lCfSFt0T7=";
            settings["BaseLogPath"] = Path.Combine(Path.GetTempPath(), "teltalix-tests", "logs");
            settings["EwsUrl"] = "https://127.0.0.1/EWS/Exchange.asmx";
            // Customers left by an earlier run point at schemas that no longer exist.
            using (var key = Registry.LocalMachine.CreateSubKey(RegKeyPath))
                foreach (var name in key.GetValueNames().Where(n => n.StartsWith("CUST:")))
                    key.DeleteValue(name);
        }

        /// <summary>
        /// The database must exist before Sql runs. Schema must also be set before Sql, because
        /// every connection names it as its search path.
        /// </summary>
        public SyncWorld()
        {
            CreateDatabase();
            Schema = "c" + DateTime.Now.ToString("HHmmss") + "_" + (++counter);
            ValueName = "CUST:" + Schema;
            MailRoot = Path.Combine(Path.GetTempPath(), "teltalix-tests", Schema);
            // This is a process-wide variable, so each new world replaces the previous world's
            // folder.
            Environment.SetEnvironmentVariable("EWS_STANDIN_ROOT", MailRoot);
            // The sql folder sits beside the test assembly; CodeBase gives that location as a URI,
            // which is turned into a local path.
            string dir = Path.Combine(Path.GetDirectoryName(new Uri(typeof(SyncWorld).Assembly.CodeBase).LocalPath), "sql");
            // The schema doesn't exist yet when this connection opens, so it is the batch's own
            // SET search_path that puts the tables and functions into it.
            Sql($"DROP SCHEMA IF EXISTS {Schema} CASCADE; CREATE SCHEMA {Schema}; SET search_path TO {Schema};"
                + File.ReadAllText(Path.Combine(dir, "tables.sql")) + File.ReadAllText(Path.Combine(dir, "functions.sql")));
            // Npgsql binds @ids and @mb from the named tuples; ServerIDs becomes the Guid followed
            // by "|x".
            Sql("insert into lawsys(myudn, version, dateformat, timezone) values ('AA', '24.01', 'mm/dd/yy', '');"
                + "insert into lawsysini(section, key, value) values ('SyncExch365','Enabled','1'), ('SyncExch365','ServerIDs',@ids);"
                + "insert into lawusers(operator, emailaddr, syncmode) values ('JDOE', @mb, 2);"
                + "insert into lawews(mode, config, enabled) values (1, '', false);",
                ("ids", Guid + "|x"), ("mb", Mailbox));
        }

        static void CreateDatabase()
        {
            if (created) return;
            using (var conn = new NpgsqlConnection(Conn + "Database=postgres"))
            {
                conn.Open();
                // WITH (FORCE) ends sessions still connected to the database, which would
                // otherwise block the drop.
                new NpgsqlCommand("DROP DATABASE IF EXISTS " + Db + " WITH (FORCE)", conn).ExecuteNonQuery();
                new NpgsqlCommand("CREATE DATABASE " + Db, conn).ExecuteNonQuery();
            }
            created = true;
        }

        /// <summary>
        /// Opens a fresh connection per call with this world's schema as the search path, binds
        /// each (name, value) pair as a parameter, and returns the row count from ExecuteNonQuery.
        /// </summary>
        public int Sql(string sql, params (string, object)[] args)
        {
            using (var conn = new NpgsqlConnection(Conn + "Database=" + Db + ";SearchPath=" + Schema))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sql, conn);
                foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Works like Sql but returns the first column of the first row, or null when there is no
        /// row.
        /// </summary>
        public object Scalar(string sql, params (string, object)[] args)
        {
            using (var conn = new NpgsqlConnection(Conn + "Database=" + Db + ";SearchPath=" + Schema))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sql, conn);
                foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>The user's settings (lawpersist SyncExch365) for a mailbox on an on-premises server over EWS.</summary>
        public void UseEws(string password = "pw", Action<SyncExch365Cfg> adjust = null)
        {
            var cfg = BaseCfg();
            // adjust runs before the server fields are set, so it can change the user and sync
            // settings but not the server type, address or password.
            adjust?.Invoke(cfg);
            cfg.nServerType = 2;
            cfg.cExchServer = "127.0.0.1";
            // The password is stored as HB_CryptBase64 output under the key "Exchange", the same
            // way UseGraph stores the tokens.
            cfg.cExchPasswc = LorraTia.Common.HBCrypt.HB_CryptBase64(password, "Exchange");
            SaveCfg(cfg);
            var account = Path.Combine(MailRoot, "127.0.0.1", Mailbox);
            Directory.CreateDirectory(account);
            // The account file always holds "pw", whatever password was passed, so any other
            // password makes the stored password and the account password differ.
            File.WriteAllText(Path.Combine(account, "account.json"), "{\"password\":\"pw\",\"tokens\":[]}");
        }

        /// <summary>
        /// The user's settings for a Microsoft 365 mailbox over Graph, served by a Graph stand-in
        /// started for this customer; the OAuth2 tokens are stored encrypted as the setup does.
        /// With staleNoExpiry the stored access token carries no expiry and the server refuses it.
        /// </summary>
        public GraphServer.Server UseGraph(bool expired = false, bool staleNoExpiry = false)
        {
            // Binding port 0 and then stopping yields a port that is free at that moment, which
            // the Graph server then takes.
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string data = Path.Combine(MailRoot, "graph");
            Directory.CreateDirectory(data);
            // The server knows the mailbox with access token at-1 and refresh token rt-1.
            File.WriteAllText(Path.Combine(data, "accounts.json"),
                "[{\"user\":\"" + Mailbox + "\",\"accessToken\":\"at-1\",\"refreshToken\":\"rt-1\"}]");
            var server = new GraphServer.Server($"http://127.0.0.1:{port}/", data);
            server.Start();
            GraphUrl = $"http://127.0.0.1:{port}/v1.0";
            // These are process-wide settings, so later worlds keep this server's addresses until
            // another UseGraph replaces them.
            Properties.Settings.Default["GraphBaseUrl"] = GraphUrl;
            Properties.Settings.Default["LoginUrl"] = $"http://127.0.0.1:{port}/common/oauth2/v2.0/token";
            // Expiry is null with staleNoExpiry (which also uses access token at-0, unknown to the
            // server), an hour ago with expired, and otherwise an hour ahead. staleNoExpiry takes
            // precedence over expired.
            var tokens = new OAuth2TokenInfo { access_token = staleNoExpiry ? "at-0" : "at-1", refresh_token = "rt-1", token_type = "Bearer", expires_in = 3600, expiry = staleNoExpiry ? (DateTime?)null : expired ? DateTime.Now.AddHours(-1) : DateTime.Now.AddHours(1) };
            var cfg = BaseCfg();
            cfg.nServerType = 3;
            cfg.cExchApi = "graph";
            cfg.cExchTokens = LorraTia.Common.HBCrypt.HB_CryptBase64(JsonConvert.SerializeObject(tokens), "Exchange");
            SaveCfg(cfg);
            return server;
        }

        /// <summary>
        /// Set only by UseGraph; Graph puts it in front of every path.
        /// </summary>
        public string GraphUrl;

        /// <summary>A call to the Graph stand-in as a mail client makes it.</summary>
        public Newtonsoft.Json.Linq.JObject Graph(string method, string path, object body = null, string token = "at-1")
        {
            using (var http = new System.Net.Http.HttpClient())
            {
                var req = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(method), GraphUrl + path);
                req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                if (body != null)
                    req.Content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");
                // Blocks on the task results. An empty body gives null, and any other body is
                // parsed as a JSON object.
                var text = http.SendAsync(req).Result.Content.ReadAsStringAsync().Result;
                return string.IsNullOrEmpty(text) ? null : Newtonsoft.Json.Linq.JObject.Parse(text);
            }
        }

        SyncExch365Cfg BaseCfg()
        {
            var cfg = new SyncExch365Cfg();
            // Every public string field starts as "", so the stored JSON carries empty strings
            // instead of nulls.
            foreach (var f in typeof(SyncExch365Cfg).GetFields().Where(f => f.FieldType == typeof(string)))
                f.SetValue(cfg, "");
            return Fill(cfg);
        }

        static SyncExch365Cfg Fill(SyncExch365Cfg cfg)
        {
            cfg.Enabled = true; cfg.cExchEmail = "jdoe@firm.test"; cfg.cCalWho = "JD";
            cfg.lNameSync = true; cfg.nNameSync = 1; cfg.lEventSync = true; cfg.nEventSync = 1; cfg.lSyncToDos = true; cfg.nToDoSync = 1;
            return cfg;
        }

        void SaveCfg(SyncExch365Cfg cfg) =>
            Sql("insert into lawpersist(name, operator, json) values ('SyncExch365', 'JDOE', @j)", ("j", JsonConvert.SerializeObject(cfg)));

        /// <summary>Writes this customer's registry value as the setup program would.</summary>
        public void Register(string value = null)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(RegKeyPath))
                key.SetValue(ValueName, value ?? JsonConvert.SerializeObject(new
                {
                    Host = "127.0.0.1", Port = "5432", Database = Db, Username = "postgres", Password = "",
                    Prefix = "AAAA", Schema, Interval = "5", Guid, PMDataDir = MailRoot
                }));
        }

        public bool Registered()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(RegKeyPath))
                return key?.GetValueNames().Contains(ValueName) == true;
        }

        /// <summary>One scheduler pass, as the service's main loop makes it each minute.</summary>
        public void Pass()
        {
            // Each pass gets a new scheduler, which logs into Log and writes its log files under
            // the world's folder.
            var scheduler = new ExchangeSyncScheduler { log = l => Log.AppendLine(l), BaseLogPath = Path.Combine(MailRoot, "logs") };
            scheduler.ReadConfig();
            scheduler.Run(null);
        }

        /// <summary>The mailbox as a client sees it.</summary>
        public ExchangeService Ews() => new ExchangeService(ExchangeVersion.Exchange2007_SP1)
        {
            Credentials = new WebCredentials(Mailbox, "pw"), Url = new Uri("https://127.0.0.1/EWS/Exchange.asmx")
        };

        /// <summary>
        /// Returns the first page of up to 100 items from offset 0, with no search filter.
        /// </summary>
        public FindItemsResults<Item> Items(WellKnownFolderName folder) => Ews().FindItems(folder, null, new ItemView(100, 0));

        public void Dispose()
        {
            try
            {
                // Errors are swallowed so cleanup can't fail a test. The schema and files remain;
                // the database is dropped by the next run's first world.
                using (var key = Registry.LocalMachine.OpenSubKey(RegKeyPath, true))
                    if (key?.GetValueNames().Contains(ValueName) == true) key.DeleteValue(ValueName);
            }
            catch (Exception) { }
        }
    }
}
