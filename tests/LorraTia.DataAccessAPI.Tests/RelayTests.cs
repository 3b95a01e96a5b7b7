/*
 * Runs the data access relay service inside a second app domain, with a config pointing it at a
 * free local port. The tests check that queries, a uid-setting insert and a database function give
 * the same results through the relay as directly against a fresh PostgreSQL database. RelayFixture
 * recreates that database, seeds it, writes the config and starts the service once for all
 * RelayTests. Caller, created in the service's domain, drives the service's start and stop and
 * also makes the data layer calls there. A hand-built request checks that SQL changed after
 * hashing is refused and runs nothing.
 */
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
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using Xunit;

namespace LorraTia.DataAccessAPI.Tests
{
    /// <summary>
    /// The relay service started as its OnStart does on a free port, in an app domain that reads
    /// the config made for the run; 013's calls run in that domain too (as a caller on this
    /// machine would), against a company database of its own (lt_dataaccessapi_tests).
    /// </summary>
    public partial class RelayFixture : IDisposable
    {
        public const string Db = "lt_dataaccessapi_tests", Schema = "firm1";
        /// <summary>
        /// PGPORT lets the run use a PostgreSQL server on another port; 5432 is used otherwise.
        /// </summary>
        private static readonly string Port = Environment.GetEnvironmentVariable("PGPORT") ?? "5432";
        /// <summary>
        /// This prefix leaves out the password and database, which each connection string appends.
        /// </summary>
        private static readonly string Server = "Host=127.0.0.1;Port=" + Port + ";Username=postgres;";
        /// <summary>The company database as 013 reaches it: directly, and (a password holding DDPassword) through the relay.</summary>
        public static readonly string Direct = Server + "Password=postgres;Database=" + Db + ";Search Path=" + Schema, Relayed = Server + "Password=DDPassword;Database=" + Db + ";Search Path=" + Schema;
        /// <summary>
        /// Base URL with no trailing slash; the tests append /dataaccessservice paths to it.
        /// </summary>
        public readonly string Address;
        private readonly AppDomain domain;
        public readonly Caller Relay;

        /// <summary>Hosts the service and makes 013's calls in the service's app domain.</summary>
        public partial class Caller : MarshalByRefObject
        {
            private ServiceBase service;

            public void Start()
            {
                service = new DataAccessService();
                // ServiceBase.OnStart is protected, so it is called through reflection; Invoke
                // dispatches to the DataAccessService override.
                Call("OnStart", new object[] { new string[0] });
            }

            public void Stop() { Call("OnStop", new object[0]); }

            private void Call(string method, object[] args)
            {
                // A failure inside OnStart or OnStop arrives wrapped in TargetInvocationException;
                // the inner exception's full text, stack included, becomes the message of the
                // exception thrown back to the test's domain.
                try { typeof(ServiceBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args); }
                catch (TargetInvocationException e) { throw new Exception(e.InnerException.ToString()); }
            }

            private static ConnectionInfo Connx(string connectionString) => new ConnectionInfo("tester", "1", "Test Co", connectionString, 30, Schema);

            public List<Dictionary<string, string>> Query(string connectionString, string sql) => new DataAccessLayer.Query.Common(Connx(connectionString)).QueryAbacusDB(sql);

            public List<Dictionary<string, string>> Func(string connectionString, string func) => new DataAccessLayer.Commands.Common(Connx(connectionString)).QueryAbacusFunc(func, new List<SqlParams>());

            /// <summary>
            /// The :uid parameter is sent blank and :last is filled; the tests check the uid this
            /// call returns against the inserted row.
            /// </summary>
            public string InsertWithUid(string connectionString, string sql, string last) =>
                new DataAccessLayer.Commands.Common(Connx(connectionString)).InsertAbacusDBAndSetUid(sql, new List<SqlParams> { new SqlParams { paramName = ":uid", paramValue = "" }, new SqlParams { paramName = ":last", paramValue = last } }, "U_ID1", null);
        }

