/*
 * Creates the configuration structures in the destination Postgres database, then copies the
 * lawsysini free-file rows from the source. Each script from Map.GetConfigStructures_PG is run
 * through DestinationDB.WriteFunctions with a progress and a log message; a failed script is
 * reported and the loop moves on to the next one. The lawsysini step repoints the shared
 * SettingsMigration free-file connection before reading. Any exception in that step is reported
 * and logged but not rethrown, so the method always ends with its completion message.
 */
using System;
using System.Collections.Generic;
using LorraTia.AdvantageProvider;
using LorraTia.PostgresProvider;

namespace LorraTia.DBMigration.BL
{
    public class MigrationOfConfigsService
    {
        private SettingsMigration settingsMigration { get; set; }
        private IProgressEventSubscribe progressEventSubscribe { get; set; }
        private ILog log { get; set; }
        public MigrationOfConfigsService(SettingsMigration _settingsMigration, IProgressEventSubscribe _progressEventSubscribe, ILog _log)
        {
            settingsMigration = _settingsMigration;
            progressEventSubscribe = _progressEventSubscribe;
            log = _log;
        }

        public void MigrateConfigs()
        {
            progressEventSubscribe.SendUpdateMessage("Start Migration of Configs.");
            log.Write("Start MigrationOfConfigs Service.");
            var sourceDB = new SourceDB(settingsMigration);
            var destinationDB = new DestinationDB(settingsMigration);


            progressEventSubscribe.SendUpdateMessage("Getting List of INIs, ADTs, Configs, etc.");
            log.Write("Getting List of INIs, ADTs, Configs, etc.");
            var dict = Map.GetConfigStructures_PG();
            foreach (var item in dict)
            {
                progressEventSubscribe.SendUpdateMessage("Creating " + item.Key);
                log.Write("Creating " + item.Key);
                // A false result is reported on the progress channel only, and the loop continues
                // with the next entry.
                var success = destinationDB.WriteFunctions(item.Value, log);
                if (!success)
                {
                    progressEventSubscribe.SendUpdateMessage("Error Creating Config Sturcture. " + item.Key + " was not created.  ");
                }
            }

            //lawsys ini has a custom connx string           
            try
            {
                // Must run before GetFreeFileData, which builds its query from
                // ADSConnectionInfo_FreeFile; this points that connection at the folder in
                // SourceDBFilePath.
                settingsMigration.AddSettingConnxString_FreeFile(settingsMigration.SourceDBFilePath);
                var lawSysIniRows = sourceDB.GetFreeFileData<PostgresProvider.LawSysIni>("lawsysini");
                destinationDB.InsertFreeFile("lawsysini", null, lawSysIniRows, log);
            }
            catch(Exception ex)
            {
                // The inner message is appended directly after the outer one, with no separator
                // between the two texts.
                string msg2 = "Creating LawsysINI Error. " + ex.Message + (ex.InnerException==null?"":ex.InnerException.Message);
                progressEventSubscribe.SendUpdateMessage(msg2);
                log.Write(msg2);
            }
           

            progressEventSubscribe.SendUpdateMessage("Migration Of INIs, ADTs, Configs, etc. Completed.");
            log.Write("Migration Of INIs, ADTs, Configs, etc. Completed.");
        }
    }
}
