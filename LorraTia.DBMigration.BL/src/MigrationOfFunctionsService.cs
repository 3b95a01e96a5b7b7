/*
 * Creates functions, views and stored procedures in the destination Postgres database, then builds
 * the audit trail there. MigrateFunctions runs each script from Map.GetFunctionsViewsAndSPs_PG
 * through DestinationDB.WriteFunctions, reporting a failed script without stopping, and finishes
 * by calling CreateAuditTrail. CreateAuditTrail drops the configured audit schema, runs the audit
 * scripts after renaming their fixed audit schema to SettingsMigration.AuditSchemaName, and then
 * adds each table that GetTables returns to the trail. AuditSchemaName and ALSchemaName must be
 * set on the settings before these calls, since both are written into the scripts.
 */
using LorraTia.PostgresProvider;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.DBMigration.BL
{
    public class MigrationOfFunctionsService
    {
        private SettingsMigration settingsMigration { get; set; }
        private IProgressEventSubscribe progressEventSubscribe { get; set; }

        private ILog log { get; set; }
        public MigrationOfFunctionsService(SettingsMigration _settingsMigration, IProgressEventSubscribe _progressEventSubscribe, ILog _log)
        {
            settingsMigration = _settingsMigration;
            progressEventSubscribe = _progressEventSubscribe;
            log = _log;
        }
        public void MigrateFunctions()
        {
            progressEventSubscribe.SendUpdateMessage("Start Migration of Functions.");
            log.Write("Start MigrationOfFunctions Service.");
            var sourceDB = new SourceDB(settingsMigration);
            var destinationDB = new DestinationDB(settingsMigration);

            progressEventSubscribe.SendUpdateMessage("Getting List of Functions, Views and SPs.");
            log.Write("Get Function List.");
            var dict = Map.GetFunctionsViewsAndSPs_PG();
            foreach (var item in dict)
            {
                progressEventSubscribe.SendUpdateMessage("Creating " + item.Key);
                log.Write("Creating " + item.Key);
                var success = destinationDB.WriteFunctions(item.Value, log);
                if (!success)
                {
                    progressEventSubscribe.SendUpdateMessage("Error Creating Function. Function " + item.Key+ " was not created.  ");
                }
            }
            // Runs after the loop, so the audit trail is built only once the other functions are
            // in place.
            CreateAuditTrail();

            progressEventSubscribe.SendUpdateMessage("Migration Of Functions, Views and Stored Procedures Completed.");
            log.Write("Migration Of Functions, Views and Stored Procedures Completed.");
        }
        public void CreateAuditTrail()
        {           
            var destinationDB = new DestinationDB(settingsMigration);
            // Dropping first lets the audit script's CREATE SCHEMA succeed on a rerun, where the
            // schema would otherwise already exist.
            destinationDB.DropSchemaIfExists(settingsMigration.AuditSchemaName);

            progressEventSubscribe.SendUpdateMessage("Implementing the Audit Trail.");
            log.Write("Implementing the Audit Trail.");
            var dict = Map.GetFunctionsForAuditTrail_PG();
            foreach (var item in dict)
            {
                progressEventSubscribe.SendUpdateMessage("Creating " + item.Key);
                log.Write("Creating " + item.Key);

                var audit_sch = settingsMigration.AuditSchemaName;
                var alSchema= settingsMigration.ALSchemaName;
                // The scripts name their schema audit, and these replacements retarget it; with
                // AuditSchemaName firm01_audit, CREATE SCHEMA audit; becomes CREATE SCHEMA
                // firm01_audit; and audit.tbl becomes firm01_audit.tbl.
                var auditScript = item.Value.Replace("CREATE SCHEMA audit;", $"CREATE SCHEMA {audit_sch};");
                auditScript = auditScript.Replace("REVOKE ALL ON SCHEMA audit FROM public;", $"REVOKE ALL ON SCHEMA {audit_sch} FROM public;");
                auditScript = auditScript.Replace("COMMENT ON SCHEMA audit", $"COMMENT ON SCHEMA {audit_sch}");
                auditScript = auditScript.Replace("audit.", $"{audit_sch}.");
                // The search path set in the scripts gains the audit and AL schemas, so
                // unqualified names in them resolve there as well.
                auditScript = auditScript.Replace("SET search_path = pg_catalog, public", $"SET search_path = pg_catalog, public, {audit_sch}, {alSchema}");
               
                var success = destinationDB.WriteFunctions(auditScript, log);
                if (!success)
                {
                    progressEventSubscribe.SendUpdateMessage("Error Creating Function. Audit Trail Function " + item.Key + " was not created.  ");
                }
            }

            progressEventSubscribe.SendUpdateMessage("Adding tables to the new Audit Trail.");
            log.Write("Adding tables to the new Audit Trail.");
            // The table list is read once, after the audit functions exist, and each table is then
            // added in turn.
            var tables = destinationDB.GetTables().ToList();
            foreach (var item in tables)
            {
                progressEventSubscribe.SendUpdateMessage("Adding Audit Trail for " + item + ".");
                log.Write("Adding Audit Trail for " + item + ".");

                destinationDB.AddTablesToAuditTrail(item);

            }
        }
    }
}
