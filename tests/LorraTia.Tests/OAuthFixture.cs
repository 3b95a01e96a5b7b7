/*
 * Sets up one OAuth service for the test class. The constructor rebuilds the company database,
 * takes a free loopback port, writes a config with that address and a new signing certificate,
 * then starts the service in an app domain created with that file as its configuration. The
 * database and the config file are therefore ready before the service starts. Dispose stops the
 * service through the same proxy and then unloads the domain.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using LorraTia.Common;
using LorraTia.SelfHostAPIService;
using System.Xml.Linq;
using Npgsql;

namespace LorraTia.Tests
{
    /// <summary>
    /// The OAuth service started as its OnStart does, on a free port, with a signing certificate
    /// made for the run and a company database of its own (lt_oauth_tests, schema firm1) made
    /// from 013's sql/ files with one user and the company's customer id.
    /// </summary>
    public class OAuthFixture : IDisposable
    {
        private const string CertPassword = "lt-oauth-test"; // as SigningCertificatePassword in App.config
        public const string Db = "lt_oauth_tests", Schema = "firm1", User = "jdoe", Password = "Right-Pass-1", CustomerId = "CUST-042";
        /// <summary>
        /// The port comes from PGPORT when it is set, else 5432; the postgres login is used to drop
        /// and create databases.
        /// </summary>
        private static readonly string Server = "Host=127.0.0.1;Port=" + (Environment.GetEnvironmentVariable("PGPORT") ?? "5432") + ";Username=postgres;Password=postgres;";
        public readonly string BaseAddress;
        private readonly AppDomain domain;
        private readonly ServiceHost service;

        /// <summary>
        /// OnStart and OnStop are protected on ServiceBase, so this subclass exposes them to the
        /// host.
        /// </summary>
        private class TestService : OAuthService
        {
            public void Start() { OnStart(new string[0]); }
            public void Halt() { OnStop(); }
        }

        /// <summary>Runs the service in an app domain of its own, which reads the config file made for the run.</summary>
        public class ServiceHost : MarshalByRefObject
        {
            private TestService service;
            /// <summary>
            /// This runs inside the service's domain, so the service object stays there and only
            /// the MarshalByRefObject proxy crosses over.
            /// </summary>
            public void Start() { service = new TestService(); service.Start(); }
            public void Stop() { service.Halt(); }
        }

        public OAuthFixture()
        {
            MakeCompanyDb();
            // Port 0 lets the OS pick a free port; the listener is stopped straight away so the
            // service can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BaseAddress = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string config = WriteConfig("oauthbaseaddress", BaseAddress, "SigningCertificate", Convert.ToBase64String(SigningCertificate.MakePfx(CertPassword, "lorratia-oauth-tests")));
            domain = AppDomain.CreateDomain("oauth-service", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // ServiceHost derives from MarshalByRefObject, so this returns a proxy and Start runs
            // in the new domain.
            service = (ServiceHost)domain.CreateInstanceAndUnwrap(typeof(ServiceHost).Assembly.FullName, typeof(ServiceHost).FullName);
            service.Start();

            // This domain decrypts the token's claims with the same cipher settings.
            foreach (string key in new[] { "salt", "pepper", "debugcodes" })
                AppSettingsStore.Instance.AddSetting(key, System.Configuration.ConfigurationManager.AppSettings[key]);
        }

        public void Dispose()
        {
            service.Stop();
            AppDomain.Unload(domain);
        }

        private static void MakeCompanyDb()
        {
            using (var conn = new NpgsqlConnection(Server + "Database=postgres"))
            {
                conn.Open();
                // WITH (FORCE) ends any sessions still open on the old database, so a rerun can
                // drop it.
                new NpgsqlCommand("DROP DATABASE IF EXISTS " + Db + " WITH (FORCE)", conn).ExecuteNonQuery();
                new NpgsqlCommand("CREATE DATABASE " + Db, conn).ExecuteNonQuery();
            }
            using (var conn = new NpgsqlConnection(Server + "Database=" + Db))
            {
                conn.Open();
                // The search_path set here lasts for this connection, so the sql files that follow
                // create their tables and functions in the schema.
                new NpgsqlCommand("CREATE SCHEMA " + Schema + "; SET search_path TO " + Schema + ";", conn).ExecuteNonQuery();
                foreach (string f in new[] { "tables.sql", "functions.sql" })
                    new NpgsqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", f)), conn).ExecuteNonQuery();
                var seed = new NpgsqlCommand(@"INSERT INTO lawusers (operator, emailaddr, webuserid, webpword, webenabled, active, username, firstname, lastname)
                      VALUES ('JD', 'jdoe@firm.example', @user, @hash, true, true, 'Jane Doe', 'Jane', 'Doe');
                    INSERT INTO lawworkstationoptions (application, section, name, value) VALUES ('SYSTEM', 'Main', 'CustomerID', @cust);", conn);
                seed.Parameters.AddWithValue("user", User);
                seed.Parameters.AddWithValue("hash", TelbeFenDLL.BCrypt(Password, 4));
                seed.Parameters.AddWithValue("cust", CustomerId);
                seed.ExecuteNonQuery();
            }
        }

        /// <summary>The service's config file: this assembly's settings with the values made for the run.</summary>
        private static string WriteConfig(params string[] keyValues)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "oauth-service.config");
            XDocument doc = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            XElement settings = doc.Root.Element("appSettings");
            // Arguments come in key, value pairs, and each key must appear exactly once in this
            // assembly's config, because Single throws otherwise.
            for (int i = 0; i < keyValues.Length; i += 2)
                settings.Elements("add").Single(e => (string)e.Attribute("key") == keyValues[i]).SetAttributeValue("value", keyValues[i + 1]);
            doc.Save(file);
            return file;
        }
    }
}
