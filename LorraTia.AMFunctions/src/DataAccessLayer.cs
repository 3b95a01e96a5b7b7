/*
 * Builds SQL statements from dictionaries of column values, runs them through the LorraTia command
 * and query classes, and turns query results into rows of string fields. Each method creates a new
 * ConnectionInfo from the connection string and schema given to the constructor, so an instance
 * keeps no open connection between calls. The insert and update methods add generated column and
 * placeholder lists to SQL fragments that the caller supplies. GetRecords runs the caller's SQL
 * unchanged. When any step throws, the method throws a new Exception whose message starts with
 * "Error with Invoices: ". Otherwise msg is set to "Success".
 */
namespace LorraTia.AMFunctions {
    using System;
    using System.Collections.Generic;
    using LorraTia.DataAccessLayer.Commands;
    using LorraTia.DataAccessLayer.Common;
    using LorraTia.DataAccessLayer.Models;
    using LorraTia.DataAccessLayer.Query;

    public class DataAccessLayer {

        private string connStr = null;
        private string connSchema = "";

        /// <summary>
        /// The constructor only stores the two values. Nothing is opened or checked until one of
        /// the methods runs.
        /// </summary>
        public DataAccessLayer(string connstr, string connschema) {
            this.connStr = connstr;
            this.connSchema = connschema;
        }

        /// <summary>
        /// The statement is built as sql1 + SET clause + sql2. Column names are the dictionary keys
        /// exactly as given, and each placeholder is the key with its spaces removed and a colon in
        /// front. For example, sql1 "UPDATE t", key "Amt Paid" and sql2 " WHERE id = :id" give
        /// "UPDATE t SET  Amt Paid  = :AmtPaid WHERE id = :id".
        /// </summary>
        public bool UpdateRecord_old(string sql1, string sql2, Dictionary<string, Field> sqlUpdtParams, Dictionary<string, object> sqlParams, out string msg) {
            msg = "";
            bool status = false;
            string sqlFields = "";
            
            ICollection<SqlParams> parms = new List<SqlParams>();

            try {
                sqlFields = " SET ";
                foreach (KeyValuePair<string, Field> item in sqlUpdtParams) {
                    sqlFields = sqlFields + " " + item.Key + "  = ";
                    sqlFields = sqlFields + ":" + item.Key.Replace(" ", "")+",";

                    parms.Add(new SqlParams { paramName = ":" + item.Key.Replace(" ", ""), paramValue = item.Value.Val });

                }
                // This removes the comma left after the last assignment. If the dictionary is
                // empty, it removes the trailing space of " SET " instead.
                sqlFields = sqlFields.Substring(0, sqlFields.Length - 1);
                sql1 += sqlFields;
                sql1 += sql2;

                // The condition parameters are added after the SET values and keep their keys
                // exactly as given. The caller must use the same prefix for them that appears in
                // sql2.
                foreach(KeyValuePair<string, object> item in sqlParams) {
                    parms.Add(new SqlParams { paramName = item.Key, paramValue = item.Value });

                }

                ConnectionInfo cInfo = new ConnectionInfo("AM Functions", "AM Func Company", "AM Func HostName", connStr, 0, connSchema, ConnxType.ABACUSOLEDB);
                global::LorraTia.DataAccessLayer.Commands.Common c = new global::LorraTia.DataAccessLayer.Commands.Common(cInfo);
                bool result = c.UpdateAbacusDBwParams(sql1, parms, null);

                status = true;
                msg = "Success";

            }
            catch (Exception ex) {
                msg = "Error with Invoices: " + ex.Message;
                status = false;
                // The new Exception carries only the prefixed message, not the original exception
                // or its stack trace.
                throw new Exception(msg);
            }
            return status;
        }

