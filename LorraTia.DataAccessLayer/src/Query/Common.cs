/*
 * Runs SQL for one ConnectionInfo and returns rows as lists of column-name-to-string dictionaries,
 * a single value converted to T, or a set of row lists for a batch. QueryAbacusDB,
 * ScalarQueryAbacusDB and QueryAbacusDB_Batch first inspect the connection. If the connection
 * string contains "DDPassword" and the type is not Advantage_DataDictionary_Enc, the request is
 * posted through ExternalDALService and the JSON reply's model is returned. Otherwise a fresh
 * Npgsql connection is opened for the call, parameters are bound by Commands.Common.ProcessParams,
 * and the connection is closed in finally. Direct-path failures are logged at ERROR and rethrown.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace LorraTia.DataAccessLayer.Query
{

    public class Common
    {

        /// <summary>
        /// Supplies the connection string, connection type, timeout and the user id written to each
        /// log entry.
        /// </summary>
        private ConnectionInfo connInfo;
        private Logger log = Logger.Instance;
        private ExternalDALService externalDALService = new ExternalDALService();

        public Common(ConnectionInfo connectionInfo)
        {

            connInfo = connectionInfo;
        }

        //Returns a list of rows
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions, System.Security.SecurityCritical]
        public List<Dictionary<string, string>> QueryAbacusDB(string sql, ICollection<SqlParams> sqlParams = null)
        {

            // Routing rule: a connection string containing "DDPassword" goes to the API unless the
            // type is Advantage_DataDictionary_Enc, in which case the query runs directly.
            if (connInfo.connectionString.Contains("DDPassword") && (connInfo.connectionType != ConnxType.Advantage_DataDictionary_Enc))
            {
                //Run it on API
                Task<string> sqlTask = Task.Run(() => externalDALService.Post2API("QueryAbacusDB", connInfo, sql, sqlParams));
                // Result blocks the calling thread until the post finishes. A fault in the task
                // surfaces here as an AggregateException.
                string apiResp = sqlTask.Result;
                // Either marker makes errorParser throw, so only replies without these markers are
                // deserialized below.
                if (apiResp.Contains("\"success\":false"))
                {
                    errorParser(apiResp);
                }
                if (apiResp.Contains("Relay Error"))
                {
                    errorParser(apiResp);
                }
                var responseJSON = JsonConvert.DeserializeObject<JSResponse<List<Dictionary<string, string>>>>(apiResp);
                return responseJSON.model;
            }
            else
            {
                var conn = new NpgsqlConnection(connInfo.connectionString);
                var cmd = new NpgsqlCommand(sql, conn);
                var returnList = new List<Dictionary<string, string>>();
                try
                {
                    cmd.CommandTimeout = connInfo.connectionTimeOut;
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "QueryAbacusDB Start", username = connInfo.webUserId });

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "SQL: " + sql, username = connInfo.webUserId });

                    var _common = new LorraTia.DataAccessLayer.Commands.Common(connInfo);
                    // Parameters are bound to the command before the connection is opened.
                    _common.ProcessParams(sqlParams, cmd);
                    conn.Open();
                    cmd.CommandText = sql;
                    NpgsqlDataReader rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        var ddict = new Dictionary<string, string>();
                        for (int i = 0; i < rd.FieldCount; i++)
                        {
                            // Every value becomes a trimmed string. For columns id=5, name='Ann  '
                            // and a NULL note, the row becomes {"id":"5","name":"Ann","note":""},
                            // because DBNull's ToString is empty. NULL and empty text therefore
                            // look the same, and a repeated column name keeps the last value.
                            ddict[rd.GetName(i)] = rd.GetValue(i).ToString().Trim();
                        }
                        returnList.Add(ddict);
                    }
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "QueryAbacusDB query completed", username = connInfo.webUserId });
                    rd.Close();
                }
                catch (Exception err)
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, message = "Error: QueryAbacusDB could not get data. " + err.Message, username = connInfo.webUserId });
                    // A bare throw keeps the original exception and stack trace for the caller.
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so the connection is released either way.
                    // The "data returned" entry is also logged after an error.
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "QueryAbacusDB data returned", username = connInfo.webUserId });
                }
                return returnList;
            }
        }

        /// <summary>
        /// Always throws. The exception raised inside the try is caught by the bare catch, so the
        /// exception leaving this method carries the raw response text as its message.
        /// </summary>
        public static void errorParser(string err)
        {
            try
            {
                JSResponse<string> response = JsonConvert.DeserializeObject<JSResponse<string>>(err);
                string error = JsonConvert.SerializeObject(response.error);
                throw new System.Exception(error);
            }
            catch
            {
                throw new System.Exception(err);
            }

        }

        /// <summary>
        /// Reads every row of the table named by tablename. CommandType.TableDirect makes
        /// CommandText a table name, not SQL. There is no API routing here, and rows have the same
        /// string shape as in QueryAbacusDB.
        /// </summary>
        public List<Dictionary<string, string>> QueryAbacusFreeFile(string tablename)
        {
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "QueryAbacusFreeFile Start", username = connInfo.webUserId });

            var conn = new NpgsqlConnection(connInfo.connectionString);
            NpgsqlCommand cmd = conn.CreateCommand();
            cmd.CommandType = CommandType.TableDirect;
            cmd.CommandText = tablename;
            cmd.CommandTimeout = connInfo.connectionTimeOut;

            try
            {
                conn.Open();

                var returnList = new List<Dictionary<string, string>>();
                NpgsqlDataReader rd = cmd.ExecuteReader();
                while (rd.Read())
                {
                    var ddict = new Dictionary<string, string>();
                    for (int i = 0; i < rd.FieldCount; i++)
                    {
                        ddict[rd.GetName(i)] = rd.GetValue(i).ToString().Trim();
                    }
                    returnList.Add(ddict);
                }
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "QueryAbacusFreeFile query completed", username = connInfo.webUserId });
                rd.Close();
                return returnList;
            }
            catch (Exception err)
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, message = "Error: QueryAbacusFreeFile could not get data. " + err.Message, username = connInfo.webUserId });
                throw;
            }
            finally
            {
                cmd.Dispose();
                conn.Close();
                conn.Dispose();

            }

        }


        //Returns a single scalar of type T
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions, System.Security.SecurityCritical]
        public T ScalarQueryAbacusDB<T>(string sql, ICollection<SqlParams> sqlParams = null)
        {
            var conn = new NpgsqlConnection(connInfo.connectionString);
            var cmd = new NpgsqlCommand(sql, conn);

            // Same routing rule as QueryAbacusDB. The reply's model is deserialized directly as T.
            if (connInfo.connectionString.Contains("DDPassword") && (connInfo.connectionType != ConnxType.Advantage_DataDictionary_Enc))
            {
                //Run it on API
                 Task<string> sqlTask = Task.Run(() => externalDALService.Post2API("ScalarQueryAbacusDB", connInfo, sql, sqlParams));
                string apiResp = sqlTask.Result;
                if (apiResp.Contains("\"success\":false"))
                {
                    errorParser(apiResp);
                }
                if (apiResp.Contains("Relay Error"))
                {
                    errorParser(apiResp);
                }

                var responseJSON = JsonConvert.DeserializeObject<JSResponse<T>>(apiResp);
                return responseJSON.model;
            }
            else
            {
                try
                {
                    cmd.CommandTimeout = connInfo.connectionTimeOut;
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "ScalarQueryAbacusDB query started", username = connInfo.webUserId });

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "SQL: " + sql, username = connInfo.webUserId });

                    var _common = new LorraTia.DataAccessLayer.Commands.Common(connInfo);
                    _common.ProcessParams(sqlParams, cmd);
                    conn.Open();
            cmd.CommandText = sql;
                    // ExecuteScalar gives the first column of the first row, or null when there
                    // are no rows.
                    object result = cmd.ExecuteScalar();
                    if (result != null)
                    {
                        var val = result.ToString();
                        if (!string.IsNullOrWhiteSpace(val))
                        {
                            // The value is converted from its string form. With T=int, "42"
                            // becomes 42; with T=string, the text is returned as is. Text the
                            // converter cannot parse throws, and the catch below logs and rethrows
                            // that exception.
                            var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));

                            if (converter != null)
                            {
                                log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "ScalarQueryAbacusDB conversion", username = connInfo.webUserId });
                                log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "ScalarQueryAbacusDB data returned", username = connInfo.webUserId });

                                return (T)converter.ConvertFromString(val);
                            }
                        }

                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "ScalarQueryAbacusDB data returned (2)", username = connInfo.webUserId });
                    }

                    // Reached for null, empty or whitespace results, so T=int yields 0 and
                    // T=string yields null.
                    return default(T);

                }
                catch (Exception e)
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, message = "Error: ScalarQueryAbacusDB could not get data. " + e.Message, username = connInfo.webUserId });
                    throw;
                }
                finally
                {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                }

            }
        }

        /// <summary>
        /// Runs every statement on one open connection inside one transaction. It commits only
        /// after all statements succeed, and any exception rolls the transaction back and is
        /// rethrown. On the API path, the whole batch is posted in one request.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions, System.Security.SecurityCritical]
        public Dictionary<string, List<Dictionary<string, string>>> QueryAbacusDB_Batch( BatchSqlStatements batchSQLStatements)
        {
            var returnList = new Dictionary<string, List<Dictionary<string, string>>>();
            var conn = new NpgsqlConnection(connInfo.connectionString);

            if (connInfo.connectionString.Contains("DDPassword") && (connInfo.connectionType != ConnxType.Advantage_DataDictionary_Enc))
            {
                //Run it on API
                Task<string> sqlTask = Task.Run(() => externalDALService.Post2API("QueryAbacusDB_Batch", connInfo, batchSQLStatements));
                string apiResp = sqlTask.Result;
                if (apiResp.Contains("\"success\":false"))
                {
                    errorParser(apiResp);
                }
                if (apiResp.Contains("Relay Error"))
                {
                    errorParser(apiResp);
                }
                var responseJSON = JsonConvert.DeserializeObject<JSResponse<Dictionary<string, List<Dictionary<string, string>>>>>(apiResp);
                return responseJSON.model;
            }
            else
            {
                conn.Open();
                var transaction = conn.BeginTransaction();

                try
                {
                    foreach (var sql in batchSQLStatements)
                    {
                        var returnListForIndex = new List<Dictionary<string, string>>();
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "QueryAbacusDB Start", username = connInfo.webUserId });

                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "SQL: " + sql.sql, username = connInfo.webUserId });

                        // Each statement gets its own command, which is disposed after its reader
                        // closes. Npgsql allows only one open reader per connection, so each
                        // reader must close before the next statement starts.
                        var cmd = new NpgsqlCommand(sql.sql, conn);
                        cmd.CommandTimeout = connInfo.connectionTimeOut;

                        var _common = new LorraTia.DataAccessLayer.Commands.Common(connInfo);
                        _common.ProcessParams(sql.sqlParams, cmd);

                        cmd.CommandText = sql.sql;
                        NpgsqlDataReader rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            var ddict = new Dictionary<string, string>();
                            for (int i = 0; i < rd.FieldCount; i++)
                            {
                                ddict[rd.GetName(i)] = rd.GetValue(i).ToString().Trim();
                            }
                            returnListForIndex.Add(ddict);
                        }
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "QueryAbacusDB query completed", username = connInfo.webUserId });
                        rd.Close();
                        cmd.Dispose();

                        // Results are keyed by queryIdentifier, so a repeated identifier
                        // overwrites the earlier list.
                        returnList[sql.queryIdentifier] = returnListForIndex;

                    }
                    transaction.Commit();
                }
                catch (Exception err)
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, message = "Error: QueryAbacusDB could not get data. " + err.Message, username = connInfo.webUserId });
                    // Rollback undoes every statement already run in this batch before the
                    // exception propagates.
                    transaction.Rollback();
                    throw;
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "QueryAbacusDB data returned", username = connInfo.webUserId });
                }

                return returnList;
            }
        }

    }

}
