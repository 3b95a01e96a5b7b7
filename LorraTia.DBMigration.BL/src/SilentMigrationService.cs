/*
 * Runs the whole migration without prompts through a MigrationService built from the given
 * settings, progress subscriber and log, and reports the outcome as one bool.
 */
using System;

namespace LorraTia.DBMigration.BL
{
    public class SilentMigrationService
    {
        private readonly MigrationService _migrationService;

        public SilentMigrationService(SettingsMigration settingsMigration, IProgressEventSubscribe progressEventSubscribe, ILog log)
        {
            _migrationService = new MigrationService(settingsMigration, progressEventSubscribe, log);
        }


        public bool MigrateDB()
        {
            // A failed connection test returns false before the workflow starts. An exception from
            // the workflow is caught and also reported only as false.
            if (!_migrationService.MigrateDB_TestConnx().success)
            {
                return false;
            }

            try
            {
                _migrationService.MigrationWorkflow();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