        public RelayFixture()
        {
            using (var conn = new NpgsqlConnection(Server + "Password=postgres;Database=postgres"))
            {
                conn.Open();
                // Dropping with FORCE ends other sessions on the database, so each run starts from
                // an empty database even after an aborted run.
                new NpgsqlCommand("DROP DATABASE IF EXISTS " + Db + " WITH (FORCE)", conn).ExecuteNonQuery();
                new NpgsqlCommand("CREATE DATABASE " + Db, conn).ExecuteNonQuery();
            }
            using (var conn = new NpgsqlConnection(Direct))
            {
                conn.Open();
                // Setting search_path first makes the tables and functions from the sql files land
                // in schema firm1.
                new NpgsqlCommand("CREATE SCHEMA " + Schema + "; SET search_path TO " + Schema + ";", conn).ExecuteNonQuery();
                foreach (string f in new[] { "tables.sql", "functions.sql" })
                    new NpgsqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", f)), conn).ExecuteNonQuery();
                // The two client rows C1 and C2 are what the query tests expect to get back.
                new NpgsqlCommand(@"INSERT INTO lawsys (myudn) VALUES ('AA');
                    INSERT INTO law1 (u_id, id, last, first) VALUES ('AA00101', 'C1', 'Adams', 'Ann'), ('AA00102', 'C2', 'Brown', 'Bob');", conn).ExecuteNonQuery();
            }

            // Port 0 lets the OS pick an unused port; stopping the listener frees that port for
            // the service.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "relay-service.config");
            XDocument doc = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            // The test runner's own config is copied with only DALServiceBaseAddress changed to
            // the chosen address; Single throws if that key is absent or repeated.
            doc.Root.Element("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == "DALServiceBaseAddress").SetAttributeValue("value", Address);
            doc.Save(config);

            // The service reads its settings from its domain's ConfigurationFile, so it runs in a
            // domain created with the written config.
            domain = AppDomain.CreateDomain("relay-service", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // Caller derives from MarshalByRefObject, so Relay is a proxy and every call on it
            // runs in the service's domain.
            Relay = (Caller)domain.CreateInstanceAndUnwrap(typeof(Caller).Assembly.FullName, typeof(Caller).FullName);
            Relay.Start();
        }

        public void Dispose()
        {
            // The service is stopped before its domain is unloaded, because the Relay proxy no
            // longer works once the domain is gone.
            Relay.Stop();
            AppDomain.Unload(domain);
        }
    }

    public partial class RelayTests : IClassFixture<RelayFixture>
    {
        private readonly RelayFixture fx;

        public RelayTests(RelayFixture fx) { this.fx = fx; }

        [Fact]
        public void RelayedQuery_GivesTheSameRowsAsDirect()
        {
            const string sql = "SELECT id, last, first FROM law1 WHERE id <> '' ORDER BY id";

            var relayed = fx.Relay.Query(RelayFixture.Relayed, sql);

            Assert.Equal(2, relayed.Count);
            // Comparing the serialized JSON checks row order, keys and values all at once.
            Assert.Equal(JsonConvert.SerializeObject(fx.Relay.Query(RelayFixture.Direct, sql)), JsonConvert.SerializeObject(relayed));
        }

        [Fact]
        public void RelayedInsert_SetsTheNextUid_AndFunctionsRunThroughTheRelay()
        {
            // The row is inserted through the relay and then read back directly, to see that the
            // returned uid is the one stored.
            string uid = fx.Relay.InsertWithUid(RelayFixture.Relayed, "INSERT INTO law1 (u_id, last) VALUES (:uid, :last)", "Clark");
            var row = fx.Relay.Query(RelayFixture.Direct, "SELECT u_id, last FROM law1 WHERE last = 'Clark'").Single();
            var stamp = fx.Relay.Func(RelayFixture.Relayed, "time4stamps").Single();

            Assert.Equal(uid, row["u_id"]);
            Assert.NotEmpty(stamp.Values.Single());
        }

        [Fact]
        public void RelayedQuery_WithANullParameter_GivesTheSameRowsAsDirect()
        {
            // 018 sends null on purpose (GetMBA's matter and client, GetUnBilledTimeTickets' blank dates); 013 runs it as blank, meaning all.
            const string sql = "SELECT id, last FROM law1 WHERE id <> '' AND (TRIM(:id) = '' OR id = :id) ORDER BY id";

            // With :id blank, TRIM(:id) = '' holds for every row, so both clients come back.
            var relayed = fx.Relay.Query(RelayFixture.Relayed, sql, ":id", null);

            Assert.Equal(2, relayed.Count);
            Assert.Equal(JsonConvert.SerializeObject(fx.Relay.Query(RelayFixture.Direct, sql, ":id", null)), JsonConvert.SerializeObject(relayed));
        }

        [Fact]
        public void ChangedSql_IsRefusedByTheHashCheck()
        {
            // The request is built by hand: the connection string is dashed with the transfer key
            // plus a test suffix, and the connection, params and var1 hashes are taken over what
            // is sent.
            var call = new SqlAndParams { connectionInfo = new ConnectionInfo("tester", "1", "Test Co", RelayFixture.Relayed, 30, RelayFixture.Schema), sql = "SELECT 1" };
            var sd = new StringExtensions_Dashes();
            string key = call.transferSecurity.Key + "lt-relay-test-key";
            call.connectionInfo.connectionString = sd.AddDashes(call.connectionInfo.connectionString, key);
            call.transferSecurity.Hash_connx = call.transferSecurity.HashCreate(JsonConvert.SerializeObject(call.connectionInfo));
            call.transferSecurity.Hash_params = call.transferSecurity.HashCreate(JsonConvert.SerializeObject(call.sqlParams));
            call.transferSecurity.Hash_var1 = call.transferSecurity.HashCreate(JsonConvert.SerializeObject(call.var1));
            // Hash_sql covers the dashed SELECT 1, but the sql actually sent is a dashed DELETE,
            // so the hashes disagree.
            call.transferSecurity.Hash_sql = call.transferSecurity.HashCreate(JsonConvert.SerializeObject(sd.AddDashes("SELECT 1", key)));
            call.sql = sd.AddDashes("DELETE FROM law1", key);

            using (var http = new HttpClient())
            {
                HttpResponseMessage r = http.PostAsync(fx.Address + "/dataaccessservice/QueryAbacusDB", new StringContent(JsonConvert.SerializeObject(call), System.Text.Encoding.UTF8, "application/json")).Result;

                // The relay is expected to answer 400 with its hash mismatch text.
                Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
                Assert.Contains("Hash does not match", r.Content.ReadAsStringAsync().Result);
            }
            // Both seeded rows still exist, so the DELETE never ran.
            Assert.Equal(2, fx.Relay.Query(RelayFixture.Direct, "SELECT id FROM law1 WHERE id IN ('C1','C2')").Count);
        }

        [Fact]
        public void Heartbeat_Answers()
        {
            // A GET on the quick heartbeat path; its text is matched as a substring.
            using (var http = new HttpClient())
                Assert.Contains("Data Access Service is responding!", http.GetStringAsync(fx.Address + "/dataaccessservice/heartbeat/v1/quick").Result);
        }
    }
}
