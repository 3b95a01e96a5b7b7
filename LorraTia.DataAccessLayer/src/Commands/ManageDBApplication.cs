/*
 * Runs SQL on a PostgreSQL connection that the caller already owns and has opened; none of these
 * methods opens or closes the connection, they only dispose the command they create.
 * SetApplicationIdInDB tags the current transaction with the web user for auditing by sending
 * set_config calls through the plain-text runner. The other two runners call a database procedure
 * by name, one returning the affected-row count and one returning rows as string dictionaries.
 * Every method logs its start and any failure under the web user and rethrows the original
 * exception after logging.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.ExceptionServices;
using System.Security;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Models;
using Npgsql;
namespace LorraTia.DataAccessLayer.Commands
{

public class ManageDBApplication
{
    /// <summary>
    /// Shared singleton logger; each entry carries the web user ID passed in.
    /// </summary>
    private Logger log = Logger.Instance;

    /// <summary>
    /// Stores the caller's identity in PostgreSQL settings with is_local true, so the values last
    /// only until the current transaction ends; call it on the same connection and inside the
    /// transaction whose changes should be audited. Returns 0 on success and throws on any failure.
    /// </summary>
    [HandleProcessCorruptedStateExceptions, SecurityCritical]
    public int SetApplicationIdInDB(ConnectionInfo connectionInfo, NpgsqlConnection conn)
    {
        log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, message = "SetApplicationIdInDB for Auditing started", username = connectionInfo.webUserId });

        try
        {
            // A webUserId of " user1 " gives the ID "abacus:cp:user1".
            string ApplicationID = "abacus:cp:" + connectionInfo.webUserId.Trim();

            List<SqlParams> Plist = new List<SqlParams>();
            Plist.Add(new SqlParams() { paramName = "ApplicationID", paramValue = ApplicationID });
            Plist.Add(new SqlParams() { paramName = "WebUserID", paramValue = connectionInfo.webUserId.Trim() });
            // Setting keys are built from the schema, so schema "sales" gives
            // "sales_audit.application_name" and "sales_audit.application_user_name"; the same
            // values also go under the fixed abacus.app_name and abacus.app_user keys.
            Plist.Add(new SqlParams() { paramName = "AuditAppNameKey", paramValue = connectionInfo.connectionSchema.Trim() + "_audit.application_name" });
            Plist.Add(new SqlParams() { paramName = "AuditAppUserKey", paramValue = connectionInfo.connectionSchema.Trim() + "_audit.application_user_name" });

            // Npgsql binds the @-prefixed placeholders to the parameter names listed above.
            string storedProc = "SELECT set_config(@AuditAppNameKey, @ApplicationID, true), " +
                "set_config(@AuditAppUserKey, @WebUserID, true), " +
                "set_config('abacus.app_name', @ApplicationID, true), set_config('abacus.app_user', @WebUserID, true);";


            // This is plain SQL text rather than a procedure name, so it goes through the text
            // runner; its count is not passed on and 0 is returned instead.
            var result = QueryAbacusSP_NonQuery_NeedsConnection(storedProc, Plist, conn, connectionInfo.webUserId);
            return 0;
        }
        catch (Exception ex)
        {
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.EXCEPTION, message = "Error: SetApplicationIdInDB. " + ex.Message, username = connectionInfo.webUserId });
            throw;
        }
    }

    /// <summary>
    /// Executes sql as command text on conn with a 60-second timeout and returns what
    /// ExecuteNonQuery reports; each SqlParams becomes one NpgsqlParameter from its name and value,
    /// and its other fields are not read.
    /// </summary>
    [HandleProcessCorruptedStateExceptions, SecurityCritical]
    public int QueryAbacusSP_NonQuery_NeedsConnection(String sql, ICollection<SqlParams> sqlParams, NpgsqlConnection conn, string webUserID)
    {
        log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, message = "QueryAbacusSP_NonQuery_NeedsConnection started", username = webUserID });

        NpgsqlCommand insertNpgsqlCommand = new NpgsqlCommand(sql, conn);

        try
        {
            insertNpgsqlCommand.CommandTimeout = 60;

            foreach (SqlParams sqlParam in sqlParams)
            {
                insertNpgsqlCommand.Parameters.Add(new NpgsqlParameter(sqlParam.paramName, sqlParam.paramValue));
            }

            return insertNpgsqlCommand.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.EXCEPTION, message = "Error: QueryAbacusSP_NonQuery_NeedsConnection. " + ex.Message, username = webUserID });
            throw;
        }
        finally
        {
            // The command is disposed whether execution succeeds or throws; conn stays open for
            // the caller.
            insertNpgsqlCommand.Dispose();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, message = "QueryAbacusSP_NonQuery_NeedsConnection data updated", username = webUserID });
        }
    }

    
    /// <summary>
    /// Same flow as the text runner, but storedProc is a procedure name run with
    /// CommandType.StoredProcedure, so the parameters are passed to that procedure.
    /// </summary>
    [HandleProcessCorruptedStateExceptions, SecurityCritical]
    public int QueryAbacusSP_NonQuery_NeedsConnection_AdvantageDB(String storedProc, ICollection<SqlParams> sqlParams, NpgsqlConnection conn, string webUserID)
    {
        log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, message = "QueryAbacusSP_NonQuery_NeedsConnection started", username = webUserID });

        NpgsqlCommand insertNpgsqlCommand = conn.CreateCommand();
        try
        {
            insertNpgsqlCommand.CommandType = CommandType.StoredProcedure;
            insertNpgsqlCommand.CommandText = storedProc;
            insertNpgsqlCommand.CommandTimeout = 60;

            foreach (SqlParams sqlParam in sqlParams)
            {
                insertNpgsqlCommand.Parameters.Add(new NpgsqlParameter(sqlParam.paramName, sqlParam.paramValue));
            }

            int result = insertNpgsqlCommand.ExecuteNonQuery();

            insertNpgsqlCommand.CommandTimeout = 30;
            return result;
        }
        catch (Exception ex)
        {
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.EXCEPTION, message = "Error: QueryAbacusSP_NonQuery_NeedsConnection. " + ex.Message, username = webUserID });
            throw;
        }
        finally
        {
            insertNpgsqlCommand.Dispose();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, message = "QueryAbacusSP_NonQuery_NeedsConnection data updated", username = webUserID });
        }
    }

    /// <summary>
    /// Calls storedProc as a procedure and returns its first result set as a list of rows, each a
    /// dictionary from column name to the value's string form. An empty result set gives an empty
    /// list; if no result set comes back at all, Tables[0] throws and the error is logged and
    /// rethrown.
    /// </summary>
    [HandleProcessCorruptedStateExceptions, SecurityCritical]
    public List<Dictionary<string, string>> QueryAbacusSP_NeedsConnection(
        String storedProc, ICollection<SqlParams> sqlParams, NpgsqlConnection conn, string webUserID)
    {
        log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, message = "QueryAbacusSP_NeedsConnection started", username = webUserID });

        NpgsqlCommand insertNpgsqlCommand = conn.CreateCommand();

        try
        {
            List<Dictionary<string, string>> ret = new List<Dictionary<string, string>>();

            insertNpgsqlCommand.CommandType = CommandType.StoredProcedure;
            insertNpgsqlCommand.CommandText = storedProc;

            insertNpgsqlCommand.CommandTimeout = 60;

            foreach (SqlParams sqlParam in sqlParams)
            {
                insertNpgsqlCommand.Parameters.Add(new NpgsqlParameter(sqlParam.paramName, sqlParam.paramValue));
            }

            using (NpgsqlDataAdapter dataAdapter = new NpgsqlDataAdapter(insertNpgsqlCommand))
            {
                DataSet ds = new DataSet();
                dataAdapter.Fill(ds);

                // Only the first table is read; any later result sets are dropped.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    Dictionary<string, string> row1 = new Dictionary<string, string>();
                    foreach (DataColumn dc in ds.Tables[0].Columns)
                    {
                        // Values are stringified, so a database null becomes an empty string and
                        // numbers are formatted with the current culture.
                        row1.Add(dc.ColumnName, dr[dc.ColumnName].ToString());
                    }
                    ret.Add(row1);
                }
                ds.Dispose();
                dataAdapter.Dispose();
            }
            insertNpgsqlCommand.CommandTimeout = 30;

            return ret;
        }
        catch (Exception ex)
        {
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.EXCEPTION, message = "Error: QueryAbacusSP_NeedsConnection. " + ex.Message, username = webUserID });
            throw;
        }
        finally
        {
            insertNpgsqlCommand.Dispose();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, message = "QueryAbacusSP_NonQuery_NeedsConnection data updated", username = webUserID });
        }
    }
}
}