        /// <summary>
        /// sql should end with the table name, for example "INSERT INTO t". The key "Client Name"
        /// becomes the column client_name (trimmed, lowercased, spaces turned into underscores) and
        /// the placeholder :ClientName. That gives "INSERT INTO t ( client_name ) VALUES
        /// (:ClientName)", after the last character of each list, a trailing comma, is cut before
        /// the parenthesis closes.
        /// </summary>
        public bool InsertRecord_old(string sql, Dictionary<string, Field> sqlParams, out string msg) {
            string flds = " (";
            string insvals = " VALUES (";
            bool status = false;

            ICollection<SqlParams> parms = new List<SqlParams>();

            try {
               
                foreach (KeyValuePair<string, Field> item in sqlParams) {
                    flds = flds + " " +item.Key.Trim().ToLower().Replace(" ","_") + " ,";
                    insvals = insvals + ":" + item.Key.Replace(" ", "")+",";

                    // The DbType is chosen from the full name of the declared Type: System.Boolean
                    // maps to Boolean, System.Int32 to Int32, and any other type to AnsiString.
                    // The value itself is always sent as a string.
                    parms.Add(new SqlParams { paramName = ":" + item.Key.Replace(" ", ""), paramValue = item.Value.Val.ToString(), Type = item.Value.Type.ToString()=="System.Boolean" ? System.Data.DbType.Boolean : item.Value.Type.ToString() == "System.Int32" ? System.Data.DbType.Int32:System.Data.DbType.AnsiString });

                }
                flds = flds.Substring(0, flds.Length - 1) + ")";
                insvals = insvals.Substring(0, insvals.Length - 1) + ")";
                sql += flds;
                sql += insvals;

                ConnectionInfo cInfo = new ConnectionInfo("AM Functions", "AM Func Company", "AM Func HostName", connStr, 0, connSchema, ConnxType.ABACUSOLEDB);
                global::LorraTia.DataAccessLayer.Commands.Common c = new global::LorraTia.DataAccessLayer.Commands.Common(cInfo);
                object obj = c.InsertAbacusDB(sql, parms, null, "PK");

                status = true;
                msg = "Success";

            }
            catch (Exception ex) {
                msg = "Error with Invoices: " + ex.Message;
                status = false;
                throw new Exception(msg);
            }
            return status;
        }
        /// <summary>
        /// Builds the same column and VALUES lists as InsertRecord_old, but passes the values as
        /// objects instead of converting them to strings. The caller picks the last argument to
        /// InsertAbacusDB; when pkName is null, "None" is passed.
        /// </summary>
        public bool InsertRecordAsObjects(string sql, Dictionary<string, SaveField> sqlParams, out string msg, string pkName = null) {
            string flds = " (";
            string insvals = " VALUES (";
            bool status = false;
            

            ICollection<SqlParams> parms = new List<SqlParams>();

            try {

                foreach (KeyValuePair<string, SaveField> item in sqlParams) {
                    flds = flds + " " + item.Key.Trim().ToLower().Replace(" ", "_") + " ,";
                    insvals = insvals + ":" + item.Key.Replace(" ", "") + ",";

                    // The DbType is still chosen from the full name of the declared Type, not from
                    // the runtime type of Val.
                    parms.Add(new SqlParams { paramName = ":" + item.Key.Replace(" ", ""), paramValue = item.Value.Val, Type = item.Value.Type.ToString() == "System.Boolean" ? System.Data.DbType.Boolean : item.Value.Type.ToString() == "System.Int32" ? System.Data.DbType.Int32 : System.Data.DbType.AnsiString });

                }
                flds = flds.Substring(0, flds.Length - 1) + ")";
                insvals = insvals.Substring(0, insvals.Length - 1) + ")";
                sql += flds;
                sql += insvals;

                

                ConnectionInfo cInfo = new ConnectionInfo("AM Functions", "AM Func Company", "AM Func HostName", connStr, 0, connSchema, ConnxType.ABACUSOLEDB);
                global::LorraTia.DataAccessLayer.Commands.Common c = new global::LorraTia.DataAccessLayer.Commands.Common(cInfo);
                object obj = c.InsertAbacusDB(sql, parms, null, pkName ?? "None");

                status = true;
                msg = "Success";

            }
            catch (Exception ex) {
                msg = "Error with Invoices: " + ex.Message;
                status = false;
                throw new Exception(msg);
            }
            return status;
        }

