/*
 * Tests PostgresDML against a database that MakeDatabase rebuilds from the lawsysini.sql script.
 * One test writes with NonQuery, then reads back with both the typed and the dictionary form of
 * Query. It checks how each form treats surrounding spaces, and the error raised when results
 * can't be mapped.
 */
using System;
using System.IO;
using System.Linq;
using Npgsql;
using Xunit;

namespace LorraTia.PostgresProvider.Tests
{
    public class PostgresDMLTests
    {
        /// <summary>
        /// Uses the PGPORT environment variable when it is set, and 5432 otherwise.
        /// </summary>
        private static readonly string Server = "Host=127.0.0.1;Port=" + (Environment.GetEnvironmentVariable("PGPORT") ?? "5432") + ";Username=postgres;Password=postgres;";
        private const string Db = "lt_pgprovider_tests";

        private static PostgresDML MakeDatabase()
        {
            // Connects to the postgres maintenance database, because the test database can't be
            // dropped while connected to it.
            using (var conn = new NpgsqlConnection(Server + "Database=postgres"))
            {
                conn.Open();
                new NpgsqlCommand("DROP DATABASE IF EXISTS " + Db, conn).ExecuteNonQuery();
                new NpgsqlCommand("CREATE DATABASE " + Db, conn).ExecuteNonQuery();
            }
            // The connection string to the new database, used both for running the script and for
            // the returned PostgresDML.
            string cs = Server + "Database=" + Db;
            using (var conn = new NpgsqlConnection(cs))
            {
                conn.Open();
                string sql = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "lawsysini.sql"));
                new NpgsqlCommand(sql, conn).ExecuteNonQuery();
            }
            return new PostgresDML(new ConnectionInfo("tester", "1", "Test Co", cs, 30));
        }

        /// <summary>
        /// Turns name/value tuples into a Parameters list, in the order given.
        /// </summary>
        private static Parameters Params(params (string name, object value)[] values)
        {
            var p = new Parameters();
            foreach (var v in values)
                p.parameter.Add(new Parameters.Parameter { parameterName = v.name, parameterValue = v.value });
            return p;
        }

        [Fact]
        public void NonQueryWritesAndQueriesReadBack()
        {
            PostgresDML dml = MakeDatabase();
            // The parameter names are given without the @ that the SQL uses.
            Assert.True(dml.NonQuery("INSERT INTO lawsysini (section, key, value) VALUES (@s, @k, @v)",
                Params(("s", "SyncExch365"), ("k", "Enabled"), ("v", " Y "))));
            // Returns false here, where the WHERE clause matches no row.
            Assert.False(dml.NonQuery("UPDATE lawsysini SET value = 'N' WHERE key = @k", Params(("k", "missing"))));

            LawSysIni row = dml.Query<LawSysIni>("SELECT * FROM lawsysini WHERE section = @s", Params(("s", "SyncExch365"))).Single();
            Assert.Equal("Enabled", row.key);
            // The typed Query keeps the value's leading and trailing spaces.
            Assert.Equal(" Y ", row.value);

            var dict = dml.Query("SELECT key, value FROM lawsysini", new Parameters()).Single();
            // The dictionary Query gives the same value trimmed to Y; Single expects the inserted
            // row to be the table's only row.
            Assert.Equal("Y", dict["value"]);

            // The typed Query also maps rows read from a system catalog.
            var roles = dml.Query<PostgresRoles>("SELECT rolname FROM pg_roles WHERE rolname = @r", Params(("r", "postgres")));
            Assert.Single(roles);

            // Selecting only pk into LawSysIni fails; Throws<Exception> requires exactly that
            // type, not a subclass.
            Exception ex = Assert.Throws<Exception>(() => dml.Query<LawSysIni>("SELECT pk FROM lawsysini", new Parameters()));
            Assert.StartsWith("Error: unable to excute SQL statement or map results.", ex.Message);
        }
    }
}
