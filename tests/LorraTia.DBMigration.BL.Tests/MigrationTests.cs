/*
 * Runs the database migration end to end against a local PostgreSQL server, from sample Advantage
 * databases built under a temp folder. MigrationFixture does the costly existing-database
 * migration once and keeps every progress message. It sets low field and byte limits so that wide
 * tables split and data copies in chunks. Several tests then query the database it produced. The
 * others each build their own source and call DropEarlierRun for their customer id, then drive the
 * new-install, silent, batch and pre-check paths. Settings follows the wizard's order: page
 * inputs, then the name lookup, then the names copied onto fresh inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Advantage.Data.Provider;
using LorraTia.DBMigration.BL;
using LorraTia.DBMigration.Example;
using LorraTia.DBMigration.UI;
using LorraTia.DBMigration.UI.Util;
using LorraTia.PostgresProvider;
using Xunit;

namespace LorraTia.DBMigration.BL.Tests
{
    /// <summary>
    /// Runs the migration as the wizard's progress page does, from sample Advantage databases made
    /// with the Advantage stand-in into the PostgreSQL on 127.0.0.1 (databases zalsalix_dbmigtests_*).
    /// </summary>
    public class MigrationFixture
    {
        /// <summary>
        /// Points at the server's maintenance database, postgres. Query replaces Database=postgres
        /// with the target name, so that text must stay exactly as written.
        /// </summary>
        public const string Pg = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=postgres;Persist Security Info=True;SearchPath=public;Client Encoding=utf8;";
        /// <summary>
        /// Each test's sample source sits in its own subfolder under this temp folder, so tests
        /// don't share source files.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "lt_dbmigration_tests");
        /// <summary>
        /// The fixture's progress messages; tests read them to check completion, chunking and the
        /// absence of error messages.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        public readonly SettingsMigration Existing;

        public MigrationFixture()
        {
            // Pins the working directory to the test output folder before the migration runs; the
            // test class constructor does the same before each test.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Existing database, with a wide table (law1: 25 fields over a limit of 16) and a chunked copy.
            string source = SampleAdvantageDatabase.Create(Path.Combine(Root, "existing", "data01"), "dbmigtests_e");
            using (var conn = new AdsConnection("Data Source=" + source + ";"))
            {
                // A wide table whose key comes after the first 16 fields.
                conn.Open();
                // The sixteen CHAR fields come first, so pk is field 17 and f17 is field 18. With
                // a limit of 16, the key itself falls past the first part.
                SampleAdvantageDatabase.Execute(conn, "CREATE TABLE lawwide (" + string.Join(", ", Enumerable.Range(1, 16).Select(i => $"f{i:00} CHAR(10)")) + ", pk autoinc, f17 CHAR(10))");
                SampleAdvantageDatabase.Execute(conn, "INSERT INTO lawwide (pk, f01, f17) VALUES (5, 'a5', 'q5'), (9, 'a9', 'q9')");
            }
            Program.DropEarlierRun(Pg, "dbmigtests_e");
            Existing = Settings(source, false, "");
            // Set after Settings and before the workflow. A 16-field limit forces law1 (25 fields)
            // and lawwide (18) to split. A 4096-byte limit makes the copy go in chunks, which the
            // chunk test looks for in Messages.
            Existing.PGDb_FieldMaxPerTable = 16;
            Existing.PGDb_ByteLimitWhenTransferringData = 4096;
            // Runs in the constructor. xUnit builds this fixture once and shares it with every
            // test in MigrationTests.
            new MigrationService(Existing, new ProgressEventSubscribe(Messages.Add), new Log()).MigrationWorkflow();
        }

        /// <summary>Page1's inputs and "Get DB Name", as MainWindow builds them.</summary>
        public static SettingsMigration Settings(string sourceFile, bool isNew, string customerId)
        {
            // A new installation takes its names from the given customer id and the data01 folder;
            // an existing one takes them from the source database.
            var settings = Inputs(sourceFile, isNew, customerId);
            var (db, schema, audit) = isNew ? settings.GetDBNameAndSchema(customerId, "data01") : settings.GetDBNameAndSchema();
            // The names go onto a fresh inputs object, so nothing the lookup did to the first one
            // carries over.
            settings = Inputs(sourceFile, isNew, customerId);
            settings.DestinationDBName = db;
            settings.ALSchemaName = schema;
            settings.AuditSchemaName = audit;
            return settings;
        }

        private static SettingsMigration Inputs(string sourceFile, bool isNew, string customerId)
        {
            var settings = new SettingsMigration();
            settings.PGConnectionInfo.connectionString = Pg;
            settings.DestinationDBEncoding = "UTF8";
            // The source path is the folder holding the .add file, and the log location is placed
            // in that same folder below.
            settings.SourceDBFilePath = Path.GetDirectoryName(sourceFile);
            settings.UpdateADSConnectionInfo_DatabasePath(sourceFile);
            settings.CustomerId = customerId;
            settings.IsNewDBInstallation = isNew;
            settings.UpdateLogPathLocation(settings.SourceDBFilePath);
            return settings;
        }

        public static List<Dictionary<string, string>> Query(string db, string sql, params (string, object)[] args)
        {
            var p = new Parameters();
            // Each (name, value) pair becomes a named parameter, written as :name in the SQL.
            foreach (var (name, value) in args) p.parameter.Add(new Parameters.Parameter { parameterName = name, parameterValue = value });
            // Same server and credentials as Pg with only the database changed. Rows come back as
            // dictionaries from column name to string value.
            return new PostgresDML(new ConnectionInfo("", "", "", Pg.Replace("Database=postgres", "Database=" + db), 0)).Query(sql, p);
        }
    }

    public class MigrationTests : IClassFixture<MigrationFixture>
    {
        private readonly MigrationFixture fixture;
        /// <summary>
        /// The database name is zalsalix_ followed by the fixture's customer id, dbmigtests_e.
        /// </summary>
        private const string Db = "zalsalix_dbmigtests_e";

        public MigrationTests(MigrationFixture fixture)
        {
            this.fixture = fixture;
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        [Fact]
        public void ExistingDatabase_tables_rows_passwords_roles_and_owner_arrive()
        {
            // Completion, and the absence of record count, function and write errors, are read
            // from the fixture's messages, not from the database.
            Assert.Contains("Migration Completed.", fixture.Messages);
            Assert.DoesNotContain(fixture.Messages, m => m.Contains("Record Count mismatch") || m.Contains("Error Creating Function") || m.Contains("Data Write Error"));
            var tables = MigrationFixture.Query(Db, "SELECT table_name FROM information_schema.tables WHERE table_schema = 'data01' AND table_type = 'BASE TABLE'").Select(r => r["table_name"]).ToList();
            Assert.Contains("time_tickets", tables);
            // This path does not create lawtrans, while the batch path copies it.
            Assert.DoesNotContain("lawtrans", tables);
            Assert.Equal("2", MigrationFixture.Query(Db, "SELECT count(*) AS n FROM data01.matters")[0]["n"]);
            // Passwords are stored as crypt hashes. crypt(plain, hash) equalling the stored hash
            // proves the plain text matches without storing it.
            Assert.Equal("t", MigrationFixture.Query(Db, "SELECT id = public.crypt('secret1', id) AS ok FROM data01.lawusers WHERE username = 'admin'")[0]["ok"].Substring(0, 1).ToLower());
            Assert.Equal("True", MigrationFixture.Query(Db, "SELECT webpword = public.crypt('web-pw1', webpword) AS ok FROM data01.lawusers WHERE username = 'admin'")[0]["ok"]);
            string json = MigrationFixture.Query(Db, "SELECT json FROM data01.lawpersist WHERE name = 'RestProvSettings'")[0]["json"];
            // The API password inside the JSON settings row is hashed the same way and checked
            // through a bound parameter.
            string pwd = Newtonsoft.Json.Linq.JObject.Parse(json)["pwd"].ToString();
            Assert.Equal("True", MigrationFixture.Query(Db, "SELECT :h = public.crypt('api-pw1', :h) AS ok", ("h", pwd))[0]["ok"]);
            // Unlike the passwords, this option keeps a fixed text value rather than a hash, so a
            // plain comparison works.
            Assert.Equal("6D61696C7077", MigrationFixture.Query(Db, "SELECT trim(value) AS v FROM data01.lawworkstationoptions WHERE trim(name) = 'SMTPPASSWORD'")[0]["v"]);
            // The backslashes make the underscores literal in LIKE, so only roles ending in
            // _dbmigtests_e are counted; five are expected.
            Assert.Equal(5, MigrationFixture.Query(Db, "SELECT rolname FROM pg_roles WHERE rolname LIKE '%\\_dbmigtests\\_e'").Count);
            // Tables belong to this customer's alrwc_ role rather than to the connecting user.
            Assert.Equal("alrwc_dbmigtests_e", MigrationFixture.Query(Db, "SELECT tableowner FROM pg_tables WHERE schemaname = 'data01' AND tablename = 'matters'")[0]["tableowner"]);
            // Audit rows go to a schema named after the data schema plus _audit.
            Assert.NotEmpty(MigrationFixture.Query(Db, "SELECT 1 FROM data01_audit.logged_actions WHERE table_name = 'lawsysini'"));
        }

        [Fact]
        public void WideTable_is_split_and_copied_in_chunks()
        {
            // This message appears only because the fixture set the byte limit to 4096.
            Assert.Contains(fixture.Messages, m => m.Contains("chunk: 2 of"));
            // Each main row joins its sister row through fk_ab1, which holds the main pk.
            var rows = MigrationFixture.Query(Db, "SELECT a.pk, trim(a.f01) AS f01, trim(b.f16) AS f16, trim(b.f24) AS f24 FROM data01.law1 a JOIN data01.law1_ab1 b ON b.fk_ab1 = a.pk ORDER BY a.pk");
            Assert.Equal(10, rows.Count);
            // Row index 2 in pk order shows f01 stayed in law1 while f16 and f24 moved to
            // law1_ab1.
            Assert.Equal(new[] { "a3", "p3", "z3" }, new[] { rows[2]["f01"], rows[2]["f16"], rows[2]["f24"] });
            var columns = MigrationFixture.Query(Db, "SELECT column_name FROM information_schema.columns WHERE table_schema = 'data01' AND table_name = 'law1_ab1'");
            // 25 fields minus the 16 kept leaves 9, and the two key columns make 11.
            Assert.Equal(11, columns.Count); // pk_ab1, fk_ab1 and f16..f24
        }

        [Fact]
        public void WideTable_keeps_a_key_that_comes_after_the_first_part()
        {
            // Here the link runs the other way: lawwide's first part holds fk_ab0, which points at
            // pk, now in lawwide_ab1 together with f17.
            var rows = MigrationFixture.Query(Db, "SELECT b.pk, trim(b.f17) AS f17 FROM data01.lawwide a JOIN data01.lawwide_ab1 b ON b.pk = a.fk_ab0 ORDER BY b.pk");
            // Keys 5 and 9 from the source survive unchanged.
            Assert.Equal(new[] { "5", "9" }, rows.Select(r => r["pk"]));
            Assert.Equal("q9", rows[1]["f17"]);
        }

        [Fact]
        public void LawQuery_text_is_converted_to_sql()
        {
            var rows = MigrationFixture.Query(Db, "SELECT trim(name) AS name, sqlstring FROM data01.lawquery ORDER BY pk");
            // The filter text stored in lawquery is converted during migration and saved in
            // sqlstring.
            Assert.Equal("LAW3.ACTIVE=TRUE AND LAW3.MATTER_ID<>'X'", rows[0]["sqlstring"]);
            // PostgreSQL runs it as the filter of the table it names.
            Assert.Equal("1", MigrationFixture.Query(Db, "SELECT count(*) AS n FROM data01.law3 WHERE " + rows[0]["sqlstring"])[0]["n"]);
            Assert.Equal("abWHEN>=CURRENT_DATE OR LENGTH(TRIM(NAME))>0", rows[1]["sqlstring"]);
            // A filter calling FILE() is marked INVALID: rather than translated.
            Assert.StartsWith("INVALID:", Map.ConvertXsqlToSql("x = FILE(\"a\")"));
        }

        [Fact]
        public void LawQuery_date_literal_before_more_conditions_is_converted()
        {
            // Upper-case .AND. after a CTOD call is still converted; the date call does not
            // swallow the rest of the filter.
            string sql = Map.ConvertXsqlToSql("law3->opened >= CTOD('1994-05-22') .AND. law3->active = .T.");
            Assert.Equal("LAW3.OPENED>='1994-05-22' AND LAW3.ACTIVE=TRUE", sql);
        }

        [Fact]
        public void Settings_lawsysini_arrive_and_new_rows_follow_the_highest_key()
        {
            var rows = MigrationFixture.Query(Db, "SELECT pk, trim(section) AS s, trim(value) AS v FROM data01.lawsysini ORDER BY pk");
            // Source keys with a gap (1, 2, 5) are kept as they are, not renumbered.
            Assert.Equal(new[] { "1", "2", "5" }, rows.Select(r => r["pk"]));
            Assert.Equal("6", rows[2]["v"]);
            // The next generated key follows the highest key, 5, giving 6, not the row count 3
            // plus one.
            Assert.Equal("6", MigrationFixture.Query(Db, "INSERT INTO data01.lawsysini (section, key) VALUES ('New', 'Row') RETURNING pk")[0]["pk"]);
        }

        [Fact]
        public void NewDatabase_is_made_from_the_template_after_the_roles()
        {
            // Only empty data01 and Masters folders are made; no source database exists at the
            // abacus.add path used below.
            string work = Path.Combine(MigrationFixture.Root, "new");
            Directory.CreateDirectory(Path.Combine(work, "data01"));
            Directory.CreateDirectory(Path.Combine(work, "Masters"));
            Program.DropEarlierRun(MigrationFixture.Pg, "dbmigtests_n");
            // isNew is true with customer id dbmigtests_n, so the names come from the customer id
            // rather than from a source.
            var settings = MigrationFixture.Settings(Path.Combine(work, "data01", "abacus.add"), true, "dbmigtests_n");
            var messages = new List<string>();

            new MigrationService(settings, new ProgressEventSubscribe(messages.Add), new Log()).MigrationWorkflow();

            Assert.DoesNotContain(messages, m => m.StartsWith("Error Creating Entities"));
            // The new database holds no users, and its workstation option holds the customer id.
            Assert.Equal("0", MigrationFixture.Query("zalsalix_dbmigtests_n", "SELECT count(*) AS n FROM data01.lawusers")[0]["n"]);
            Assert.Equal("dbmigtests_n", MigrationFixture.Query("zalsalix_dbmigtests_n", "SELECT trim(value) AS v FROM data01.lawworkstationoptions")[0]["v"]);
            // This customer's alro_ role has privileges on matters, so the roles existed when the
            // database was made.
            Assert.NotEmpty(MigrationFixture.Query("zalsalix_dbmigtests_n", "SELECT 1 FROM information_schema.table_privileges WHERE grantee = 'alro_dbmigtests_n' AND table_name = 'matters'"));
            // The generated script is written to the Masters folder beside the data folder.
            Assert.True(File.Exists(Path.Combine(work, "Masters", "DatabaseScript.txt")));
        }

        [Fact]
        public void SilentPath_migrates_each_data_directory()
        {
            // As App does for the installer: each data directory DatabaseSelect lists is migrated silently,
            // with SettingsMigration's default connection (its database lorratiaapi is on the server).
            if (MigrationFixture.Query("postgres", "SELECT 1 FROM pg_database WHERE datname = :d", ("d", "lorratiaapi")).Count == 0)
                new PostgresDML(new ConnectionInfo("", "", "", MigrationFixture.Pg, 0)).NonQuery("CREATE DATABASE lorratiaapi", new Parameters());
            // Results are keyed by customer id. Each iteration builds its own Log and settings, as
            // the installer path does.
            var results = new Dictionary<string, bool>();
            foreach (var (folder, cid) in new[] { ("data01", "dbmigtests_s1"), ("office2", "dbmigtests_s2") })
            {
                string dir = Path.GetDirectoryName(SampleAdvantageDatabase.Create(Path.Combine(MigrationFixture.Root, "silent", folder), cid));
                Program.DropEarlierRun(MigrationFixture.Pg, cid);
                var log = new Log();
                // Only the silent flag and source folder are set. The PostgreSQL connection stays
                // at SettingsMigration's default, which is why lorratiaapi is created first.
                var settings = new SettingsMigration { IsSilentInstallation = true, SourceDBFilePath = dir };
                settings.UpdateADSConnectionInfo_DatabasePath(Path.Combine(dir, "abacus.add"));
                // Log paths are set before the name lookup and the migration, under the name
                // Silent.
                log.ConfigureLogPaths(settings.UpdateLogPathLocation(dir), "Silent");
                // Names are looked up from each source. The second folder, office2, becomes the
                // schema, as office2.matters in the final query shows.
                var (dbName, alSchemaName, auditSchemaName) = settings.GetDBNameAndSchema();
                settings.DestinationDBName = dbName;
                settings.ALSchemaName = alSchemaName;
                settings.AuditSchemaName = auditSchemaName;
                // MigrateDB reports success as a bool, and both results are checked together after
                // the loop.
                results[cid] = new SilentMigrationService(settings, new ProgressEventSubscribe(log.Write), log).MigrateDB();
            }

            Assert.True(results["dbmigtests_s1"] && results["dbmigtests_s2"]);
            Assert.Equal("2", MigrationFixture.Query("zalsalix_dbmigtests_s2", "SELECT count(*) AS n FROM office2.matters")[0]["n"]);
        }

        [Fact]
        public void BatchPath_recreates_the_database_and_copies_every_table()
        {
            string source = SampleAdvantageDatabase.Create(Path.Combine(MigrationFixture.Root, "batch", "data01"), "dbmigtests_b");
            Program.DropEarlierRun(MigrationFixture.Pg, "dbmigtests_b");
            var settings = MigrationFixture.Settings(source, false, "");

            // MigrateDB_Batch replaces MigrationWorkflow and gets a handler that ignores messages,
            // so success is judged only by row counts.
            new MigrationService(settings, new ProgressEventSubscribe(_ => { }), new Log()).MigrateDB_Batch();

            Assert.Equal("10", MigrationFixture.Query("zalsalix_dbmigtests_b", "SELECT count(*) AS n FROM data01.law1")[0]["n"]);
            // Unlike the workflow path, the batch path copies lawtrans too.
            Assert.Equal("1", MigrationFixture.Query("zalsalix_dbmigtests_b", "SELECT count(*) AS n FROM data01.lawtrans")[0]["n"]);
        }

        [Fact]
        public void PreCheck_refuses_a_prospects_database_in_the_silent_path()
        {
            string source = SampleAdvantageDatabase.Create(Path.Combine(MigrationFixture.Root, "precheck", "data01"), "dbmigtests_p");
            using (var conn = new AdsConnection("Data Source=" + source + ";"))
            {
                conn.Open();
                // A lawflow row named prospect is what marks this source as a prospects database.
                SampleAdvantageDatabase.Execute(conn, "INSERT INTO lawflow (name) VALUES ('prospect')");
            }
            var settings = MigrationFixture.Settings(source, false, "");
            // Set after Settings, so the name lookup runs as usual and only PreCheck sees the
            // silent mode, where the refusal comes as an exception.
            settings.IsSilentInstallation = true;
            var precheck = new MigrationPreCheckService(settings, new ProgressEventSubscribe(_ => { }), new Log());

            var ex = Assert.Throws<UnsupportedFeatureException>(() => precheck.PreCheck());
            Assert.Contains("Prospects Database", ex.Message);
        }

        [Fact]
        public void PreCheck_refuses_InfusionSoft_sync_enabled_in_abacus_ini()
        {
            // abacus.ini sits in Settings two folders above the data directory.
            string source = SampleAdvantageDatabase.Create(Path.Combine(MigrationFixture.Root, "ini", "V23", "data01"), "dbmigtests_i");
            // From Root/ini/V23/data01, two folders up is Root/ini, so the file goes in
            // Root/ini/Settings.
            Directory.CreateDirectory(Path.Combine(MigrationFixture.Root, "ini", "Settings"));
            // SysEnabled=1 in that section is enough for PreCheck to refuse.
            File.WriteAllLines(Path.Combine(MigrationFixture.Root, "ini", "Settings", "abacus.ini"), new[] { "[Infusionsoft]", "SysEnabled=1" });
            var settings = MigrationFixture.Settings(source, false, "");
            settings.IsSilentInstallation = true;

            var ex = Assert.Throws<UnsupportedFeatureException>(() => new MigrationPreCheckService(settings, new ProgressEventSubscribe(_ => { }), new Log()).PreCheck());
            Assert.Contains("InfusionSoft Sync", ex.Message);
        }

        [Fact]
        public void GetDBName_refuses_a_source_without_customer_id()
        {
            // A blank customer id in the source makes the name lookup inside Settings throw before
            // any migration starts.
            string source = SampleAdvantageDatabase.Create(Path.Combine(MigrationFixture.Root, "nocid", "data01"), " ");

            var ex = Assert.Throws<ApplicationException>(() => MigrationFixture.Settings(source, false, ""));
            Assert.Contains("Customer id field may be empty", ex.Message);
        }

        [Fact]
        public void PreCheck_refuses_when_AbacusCOM_does_not_accept_the_key()
        {
            // Reuses the fixture's existing source rather than making a new one.
            string source = Path.Combine(MigrationFixture.Root, "existing", "data01", "abacus.add");
            var settings = MigrationFixture.Settings(source, false, "");
            // The variable is process-wide and set to a key that is not accepted; finally clears
            // it so later tests don't see it.
            System.Environment.SetEnvironmentVariable("ABACUSCOM_VALIDATION_KEY", "another-key");
            try
            {
                var ex = Assert.Throws<Exception>(() => new MigrationPreCheckService(settings, new ProgressEventSubscribe(_ => { }), new Log()).PreCheck());
                Assert.Contains("must use version 23.35.10", ex.Message);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("ABACUSCOM_VALIDATION_KEY", null);
            }
        }
    }
}
