/*
 * Drives a migration from the console in the order the wizard uses. It reads the arguments,
 * prepares a source database and a work folder, drops what an earlier run left in PostgreSQL,
 * migrates, and then prints what arrived. RunLikeTheWizard builds the settings twice: first to
 * obtain the destination database and schema names, then with those names filled in. It then tests
 * the connection and runs MigrationWorkflow on a thread that it joins at once. Progress text is
 * printed as it arrives and scanned for error phrases. The exit code is 0 on success, 1 with
 * errors and 2 on bad arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LorraTia.DBMigration.BL;
using LorraTia.DBMigration.BL.Util;
using LorraTia.DBMigration.UI;
using LorraTia.DBMigration.UI.Util;
using LorraTia.PostgresProvider;

namespace LorraTia.DBMigration.Example
{
    /// <summary>
    /// Plays the wizard's part (WPF does not run here): Page1's inputs and "Get DB Name", then Page2's
    /// connection test and the background thread that runs MigrationService.MigrationWorkflow(), with
    /// the progress messages printed as the page shows them; then what arrived in PostgreSQL.
    ///   existing &lt;workDir&gt; [pgConnection] [customerId]   sample Advantage database -> PostgreSQL
    ///   new &lt;workDir&gt; &lt;customerId&gt; [pgConnection]        blank database from PGBkupTemplate_20220224
    ///   encrypt &lt;text&gt; | encode-encrypt &lt;text&gt;           a value for DBMigration-BL.json
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Used when no connection string is given. It opens the postgres database, so that
        /// DropEarlierRun can drop the sample database without being connected to it.
        /// </summary>
        const string DefaultPg = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=postgres;Persist Security Info=True;SearchPath=public;Client Encoding=utf8;";
        /// <summary>
        /// A progress message that contains any of these phrases marks the run as having errors,
        /// while the workflow itself goes on. The match is a case-sensitive substring test.
        /// </summary>
        static readonly string[] ErrorMarkers = { "Data Retrieval Error.", "Create Table Error.", "Data Write Error.", "Error Creating Function.",
            "Create Schema Error.", "PreCheck Service Error.", "Chunking Error.", "Reset Auto Inc Error.", "Migration of Permissions Error.",
            "Creating LawsysINI Error.", "Problem with AbacusComDLL." };

        public static int Main(string[] args)
        {
            // Relative paths then resolve beside the executable, not in the folder the command was
            // started from. This includes the DBMigration-BL.json that SampleAdvantageDatabase
            // reads from the current directory.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            string verb = args.Length > 0 ? args[0] : "";
            // The cipher verbs print one value and exit before any folder or database work.
            // Without text after them, they fall through to the usage message.
            if (verb == "encrypt" && args.Length > 1) { Console.WriteLine(new StringExtensions_Aes256Crypt().Encrypt(args[1], "<encryption-key>")); return 0; }
            if (verb == "encode-encrypt" && args.Length > 1) { Console.WriteLine(new StringExtensions_Aes256Crypt().EncodeAndEncrypt(args[1], "<encryption-key>")); return 0; }
            // Example: "new C:\w" has only two arguments, while new needs three for the customer
            // id, so it returns 2. "existing C:\w" is enough.
            if ((verb != "existing" && verb != "new") || args.Length < 2 || (verb == "new" && args.Length < 3))
            {
                Console.WriteLine("usage: existing <workDir> [pgConnection] [customerId] | new <workDir> <customerId> [pgConnection] | encrypt <text>");
                return 2;
            }
            bool isNew = verb == "new";
            string dataDir = Path.Combine(Path.GetFullPath(args[1]), "data01");
            // The argument positions differ by verb. For new, the customer id is third and the
            // connection fourth; for existing, the connection is third and the id fourth.
            // ElementAtOrDefault gives null when an argument is absent, so the defaults apply.
            string pg = (isNew ? args.ElementAtOrDefault(3) : args.ElementAtOrDefault(2)) ?? DefaultPg;
            string customerId = (isNew ? args[2] : args.ElementAtOrDefault(3)) ?? "demo13";

            // For new, only the path of abacus.add is formed. For existing, the sample database is
            // built first, which deletes and recreates dataDir.
            string dictionary = isNew ? Path.Combine(dataDir, "abacus.add") : SampleAdvantageDatabase.Create(dataDir, customerId);
            // Both folders are created after the sample build, so both branches have them, and the
            // calls do nothing when the folders already exist.
            Directory.CreateDirectory(Path.Combine(Path.GetFullPath(args[1]), "Masters"));
            Directory.CreateDirectory(dataDir);
            // Runs before the migration so that a repeated run starts without the database and
            // roles of the last one.
            DropEarlierRun(pg, customerId);

            bool hadErrors;
            SettingsMigration settings = RunLikeTheWizard(dictionary, pg, isNew, customerId, out hadErrors);
            Report(settings);
            return hadErrors ? 1 : 0;
        }

        /// <summary>Page1 (inputs, "Get DB Name"), then Page2 (connection test, migration thread).</summary>
        public static SettingsMigration RunLikeTheWizard(string sourceFile, string pgConnection, bool isNew, string customerId, out bool hadErrors)
        {
            var log = new Log();
            bool errors = false;
            var progress = new ProgressEventSubscribe(text =>
            {
                // errors is set from the migration thread through this callback and read only
                // after Join, which orders the write before the read.
                if (ErrorMarkers.Any(text.Contains)) errors = true;
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {text}");
            });

            // Page1: the "Get DB Name" button.
            SettingsMigration settings = Inputs(log, sourceFile, pgConnection, isNew, customerId, "", "", "");
            // For a new database, the customer id and "data01" are passed in; for an existing one,
            // the call takes no arguments. The three returned names feed the second Inputs call.
            var (dbName, alSchemaName, auditSchemaName) = isNew ? settings.GetDBNameAndSchema(settings.CustomerId, "data01") : settings.GetDBNameAndSchema();

            // Page2: Enter re-tests the connection, then the migration runs on a background thread.
            settings = Inputs(log, sourceFile, pgConnection, isNew, customerId, dbName, alSchemaName, auditSchemaName);
            ResponseObject<string> connx = new MigrationService(settings, progress, log).MigrateDB_TestConnx();
            // A failed connection test returns with hadErrors set, and no migration thread is
            // started.
            if (!connx.success)
            {
                Console.WriteLine(connx.message);
                hadErrors = true;
                return settings;
            }
            // Catching inside the thread matters, because an unhandled exception on any .NET
            // thread ends the process. critical carries the failure back to this thread.
            bool critical = false;
            var migrationThread = new Thread(() =>
            {
                try
                {
                    progress.SendUpdateMessage("Processing...");
                    new MigrationService(settings, progress, log).MigrationWorkflow();
                }
                catch (Exception ex)
                {
                    critical = true;
                    log.Write("Migration process ended with an error. " + ex.Message + " " + ex.InnerException?.Message);
                    Console.WriteLine("Migration process ended with an error. " + ex.Message);
                }
            }) { IsBackground = true };
            // Start followed at once by Join makes the console wait the way the progress page
            // would. The main thread does nothing in between.
            migrationThread.Start();
            migrationThread.Join();

            // Page3.
            Console.WriteLine(critical ? "Completed with a critical error." : errors ? "Completed with Errors." : "The process has completed.");
            Console.WriteLine("Log: " + log.LogFile);
            // A thrown exception and an error phrase in the progress both give exit code 1.
            hadErrors = critical || errors;
            return settings;
        }

        // As MainWindow.UpdateSettingsWithUserInputs reads the controls.
        private static SettingsMigration Inputs(Log log, string sourceFile, string pg, bool isNew, string customerId, string dbName, string alSchema, string auditSchema)
        {
            // Each call starts from a new SettingsMigration, so only the arguments carry values
            // from the first call to the second.
            var settings = new SettingsMigration();
            settings.PGConnectionInfo.connectionString = pg;
            settings.DestinationDBName = dbName;
            settings.DestinationDBEncoding = "UTF8";
            settings.ALSchemaName = alSchema;
            settings.AuditSchemaName = auditSchema;
            settings.SourceDBFilePath = Path.GetDirectoryName(sourceFile);
            settings.UpdateADSConnectionInfo_DatabasePath(sourceFile);
            // The customer id is kept only for a new installation. For existing, it stays empty,
            // and Report's role pattern then becomes "%_".
            settings.CustomerId = isNew ? customerId : "";
            settings.IsNewDBInstallation = isNew;
            log.ConfigureLogPaths(settings.UpdateLogPathLocation(settings.SourceDBFilePath), "UI");
            log.Write("Source DB: " + sourceFile);
            log.Write("Dest DB: " + dbName);
            return settings;
        }

        /// <summary>So the example can be run again: the database and roles of an earlier run go first.</summary>
        public static void DropEarlierRun(string pg, string customerId)
        {
            var dml = new PostgresDML(new ConnectionInfo("", "", "", pg, 0));
            // Lower-casing matches PostgreSQL's folding of unquoted names; "Demo13" gives database
            // zalsalix_demo13.
            string cid = customerId.ToLower();
            var p = new Parameters();
            p.parameter.Add(new Parameters.Parameter { parameterName = "db", parameterValue = "zalsalix_" + cid });
            // Other sessions on the database are ended first, because DROP DATABASE fails while
            // any connection to it is open.
            dml.NonQuery("SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = :db", p);
            dml.NonQuery("DROP DATABASE IF EXISTS zalsalix_" + cid, new Parameters());
            // IF EXISTS lets the first run, when none of the five roles exist yet, pass without
            // error.
            foreach (string role in new[] { "alrw_", "alro_", "alrwc_", "alcserw_", "alpsrwc_" })
                dml.NonQuery("DROP ROLE IF EXISTS " + role + cid, new Parameters());
        }

        private static void Report(SettingsMigration settings)
        {
            var dml = new PostgresDML(settings.PGConnectionInfo);
            var p = new Parameters();
            p.parameter.Add(new Parameters.Parameter { parameterName = "s", parameterValue = settings.ALSchemaName });
            Console.WriteLine("Tables in " + settings.DestinationDBName + "." + settings.ALSchemaName + ":");
            // Lists the base tables of the schema in name order and runs one count(*) query per
            // table.
            foreach (var row in dml.Query("SELECT table_name FROM information_schema.tables WHERE table_schema = :s AND table_type = 'BASE TABLE' ORDER BY table_name", p))
                Console.WriteLine("  " + row["table_name"] + ": " + dml.Query("SELECT count(*) AS n FROM " + settings.ALSchemaName + "." + row["table_name"], new Parameters())[0]["n"] + " rows");
            var r = new Parameters();
            // The pattern "%_demo13" matches role names ending in "_demo13". In LIKE, the
            // underscore also matches any single character.
            r.parameter.Add(new Parameters.Parameter { parameterName = "r", parameterValue = "%_" + settings.CustomerId.ToLower() });
            Console.WriteLine("Roles: " + string.Join(", ", dml.Query("SELECT rolname FROM pg_roles WHERE rolname LIKE :r ORDER BY rolname", r).Select(x => x["rolname"])));
        }
    }
}
