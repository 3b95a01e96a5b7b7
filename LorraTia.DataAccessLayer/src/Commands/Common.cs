/*
 * Runs database commands for the rest of the data layer, either directly against PostgreSQL
 * through Npgsql or, when the connection string contains DDPassword and the connection type is not
 * Advantage_DataDictionary_Enc, by posting the same request to externalDALService and reading a
 * JSON reply. On the local side each call opens its own connection, calls SetApplicationIdInDB
 * before writes, binds parameters, executes, and closes and disposes the connection in finally.
 * Most statements bind their values through ProcessParams, which fills blanks, truncates and
 * re-encodes values against the table schema, and Typed decides whether a string value goes
 * untyped. The _Sis methods run a main statement and its sister-table statements in one
 * transaction, and the UID inserts take a counter from lawsys and turn it into a base-62 code with
 * CreateAbacusStyleUid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Common.Models;
using LorraTia.Common;
using System.Data.Common;
using System.Runtime.ExceptionServices;
using System.Security;
using Npgsql;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Http;
using System.Linq;

namespace LorraTia.DataAccessLayer.Commands
{
    /// <summary>
    /// Each instance is bound to one ConnectionInfo and creates a new NpgsqlConnection inside every
    /// call, so no connection or transaction outlives a single method call and instances hold no
    /// open database state between calls.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Supplies the connection string, the connection type tested by the relay switch, the
        /// command timeout given to every command, and the webUserId written into each log entry;
        /// it is read on every call and never changed after construction.
        /// </summary>
        LorraTia.DataAccessLayer.Models.ConnectionInfo connInfo { get; set; }

        /// <summary>
        /// Only stores the connection details; nothing is opened or checked here, so a bad
        /// connection string surfaces on the first method call.
        /// </summary>
        public Common(ConnectionInfo connectionInfo)
        {
            connInfo = connectionInfo;
        }


        /// <summary>
        /// Logger.Instance is a shared instance, so every Common object writes to the same log,
        /// tagging each entry with its own connInfo.webUserId.
        /// </summary>
        private Logger log = Logger.Instance;
        /// <summary>
        /// One relay client per Common instance, used by every relay branch; the methods only call
        /// Post2API on it and read the returned string.
        /// </summary>
        LorraTia.DataAccessLayer.Common.ExternalDALService externalDALService = new LorraTia.DataAccessLayer.Common.ExternalDALService();


        /// <summary>
        /// With HandleProcessCorruptedStateExceptions, on .NET Framework the catch (Exception)
        /// blocks in this method also receive corrupted-state exceptions such as access violations,
        /// so those too are logged before being rethrown.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public List<Dictionary<string, string>> QueryAbacusSP(string storedProc, ICollection<SqlParams> sqlParams)
        {
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "QueryAbacusSP query started", username = this.connInfo.webUserId });

            // The connection object is built before the branch; only the local branch opens it,
            // and that branch closes and disposes it in finally.
            NpgsqlConnection myConnection = new NpgsqlConnection(connInfo.connectionString);

            // Selects the relay path: with DDPassword in the connection string and any connection
            // type other than Advantage_DataDictionary_Enc, the procedure name and parameters go
            // to externalDALService and PostgreSQL is not contacted from here.
            if (connInfo.connectionString.Contains("DDPassword") && connInfo.connectionType != ConnxType.Advantage_DataDictionary_Enc)
            {
                // Post2API runs on a thread-pool thread and .Result blocks the caller until the
                // reply arrives; an exception thrown inside the task reaches the caller wrapped in
                // an AggregateException rather than as itself.
                Task<string> externalRequest = Task.Run(() => externalDALService.Post2API("QueryAbacusSP", connInfo, storedProc, sqlParams, null));

                string result = externalRequest.Result;

                // The reply is checked only by substring: a body containing "success":false, or
                // the text Relay Error, is handed to errorParser before any attempt to read the
                // model.
                if (result.Contains("\"success\":false"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                if (result.Contains("Relay Error"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                // The reply is expected as a JSResponse whose model is the same list of
                // column-name-to-string rows the local branch builds, so callers get one shape
                // whichever path ran.
                JSResponse<List<Dictionary<string, string>>> js_responseModel =
                JsonConvert.DeserializeObject<JSResponse<List<Dictionary<string, string>>>>(result);

                return js_responseModel.model;
            }
            else
            {
                // Declared outside the try so the value built inside it can be returned after
                // finally has closed the connection.
                List<Dictionary<string, string>> rows;
                try
                {
                    // Logs the procedure name only; the parameter values are logged one by one
                    // later by ProcessParams.
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL SP: " + storedProc, username = connInfo.webUserId });

                    List<Dictionary<string, string>> tableData = new List<Dictionary<string, string>>();

                    myConnection.Open();
                    var myCommand = myConnection.CreateCommand();

                    //following section to generate correct SQL based on parms
                    var args = GetArguments(sqlParams);

                    // With storedProc p and parameters a and b this becomes " CALL p(:a, :b,
                    // 'result'); fetch all in "result"; ": the literal 'result' passed as the last
                    // argument is the cursor name the FETCH then reads, so the procedure must open
                    // a cursor under that name.
                    myCommand.CommandText = " CALL " + storedProc + "(" + args + "); fetch all in \"result\";  ";

                    //stored procedure part
                    ProcessParams(sqlParams, myCommand, null);

                    // The timeout from connInfo covers the whole command text, the CALL and the
                    // FETCH together.
                    myCommand.CommandTimeout = connInfo.connectionTimeOut;

                    using (NpgsqlDataAdapter da = new NpgsqlDataAdapter(myCommand))
                    {
                        DataSet ds = new DataSet();
                        // Fill creates one DataTable per result set, in statement order: the
                        // CALL's own output first, then the rows fetched from the cursor.
                        da.Fill(ds);

                        // Tables[1] is the second result set, the rows from the FETCH; Tables[0]
                        // holds only what the CALL itself returns and is ignored.
                        foreach (DataRow row in ds.Tables[1].Rows)
                        {
                            Dictionary<string, string> rowData = new Dictionary<string, string>();
                            foreach (DataColumn column in ds.Tables[1].Columns)
                            {
                                // Every value becomes a string; a database NULL arrives as DBNull,
                                // whose ToString is the empty string, so NULL and an empty text
                                // column look the same to callers.
                                rowData.Add(column.ColumnName, row[column.ColumnName].ToString());
                            }
                            tableData.Add(rowData);
                        }
                    }

                    // The command is disposed here only on success; the connection itself is
                    // always closed in finally.
                    myCommand.Dispose();
                    rows = tableData;
                }
                catch (Exception ex)
                {
                    // Logs and then rethrows with throw; so the caller sees the original exception
                    // and stack trace, not a wrapped one.
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: QueryAbacusSP. " + ex.Message, username = connInfo.webUserId });
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so the pooled connection is released even
                    // when Fill throws.
                    myConnection.Close();
                    myConnection.Dispose();
                }

                return rows;
            }
        }

        //This method constructs the argument list for a stored procedure
        private string GetArguments(ICollection<SqlParams> sqlParams)
        {
            // Starts empty so a call with no parameters yields only the cursor argument.
            var args = "";
            // Count() is the LINQ extension, so a null collection throws ArgumentNullException
            // here, before ProcessParams could skip it.
            if(sqlParams.Count() > 0)
            {
                foreach (SqlParams par in sqlParams)
                {
                    // Each name gets a leading colon and a trailing comma in collection order,
                    // which must match the procedure's parameter order; names "id" and "code" give
                    // ":id, :code, ".
                    args += ":" + par.paramName + ", ";
                }
            }
            // Always appended last, even with no parameters, so the procedure's final argument is
            // the cursor name that the FETCH in QueryAbacusSP reads; the example above ends as
            // ":id, :code, 'result'".
            args += "'result'";
            return args;
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public List<Dictionary<string, string>> QueryAbacusFunc(string func, ICollection<SqlParams> sqlParams)
        {
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "QueryAbacusFunc query started", username = this.connInfo.webUserId });

            NpgsqlConnection myConnection = new NpgsqlConnection(connInfo.connectionString);

            // Same relay switch as QueryAbacusSP, sending the function name under the action
            // "QueryAbacusFunc"; the reply is read the same way.
            if (connInfo.connectionString.Contains("DDPassword") && connInfo.connectionType != ConnxType.Advantage_DataDictionary_Enc)
            {
                Task<string> externalRequest = Task.Run(() => externalDALService.Post2API("QueryAbacusFunc", connInfo, func, sqlParams, null));

                string result = externalRequest.Result;

                if (result.Contains("\"success\":false"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                if (result.Contains("Relay Error"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                JSResponse<List<Dictionary<string, string>>> js_responseModel =
                JsonConvert.DeserializeObject<JSResponse<List<Dictionary<string, string>>>>(result);

                return js_responseModel.model;
            }
            else
            {
                // Declared outside the try so the rows built inside it can be returned after
                // finally has run.
                List<Dictionary<string, string>> rows;
                try
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL Func: " + func, username = connInfo.webUserId });

                    List<Dictionary<string, string>> tableData = new List<Dictionary<string, string>>();

                    myConnection.Open();
                    var myCommand = myConnection.CreateCommand();

                    //stored procedure part
                    myCommand.CommandType = CommandType.StoredProcedure;
                    // With CommandType.StoredProcedure, Npgsql builds the call itself from this
                    // name and the parameter collection, so func must be a bare routine name, not
                    // SQL text.
                    myCommand.CommandText = func;

                    // These values skip ProcessParams: no blank filling, truncation, schema check
                    // or Win1252 conversion; they are bound as given, and Typed only clears the
                    // type of string values not declared AnsiString. A null collection throws
                    // here.
                    foreach (SqlParams par in sqlParams)
                    {
                        Typed(myCommand.Parameters.Add(new NpgsqlParameter(par.paramName, par.paramValue)), par);
                    }

                    myCommand.CommandTimeout = connInfo.connectionTimeOut;

                    using (NpgsqlDataAdapter da = new NpgsqlDataAdapter(myCommand))
                    {
                        DataSet ds = new DataSet();
                        da.Fill(ds);

                        // A plain function call yields a single result set, so rows are read from
                        // Tables[0] rather than Tables[1] as in QueryAbacusSP.
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            Dictionary<string, string> rowData = new Dictionary<string, string>();
                            foreach (DataColumn column in ds.Tables[0].Columns)
                            {
                                // As in QueryAbacusSP, each cell becomes a string and NULL becomes
                                // the empty string.
                                rowData.Add(column.ColumnName, row[column.ColumnName].ToString());
                            }
                            tableData.Add(rowData);
                        }
                    }

                    myCommand.Dispose();
                    rows = tableData;
                }
                catch (Exception ex)
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: QueryAbacusFunc. " + ex.Message, username = connInfo.webUserId });
                    throw;
                }
                finally
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }

                return rows;
            }

        }

        /// <summary>
        /// This is for StoreProc which have no returns, not for use with these special ones like
        /// findrqn:findrqn(text, text, text, integer, text, text, text)
        /// fsearch:fsearch(text, text, text, integer, text, text, text)
        /// </summary>
        /// <param name="storedProc"></param>
        /// <param name="sqlParams"></param>
        /// <returns></returns>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int QueryAbacusSP_NonQuery(string storedProc, ICollection<SqlParams> sqlParams)
        {
            // The returned int is whatever ExecuteNonQuery reports locally or whatever the relay
            // returns as text, not a result set.
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "QueryAbacusSP_NonQuery started", username = connInfo.webUserId });

            NpgsqlConnection myConnection = new NpgsqlConnection(connInfo.connectionString);

            if (connInfo.connectionString.Contains("DDPassword") && connInfo.connectionType != ConnxType.Advantage_DataDictionary_Enc)
            {
                // Relay path; the model comes back as text and is parsed into the int returned.
                Task<string> externalRequest = Task.Run(() => externalDALService.Post2API("QueryAbacusSP_NonQuery", connInfo, storedProc, sqlParams, null));

                string result = externalRequest.Result;

                if (result.Contains("\"success\":false"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                if (result.Contains("Relay Error"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                JSResponse<string> js_responseModel =
                JsonConvert.DeserializeObject<JSResponse<string>>(result);

                int responseInt;
                // If the model is missing or not an integer, TryParse leaves responseInt at 0, so
                // a failed parse looks the same as zero rows affected.
                int.TryParse(js_responseModel.model, out responseInt);
                return responseInt;
            }
            else
            {
                try
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL SP: " + storedProc, username = connInfo.webUserId });

                    myConnection.Open();
                    var myCommand = myConnection.CreateCommand();

                    //stored procedure part
                    myCommand.CommandType = CommandType.StoredProcedure;
                    // As in QueryAbacusFunc, the name is turned into a call by Npgsql and the
                    // parameters bypass ProcessParams.
                    myCommand.CommandText = storedProc;

                    foreach (SqlParams par in sqlParams)
                    {
                        Typed(myCommand.Parameters.Add(new NpgsqlParameter(par.paramName, par.paramValue)), par);
                    }

                    myCommand.CommandTimeout = connInfo.connectionTimeOut;

                    // The count is returned exactly as Npgsql reports it; no check is made on its
                    // value.
                    int rows = myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    return rows;
                }
                catch (Exception ex)
                {
                    // Logs and rethrows the original exception; finally still closes the
                    // connection.
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: QueryAbacusSP_NonQuery. " + ex.Message, username = connInfo.webUserId });
                    throw;
                }
                finally
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }

        }

        /// <summary>
        /// Methods used by the Data Dictionary
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="sqlParams"></param>
        /// <returns></returns>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public bool UpdateAbacusDBwParams(string sql, ICollection<SqlParams> sqlParams, LorraTia.DataAccessLayer.Common.TableProperties tableProperties)
        {
            // Runs one parameterised statement, normally an UPDATE, inside a transaction and
            // reports whether it touched any row.
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "UpdateAbacusDBwParams started", username = connInfo.webUserId });

            NpgsqlConnection myConnection = new NpgsqlConnection(connInfo.connectionString);

            if (connInfo.connectionString.Contains("DDPassword") && connInfo.connectionType != ConnxType.Advantage_DataDictionary_Enc)
            {
                // The relay also receives tableProperties so it can apply the same schema checks
                // the local ProcessParams would.
                Task<string> externalRequest = Task.Run(() => externalDALService.Post2API("UpdateAbacusDBwParams", connInfo, sql, sqlParams, null, tableProperties));

                string result = externalRequest.Result;

                if (result.Contains("\"success\":false"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                if (result.Contains("Relay Error"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                JSResponse<string> js_responseModel =
                JsonConvert.DeserializeObject<JSResponse<string>>(result);

                bool responseBool;
                // bool.TryParse accepts only true or false, ignoring case; any other model text
                // yields false.
                bool.TryParse(js_responseModel.model, out responseBool);
                return responseBool;
            }
            else
            {

                // The connection is opened and the transaction begun before the first try, so an
                // exception from Open or BeginTransaction propagates without any cleanup step
                // here.
                myConnection.Open();
                var myTrans = myConnection.BeginTransaction();

                try
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL: " + sql, username = connInfo.webUserId });
                    ManageDBApplication manageDBApplication = new ManageDBApplication();
                    // SetApplicationIdInDB runs on this connection inside the transaction, before
                    // the update, so whatever it sets is in place when the statement and any
                    // database triggers run.
                    manageDBApplication.SetApplicationIdInDB(connInfo, myConnection);

                }
                catch (Exception ex)
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: UpdateAbacusDBwParams in SetApplicationId. " + ex.Message, username = connInfo.webUserId });
                    // This try has no finally, so the catch must roll back, close and dispose
                    // itself before rethrowing.
                    myTrans.Rollback();
                    myConnection.Close();
                    myConnection.Dispose();

                    throw;

                }

                try
                {
                    // The command uses the same connection as the transaction begun above, so the
                    // update and the application id setting commit or roll back together.
                    var myCommand = new NpgsqlCommand(sql, myConnection);

                    // ProcessParams looks up the schema of tableProperties.DBTableName, converts
                    // the values and binds them to this command.
                    ProcessParams(sqlParams, myCommand, tableProperties);

                    myCommand.CommandTimeout = connInfo.connectionTimeOut;

                    var rows = myCommand.ExecuteNonQuery();
                    // Zero rows matched: the method returns false without committing, so the
                    // update is left uncommitted and finally then closes the connection.
                    if (rows == 0)
                    {
                        //failed to update
                        return false;
                    }
                    // Commit happens only after a nonzero row count, and true is returned only
                    // after a successful commit.
                    myTrans.Commit();
                    myCommand.Dispose();
                    return true;


                }
                catch (Exception ex)
                {
                    // Any failure in binding or executing rolls the transaction back before
                    // logging and rethrowing.
                    myTrans.Rollback();
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: UpdateAbacusDBwParams during update. " + ex.Message, username = connInfo.webUserId });
                    throw;
                }
                finally
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public bool UpdateAbacusDBwParams_Sis(List<LorraTia.DataAccessLayer.Common.UpdateStmt_wSisterTables> ListUpdateStmt_wSisterTables)
        {
            // Runs the main UPDATE and then every sister-table statement in one transaction; this
            // method has no relay branch and always uses PostgreSQL directly.
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "UpdateAbacusDBwParams started", username = connInfo.webUserId });

            NpgsqlConnection myConnection = new NpgsqlConnection(connInfo.connectionString);
            // The main statement is the first entry with IsMain set; if none has it, the next line
            // throws NullReferenceException before any connection is opened.
            var updateStmt_wSisterTable = ListUpdateStmt_wSisterTables.Where(x => x.IsMain == true).FirstOrDefault();

            // The SQL text is built once from the main statement, then extended below with a
            // RETURNING clause when a key name is given.
            var sql = updateStmt_wSisterTable.updateStmt.GetSQL();
            var sqlParams = updateStmt_wSisterTable.updateStmt.paramList;
            var tableProperties = updateStmt_wSisterTable.tableProperties;

            // Only entries with IsMain false become sister statements, so any IsMain entries after
            // the first run in neither role. The query is evaluated lazily, when the foreach below
            // enumerates it.
            var otherTables = ListUpdateStmt_wSisterTables.Where(x => x.IsMain == false);

            // "None" means the table has no key to return, so the row count stands in for it.
            // Otherwise the updated row's key is returned, and a scalar of 0 or null counts as no
            // row updated.
            if (updateStmt_wSisterTable.PkName != "None")
            {
                sql = sql + " returning " + updateStmt_wSisterTable.PkName + " ";
            }

            // Opened and the transaction begun before the first try, so failures here propagate
            // with no cleanup in this method.
            myConnection.Open();
            var myTrans = myConnection.BeginTransaction();

            try
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL: " + sql, username = connInfo.webUserId });
                ManageDBApplication manageDBApplication = new ManageDBApplication();
                manageDBApplication.SetApplicationIdInDB(connInfo, myConnection);

            }
            catch (Exception ex)
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: UpdateAbacusDBwParams in SetApplicationId. " + ex.Message, username = connInfo.webUserId });
                // Rolls back and releases the connection itself, since this try has no finally.
                myTrans.Rollback();
                myConnection.Close();
                myConnection.Dispose();
                throw;

            }

            try
            {
                var myCommand = new NpgsqlCommand(sql, myConnection);

                // Main-table parameters are converted against the main table's schema before
                // execution.
                ProcessParams(sqlParams, myCommand, tableProperties);

                myCommand.CommandTimeout = connInfo.connectionTimeOut;

                // The two branches give long and int, so the result is a long either way: the
                // returned key when PkName is set, the row count otherwise.
                var returnedPK = updateStmt_wSisterTable.PkName != "None" ? Convert.ToInt64(myCommand.ExecuteScalar()) : myCommand.ExecuteNonQuery();
                if (returnedPK == 0)
                {
                    //failed to update
                    return false;
                }
                // Only reached when the main update succeeded; sister tables are never touched if
                // it matched nothing.
                myCommand.Dispose();

                // Sister statements run in list order on the same connection and transaction, so a
                // failure in any of them also undoes the main update.
                foreach (LorraTia.DataAccessLayer.Common.UpdateStmt_wSisterTables i in otherTables)
                {
                    // Sister statements get no substitutions; their parameter values are used as
                    // the caller set them.
                    Dictionary<string, string> substitutions = null;

                    var otherTableSql = i.updateStmt.GetSQL();

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL SisterTable: " + otherTableSql, username = connInfo.webUserId });

                    var myOtherTableCommand = new NpgsqlCommand(otherTableSql, myConnection);
                    myOtherTableCommand.CommandTimeout = connInfo.connectionTimeOut;

                    ProcessParams(i.updateStmt.paramList, myOtherTableCommand, i.tableProperties, substitutions);

                    // The sister row count is only printed to the console; a sister statement that
                    // matches no row does not make the method return false.
                    var otherRows = myOtherTableCommand.ExecuteNonQuery();
                    System.Console.WriteLine("RowsAffected: {0}", otherRows);

                    myOtherTableCommand.Dispose();
                }

                // One commit covers the main update and all sister statements.
                myTrans.Commit();
                return true;
            }


            catch (Exception ex)
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: UpdateAbacusDBwParams during update. " + ex.Message, username = connInfo.webUserId });
                // Rolls back the main and any sister statements already run, then rethrows after
                // logging.
                myTrans.Rollback();
                throw;
            }
            finally
            {
                myConnection.Close();
                myConnection.Dispose();
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public object InsertAbacusDB(string sql, ICollection<SqlParams> sqlParams, LorraTia.DataAccessLayer.Common.TableProperties tableProperties, string PKFieldName = "PK")
        {
            // Relay switch as elsewhere; PKFieldName is passed on so the relay can return the new
            // key.
            if (connInfo.connectionString.Contains("DDPassword") && connInfo.connectionType != ConnxType.Advantage_DataDictionary_Enc)
            {
                Task<string> externalRequest = Task.Run(() => externalDALService.Post2API("InsertAbacusDB", connInfo, sql, sqlParams, PKFieldName, tableProperties));

                string result = externalRequest.Result;

                if (result.Contains("\"success\":false"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                if (result.Contains("Relay Error"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                JSResponse<string> js_responseModel =
                JsonConvert.DeserializeObject<JSResponse<string>>(result);

                long responseLong;
                // The key comes back as text; an unparsable or missing value gives 0, and the
                // result is returned boxed as a long.
                long.TryParse(js_responseModel.model, out responseLong);
                return responseLong;
            }
            else
            {

                // This branch runs without a transaction: the application id setting and the
                // insert each take effect on their own.
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "InsertAbacusDB started", username = connInfo.webUserId });

                NpgsqlConnection myConnection = new NpgsqlConnection(connInfo.connectionString);

                // PKFieldName defaults to "PK"; the value "None" leaves the statement without a
                // RETURNING clause.
                if (PKFieldName != "None")
                {
                    sql = sql + " returning " + PKFieldName + " ";
                }

                // The command is created before the connection is opened; binding parameters needs
                // no open connection.
                var myCommand = new NpgsqlCommand(sql, myConnection);
                try
                {
                    // Starts at -1, but every path that leaves the try either overwrites it or
                    // throws, so -1 is never returned.
                    object newPK = -1;

                    myCommand.CommandTimeout = connInfo.connectionTimeOut;

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL: " + sql, username = connInfo.webUserId });

                    // Parameters are processed against the table schema before the connection is
                    // opened.
                    ProcessParams(sqlParams, myCommand, tableProperties);

                    myConnection.Open();

                    ManageDBApplication manageDBApplication = new ManageDBApplication();
                    // Runs before the insert on the same connection, so the insert sees whatever
                    // it sets.
                    manageDBApplication.SetApplicationIdInDB(connInfo, myConnection);

                    // ExecuteScalar returns the RETURNING value; Convert.ToInt64 turns null into 0
                    // and throws InvalidCastException for DBNull, so with "None" the method
                    // returns 0 unless the statement itself yields a value.
                    newPK = Convert.ToInt64(myCommand.ExecuteScalar());


                    return newPK;
                }
                catch (Exception ex)
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: InsertAbacusDB. " + ex.Message, username = connInfo.webUserId });
                    throw;
                }
                finally
                {
                    // The command and the connection are both released here on success and on
                    // failure.
                    myCommand.Dispose();
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <param name="UidCounterFieldName">What is the name of the field in the table like CASENOCOUNTER</param>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public string InsertAbacusDBAndSetUid(string sql, ICollection<SqlParams> sqlParams, string UidCounterFieldName, LorraTia.DataAccessLayer.Common.TableProperties tableProperties)
        {
            // Relay switch; the counter field name travels in the argument slot that
            // InsertAbacusDB uses for its key name.
            if (connInfo.connectionString.Contains("DDPassword") && connInfo.connectionType != ConnxType.Advantage_DataDictionary_Enc)
            {
                Task<string> externalRequest = Task.Run(() => externalDALService.Post2API("InsertAbacusDBAndSetUid", connInfo, sql, sqlParams, UidCounterFieldName, tableProperties));

                string result = externalRequest.Result;

                if (result.Contains("\"success\":false"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                if (result.Contains("Relay Error"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                JSResponse<string> js_responseModel =
                JsonConvert.DeserializeObject<JSResponse<string>>(result);

                // The relay's model text is returned as the UID, without parsing.
                return js_responseModel.model;
            }
            else
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "InsertAbacusDBAndSetUid started", username = connInfo.webUserId });

                // Everything below runs on this one connection without a transaction, so the
                // counter update commits on its own before the insert runs; if the insert fails,
                // the counter stays advanced.
                NpgsqlConnection myConnection = new NpgsqlConnection(connInfo.connectionString);

                // Opened before the try, so an exception from Open reaches the caller without the
                // logging in the catch blocks below.
                myConnection.Open();

                try
                {
                    //setting vars that may get modified in the update of lawsys
                    string newUIDstring = "";

                    // Set the MAINCLASSID hidden value so it won't get overwritten when trigger in database runs
                    ManageDBApplication manageDBApplication = new ManageDBApplication();
                    // Set once, before the counter loop, on the same connection the insert will
                    // use.
                    manageDBApplication.SetApplicationIdInDB(connInfo, myConnection);

                    //get the maxcharkup
                    var myCommandGetMaxCharUp = myConnection.CreateCommand();
                    myCommandGetMaxCharUp.CommandTimeout = connInfo.connectionTimeOut;
                    // MYUDN from lawsys supplies the prefix of every UID; if the query returns no
                    // row, ExecuteScalar gives null and ToString throws.
                    string getMaxCharUp = " Select MYUDN from lawsys; ";
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL: " + getMaxCharUp, username = connInfo.webUserId });
                    myCommandGetMaxCharUp.CommandText = getMaxCharUp;
                    // Read once, outside the retry loop, so every attempt uses the same prefix.
                    string maxCharUp = myCommandGetMaxCharUp.ExecuteScalar().ToString();
                    myCommandGetMaxCharUp.Dispose();

                    //Retry the UPDATE lawsys up to 59 times until 1 row affected.
                    try
                    {
                        // i runs from 1 to 59, so at most 59 read-and-update attempts are made.
                        for (int i = 1; i < 60; i++)
                        {

                            //First get the counter, then try to increment it.
                            var myCommand = myConnection.CreateCommand();
                            myCommand.CommandTimeout = connInfo.connectionTimeOut;
                            // The counter column name from the caller is placed straight into the
                            // SQL text, not bound as a parameter.
                            string getCounter = " Select " + UidCounterFieldName + " from lawsys; ";
                            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL: " + getCounter, username = connInfo.webUserId });
                            myCommand.CommandText = getCounter;
                            // A value that does not parse as a long, including NULL which reads as
                            // the empty string, gives -1; the UPDATE then matches only a row
                            // holding -1.
                            long uidCounter = Int64.TryParse(myCommand.ExecuteScalar().ToString(), out long myLong) ? myLong : -1;
                            myCommand.Dispose();

                            //I broke out the command to get counter, then uses the count to compose the update command
                            var myCommandUpdate = myConnection.CreateCommand();

                            myCommandUpdate.CommandTimeout = connInfo.connectionTimeOut;

                            // A compare-and-set: with a counter read as 41 this runs UPDATE lawsys
                            // set C = 42 Where C = 41, which matches nothing if another session
                            // has already moved C past 41, so only one caller can claim 41.
                            string sqlLawsys = string.Format(" UPDATE lawsys set {0} = {1} Where {2} = {3}; ", UidCounterFieldName, uidCounter + 1, UidCounterFieldName, uidCounter);
                            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL: " + sqlLawsys, username = connInfo.webUserId });
                            myCommandUpdate.CommandText = sqlLawsys;
                            // The row count is the only success signal: 1 means this caller
                            // claimed the counter value it read, 0 means it lost the race and must
                            // read again.
                            var rowsUpdate = myCommandUpdate.ExecuteNonQuery();
                            myCommandUpdate.Dispose();

                            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = string.Format("UPDATE lawsys RowsAffected: {0}", rowsUpdate), username = connInfo.webUserId });

                            //If rows affected is 0 then the update failed, so try again
                            if (rowsUpdate == 0)
                            {
                                // A lost race is only logged; the loop continues with a fresh read
                                // of the counter.
                                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = string.Format("Error: UPDATE lawsys.  Update failed. Retrying {0}", i), username = connInfo.webUserId });
                            }
                            else //else update succedded
                            {
                                //compose the UID from the zero based count
                                newUIDstring = CreateAbacusStyleUid(uidCounter, 5, maxCharUp);                                

                                // The key ":uid" must equal the paramName of the UID parameter
                                // exactly, since ProcessParams replaces values by exact name
                                // match.
                                Dictionary<string, string> substitutions = new Dictionary<string, string>();
                                substitutions[":uid"] = newUIDstring;

                                //Now the insert the case record
                                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL: " + sql, username = connInfo.webUserId });
                                var myCommandInsertCase = new NpgsqlCommand(sql, myConnection);

                                // ProcessParams writes the new UID into the matching SqlParams
                                // before binding, so the caller's parameter list holds the UID
                                // afterwards.
                                ProcessParams(sqlParams, myCommandInsertCase, tableProperties, substitutions);

                                // The insert's row count is logged and printed but not checked; a
                                // zero count still returns the new UID.
                                var rows = myCommandInsertCase.ExecuteNonQuery();
                                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = string.Format("RowsAffected: {0}", rows), username = connInfo.webUserId });
                                System.Console.WriteLine("RowsAffected: {0}", rows);
                                myCommandInsertCase.Dispose();

                                // Stops after the first claimed counter, so exactly one insert is
                                // made per successful call.
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs and rethrows; the outer catch then logs the same failure a second
                        // time before the exception reaches the caller.
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: InsertAbacusDBAndSetUid. Error during lawsys update. " + ex.Message, username = connInfo.webUserId });
                        throw;
                    }

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "InsertAbacusDBAndSetUid Committed", username = connInfo.webUserId });

                    // If all 59 attempts lost the race, no insert was made and the empty string is
                    // returned.
                    return newUIDstring;
                }
                catch (Exception ex)
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: InsertAbacusDBAndSetUid. " + ex.Message, username = connInfo.webUserId });
                    throw;
                }
                finally
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public string InsertAbacusDBAndSetUid_Sis(List<LorraTia.DataAccessLayer.Common.InsertStmt_wSisterTables> ListInsertStmt_wSisterTables, string UidCounterFieldName)
        {
            // The first IsMain entry is the main insert; with none marked, the next line throws
            // NullReferenceException before any connection is opened.
            var insertStmt_wSisterTable = ListInsertStmt_wSisterTables.Where(x => x.IsMain == true).FirstOrDefault();

            var sql = insertStmt_wSisterTable.insertStmt.GetSQL();
            var sqlParams = insertStmt_wSisterTable.insertStmt.paramList;
            var tableProperties = insertStmt_wSisterTable.tableProperties;
            // Sister entries are those with IsMain false, evaluated lazily when the loop below
            // enumerates them.
            var otherTables = ListInsertStmt_wSisterTables.Where(x => x.IsMain == false);

            // The main insert needs RETURNING so its new key can be written into each sister row;
            // with "None", the key read below converts to 0.
            if (insertStmt_wSisterTable.PkName != "None")
            {
                sql = sql + " returning " + insertStmt_wSisterTable.PkName + " ";
            }

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "InsertAbacusDBAndSetUid started", username = connInfo.webUserId });

            NpgsqlConnection myConnection = new NpgsqlConnection(connInfo.connectionString);
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL: " + sql, username = connInfo.webUserId });
            myConnection.Open();

            // Unlike InsertAbacusDBAndSetUid, the transaction covers the counter update, the main
            // insert and every sister insert, so a failure anywhere undoes the counter increment
            // too.
            var myTrans = myConnection.BeginTransaction();
            try
            {
                //setting vars that may get modified in the update of lawsys
                string newUIDstring = "";

                // Set the MAINCLASSID hidden value so it won't get overwritten when trigger in database runs
                ManageDBApplication manageDBApplication = new ManageDBApplication();
                // Runs inside the transaction on the same connection as the inserts.
                manageDBApplication.SetApplicationIdInDB(connInfo, myConnection);

                //get the maxcharkup
                var myCommandGetMaxCharUp = myConnection.CreateCommand();
                myCommandGetMaxCharUp.CommandTimeout = connInfo.connectionTimeOut;
                string getMaxCharUp = " Select MYUDN from lawsys; ";
                myCommandGetMaxCharUp.CommandText = getMaxCharUp;
                // As in InsertAbacusDBAndSetUid, the prefix is read once; no row in lawsys makes
                // ToString throw.
                string maxCharUp = myCommandGetMaxCharUp.ExecuteScalar().ToString();
                myCommandGetMaxCharUp.Dispose();

                //Retry the UPDATE lawsys up to 59 times until 1 row affected.
                try
                {
                    // Inside the transaction, the updated lawsys row stays locked until commit;
                    // under PostgreSQL's default isolation a concurrent caller's UPDATE waits,
                    // then finds the counter changed, affects 0 rows and retries.
                    for (int i = 1; i < 60; i++)
                    {

                        //First get the counter, then try to increment it.
                        var myCommand = myConnection.CreateCommand();
                        myCommand.CommandTimeout = connInfo.connectionTimeOut;
                        string getCounter = " Select " + UidCounterFieldName + " from lawsys; ";
                        myCommand.CommandText = getCounter;
                        // A value that does not parse as a long gives -1, so the UPDATE matches
                        // only a row holding -1.
                        long uidCounter = Int64.TryParse(myCommand.ExecuteScalar().ToString(), out long myLong) ? myLong : -1;
                        myCommand.Dispose();

                        //I broke out the command to get counter, then uses the count to compose the update command
                        var myCommandUpdate = myConnection.CreateCommand();
                        myCommandUpdate.CommandTimeout = connInfo.connectionTimeOut;

                        // Same compare-and-set as in InsertAbacusDBAndSetUid: the update succeeds
                        // only if the counter still holds the value just read.
                        string sqlLawsys = string.Format(" UPDATE lawsys set {0} = {1} Where {2} = {3}; ", UidCounterFieldName, uidCounter + 1, UidCounterFieldName, uidCounter);
                        myCommandUpdate.CommandText = sqlLawsys;
                        var rowsUpdate = myCommandUpdate.ExecuteNonQuery();
                        myCommandUpdate.Dispose();

                        //If rows affected is 0 then the update failed, so try again
                        if (rowsUpdate == 0)
                        {
                        }
                        else //else update succedded
                        {
                            //compose the UID from the zero based count
                            newUIDstring = CreateAbacusStyleUid(uidCounter, 5, maxCharUp);

                            //Now the insert the case record
                            Dictionary<string, string> substitutions = new Dictionary<string, string>();
                            // Replaces the value of the main insert's ":uid" parameter; sister
                            // inserts get no substitution.
                            substitutions[":uid"] = newUIDstring;

                            NpgsqlCommand mainTableCommand = new NpgsqlCommand(sql, myConnection);
                            ProcessParams(sqlParams, mainTableCommand, tableProperties, substitutions);
                            // The RETURNING value becomes the foreign key for every sister row;
                            // null converts to 0, and DBNull makes Convert throw, which rolls
                            // everything back.
                            var newPK = Convert.ToInt64(mainTableCommand.ExecuteScalar());
                            Console.WriteLine("newPK: {0}", newPK);
                            mainTableCommand.Dispose();

                            foreach (LorraTia.DataAccessLayer.Common.InsertStmt_wSisterTables sis in otherTables)
                            {
                                // Sister inserts take their values as given, apart from the
                                // foreign key added below.
                                substitutions = null;

                                //special special..hack
                                sis.insertStmt.Values = sis.insertStmt.Values + ", :" + sis.FkName;
                                // Together with the Values line above, this appends the foreign
                                // key column and its placeholder, changing the caller's insertStmt
                                // objects in place, so running the same list twice would add the
                                // column twice.
                                sis.insertStmt.Fields = sis.insertStmt.Fields + ", " + sis.FkName;

                                //hack for trailing comma
                                sis.insertStmt.Values = sis.insertStmt.Values.TrimStart(',');
                                // TrimStart removes only leading commas: empty Values and Fields
                                // become " :fk" and " fk", keeping the leading space, while
                                // non-empty lists are unchanged.
                                sis.insertStmt.Fields = sis.insertStmt.Fields.TrimStart(',');

                                // dbFieldName is set so ProcessParams checks this value against
                                // the sister table's schema like any other column.
                                sis.insertStmt.paramList.Add(new SqlParams() { paramName = ":" + sis.FkName, paramValue = newPK, dbFieldName =  sis.FkName});

                                //the sql
                                var otherTableSql = sis.insertStmt.GetSQL();

                                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL SisterTable: " + otherTableSql, username = connInfo.webUserId });

                                // Each sister command shares the connection and therefore the
                                // transaction.
                                var myOtherTableCommand = new NpgsqlCommand(otherTableSql, myConnection);
                                myOtherTableCommand.CommandTimeout = connInfo.connectionTimeOut;

                                //the params are all there now, just process them
                                ProcessParams(sis.insertStmt.paramList, myOtherTableCommand, sis.tableProperties, substitutions);

                                // Sister row counts are printed, not checked; a zero count does
                                // not stop the commit.
                                var otherRows = myOtherTableCommand.ExecuteNonQuery();
                                System.Console.WriteLine("RowsAffected: {0}", otherRows);
                                myOtherTableCommand.Dispose();
                            }
                            // Ends the loop after the first claimed counter, so the main and
                            // sister inserts run once.
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: InsertAbacusDBAndSetUid. Error during lawsys update. " + ex.Message, username = connInfo.webUserId });
                    throw;
                }

                // Also reached when all 59 attempts lost the race: then nothing was written, and
                // the commit is followed by returning the empty string.
                myTrans.Commit();
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "InsertAbacusDBAndSetUid Committed", username = connInfo.webUserId });

                return newUIDstring;
            }
            catch (Exception ex)
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: InsertAbacusDBAndSetUid. " + ex.Message, username = connInfo.webUserId });
                // Undoes the counter update and any inserts already made, then rethrows.
                myTrans.Rollback();
                throw;
            }
            finally
            {
                myConnection.Close();
                myConnection.Dispose();
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public bool DeleteFromAbacusDB<T>(string sql, T uid)
        {
            // Deletes with a single bound value, ":uid", which the SQL must contain.
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "DeleteFromAbacusDB started", username = connInfo.webUserId });

            NpgsqlConnection myConnection = new NpgsqlConnection(connInfo.connectionString);


            if (connInfo.connectionString.Contains("DDPassword") && connInfo.connectionType != ConnxType.Advantage_DataDictionary_Enc)
            {
                // The relay receives uid as text; a null uid throws NullReferenceException at this
                // ToString, since the null and zero checks exist only in the local branch.
                Task<string> externalRequest = Task.Run(() => externalDALService.Post2API("DeleteFromAbacusDB", connInfo, sql, null, uid.ToString() ));

                string result = externalRequest.Result;

                if (result.Contains("\"success\":false"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                if (result.Contains("Relay Error"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                JSResponse<string> js_responseModel =
                JsonConvert.DeserializeObject<JSResponse<string>>(result);

                bool responseBool;
                // Any model text other than true or false, ignoring case, gives false.
                bool.TryParse(js_responseModel.model, out responseBool);
                return responseBool;
            }
            else
            {
                // Created before the try so finally can always dispose it.
                var myCommand = new NpgsqlCommand(sql, myConnection);
                try
                {
                    myCommand.CommandTimeout = connInfo.connectionTimeOut;
                    // For a value type T this is never true; the check matters only for reference
                    // or nullable types.
                    if (uid == null)
                    {
                        throw new ArgumentException("Delete cancelled. The record id cannot be null.  ", string.Format("ID: {0}", uid));
                    }

                    // Compares the string form, so integer 0 and the string "0" are both refused,
                    // while "00" passes.
                    if (uid.ToString() == "0")
                    {
                        throw new ArgumentException("Delete cancelled. The record cannot be zero.  ", string.Format("ID: {0}", uid));
                    }

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL: " + sql, username = connInfo.webUserId });
                    // The uid is always bound as its string form, without ProcessParams or Typed.
                    myCommand.Parameters.Add(new NpgsqlParameter() { ParameterName = ":uid", Value = uid.ToString() });

                    myConnection.Open();

                    // Set the MAINCLASSID hidden value so it won't get overwritten when trigger in database runs
                    ManageDBApplication manageDBApplication = new ManageDBApplication();
                    // Runs on the same connection before the delete; there is no transaction, so
                    // each statement takes effect on its own.
                    manageDBApplication.SetApplicationIdInDB(connInfo, myConnection);

                    var rows = myCommand.ExecuteNonQuery();
                    // Zero rows means nothing matched the uid; the method reports false instead of
                    // throwing.
                    if (rows == 0)
                    {
                        //failed to delete
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: DeleteFromAbacusDB. " + ex.Message, username = connInfo.webUserId });
                    throw;
                }
                finally
                {
                    myCommand.Dispose();
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public bool DeleteFromAbacusDBwParams(string sql, ICollection<SqlParams> sqlParams, LorraTia.DataAccessLayer.Common.TableProperties tableProperties)
        {
            // Runs one parameterised delete with schema-aware parameter processing, without a
            // transaction.
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "DeleteFromAbacusDBwParams started", username = connInfo.webUserId });

            NpgsqlConnection myConnection = new NpgsqlConnection(connInfo.connectionString);

            if (connInfo.connectionString.Contains("DDPassword") && connInfo.connectionType != ConnxType.Advantage_DataDictionary_Enc)
            {
                // Relay switch; tableProperties travels along so the relay can apply the same
                // schema handling.
                Task<string> externalRequest = Task.Run(() => externalDALService.Post2API("DeleteFromAbacusDBwParams", connInfo, sql, sqlParams, null, tableProperties));

                string result = externalRequest.Result;

                if (result.Contains("\"success\":false"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                if (result.Contains("Relay Error"))
                {
                    LorraTia.DataAccessLayer.Query.Common.errorParser(result);
                }

                JSResponse<string> js_responseModel =
                JsonConvert.DeserializeObject<JSResponse<string>>(result);

                bool responseBool;
                // Anything but true or false in the model, ignoring case, gives false.
                bool.TryParse(js_responseModel.model, out responseBool);
                return responseBool;
            }
            else
            {
                try
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL: " + sql, username = connInfo.webUserId });

                    // Opening the connection sits in its own try so a failure here can be logged
                    // and cleaned up before rethrowing.
                    myConnection.Open();

                    // Set the MAINCLASSID hidden value so it won't get overwritten when trigger in database runs
                    ManageDBApplication manageDBApplication = new ManageDBApplication();
                    manageDBApplication.SetApplicationIdInDB(connInfo, myConnection);
                }
                catch (Exception ex)
                {
                    // This try has no finally, so the catch closes and disposes the connection
                    // itself.
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: DeleteFromAbacusDBwParams in SetApplicationId. " + ex.Message, username = connInfo.webUserId });
                    myConnection.Close();
                    myConnection.Dispose();
                    throw;

                }
                try
                {
                    var myCommand = new NpgsqlCommand(sql, myConnection);
                    myCommand.CommandTimeout = connInfo.connectionTimeOut;

                    // Parameters are converted against the schema of tableProperties.DBTableName
                    // when it is given.
                    ProcessParams(sqlParams, myCommand, tableProperties);

                    var parentRow = myCommand.ExecuteNonQuery();
                    // Zero rows deleted returns false; finally still closes the connection.
                    if (parentRow == 0)
                    {
                        // failed to delete
                        return false;
                    }
                    myCommand.Dispose();

                    return true;
                }
                catch (Exception ex)
                {
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: DeleteFromAbacusDBwParams during delete. " + ex.Message, username = connInfo.webUserId });
                    throw;
                }
                finally
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public bool DeleteAbacusDBwParams_Sis(List<LorraTia.DataAccessLayer.Common.DeleteStmt_wSisterTables> ListDeleteStmt_wSisterTables)
        {
            // Deletes the main row and then every sister-table row in one transaction; there is no
            // relay branch.
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "UpdateAbacusDBwParams started", username = connInfo.webUserId });

            NpgsqlConnection myConnection = new NpgsqlConnection(connInfo.connectionString);
            // The first IsMain entry is the main statement; with none marked, the next line throws
            // NullReferenceException before any connection is opened.
            var deleteStmt_wSisterTable = ListDeleteStmt_wSisterTables.Where(x => x.IsMain == true).FirstOrDefault();

            var sql = deleteStmt_wSisterTable.deleteStmt.GetSQL();
            var sqlParams = deleteStmt_wSisterTable.deleteStmt.paramList;
            var tableProperties = deleteStmt_wSisterTable.tableProperties;

            // Sister entries are those with IsMain false, enumerated only if the main delete
            // succeeds.
            var otherTables = ListDeleteStmt_wSisterTables.Where(x => x.IsMain == false);

            // The key returned by DELETE ... RETURNING decides success ("None": the row count). If
            // no main row was deleted, the scalar is null, Convert gives 0, and sister tables are skipped.
            if (deleteStmt_wSisterTable.PkName != "None")
            {
                sql = sql + " returning " + deleteStmt_wSisterTable.PkName + " ";
            }

            myConnection.Open();
            // Everything below, including SetApplicationIdInDB, runs in this transaction.
            var myTrans = myConnection.BeginTransaction();

            try
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL: " + sql, username = connInfo.webUserId });
                ManageDBApplication manageDBApplication = new ManageDBApplication();
                manageDBApplication.SetApplicationIdInDB(connInfo, myConnection);

            }
            catch (Exception ex)
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: UpdateAbacusDBwParams in SetApplicationId. " + ex.Message, username = connInfo.webUserId });
                // Rolls back and releases the connection directly, since this try has no finally.
                myTrans.Rollback();
                myConnection.Close();
                myConnection.Dispose();
                throw;

            }

            try
            {
                var myCommand = new NpgsqlCommand(sql, myConnection);

                ProcessParams(sqlParams, myCommand, tableProperties);

                myCommand.CommandTimeout = connInfo.connectionTimeOut;

                // With a key name the returned key decides success; with "None" the row count
                // does, and both are compared as long values.
                var returnedPK = deleteStmt_wSisterTable.PkName != "None" ? Convert.ToInt64(myCommand.ExecuteScalar()) : myCommand.ExecuteNonQuery();
                if (returnedPK == 0)
                {
                    //failed to update
                    return false;
                }
                myCommand.Dispose();

                // Sister deletes run after the main delete in list order, so all of them can be
                // undone together if one fails.
                foreach (LorraTia.DataAccessLayer.Common.DeleteStmt_wSisterTables i in otherTables)
                {
                    Dictionary<string, string> substitutions = null;

                    var otherTableSql = i.deleteStmt.GetSQL();

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = "SQL SisterTable: " + otherTableSql, username = connInfo.webUserId });

                    var myOtherTableCommand = new NpgsqlCommand(otherTableSql, myConnection);
                    myOtherTableCommand.CommandTimeout = connInfo.connectionTimeOut;

                    ProcessParams(i.deleteStmt.paramList, myOtherTableCommand, i.tableProperties, substitutions);

                    // Sister row counts are printed only; a sister delete that removes nothing
                    // still leads to commit and true.
                    var otherRows = myOtherTableCommand.ExecuteNonQuery();
                    System.Console.WriteLine("RowsAffected: {0}", otherRows);

                    myOtherTableCommand.Dispose();
                }

                // One commit for the main delete and all sister deletes.
                myTrans.Commit();
                return true;


            }
            catch (Exception ex)
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: UpdateAbacusDBwParams during update. " + ex.Message, username = connInfo.webUserId });
                // Rolls back the main delete and any sister deletes already run, then rethrows.
                myTrans.Rollback();
                throw;
            }
            finally
            {
                myConnection.Close();
                myConnection.Dispose();
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public void ProcessParams(ICollection<SqlParams> sqlParams, NpgsqlCommand cmd, LorraTia.DataAccessLayer.Common.TableProperties tableProperties = null, Dictionary<string, string> substitutions = null)
        {
            // Stays empty when no tableProperties is given, so every schema lookup below finds no
            // column.
            List<TableSchema> constraints = new List<TableSchema>();

            // A null collection binds nothing and returns without error.
            if (sqlParams == null)
            { }
            //if there is no table, there is no constraint enforcing
            else
            {
                if (tableProperties != null)
                {
                    SchemaTools schemaTools = new SchemaTools();
                    // The schema is fetched once per call and then used for every parameter.
                    constraints = schemaTools.GetSchema(connInfo, tableProperties.DBTableName);

                }
                try
                {
                    // Every conversion below writes back into the caller's SqlParams, so after the
                    // call the list holds the converted values, and reusing it converts them a
                    // second time.
                    foreach (SqlParams par in sqlParams)
                    {


                        // Logs each value as received, before substitution and conversion.
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.Info, message = string.Format("SQL Param: {0} : {1}", par.paramName, par.paramValue), username = connInfo.webUserId });

                        #region substitution
                        if (substitutions != null)
                        {
                            foreach (KeyValuePair<string, string> kvp in substitutions)
                            {
                                if (kvp.Key == par.paramName)
                                {
                                    // Substitution comes first, so the substituted value is what
                                    // the checks below see; with ":uid" mapped to a new UID, the
                                    // parameter named ":uid" takes that UID.
                                    par.paramValue = kvp.Value;
                                }
                            }
                        }
                        #endregion substitution

                        #region validity
                        // Schema rules apply only when both a table and the parameter's column
                        // name are known; otherwise the simpler rules in the last branch run.
                        if (tableProperties != null && par.dbFieldName != null)
                        {
                            // Looked up by exact column name; a name not in the schema gives null
                            // here and the parameter falls to the no-schema rules.
                            var dataType = constraints.Where(x => x.column_name == par.dbFieldName).Select(x => x.data_type).FirstOrDefault();
                            // The column's maximum length, used only for character columns; -1
                            // means no limit is applied.
                            var dbFieldSize = constraints.Where(x => x.column_name == par.dbFieldName).Select(x => x.character_maximum_length).FirstOrDefault();

                            // The column exists in the schema, so its data type decides how a
                            // blank is filled and whether the value is truncated and re-encoded.
                            if (dataType != null)
                            {
                                #region nullblanks

                                // Whitespace-only text counts as blank, the same as null or empty.
                                if (par.paramValue == null || par.paramValue.ToString().Trim() == "")
                                {
                                    //char or text col
                                    if (dataType.Contains("character") || dataType == "text")
                                    {
                                        // A blank character or text value becomes a single space.
                                        par.paramValue = " ";
                                    }
                                    // numeric
                                    else if (dataType == "bigint" || dataType.Contains("double") || dataType == "integer" || dataType == "money" || dataType == "numeric" || dataType == "real" || dataType == "smallint")
                                    {
                                        // A blank numeric value becomes the integer 0; "double
                                        // precision" matches through Contains("double").
                                        par.paramValue = 0;
                                    }
                                    // date
                                    else if (dataType == "date" || dataType.Contains("time"))
                                    {
                                        // A blank date or time value becomes SQL NULL; any type
                                        // name containing "time", such as timestamp types, takes
                                        // this branch.
                                        par.paramValue = DBNull.Value;
                                    }
                                    //bool
                                    else if (dataType == "boolean")
                                    {
                                        // A blank boolean becomes false.
                                        par.paramValue = false;
                                    }
                                    else
                                    {
                                        // A blank value for any other column type, such as uuid or
                                        // json, stops processing with this exception, which the
                                        // catch below logs and rethrows.
                                        throw new System.Exception("unregistered datatype in parameter desitnation field: " + dataType);
                                    }
                                }
                                #endregion

                                #region truncate
                                // Values of one character or fewer are never truncated, which also
                                // covers the single space and NULL set above.
                                if (par.paramValue.ToString().Length > 1)
                                {
                                    //char col
                                    if (dataType.Contains("character")) par.paramValue = (par.paramValue.ToString().Length > dbFieldSize && dbFieldSize != -1) ? par.paramValue.ToString().Substring(0, dbFieldSize) : par.paramValue;
                                }
                                #endregion
                                #region stringConversion
                                //text and char - ADJUSTMENT TO UTF8TOWIN1252
                                if (dataType.Contains("character") || dataType == "text")
                                {
                                    // Character and text values are converted with
                                    // ConvertEncoding.Utf8toWin1252 after any truncation.
                                    par.paramValue = ConvertEncoding.Utf8toWin1252(par.paramValue.ToString());
                                }
                                #endregion
                            }
                            else
                            {
                                #region validity

                                // Column not found in the schema: a blank becomes a single space
                                // whatever the parameter's declared type.
                                if (par.paramValue == null || par.paramValue.ToString().Trim() == "")
                                {
                                    par.paramValue = " ";
                                }
                                else if (par.Type == DbType.Boolean)
                                {
                                    // A declared boolean is parsed from its text; anything other
                                    // than true or false, ignoring case, throws FormatException.
                                    par.paramValue = bool.Parse(par.paramValue.ToString());
                                }
                                else if (par.paramValue.GetType().ToString() == "System.String")
                                {
                                    // Other string values are re-encoded; non-string values are
                                    // bound unchanged.
                                    par.paramValue = ConvertEncoding.Utf8toWin1252(par.paramValue.ToString());
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            #region validity

                            // Without schema information the same three rules apply: blank to a
                            // single space, declared boolean parsed, strings re-encoded.
                            if (par.paramValue == null || par.paramValue.ToString().Trim() == "")
                            {
                                par.paramValue = " ";
                            }
                            else if (par.Type == DbType.Boolean)
                            {
                                par.paramValue = bool.Parse(par.paramValue.ToString());
                            }
                            else if (par.paramValue.GetType().ToString() == "System.String")
                            {
                                par.paramValue = ConvertEncoding.Utf8toWin1252(par.paramValue.ToString());
                            }
                        }
                        #endregion
                        #endregion

                        // AddWithValue lets Npgsql infer the database type from the final .NET
                        // value, so a blank numeric param sent as " " arrives as text (unless Typed
                        // sends it untyped).
                        Typed(cmd.Parameters.AddWithValue(par.paramName, par.paramValue), par);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on any parameter stops the loop; parameters already added stay on
                    // the command, and the exception is rethrown after logging.
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = "Error: ProcessParams. " + ex.Message, username = connInfo.webUserId });
                    throw;
                }
            }

        }

        /// <summary>
        /// Honours a declared type for a value that arrives as text (a key from a route, a filter
        /// value; every value through the relay, 015): it goes untyped, and PostgreSQL reads it as
        /// the type the statement needs. Text declared as text stays text.
        /// </summary>
        private static void Typed(NpgsqlParameter parameter, SqlParams par)
        {
            // Example: "42" with Type Int32 is sent untyped, so PostgreSQL can read it as an
            // integer for an integer column; with Type AnsiString, or with a non-string value,
            // Npgsql keeps the type it inferred.
            if (par.paramValue is string && par.Type != DbType.AnsiString) parameter.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown;
        }

        /// <summary>
        /// Encodes a counter as a fixed-width base-62 number after the prefix; the digit value is
        /// uidCounter + 1, so counter 0 yields digits "00001".
        /// </summary>
        public string CreateAbacusStyleUid(Int64 uidCounter, int maxNumOfChar, string prefix)
        {
            // Held as a double because each step divides by a power of 62; the results stay whole
            // numbers well within exact double range for these widths.
            double q = (uidCounter + 1);
            Int32 n = 0;
            string b = "";
            // The 62 digit symbols in order: 0 to 9 are values 0 to 9, A to Z are 10 to 35, a to z
            // are 36 to 61.
            string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            Int32 x = chars.Length;

            // P counts down from the width, so digits are written from the most significant place
            // to the least.
            Int32 P = maxNumOfChar;
            while (P > 0)
            {
                P -= 1;
                // How many times 62 to the power P fits in what is left: for counter 61, q is 62,
                // so at P = 1 the value is 1, and the digits come out "00010".
                double y = q / Math.Pow(x, P);
                n = (Int32)Math.Truncate(y);
                // If q is at least 62 to the power of the width, 916132832 for width 5, the first
                // digit exceeds 61 and Substring throws ArgumentOutOfRangeException.
                b += chars.Substring(n, 1);
                if (n > 0) {
                    // Removes the amount just encoded, leaving the remainder for the lower places;
                    // a zero digit leaves q unchanged.
                    q -= (n * Math.Pow(x, P));
                }

            }

            // The prefix is placed unchanged before the digits, so the result is always the prefix
            // length plus maxNumOfChar characters.
            return prefix + b;
        }
    }
}