        /// <summary>
        /// Works like UpdateRecord_old, except that column names are normalized as in the insert
        /// methods and values are passed as objects. For example, the key "Amt Paid" becomes
        /// "amt_paid  = :AmtPaid".
        /// </summary>
        public bool UpdateRecordAsObject(string sql1, string sql2, Dictionary<string, SaveField> sqlUpdtParams, Dictionary<string, object> sqlParams, out string msg) {
            msg = "";
            bool status = false;
            string sqlFields = "";

            ICollection<SqlParams> parms = new List<SqlParams>();

            try {
                sqlFields = " SET ";
                foreach (KeyValuePair<string, SaveField> item in sqlUpdtParams) {
                    sqlFields = sqlFields + " " + item.Key.Trim().ToLower().Replace(" ", "_") + "  = ";
                    sqlFields = sqlFields + ":" + item.Key.Replace(" ", "") + ",";

                    // Unlike in the inserts, no DbType is set here, so SaveField.Type is not used
                    // for updates.
                    parms.Add(new SqlParams { paramName = ":" + item.Key.Replace(" ", ""), paramValue = item.Value.Val });

                }
                sqlFields = sqlFields.Substring(0, sqlFields.Length - 1);
                sql1 += sqlFields;
                sql1 += sql2;

                foreach (KeyValuePair<string, object> item in sqlParams) {
                    parms.Add(new SqlParams { paramName = item.Key, paramValue = item.Value });

                }

                ConnectionInfo cInfo = new ConnectionInfo("AM Functions", "AM Func Company", "AM Func HostName", connStr, 0, connSchema, ConnxType.ABACUSOLEDB);
                global::LorraTia.DataAccessLayer.Commands.Common c = new global::LorraTia.DataAccessLayer.Commands.Common(cInfo);
                bool result = c.UpdateAbacusDBwParams(sql1, parms, null);

                status = true;
                msg = "Success";

            }
            catch (Exception ex) {
                msg = "Error with Invoices: " + ex.Message;
                status = false;
                throw new Exception(msg);
            }
            return status;
        }

        /// <summary>
        /// The parameter keys are passed exactly as given. Each returned dictionary becomes a Row
        /// keyed by the uppercased column name, so callers look fields up as, for example,
        /// "CLIENT_NAME", whatever case the query returns.
        /// </summary>
        public List<Row> GetRecords(string sql, Dictionary<string, object> sqlParams, out string msg) {
            List<Row> results = new List<Row>();

            try {
                ICollection<SqlParams> parms = new List<SqlParams>();

                foreach (KeyValuePair<string, object> item in sqlParams) {
                    parms.Add(new SqlParams { paramName = item.Key, paramValue = item.Value });

                }

                ConnectionInfo cInfo = new ConnectionInfo("AM Functions", "AM Func Company", "AM Func HostName", connStr, 0, connSchema, ConnxType.ABACUSOLEDB);
                global::LorraTia.DataAccessLayer.Query.Common c = new global::LorraTia.DataAccessLayer.Query.Common(cInfo);
                List<Dictionary<string, string>> recs = c.QueryAbacusDB(sql, parms);

                foreach (Dictionary<string, string> recsitem in recs) {
                    Row r = new Row();
                    r.fields = new Dictionary<string, Field>();
                    
                    foreach (KeyValuePair<string, string> item in recsitem) {
                        Field f = new Field();
                        f.Val = item.Value;
                        f.Type = item.Value.GetType();
                        // Add throws when two column names match after uppercasing, such as Id and
                        // ID. That error reaches the caller as the wrapped exception below.
                        r.fields.Add(item.Key.ToUpper(), f);
                    }
                    results.Add(r);
                }
            }
            catch (Exception ex) {
                msg = "Error with Invoices: " + ex.Message;
                throw new Exception(msg);
            }
            msg = "Success";
            return results;
        }

        /// <summary>
        /// Holds a value as a string together with the Type that InsertRecord_old uses to pick a
        /// DbType. GetRecords fills Type from the runtime type of the value.
        /// </summary>
        public class Field { 
            public string Val { get; set; }
            public Type Type { get; set; }
        }

        /// <summary>
        /// Like Field, but the value is held as an object so that non-string values reach the
        /// insert and update commands without conversion.
        /// </summary>
        public class SaveField {
            public object Val { get; set; }
            public Type Type { get; set; }
        }

        public class Row {
            public Dictionary<string, Field> fields { get; set; }

        }

        public class SQLMetadata {

            public string sqlstmt { get; set; }
            public List<string> paramnames { get; set; }
            public List<Type> paramvals { get; set; }

        }
    }
}
