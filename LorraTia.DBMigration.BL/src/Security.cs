/*
 * Static helpers that run Postgres role, privilege and ownership statements for the migration
 * through PostgresDML. Each method logs a failure with the exception and inner-exception text,
 * then rethrows, so the caller still receives the original exception.
 */
using LorraTia.PostgresProvider;
using System;

namespace LorraTia.DBMigration.BL
{
    internal static class Security
    {
        internal static void CreateRole(PostgresDML postgresDML, ILog log, string username, string your_password)
        {
            // An empty parameter set is passed because the statement is built as text with no
            // placeholders.
            Parameters parameters = new Parameters();
            string sql = "";
            try
            {
                // Null becomes an empty password, and each single quote is doubled so the value
                // stays one SQL string literal: a'b is sent as 'a''b'.
                string escapedPassword = (your_password ?? "").Replace("'", "''");
                // The username goes in unquoted, so Postgres reads it as an identifier and folds
                // it to lower case.
                sql = "CREATE ROLE " + username + " WITH LOGIN PASSWORD '" + escapedPassword + "'; ";
                postgresDML.NonQuery(sql, parameters);
            }
            catch (Exception ex)
            {
                string msg = ex.Message + (ex.InnerException == null ? "" : ex.InnerException.Message);
                log.Write("Error Creating Role " + username + ".  " + msg);
                throw;
            }
        }

        /// <summary>
        /// Grants run in order: connect, schema usage, read on tables and sequences, then the
        /// optional write/temp and create rights, and finally all rights on functions. GRANT ... ON
        /// ALL TABLES covers only objects that exist at that moment, so tables created afterwards
        /// need grants of their own.
        /// </summary>
        internal static void CreatePermissions(SettingsMigration settingsMigration, PostgresDML postgresDML, ILog log, string username, string database_name, string schema_name, bool CanWriteToTables = false, bool CanCreateTables = false)
        {
            Parameters parameters = new Parameters();
            string sql = "";
            try
            {
                sql = "GRANT CONNECT ON DATABASE " + database_name + " TO " + username + "; ";
                postgresDML.NonQuery(sql, parameters);

                sql = "GRANT USAGE ON SCHEMA " + schema_name + " TO " + username + "; ";
                postgresDML.NonQuery(sql, parameters);

                sql = "GRANT SELECT ON ALL TABLES IN SCHEMA " + schema_name + " TO " + username + "; ";
                postgresDML.NonQuery(sql, parameters);

                sql = "GRANT USAGE, SELECT ON ALL SEQUENCES IN SCHEMA " + schema_name + " TO " + username + "; ";
                postgresDML.NonQuery(sql, parameters);

                if (CanWriteToTables)
                {
                    sql = "GRANT ALL ON ALL TABLES IN SCHEMA " + schema_name + " TO " + username + "; ";
                    postgresDML.NonQuery(sql, parameters);

                    sql = "GRANT TEMP ON DATABASE " + database_name + " TO " + username + "; ";   //this is so temp tables can be created in pg
                    postgresDML.NonQuery(sql, parameters);
                }

                if (CanCreateTables)
                {
                    sql = "GRANT CREATE ON SCHEMA " + schema_name + " TO " + username + "; ";
                    postgresDML.NonQuery(sql, parameters);
                }

                sql = "GRANT ALL ON ALL FUNCTIONS IN SCHEMA " + schema_name + " TO " + username + "; ";
                postgresDML.NonQuery(sql, parameters);
            }
            catch (Exception ex)
            {
                string msg = ex.Message + (ex.InnerException == null ? "" : ex.InnerException.Message);
                log.Write("Error Creating Postgres Permissions.  " + msg);
                throw;
            }
        }

        internal static void ChangeOwnerOfAllObjects(string schema_name, string username, PostgresDML postgresDML, ILog log)
        {
            Parameters parameters = new Parameters();
            // Schema and username are bound as named parameters here, unlike the concatenated
            // statements above.
            parameters.parameter.Add(new Parameters.Parameter() { parameterName = "username", parameterValue = username });
            parameters.parameter.Add(new Parameters.Parameter() { parameterName = "schema", parameterValue = schema_name });
            string sql = "select fn_changeowner(:schema,:username); ";
            try
            {
                // The function is called through a SELECT, so Query is used rather than NonQuery.
                postgresDML.Query(sql, parameters);
            }
            catch (Exception ex)
            {
                string msg = ex.Message + (ex.InnerException == null ? "" : ex.InnerException.Message);
                log.Write("Error setting Postgres owner permissions (all objects).  " + msg);
                throw;
            }
        }

    }
}
