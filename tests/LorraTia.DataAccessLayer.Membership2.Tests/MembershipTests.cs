/*
 * Tests the membership data layer against a PostgreSQL database rebuilt for the test class. The
 * MembershipDb fixture recreates the database, runs the schema script, seeds one zip code and
 * registers settings in the AppSettingsStore singleton. xUnit builds the fixture before any test
 * in MembershipTests runs, so the classes under test find their settings already in place. All
 * three tests share the one database.
 */
using System;
using System.IO;
using LorraTia.Common;
using Npgsql;
using Xunit;

namespace LorraTia.DataAccessLayer.Membership2.Tests
{
    /// <summary>Its own membership database, lt_membership_tests, made from 008's sql/membership.sql.</summary>
    public class MembershipDb
    {
        private const string Db = "lt_membership_tests";
        /// <summary>
        /// Uses the PGPORT environment variable when it is set, and 5432 otherwise.
        /// </summary>
        private static readonly string Server = "Host=127.0.0.1;Port=" + (Environment.GetEnvironmentVariable("PGPORT") ?? "5432") + ";";

        public MembershipDb()
        {
            // Connects to the postgres maintenance database, because a database can't be dropped
            // or created while you are connected to it.
            using (var conn = new NpgsqlConnection(Server + "Username=postgres;Password=postgres;Database=postgres"))
            {
                conn.Open();
                // Dropping first makes each run start from an empty database.
                new NpgsqlCommand("DROP DATABASE IF EXISTS " + Db, conn).ExecuteNonQuery();
                new NpgsqlCommand("CREATE DATABASE " + Db, conn).ExecuteNonQuery();
            }
            string cs = Server + "Username=postgres;Password=postgres;Database=" + Db;
            using (var conn = new NpgsqlConnection(cs))
            {
                conn.Open();
                // Runs the whole script file as a single command.
                new NpgsqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "membership.sql")), conn).ExecuteNonQuery();
                // Seeds the one zip code the lookup test expects to find; the positional VALUES
                // follow the table's column order.
                new NpgsqlCommand("INSERT INTO membership.zipcodes VALUES ('10001', 'New York', 'NY')", conn).ExecuteNonQuery();
            }
            AppSettingsStore s = AppSettingsStore.Instance;
            // This connection string holds the literal {u} and {p} after Username= and Password=,
            // and thyme4 and paprika5 are then registered with the value postgres.
            s.AddSetting("dbconn_postgres", Server + "Username={u};Password={p};Database=" + Db);
            s.AddSetting("thyme4", "postgres");
            s.AddSetting("paprika5", "postgres");
            // The zip code connection string is complete, with no {u} or {p}.
            s.AddSetting("dbconn_zipcodes", cs);
        }
    }

    public class MembershipTests : IClassFixture<MembershipDb>
    {
        [Fact]
        public void SaveInsertsThenUpsertsAndFindsByHostName()
        {
            var manage = new ManageCompanyMapPath();
            Assert.True(manage.Save(new CompanyMapPath { companyhostname = "firm1.example", dbpath = "db1", companyid = "F1", connectiontimeout = 30 }));
            // A second save with the same host name updates the first row instead of adding one,
            // as the single row from GetAll below shows.
            Assert.True(manage.Save(new CompanyMapPath { companyhostname = "firm1.example", dbpath = "db2", companyid = "F1", connectiontimeout = 60 }));

            // The lookup uses different letter case from the saved host name and still finds the
            // row.
            CompanyMapPath found = manage.GetByCompanyHostName("FIRM1.Example");
            Assert.Equal("db2", found.dbpath);
            Assert.Equal(60, found.connectiontimeout);
            Assert.Single(manage.GetAll());
            Assert.Equal("F1", manage.Get(found.pk).companyid);
        }

        [Fact]
        public void SaveRefusesMissingFields()
        {
            // Only the host name is set, so both the company id and the database path are missing,
            // and one exception reports both.
            var ex = Assert.Throws<ArgumentNullException>(() => new ManageCompanyMapPath().Save(new CompanyMapPath { companyhostname = "x.example" }));
            Assert.Contains("Company Id was empty", ex.Message);
            Assert.Contains("Database Path was empty", ex.Message);
        }

        [Fact]
        public void ZipCodeLookUp()
        {
            Assert.Equal("New York", ZipCodes.GetOneZipCode("10001").CITY);
            // An unknown zip code gives null rather than throwing.
            Assert.Null(ZipCodes.GetOneZipCode("99999"));
        }
    }
}
