using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Xml.Linq;
using LorraTia.Common;
using Newtonsoft.Json.Linq;
using Npgsql;
using LorraTia.Tests;

namespace LorraTia.RestfulAPI.Tests
{
    /// <summary>
    /// The OAuth service (016) and the REST API service (029) started as their OnStart does, on
    /// free ports, each in an app domain that reads the config made for the run (signing certificate
    /// made here), with a company database of its own (named after the test assembly, schema firm1) made
    /// from 013's sql/ files with one user and a few records.
    /// </summary>
    public class ApiFixture : IDisposable
    {
        private const string CertPassword = "lt-api-test"; // as SigningCertificatePassword in App.config
        /// <summary>One database per test assembly that runs these services (lt_lorratia_restfulapi_tests, ...).</summary>
        public static readonly string Db = "lt_" + typeof(ApiFixture).Assembly.GetName().Name.Replace('.', '_').ToLowerInvariant();
        public const string Schema = "firm1", User = "jdoe", Password = "Right-Pass-1", CustomerId = "CUST-042";
        public const string Client = "angularwebapiclient", Secret = "<angular-web-api-client-secret>";
        public static readonly string Server = "Host=127.0.0.1;Port=" + (Environment.GetEnvironmentVariable("PGPORT") ?? "5432") + ";Username=postgres;Password=postgres;";
        public readonly string OAuthAddress, ApiAddress;
        private readonly AppDomain oauthDomain, apiDomain;
        private readonly ServiceHost oauth, api;
        private string token;

        /// <summary>
        /// Runs one service in an app domain of its own, reading the config file made for the run,
        /// as in production, where each is its own process: Web API serves the controllers of the
        /// assemblies loaded in its domain, so no type here names a service class (that would load
        /// the other service's controllers too).
        /// </summary>
        public class ServiceHost : MarshalByRefObject
        {
            private ServiceBase service;

            public void Start(string serviceType)
            {
                if (serviceType.EndsWith("LorraTia.RestfulAPI"))
                    new CustomRoutines.SettingsLoad().loadAppSettings(); // as Program.Main does before the service starts
                service = (ServiceBase)Activator.CreateInstance(Type.GetType(serviceType, true));
                Call("OnStart", new object[] { new string[0] });
            }

            public void Stop() { Call("OnStop", new object[0]); }

            private void Call(string method, object[] args)
            {
                try { typeof(ServiceBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args); }
                catch (TargetInvocationException e) { throw new Exception(e.InnerException.ToString()); }
            }
        }

        public ApiFixture()
        {
            MakeCompanyDb();
            OAuthAddress = "http://127.0.0.1:" + FreePort();
            ApiAddress = "http://127.0.0.1:" + FreePort();
            string config = WriteConfig("oauthbaseaddress", OAuthAddress, "authorityserver", OAuthAddress, "webapibaseaddress", ApiAddress,
                "SigningCertificate", Convert.ToBase64String(SigningCertificate.MakePfx(CertPassword, "lorratia-api-tests")));
            oauth = Host("LorraTia.SelfHostAPIService.OAuthService, LorraTia", config, out oauthDomain);
            api = Host("LorraTia.RestfulAPI.RestfulWebAPIService, LorraTia.RestfulAPI", config, out apiDomain);
        }

        public void Dispose()
        {
            api.Stop();
            oauth.Stop();
            AppDomain.Unload(apiDomain);
            AppDomain.Unload(oauthDomain);
        }

        private static ServiceHost Host(string serviceType, string config, out AppDomain domain)
        {
            domain = AppDomain.CreateDomain(serviceType, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            var host = (ServiceHost)domain.CreateInstanceAndUnwrap(typeof(ServiceHost).Assembly.FullName, typeof(ServiceHost).FullName);
            host.Start(serviceType);
            return host;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The acr values a client sends to sign in to this company's database.</summary>
        public static string AcrValues =>
            "company:firm.example companyid:" + CustomerId + " enviro:test connxto:30 path:C:\\Abacus\\Data ispostgres:true dbname:" + Db +
            " dbhost:127.0.0.1 dbport:" + (Environment.GetEnvironmentVariable("PGPORT") ?? "5432") + " dbschema:" + Schema;

        /// <summary>A token from the OAuth service for the seeded user (password grant), fetched once.</summary>
        public string Token() => token ?? (token = Token(Client, Secret));

        /// <summary>A token through another client of the OAuth service, for the seeded user or another; null when refused.</summary>
        public string Token(string client, string secret, string user = User, string password = Password)
        {
            using (var http = new HttpClient())
            {
                var form = new Dictionary<string, string>
                {
                    ["grant_type"] = "password", ["client_id"] = client, ["client_secret"] = secret,
                    ["scope"] = "openid LorraTiaScope", ["username"] = user, ["password"] = password, ["acr_values"] = AcrValues,
                };
                string body = http.PostAsync(OAuthAddress + "/connect/token", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
                return (string)JObject.Parse(body)["access_token"];
            }
        }

        private static void MakeCompanyDb()
        {
            using (var conn = new NpgsqlConnection(Server + "Database=postgres"))
            {
                conn.Open();
                new NpgsqlCommand("DROP DATABASE IF EXISTS " + Db + " WITH (FORCE)", conn).ExecuteNonQuery();
                new NpgsqlCommand("CREATE DATABASE " + Db, conn).ExecuteNonQuery();
            }
            using (var conn = new NpgsqlConnection(Server + "Database=" + Db))
            {
                conn.Open();
                new NpgsqlCommand("CREATE SCHEMA " + Schema + "; SET search_path TO " + Schema + ";", conn).ExecuteNonQuery();
                foreach (string f in new[] { "tables.sql", "functions.sql" })
                    new NpgsqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", f)), conn).ExecuteNonQuery();
                new NpgsqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql")), conn).ExecuteNonQuery();
                var seed = new NpgsqlCommand(@"INSERT INTO lawusers (operator, emailaddr, webuserid, webpword, webenabled, active, username, firstname, lastname)
                      VALUES ('JD', 'jdoe@firm.example', @user, @hash, true, true, 'Jane Doe', 'Jane', 'Doe');
                    INSERT INTO lawworkstationoptions (application, section, name, value) VALUES ('SYSTEM', 'Main', 'CustomerID', @cust);", conn);
                seed.Parameters.AddWithValue("user", User);
                seed.Parameters.AddWithValue("hash", TelbeFenDLL.BCrypt(Password, 4));
                seed.Parameters.AddWithValue("cust", CustomerId);
                seed.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The services' config file: this assembly's settings with the values made for the run, and
        /// the REST API's shipped settings (029's App.config) for the keys this assembly doesn't set.
        /// </summary>
        private static string WriteConfig(params string[] keyValues)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "api-services.config");
            XDocument doc = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            XElement settings = doc.Root.Element("appSettings");
            XDocument shipped = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LorraTia.RestfulAPI.exe.config"));
            foreach (XElement add in shipped.Root.Element("appSettings").Elements("add").ToList())
                if (!settings.Elements("add").Any(e => (string)e.Attribute("key") == (string)add.Attribute("key")))
                    settings.Add(add);
            for (int i = 0; i < keyValues.Length; i += 2)
                settings.Elements("add").Single(e => (string)e.Attribute("key") == keyValues[i]).SetAttributeValue("value", keyValues[i + 1]);
            doc.Save(file);
            return file;
        }
    }
}
