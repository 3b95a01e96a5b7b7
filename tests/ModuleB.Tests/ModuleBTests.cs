/*
 * Builds a fresh PostgreSQL database for the test class and checks the REST API settings, their
 * validation, and the split of law queries by domain. CompanyDb drops and recreates the database,
 * creates schema firm1, runs the sql files into it and loads the module's settings. Args gives the
 * arguments that point the module at that database. The fixture is built once per class, so
 * settings saved by one test are still there for the next within a run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using LorraTia.Domain.QueryRestriction.Model;
using ModuleB.Models;
using ModuleB.ZalsaLix;
using Npgsql;
using TelbeFen;
using Xunit;

namespace ModuleB.Tests
{
    /// The company database of these tests (lt_moduleb_tests, schema firm1) made from 013's sql/ files.
    public class CompanyDb
    {
        public const string Db = "lt_moduleb_tests";
        /// <summary>
        /// PGPORT overrides the default port. The same port goes into the connection strings and
        /// into Args.
        /// </summary>
        public static readonly string Port = Environment.GetEnvironmentVariable("PGPORT") ?? "5432";

        public CompanyDb()
        {
            string server = "Host=127.0.0.1;Port=" + Port + ";Username=postgres;Password=postgres;";
            // Connects to the postgres maintenance database, since a database can't be dropped or
            // created while a connection is open to it.
            using (var conn = new NpgsqlConnection(server + "Database=postgres"))
            {
                conn.Open();
                new NpgsqlCommand("DROP DATABASE IF EXISTS " + Db, conn).ExecuteNonQuery();
                new NpgsqlCommand("CREATE DATABASE " + Db, conn).ExecuteNonQuery();
            }
            using (var conn = new NpgsqlConnection(server + "Database=" + Db))
            {
                conn.Open();
                // search_path is a session setting, so the sql files run next on this same
                // connection put their unqualified tables and functions into firm1. tables.sql
                // runs before functions.sql.
                new NpgsqlCommand("CREATE SCHEMA firm1; SET search_path TO firm1;", conn).ExecuteNonQuery();
                foreach (string f in new[] { "tables.sql", "functions.sql" })
                    new NpgsqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", f)), conn).ExecuteNonQuery();
            }
            // As ViewBViewModel does at start: the settings from the program's App.config (003), the
            // company database sign-in among them.
            ModuleBSettings.LoadModuleBSettings();
        }

        /// The command-line arguments the parent program passes for company 1.
        public static IModuleBArguments Args() =>
            new IModuleBArguments("firm1.example", "1", "", Path.GetTempPath(), Db, "127.0.0.1", Port, "firm1", "");
    }

    /// <summary>
    /// IClassFixture builds CompanyDb once, before the first test of this class.
    /// </summary>
    public class ModuleBTests : IClassFixture<CompanyDb>
    {
        [Fact]
        public void Settings_SavedAndReadBack_PasswordStoredHashed()
        {
            var uvm = new ManageUVM().CreateUVM(CompanyDb.Args());
            var manage = new ManageRestApiSettings();
            // Nothing is saved yet in the new database, so the settings read back as disabled.
            Assert.False(manage.GetSettings(uvm).enable);

            var model = new IRestApiSettingsModel { enable = true, login = "lopi", pwd = "typed-secret", email = "it@firm1.example", ag_matters = true, lq_matters = "MQ1", loginAttemptCount = 6 };
            // The password goes in as typed text and comes back as a bcrypt hash, which
            // BCrypt_Verify checks below.
            manage.SaveSettings(uvm, model);
            var read = manage.GetSettings(uvm);
            Assert.True(read.enable);
            Assert.Equal("lopi", read.login);
            Assert.Equal("MQ1", read.lq_matters);
            Assert.True(read.ag_matters);
            Assert.True(TelbeFenDLL.BCrypt_Verify("typed-secret", read.pwd));

            // Saved again unchanged, the stored hash is kept (not hashed twice); unlocking clears the count.
            manage.SaveSettings(uvm, read);
            Assert.Equal(read.pwd, manage.GetSettings(uvm).pwd);
            // ResetInvalidPwdAttempts returns the model with a zero count and also saves it, as
            // the next read shows. The count was saved as 6.
            Assert.Equal(0, manage.ResetInvalidPwdAttempts(uvm, read).loginAttemptCount);
            Assert.Equal(0, manage.GetSettings(uvm).loginAttemptCount);
        }

        [Fact]
        public void Validate_RefusesMissingLoginAndUnknownRestriction()
        {
            var restrictions = new List<QueryRestrictionModel> { new QueryRestrictionModel { id = "MQ1", tableAlias = "MATTERS" } };
            var manage = new ManageRestApiSettings();
            // MQ1 is a MATTERS restriction, so it is accepted for lq_matters. No settings object
            // is passed here.
            Assert.True(manage.ValidateSettings(null, new IRestApiSettingsModel { enable = true, login = "lopi", pwd = "pw", lq_matters = "MQ1" }, restrictions).success);

            // Two faults in one model give two errors: login is missing, and MQ1 is named for
            // lq_names though it exists only with the MATTERS alias.
            var bad = manage.ValidateSettings(null, new IRestApiSettingsModel { enable = true, pwd = "pw", lq_names = "MQ1" }, restrictions);
            Assert.False(bad.success);
            Assert.Contains(bad.validationErrors, e => e.fieldName == "login");
            Assert.Contains(bad.validationErrors, e => e.fieldName == "lq_names");
        }

        [Fact]
        public void LawQueries_SplitByDomainAndSavedOneSelected()
        {
            var list = new List<QueryRestrictionModel>
            {
                new QueryRestrictionModel { id = "E1", tableAlias = "EVENTS", description = "Open events" },
                new QueryRestrictionModel { id = "M1", tableAlias = "MATTERS" }, new QueryRestrictionModel { id = "M2", tableAlias = "MATTERS" },
                new QueryRestrictionModel { id = "X1", tableAlias = "OTHER" },
            };
            var ev = new ObservableCollection<ILawQueryModel>();
            var ma = new ObservableCollection<ILawQueryModel>();
            var na = new ObservableCollection<ILawQueryModel>();
            // Each query goes to the collection for its table alias: E1 to ev, and M1 and M2 to
            // ma. X1 matches none of the three and is dropped, which leaves na empty.
            ManageLawQuery.PopLawQueryListsByDomain(list, ev, ma, na);
            Assert.Single(ev);
            Assert.Equal(2, ma.Count);
            Assert.Empty(na);
            var settings = new IRestApiSettingsModel { lq_matters = "M2" };
            // Returns the item whose id equals the saved value for that domain. With no saved
            // events value, the result is null.
            Assert.Equal("M2", ManageLawQuery.GetSelectedAndSavedLawQuery(ManageLawQuery.LQDomains.MATTERS, ma, settings).id);
            Assert.Null(ManageLawQuery.GetSelectedAndSavedLawQuery(ManageLawQuery.LQDomains.EVENTS, ev, settings));
        }

    }
}
