/*
 * Wraps PostgreSQL access through Npgsql. Each database method opens its own connection from the
 * ConnectionInfo given to the constructor and disposes it before returning, except GetTableRdr,
 * whose reader owns its connection. Callers pass SQL text plus a Parameters list, and
 * processParameters turns that list into command parameters. Results come back as objects mapped
 * by property name, row dictionaries, a scalar or an affected-row count. InsertAbacusDBAndSetUid
 * alone runs several statements in one transaction: it locks and advances a counter in the lawsys
 * table to build a base-62 Uid for the inserted row.
 */
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TeltaLix
{
    public class PostgresDML
    {
        /// <summary>
        /// Accepts a bare name, or one dot-qualified name, made of letters, digits and underscores
        /// and not starting with a digit. For example, "lawsys" and "public.my_proc" match, while
        /// "a.b.c", "1abc" and "x; drop" do not. Used for names spliced into SQL text, where a
        /// parameter cannot stand in for an identifier.
        /// </summary>
        private static readonly Regex SqlIdentifier = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$");

        /// <summary>
        /// Throws ArgumentException for null or any name the pattern rejects, and returns silently
        /// otherwise, so callers run it before building SQL.
        /// </summary>
        private static void CheckIdentifier(string name)
        {
            if (name == null || !SqlIdentifier.IsMatch(name))
                throw new ArgumentException("Invalid SQL identifier: " + name);
        }

        /// <summary>
        /// We need generate a custom Uid inserted into the database as primary key.
        /// We will get and update the UID COUNTER in a transaction before generate a unique user ID.
        /// The lawsys table is the placeholder for this counter.
        /// Assumption: the parameter list has a parameter u_id
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns>string new Uid</returns>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public string InsertAbacusDBAndSetUid(
            string sql,
            Parameters parameters,
            string UidCounterFieldName,
            out long newPk)
        {
            // newPk stays -1 until the insert returns a key. The steps run in one transaction:
            // lock the counter row, read the counter and the MYUDN prefix, build the Uid, run the
            // caller's insert with u_id replaced, then store counter + 1 and commit. The caller's
            // sql must return the new primary key as its single result, for example through
            // RETURNING, and parameters should hold an entry named u_id to receive the Uid.
            newPk = -1;
            // The field name is spliced into three statements below, so it is validated before any
            // connection is opened.
            CheckIdentifier(UidCounterFieldName);
            //Open connection and transaction scope
            using (var conn = new NpgsqlConnection(connectionInfo.connectionString))
            {
                conn.Open();
                // All counter and insert commands run on this connection, so commit or rollback
                // decides whether the insert and the counter change persist together.
                NpgsqlTransaction trans = conn.BeginTransaction();

                try
                {
                    #region Set Lock for Counter Record

                    NpgsqlCommand cmdLock = conn.CreateCommand();
                    cmdLock.CommandTimeout = connectionInfo.connectionTimeOut;
                    // Setting the field to itself changes no data, but PostgreSQL still takes row
                    // locks on lawsys and holds them until this transaction ends. A concurrent
                    // caller therefore blocks here instead of reading the same counter value and
                    // issuing a duplicate Uid.
                    string sqlLock = " UPDATE lawsys set " + UidCounterFieldName + " = " + UidCounterFieldName + "; ";
                    cmdLock.CommandText = sqlLock;
                    int resultCountLock = cmdLock.ExecuteNonQuery();
                    cmdLock.Dispose();

                    #endregion Set Lock for Counter Record

                    #region Get UID counter and 64 chars

                    //Get the Uid Counter
                    NpgsqlCommand cmdUid = conn.CreateCommand();
                    cmdUid.CommandTimeout = connectionInfo.connectionTimeOut;
                    string sqlUid = " Select " + UidCounterFieldName + " from lawsys; ";
                    cmdUid.CommandText = sqlUid;
                    // If the scalar's text does not parse as a long, the counter becomes -1, which
                    // CreateAbacusStyleUid turns into the value 0.
                    long UidCounter = long.TryParse(cmdUid.ExecuteScalar().ToString(), out long value) ? value : -1;
                    cmdUid.Dispose();

                    //Get the volume number 64 char
                    NpgsqlCommand cmdUidPrefix = conn.CreateCommand();
                    cmdUidPrefix.CommandTimeout = connectionInfo.connectionTimeOut;
                    // MYUDN is read as text and becomes the literal prefix of the Uid built in
                    // this call.
                    string sqlUidPrefix = " Select MYUDN from lawsys; ";
                    cmdUidPrefix.CommandText = sqlUidPrefix;
                    string Uid64Prefix = cmdUidPrefix.ExecuteScalar().ToString();
                    cmdUidPrefix.Dispose();

                    // Five base-62 digits of UidCounter + 1 follow the prefix. With UidCounter =
                    // 61 and prefix P, the Uid is P00010.
                    string newUid = CreateAbacusStyleUid(UidCounter, 5, Uid64Prefix);

                    #endregion Get UID counter and 64 chars

                    //Tmp Dic to house Uid
                    Dictionary<string, string> substitutions = new Dictionary<string, string>
                    {
                        { "u_id", newUid }
                    };

                    NpgsqlCommand cmdInsert = new NpgsqlCommand(sql, conn);
                    // Overwrites the value of the parameter named exactly u_id with the new Uid.
                    // This writes into the caller's Parameters object, so that object still holds
                    // the Uid after the call.
                    processParameters(cmdInsert, parameters, substitutions);
                    // Convert.ToInt64 accepts the key whether it comes back as int or bigint. A
                    // NULL key throws InvalidCastException, which leads to the rollback below.
                    newPk = Convert.ToInt64(cmdInsert.ExecuteScalar()); //Primary Key
                    Console.WriteLine("new auto incr PK: {0}", newPk);

                    //Update the Uid Counter

                    NpgsqlCommand cmdUpdate = conn.CreateCommand();
                    cmdUpdate.CommandTimeout = connectionInfo.connectionTimeOut;
                    // Stores the same value that was encoded into the Uid (UidCounter + 1). After
                    // the example above, the next caller reads 62 and encodes 63. The number
                    // formatted into the SQL comes from the parsed long, not from caller input.
                    string sqlUpdateUid = string.Format(" UPDATE lawsys set {0} = {1}; ", UidCounterFieldName, (UidCounter + 1));
                    cmdUpdate.CommandText = sqlUpdateUid;
                    int resultCountUpdate = cmdUpdate.ExecuteNonQuery();
                    cmdUpdate.Dispose();

                    cmdInsert.Dispose();

                    // Commit makes the insert and the new counter visible together and releases
                    // the lock taken at the start.
                    trans.Commit();
                    return newUid;
                }
                catch
                {
                    // Rollback undoes the insert and any counter change and releases the lock; the
                    // bare throw rethrows the original exception with its stack.
                    trans.Rollback();
                    throw;
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes uidCounter + 1 in base 62 with the digit alphabet 0-9, A-Z, a-z, most significant
        /// digit first. The result is padded with '0' to exactly maxNumOfChar digits and appended
        /// to prefix; a maxNumOfChar of 0 returns the prefix alone. Values of 62^maxNumOfChar or
        /// more (916,132,832 for five digits) make the first quotient exceed 61, and Substring then
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public string CreateAbacusStyleUid(long uidCounter, int maxNumOfChar, string prefix)
        {
            double decId = uidCounter + 1;
            int nVal;
            string retVal = "";

            string sConvertChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            int sCnumUids = sConvertChars.Length;

            while (maxNumOfChar > 0)
            {
                maxNumOfChar -= 1;
                // Each pass takes the quotient by the next lower power of 62; double arithmetic
                // stays exact at these magnitudes. Example with decId 3845 and five digits: 62^4
                // and 62^3 give 0, 3844 gives 1 and leaves 1, 62 gives 0, and 1 gives 1, so the
                // digits are 00101.
                double calcVal = Math.Truncate(decId / Math.Pow(62, maxNumOfChar));
                nVal = (int)calcVal;
                retVal = retVal + sConvertChars.Substring(nVal, 1);
                // A nonzero digit's share is removed, leaving the remainder for the lower
                // positions; a zero digit needs no subtraction.
                if (nVal > 0)
                {
                    decId -= (nVal * Math.Pow(62, maxNumOfChar));
                }
            }
            return prefix + retVal; //return the remainder or whatever is left
        }

        /// <summary>
        /// Returns the reader's column name at ordinalPos as is; an ordinal outside the row's
        /// columns makes GetName throw.
        /// </summary>
        public string FindSpecialFieldName(NpgsqlDataReader rdr, int ordinalPos)
        {
            string name = rdr.GetName(ordinalPos);

            return name;
        }

        /// <summary>
        /// Set only by the constructor. Every database method here builds a new NpgsqlConnection
        /// from connectionString. connectionTimeOut is applied only to the lock, counter, prefix
        /// and counter-update commands on lawsys.
        /// </summary>
        private ConnectionInfo connectionInfo { get; set; }

        public PostgresDML(ConnectionInfo _connectionInfo)
        {
            connectionInfo = _connectionInfo;
        }

        /// <summary>
        /// Maps each row to a new T by matching T's public properties to column names through
        /// ContainsColumn. Columns without a matching property are ignored, and properties without
        /// a matching column keep what T's constructor set. Non-null values are assigned as the
        /// provider returns them, without conversion, so a bigint column mapped to an int property
        /// makes SetValue throw. Errors from opening the connection or adding parameters occur
        /// before the try and are not wrapped. Errors during execution or mapping are rethrown with
        /// s in the message.
        /// </summary>
        public List<T> Query<T>(string sqlString, Parameters parameters = null) where T : new()
        {
            string s = "";
            List<T> data = new List<T>();

            //Open connection and transaction scope
            using (var conn = new NpgsqlConnection(connectionInfo.connectionString))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sqlString, conn))
                {
                    processParameters(cmd, parameters);

                    //Execute recordSet; auto map to object;
                    try
                    {
                        var rdr = cmd.ExecuteReader();

                        while (rdr.Read())
                        {
                            //call the constructor for type of t - that is "data type" of the query in this instance
                            T item = new T();
                            //for each data item from the recordset, there are columns - the columns diictate the names
                            //of the properties of the object
                            foreach (PropertyInfo pi in item.GetType().GetProperties())
                            {
                                // s records the property being handled, plus the column value and
                                // its runtime type once matched, only for the error message below.
                                s = string.Format("{0} {1}", pi.Name, pi.PropertyType);
                                if (ContainsColumn(rdr, pi.Name)) // do the property/column names match????
                                {
                                    //Type
                                    s = string.Format("{0} {1} {2} {3} ", pi.Name, pi.PropertyType, rdr[pi.Name], rdr[pi.Name].GetType());
                                    Type ty = pi.PropertyType;                                                      // set type to the type of the property

                                    // Handles SQL NULL. String properties get "" instead of null.
                                    // Non-nullable value types get their default from
                                    // Activator.CreateInstance, for example 0, false or
                                    // DateTime.MinValue. Nullable value types and other reference
                                    // types stay null.
                                    if (rdr[pi.Name] == DBNull.Value)                                                // if the value in column is NULL then ...
                                    {
                                        pi.SetValue(item, rdr[pi.Name] == DBNull.Value ? null : rdr[pi.Name]);   //set the value to null
                                        //If Not Int,Bool,Date,bytes...is just a string
                                        if (ty == typeof(string))                         // if property is a string then ..
                                            pi.SetValue(item, "");                      // - value is "" NOT null
                                        else if (ty.IsValueType && Nullable.GetUnderlyingType(ty) == null)
                                        {
                                            //This is only for non nullable int ,datetime , etc.
                                            pi.SetValue(item, Activator.CreateInstance(ty));
                                        }
                                        
                                    }
                                    else
                                        pi.SetValue(item, rdr[pi.Name] == DBNull.Value ? null : rdr[pi.Name]);      // otherwise - set the value to the value "row[pi.Name]" in the data row
                                }
                            }

                            data.Add(item); // add the constructed typed "item" to the list data
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Error: unable to excute SQL statement or map results. " + s + " ", ex);
                    }
                    finally
                    {
                        cmd.Dispose();
                        conn.Dispose();
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Returns one dictionary per row keyed by column name, with values as the provider returns
        /// them; SQL NULL stays DBNull.Value rather than null. If two columns share a name, the
        /// later one overwrites the earlier in that row. parameters may be null, since
        /// processParameters returns early.
        /// </summary>
        public List<Dictionary<string, object>> Query(string sqlString, Parameters parameters)
        {
            List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();

            //Open connection and transaction scope
            using (var conn = new NpgsqlConnection(connectionInfo.connectionString))
            {
                conn.Open();

                using (var cmd = new NpgsqlCommand(sqlString, conn))
                {
                    processParameters(cmd, parameters);

                    try
                    {
                        var rdr = cmd.ExecuteReader();

                        while (rdr.Read())
                        {
                            Dictionary<string, object> row = new Dictionary<string, object>();
                            for (int i = 0; i < rdr.FieldCount; i++)
                            {
                                row[rdr.GetName(i)] = rdr.GetValue(i);
                            }
                            data.Add(row);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Error: unable to excute SQL statement or map results.", ex);
                    }
                    finally
                    {
                        cmd.Dispose();
                        conn.Dispose();
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Calls the procedure with every parameter as a colon placeholder followed by the literal
        /// 'result', then fetches all rows from the cursor named "result" in the same command text.
        /// The fetch only succeeds if the procedure opened a cursor of that name. Only the
        /// DataSet's second table is returned, with each value converted by ToString, so SQL NULL
        /// becomes an empty string. parameters must not be null here, because GetArguments reads
        /// its list before any check.
        /// </summary>
        public List<Dictionary<string, object>> QuerySP(string storedProc, Parameters parameters)
        {
            List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
            CheckIdentifier(storedProc);

            using (var conn = new NpgsqlConnection(connectionInfo.connectionString))
            {
                conn.Open();

                NpgsqlCommand cmd = conn.CreateCommand();
                //Build args
                string parms = GetArguments(parameters);

                // Example with parameters a and b: CALL proc(:a, :b, 'result'); fetch all in
                // "result";
                cmd.CommandText = " CALL " + storedProc + "(" + parms + "); fetch all in \"result\";  ";

                processParameters(cmd, parameters);
                try
                {
                    using (var da = new NpgsqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        da.Fill(ds);

                        foreach (DataRow row in ds.Tables[1].Rows)
                        {

                            Dictionary<string, object> dataRow = new Dictionary<string, object>();

                            foreach (DataColumn col in ds.Tables[1].Columns)
                            {
                                Console.WriteLine(row[col.ColumnName].ToString());
                                dataRow.Add(col.ColumnName, row[col.ColumnName].ToString());
                            }
                            data.Add(dataRow);
                        }
                    }
                    cmd.Dispose();
                    return data;
                }
                catch (Exception ex)
                {
                    throw new Exception("Error: unable to excute SQL statement or map results.", ex);
                }
                finally
                {
                    cmd.Dispose();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Produces ":name, " for each parameter in list order and always ends with 'result', so an
        /// empty list yields just 'result'. The list order becomes the procedure's argument order,
        /// so it must follow the procedure signature.
        /// </summary>
        private string GetArguments(Parameters sqlParams)
        {
            string parms = "";
            if (sqlParams.parameter.Count() > 0)
            {
                foreach (var parm in sqlParams.parameter)
                {
                    parms = parms + ":" + parm.parameterName + ", ";
                }
            }
            parms += "'result'";
            return parms;
        }

        /// <summary>
        /// Returns the first column of the first row. The result is null when the statement yields
        /// no rows and DBNull.Value when that value is SQL NULL. The finally block disposes only
        /// after the value has been read.
        /// </summary>
        public object ExecuteScalar(string sqlString, Parameters parameters)
        {
            //Open connection and transaction scope
            using (var conn = new NpgsqlConnection(connectionInfo.connectionString))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sqlString, conn))
                {
                    processParameters(cmd, parameters);
                    try
                    {
                        return cmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Error: unable to excute SQL statement or map results.", ex);
                    }
                    finally
                    {
                        cmd.Dispose();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the row count the provider reports. Failures during execution are wrapped, while
        /// failures opening the connection or adding parameters propagate unwrapped.
        /// </summary>
        public int ExecuteNonQuery(string sqlString, Parameters parameters)
        {
            int resultCount = -1;

            using (var conn = new NpgsqlConnection(connectionInfo.connectionString))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sqlString, conn))
                {
                    processParameters(cmd, parameters);
                    try
                    {
                        resultCount = cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Error: unable to excute SQL statement.", ex);
                    }
                    finally
                    {
                        cmd.Dispose();
                        conn.Dispose();
                    }
                }
            }
            return resultCount;
        }

        /// <summary>
        /// Returns an open reader over the named table through TableDirect, or null without
        /// connecting when cTableName is null. CommandBehavior.CloseConnection ties the connection
        /// to the reader, so the caller must close or dispose the reader to release it.
        /// </summary>
        public NpgsqlDataReader GetTableRdr(string cTableName)
        {
            NpgsqlDataReader resultData = null;
            NpgsqlConnection conn = new NpgsqlConnection(connectionInfo.connectionString);

            if (conn != null)
                if (cTableName != null)
                {
                    conn.Open();
                    using (var cmd = new NpgsqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = cTableName;
                        cmd.CommandType = CommandType.TableDirect;
                        resultData = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    }
                }

            return resultData;
        }

        /// <summary>
        /// Adds the parameters to the command, applying any substitutions first.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="parameters"></param>
        /// <param name="substitutions"></param>
        private void processParameters(NpgsqlCommand cmd, Parameters parameters, Dictionary<string, string> substitutions = null)
        {
            // Adds each entry to cmd with AddWithValue, so Npgsql infers the type from the value.
            // The caller's Parameter objects are changed: substituted values and the null-to-empty
            // replacement remain after the call. A null parameters adds nothing.
            if (parameters == null)
                return;
            foreach (var param in parameters.parameter)
            {
                //Do any substitutions - used for identity column values
                if (substitutions != null)
                {
                    foreach (var sub in substitutions)
                    {
                        // Names are compared exactly, including case; for InsertAbacusDBAndSetUid
                        // only the entry named u_id is replaced.
                        if (sub.Key == param.parameterName)
                        {
                            param.parameterValue = sub.Value;
                        }
                    }
                }

                // A null value is sent as an empty string rather than SQL NULL.
                param.parameterValue = param.parameterValue == null ? "" : param.parameterValue;

                cmd.Parameters.AddWithValue(param.parameterName, param.parameterValue);
            }
        }//end processParameters()

        /// <summary>
        /// Picks a placeholder by the value's runtime type. string and char give a single space,
        /// bool gives false, DateTime gives DBNull.Value, and int, long, float, double and short
        /// give the int 0. Anything else gives a single space. A null val throws
        /// NullReferenceException at the first GetType call.
        /// </summary>
        private object SubstituteDefault(object val)
        {
            if (val.GetType() == typeof(string) || val.GetType() == typeof(string) || val.GetType() == typeof(char))
                return " ";
            else if (val.GetType() == typeof(bool) || val.GetType() == typeof(bool))
                return false;
            else if (val.GetType() == typeof(DateTime))
                return DBNull.Value;
            else if (val.GetType() == typeof(int) || val.GetType() == typeof(long) || val.GetType() == typeof(float) || val.GetType() == typeof(double) || val.GetType() == typeof(short))
                return 0;
            else
                return " ";
        }

        /// <summary>
        /// Opens the connection synchronously and awaits only the statement itself. No row count is
        /// returned, and wrapped errors surface when the returned Task is awaited.
        /// </summary>
        public async Task NonQueryAsync(string sqlString, Parameters parameters)
        {
            int resultCount = -1;

            using (var conn = new NpgsqlConnection(connectionInfo.connectionString))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sqlString, conn))
                {
                    processParameters(cmd, parameters);
                    try
                    {
                        resultCount = await cmd.ExecuteNonQueryAsync();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Error: unable to excute SQL statement.", ex);
                    }
                    finally
                    {
                        cmd.Dispose();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Truncates string parameter values to the maximum length of their character columns.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="t"></param>
        /// <param name="postgresDML_Schema"></param>
        public void ParameterTruncate(Parameters parameters, Type t, PostgresDML_Schema postgresDML_Schema)
        {
            // For each parameter, looks up the column named like the parameter on type t through
            // postgresDML_Schema. A string value longer than character_maximum_length is cut when
            // the column's data_type contains "char" in any case, as in "character varying"; with
            // limit 10, "ABCDEFGHIJKL" becomes "ABCDEFGHIJ". Values change in place, so this must
            // run before the Parameters object reaches an execute method. Any exception, including
            // one from the lookup, is wrapped.
            try
            {
                foreach (var parm in parameters.parameter)
                {
                    var colWidthDetail = postgresDML_Schema.GetDBFieldProperties(t, parm.parameterName);

                    string parmVal = parm.parameterValue as string;

                    if (parmVal != null)
                    {
                        if (colWidthDetail.data_type.ToLower().Contains("char"))
                            if (parm.parameterValue.ToString().Length > colWidthDetail.character_maximum_length)
                            {
                                parmVal = parmVal.Substring(0, colWidthDetail.character_maximum_length);
                                parm.parameterValue = parmVal;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error in Param truncation. ", ex);
            }
        }//end ParameterTruncate()

        /// <summary>
        /// This is needed when access a field directly by name
        /// or if you have a query and the queried fieldname can
        /// match the expected object's property then they don't need to be mapped to the object.
        /// </summary>
        /// <param name="dataReader"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static bool ContainsColumn(NpgsqlDataReader dataReader, string columnName)
        {
            // Only IndexOutOfRangeException counts as a missing column; any other exception from
            // GetOrdinal reaches the caller.
            try
            {
                // GetOrdinal throws if it doesn't exist
                return dataReader.GetOrdinal(columnName) >= 0;
            }
            catch (IndexOutOfRangeException) { }
            return false;
        }
    }
}
