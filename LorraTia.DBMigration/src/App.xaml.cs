/*
 * Chooses between the interactive wizard and an unattended run by the number of startup arguments.
 * With two or more, the first is a data directory and the second the installer's process name.
 * Each directory that DatabaseSelect returns is migrated in turn, with its own log and settings,
 * and its outcome is recorded. All outcomes are then shown in one dialog before the application
 * shuts itself down.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using LorraTia.DBMigration.BL;
using LorraTia.DBMigration.UI;
using LorraTia.DBMigration.UI.Util;

namespace LorraTia.DBMigration
{
    /// <summary>
    /// Without arguments the wizard opens (StartupUri). With a data directory and the installer's
    /// name (the installer's silent start), every database the user picks in DatabaseSelect is
    /// migrated by SilentMigrationService and the results are shown in ResultsWindow.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // With fewer than two arguments, StartupUri is kept, so the normal wizard window
            // opens.
            if (e.Args.Length < 2)
            {
                base.OnStartup(e);
                return;
            }

            // Clearing StartupUri keeps the wizard window from opening. OnExplicitShutdown keeps
            // the application running while the dialogs open and close, until Shutdown is called.
            StartupUri = null;
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            string dataDir = e.Args[0];
            string installerName = e.Args[1];

            List<string> dataDirs = new DatabaseSelect(dataDir, installerName).GetAllDataDirs();
            var migrations = new List<Migration>();
            foreach (string dir in dataDirs)
            {
                var log = new Log();
                var settings = new SettingsMigration { IsSilentInstallation = true, SourceDBFilePath = dir };
                settings.UpdateADSConnectionInfo_DatabasePath(Path.Combine(dir, "abacus.add"));
                string logPath = settings.UpdateLogPathLocation(dir);
                log.ConfigureLogPaths(logPath, "Silent");
                var migration = new Migration { DatabasePath = dir, LogPath = log.LogFile };
                // A failure in one directory is logged and marked Failed, and the loop goes on
                // with the next directory.
                try
                {
                    var (dbName, alSchemaName, auditSchemaName) = settings.GetDBNameAndSchema();
                    settings.DestinationDBName = dbName;
                    settings.ALSchemaName = alSchemaName;
                    settings.AuditSchemaName = auditSchemaName;
                    migration.DatabaseName = dbName;
                    var service = new SilentMigrationService(settings, new ProgressEventSubscribe(log.Write), log);
                    // A false result from MigrateDB also counts as Failed. Result.Cancelled is
                    // never set on this path.
                    migration.Result = service.MigrateDB() ? Result.Success : Result.Failed;
                }
                catch (System.Exception ex)
                {
                    log.Write("Silent migration of " + dir + " failed. " + ex.Message);
                    migration.Result = Result.Failed;
                }
                migrations.Add(migration);
            }

            new ResultsWindow(migrations, installerName).ShowDialog();
            Shutdown();
        }
    }
}
