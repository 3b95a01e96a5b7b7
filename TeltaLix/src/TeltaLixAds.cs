/*
 * Wraps a PostgreSQL database for a sync job: it stores per-operator JSON status rows in
 * lawpersist, maps local record ids to exid values in lawgraph, and reads settings from lawsysini.
 * Connect opens a long-lived main connection and an optional second one. It must run before
 * lawgraphHasTimeStamp is set and before GetSysIniValue can read through the second connection.
 * The save, lookup and remove methods instead open a short-lived connection from the stored
 * connection string on each call. The lawgraph methods all upper-case and trim the operator and
 * lower-case and trim the email address, so writes and lookups match. The extension class reads
 * reader fields by name or position and falls back to empty or default values.
 */
using System;
using System.IO;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Runtime.InteropServices;

using Npgsql;
using Postgres.Data.Provider;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TeltaLix
{
    public class TeltaLixAds
    {
        /// <summary>
        /// Built once in the constructor from the connection string and schema; SetConnStr does not
        /// rebuild it, so it keeps the constructor's string.
        /// </summary>
        public PostgresDML postgresDML;
        public Action<string> log;

        /// <summary>
        /// Main connection string, used for dbCon and for every per-call connection in the
        /// lawpersist and lawgraph methods.
        /// </summary>
        private String connStr;
        /// <summary>
        /// Optional; when null, Connect leaves dbFTCon closed.
        /// </summary>
        private String connFTStr;
        private String connSchema;

        /// <summary>
        /// Null means not connected; GetAdsConnection calls Connect whenever it finds this null.
        /// </summary>
        public NpgsqlConnection dbCon;
        /// <summary>
        /// Only the settings lookups in GetSysIniValue read through this connection.
        /// </summary>
        public NpgsqlConnection dbFTCon;  // Full connection to postgres DB

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetDllDirectory", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern bool SetDllDirectory(string path);
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllName);

        /// <summary>
        /// Stays false until a successful Connect probes the table. It decides whether SaveExchID
        /// writes time_stamp and whether the lookups read it back.
        /// </summary>
        public bool lawgraphHasTimeStamp = false;

        /// <summary>
        /// Opens nothing; every argument is optional, and a connection only appears after Connect
        /// or a call that goes through GetAdsConnection.
        /// </summary>
        public TeltaLixAds(string connStr = null, string connFTStr = null, String schema = null, Action<String> log = null)
        {
            this.connStr = connStr;
            dbCon = null;
            this.connFTStr = connFTStr;
            dbFTCon = null;
            connSchema = schema;
            postgresDML = new PostgresDML(new ConnectionInfo("", "", "", this.connStr, 0, schema));
            this.log = log;
        }

        /// <summary>
        /// The new strings take effect at the next Connect and at the next per-call connection,
        /// while an already open dbCon keeps the old one. Passing only one argument clears
        /// connFTStr, so the next Connect opens no second connection.
        /// </summary>
        public void SetConnStr(string connStr, string connFTStr=null)
        {
            this.connStr = connStr;
            this.connFTStr = connFTStr;
        }

        // Probe whether a lawgraph column exists. Rerun per connection so
        // timestamp writes only happen when the column is there.
        private bool CheckLawgraphHasColumn(string columnName)
        {
            string q = "select exists (select 1 from information_schema.columns " +
                       "where table_name = 'lawgraph' and column_name = :col)";
            NpgsqlParameter[] p = { new NpgsqlParameter("col", columnName) };
            object result = AdsPGHelper.ExecuteScalar(dbCon, CommandType.Text, q, p);
            // A null or non-boolean result counts as the column being absent.
            return (result is bool) && (bool)result;
        }

        /// <summary>
        /// Errors are caught and logged, not thrown; the caller learns of failure only from the
        /// false return. pathLocation only switches on the error file, and the text goes to
        /// ESlogfile.
        /// </summary>
        public bool Connect(string pathLocation=null, string ESlogfile=null)
        {
            // Closes any earlier connections so a repeated Connect replaces them rather than
            // leaking them.
            Disconnect();

            try
            {
                dbCon = new NpgsqlConnection(this.connStr);
                dbCon.Open();
                if (connFTStr != null)
                {
                    dbFTCon = new NpgsqlConnection(this.connFTStr);
                    dbFTCon.Open();
                }
            }
            catch (NpgsqlException ex)
            {
                // Npgsql errors get the error code and the serialized inner exception; any other
                // exception gets the plainer message built below.
                var errorMsg = AdsErrorMsg(ex, "TeltaLixAds.Connect()");
                LogLine(errorMsg);
                WriteTextFile(pathLocation, ESlogfile, errorMsg);
                // If the main connection opened but the second failed, this closes the main one
                // too, so Connect returns false rather than leave half a connection.
                Disconnect();
            }
            catch (System.Exception ex)
            {
                var errorMsg = $"Error in TeltaLixAds.Connect():\r\n{ex.Message}\r\nTarget: {ex.TargetSite}\r\nSource: {ex.Source}\r\nStack: {ex.StackTrace}";
                LogLine(errorMsg);
                WriteTextFile(pathLocation, ESlogfile, errorMsg);
                Disconnect();
            }

            // Runs only on success; after a failure the flag keeps whatever value the last
            // successful Connect gave it.
            if (dbCon != null)
                lawgraphHasTimeStamp = CheckLawgraphHasColumn("time_stamp");

            return dbCon != null;
        }

        public void Disconnect()
        {
            if (dbCon != null)
            {
                dbCon.Close();
                dbCon = null;
            }
            if (dbFTCon != null)
            {
                dbFTCon.Close();
                dbFTCon = null;
            }
        }

        /// <summary>
        /// Can still return null, because Connect swallows its errors.
        /// </summary>
        public NpgsqlConnection GetAdsConnection()
        {
            if (dbCon == null)
            {
                Connect();
            }

            return dbCon;
        }

        /// <summary>
        /// TableDirect treats the command text as a table name and reads the whole table. The
        /// result is null when there is no connection or no name. The command is disposed but the
        /// reader stays open on the shared dbCon, so the caller owns it and must close it.
        /// </summary>
        public NpgsqlDataReader GetLawTableRdr(String cTableName)
        {
            NpgsqlDataReader rdr = null;
            GetAdsConnection();
            if (dbCon != null && cTableName != null)
            {
                using (NpgsqlCommand command = new NpgsqlCommand())
                {
                    command.Connection = dbCon;
                    command.CommandText = cTableName;
                    command.CommandType = CommandType.TableDirect;
                    rdr = command.ExecuteReader();
                }
            }

            return rdr;
        }

        //the issue with this is that it is a method of this class instead of the reader class
        public String FieldGet(NpgsqlDataReader rdr, int fieldpos)
        {
            // Returns "" for a null reader, for a negative position (FieldPos gives -1 for a
            // missing column), and for DBNull or any non-string value, because the cast throws and
            // the catch resets it.
            String fieldvalue = "";
            if (rdr != null && fieldpos > -1)
            {
                try
                {
                    fieldvalue = (String)rdr.GetValue(fieldpos);
                }
                catch (Exception)
                {
                    fieldvalue = "";
                }
            }

            return fieldvalue;
        }

        /// <summary>
        /// Hands over dbCon as it is after GetAdsConnection, which is null if connecting failed.
        /// </summary>
        public NpgsqlDataReader ExecuteSQLReader(String command, NpgsqlParameter[] parameters=null)
        {
            GetAdsConnection();
            NpgsqlDataReader rdr = AdsPGHelper.ExecuteReader(dbCon, CommandType.Text, command, parameters);

            return rdr;
        }

        /// <summary>
        /// Does not connect on its own, so it returns "" unless Connect already succeeded; a count
        /// of 42 gives "42 records".
        /// </summary>
        public String AdsTestMember()
        {
            String returnStr = "";
            if (dbCon != null)
            {
                using (NpgsqlCommand command = new NpgsqlCommand())
                {
                    String queryString = "select count(*) from law3";
                    command.Connection = dbCon;
                    command.CommandText = queryString;
                    command.CommandType = CommandType.Text;

                    var result = command.ExecuteScalar();
                    Console.WriteLine(queryString);
                    Console.WriteLine(String.Format("Count: {0}", Convert.ToInt64(result)));
                    returnStr = result.ToString() + " records";
                }
            }

            return returnStr;
        }


        /// <summary>
        /// Always returns a status whose four string fields are non-null. A missing row or blank
        /// JSON yields a default object with those fields set to "".
        /// </summary>
        public SyncExch365Status ReadSyncStatus(LawPersist lawpersist_SYNCEXCH365STATUS)
        {
            SyncExch365Status status = new SyncExch365Status();
            if (lawpersist_SYNCEXCH365STATUS != null)
            {
                String lawpersistJson = lawpersist_SYNCEXCH365STATUS.Json as String;
                if (lawpersistJson != null && !String.IsNullOrWhiteSpace(lawpersistJson))
                {
                    // Malformed JSON throws out of this method; nothing here catches it.
                    status = JsonConvert.DeserializeObject<SyncExch365Status>(lawpersistJson);
                }
            }

            if (status.ContactsLastTSProcessed == null)
            {
                status.ContactsLastTSProcessed = (String)"";
            }
            if (status.CalendarsLastTSProcessed == null)
            {
                status.CalendarsLastTSProcessed = (String)"";
            }
            if (status.TasksLastTSProcessed == null)
            {
                status.TasksLastTSProcessed = (String)"";
            }
            if (status.LastSyncError == null)
            {
                status.LastSyncError = (String)"";
            }
            return status;
        }

        public bool SaveSyncStatus(String user, SyncExch365Status newStatus)
        {
            String json;
            // The read matches name and operator without regard to case or padding, while the
            // upsert below compares name and operator exactly.
            var query = "select json from lawpersist where upper(name) = 'SYNCEXCH365STATUS' and trim(upper(operator)) = :operator";
            NpgsqlParameter param = new NpgsqlParameter("operator", user.ToUpper().Trim());
            Object result = null;

            using (NpgsqlConnection connection = new NpgsqlConnection(this.connStr))
            {
                result = AdsPGHelper.ExecuteScalar(connection, CommandType.Text, query, new NpgsqlParameter[] { param } );
            }
            // A missing, non-string or blank value becomes an empty object, so the merge below
            // simply stores newStatus.
            if (result != null && (result as string) != null && !String.IsNullOrWhiteSpace(result as string))
            { json = (String)result; }
            else
            { json = "{}"; }

            // Merge keeps keys that exist only in the stored JSON and lets newStatus overwrite
            // same-named keys. With default merge settings, null properties in newStatus do not
            // overwrite stored values, so a stored {"Extra":1,"LastSyncError":"x"} merged with a
            // null error keeps both.
            JObject existingObj = JObject.Parse(json);
            JObject updtObj = JObject.FromObject(newStatus);
            existingObj.Merge(updtObj);
            String updtJson = existingObj.ToString();

            //this uses cte to simulate Merge or upsert
            query = "with updt as (update lawpersist set json = :json where name = 'SyncExch365Status' and operator = :operator returning pk) " +
                    "INSERT INTO lawpersist(name, operator, json) " +
                    "select 'SyncExch365Status', :operator, :json " +
                    "WHERE NOT EXISTS(SELECT 1 FROM updt)";

            // The operator is normalized the same way as in the read above.
            param = new NpgsqlParameter("operator", user.ToUpper().Trim());
            NpgsqlParameter param2 = new NpgsqlParameter("json", updtJson);

            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(this.connStr))
                {
                    connection.Open();
                    // The affected-row count is not checked: the method returns true whenever the
                    // statement runs, and any failure is rethrown to the caller.
                    int n = AdsPGHelper.ExecuteNonQuery(connection, CommandType.Text, query, new NpgsqlParameter[] { param, param2 } );
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return true;
        }

        /// <summary>
        /// Unlike SaveSyncStatus, this writes lawpersist.Json as given, replacing the stored JSON
        /// rather than merging into it. If the update finds no row, the insert adds one.
        /// </summary>
        public bool SaveSync(String user, LawPersist lawpersist)
        {
            String query = "with updt as (update lawpersist set json = :json where name = 'SyncExch365' and operator = :operator returning pk) " +
                            "INSERT INTO lawpersist(name, operator, json) " +
                            "select 'SyncExch365', :operator, :json " +
                            "WHERE NOT EXISTS(SELECT 1 FROM updt)";

            NpgsqlParameter operparam = new NpgsqlParameter("operator", user.ToUpper().Trim());
            NpgsqlParameter jsonparam = new NpgsqlParameter("json", (object)lawpersist.Json);
            NpgsqlParameter[] paramters = new NpgsqlParameter[] { operparam, jsonparam };
            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(this.connStr))
                {
                    connection.Open();
                    int n = AdsPGHelper.ExecuteNonQuery(connection, CommandType.Text, query, paramters);
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            return true;
        }

        /// <summary>
        /// Takes the operator and email address from pm and defers to the string overload.
        /// </summary>
        public bool SaveExchID(AbacusPM pm, String table, String uid, String exid, String timestamp)
        {
            return SaveExchID(pm.mOperator, pm.cEmailAddress, table, uid, exid, timestamp);
        }


   
        public bool SaveExchID(String user, String emailaddr, String table, String uid, String exid, String timestamp)
        {
            // Maps the caller's kind to a storage table and a type letter, so "event" becomes
            // table law2 with type E. Any other value passes through unchanged with type " ",
            // which Trim stores as "". The type is set only when a row is inserted, and the update
            // leaves it alone.
            string type = " ";
            switch (table)
            {
                case "contact": type = "C"; table = "law1"; break;
                case "event": type = "E"; table = "law2"; break;
                case "todo": type = "T"; table = "law2"; break;
            }

            // The three fragments keep the SET clause, the column list and the value list in step.
            // When the flag is false the SQL never names time_stamp and no timestamp parameter is
            // added.
            string timestampSet  = lawgraphHasTimeStamp ? ", time_stamp = :timestamp" : "";
            string timestampCols = lawgraphHasTimeStamp ? ", time_stamp" : "";
            string timestampVal  = lawgraphHasTimeStamp ? ", :timestamp" : "";

            //this uses cte to simulate Merge or upsert
            String query =
                "with updt as " +
                    "(update lawgraph set exid = :exid" + timestampSet +
                        ", lastmod = current_timestamp where \"table\" = :table and u_id = :uid and operator = :operator and emailaddr = :emailaddr " +
                    "returning pk) " +
                "insert into lawgraph(\"table\", u_id, operator, emailaddr, exid" + timestampCols + ", lastmod, type) " +
                    "select :table, :uid, :operator, :emailaddr, :exid" + timestampVal + ", current_timestamp, :type where not exists(select 1 from updt)";

            // This normalization must match the lookup and remove methods, or their WHERE clauses
            // would not find the rows written here.
            NpgsqlParameter operparam = new NpgsqlParameter("operator", user.ToUpper().Trim());
            NpgsqlParameter emailAddrparam = new NpgsqlParameter("emailaddr", emailaddr.ToLower().Trim());
            NpgsqlParameter tableparam = new NpgsqlParameter("table", table.ToLower().Trim());
            NpgsqlParameter uidparam = new NpgsqlParameter("uid", uid.Trim());
            NpgsqlParameter exidparam = new NpgsqlParameter("exid", exid.Trim());
            NpgsqlParameter typeparam = new NpgsqlParameter("type", type.Trim());
            List<NpgsqlParameter> paramList = new List<NpgsqlParameter>
                { operparam, emailAddrparam, tableparam, uidparam, exidparam, typeparam };
            // timestamp is touched only when the column exists. A null timestamp is then harmless
            // when the flag is false, but Trim throws on null when it is true.
            if (lawgraphHasTimeStamp) paramList.Add(new NpgsqlParameter("timestamp", timestamp.Trim()));
            NpgsqlParameter[] paramters = paramList.ToArray();

            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(this.connStr))
                {
                    connection.Open();
                    int n = AdsPGHelper.ExecuteNonQuery(connection, CommandType.Text, query, paramters);
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            return true;
        }

        /// <summary>The lawgraph table that SaveExchID stores a mapping under: contact in law1, event and todo in law2.</summary>
        private static String LawGraphTable(String table)
        {
            // Unknown names pass through unchanged; the callers lower-case the result before
            // querying.
            switch (table) { case "contact": return "law1"; case "event": case "todo": return "law2"; default: return table; }
        }

        /// <summary>
        /// The out value set here is overwritten by the inner call; C# requires it to be assigned
        /// before the method returns.
        /// </summary>
        public String GetExchIDByUID(AbacusPM pm, String table, String uid, out String timestamp)
        {
            timestamp = "";
            return GetExchIDByUID(pm.mOperator, pm.cEmailAddress, table, uid, out timestamp);
        }

        /// <summary>
        /// Returns the exid of the first matching row and stops, or "" when no row matches. The
        /// timestamp is "" when the column is absent, and also when it holds NULL, because DBNull
        /// prints as "".
        /// </summary>
        public String GetExchIDByUID(String user, String emailaddr, String table, String uid, out String timestamp)
        {
            timestamp = string.Empty;
            table = LawGraphTable(table);
            String query = "select * from lawgraph where \"table\" = :table and u_id = :uid and operator = :operator and emailaddr = :emailaddr";
            NpgsqlParameter operparam = new NpgsqlParameter("operator", user.ToUpper().Trim());
            NpgsqlParameter emailAddrparam = new NpgsqlParameter("emailaddr", emailaddr.ToLower().Trim());
            NpgsqlParameter tableparam = new NpgsqlParameter("table", table.ToLower().Trim());
            NpgsqlParameter uidparam = new NpgsqlParameter("uid", uid.Trim());
            NpgsqlParameter[] paramters = new NpgsqlParameter[] { operparam, emailAddrparam, tableparam, uidparam };

            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(this.connStr))
                {
                    connection.Open();
                    // Returning from inside the loop still disposes the connection through the
                    // using block.
                    var rdr = AdsPGHelper.ExecuteReader(connection, CommandType.Text, query, paramters);
                    if (rdr != null && rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            timestamp = lawgraphHasTimeStamp ? (rdr["time_stamp"]?.ToString() ?? "") : "";
                            return rdr["exid"].ToString();
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            return "";
        }

        public String GetUIDByExchID(AbacusPM pm, String table, String exid, out String timestamp)
        {
            timestamp = "";
            return GetUIDByExchID(pm.mOperator, pm.cEmailAddress, table, exid, out timestamp);
        }

        /// <summary>
        /// Reverse of GetExchIDByUID: finds the u_id stored for an exid, returning "" when none
        /// matches.
        /// </summary>
        public String GetUIDByExchID(String user, String emailaddr, String table, String exid, out String timestamp)
        {
            timestamp = string.Empty;
            table = LawGraphTable(table);
            String query = "select * from lawgraph where \"table\" = :table and exid = :exid and operator = :operator and emailaddr = :emailaddr";
            NpgsqlParameter operparam = new NpgsqlParameter("operator", user.ToUpper().Trim());
            NpgsqlParameter emailAddrparam = new NpgsqlParameter("emailaddr", emailaddr.ToLower().Trim());
            NpgsqlParameter tableparam = new NpgsqlParameter("table", table.ToLower().Trim());
            NpgsqlParameter exidparam = new NpgsqlParameter("exid", exid.Trim());
            NpgsqlParameter[] paramters = new NpgsqlParameter[] { operparam, emailAddrparam, tableparam, exidparam };

            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(this.connStr))
                {
                    connection.Open();
                    var rdr = AdsPGHelper.ExecuteReader(connection, CommandType.Text, query, paramters);
                    if (rdr != null && rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            timestamp = lawgraphHasTimeStamp ? (rdr["time_stamp"]?.ToString() ?? "") : "";
                            return rdr["u_id"].ToString();
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            return "";
        }

        /// <summary>
        /// Returns the affected-row count. uidList is bound as an array for ANY, so an empty array
        /// deletes nothing. The entries are not trimmed here, while SaveExchID stores trimmed uids,
        /// so callers must pass trimmed values to match.
        /// </summary>
        public int RemoveFromLawGraph(String table, String user, String emailaddr, String[] uidList)
        {
            int result = -1;
            table = LawGraphTable(table);
            String query = "delete from lawgraph where \"table\" = :table and operator = :operator and emailaddr = :emailaddr and u_id = ANY(:uidlist)";

            NpgsqlParameter[] paramters = new NpgsqlParameter[] { new NpgsqlParameter("table", table.ToLower().Trim()), 
                new NpgsqlParameter("operator",  user.ToUpper().Trim() ),
                new NpgsqlParameter("emailaddr", emailaddr.ToLower().Trim() ),
                new NpgsqlParameter("uidlist", uidList) };

            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(this.connStr))
                {
                    connection.Open();
                    result = AdsPGHelper.ExecuteNonQuery(connection, CommandType.Text, query, paramters);
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Looks the value up through dbFTCon, so Connect must have opened the second connection.
        /// It tries the value column first and falls back to the data column only when value is
        /// missing or blank. If both are blank it returns the default, and a null default becomes
        /// "". A found value is trimmed.
        /// </summary>
        public String GetSysIniValue(string cSection, string cKey, string cDefault = "")
        {
            String result = cDefault ?? "";
            // The shared WHERE tail compares upper-cased section and key, and the comment test
            // keeps only rows whose comment is empty; a NULL comment never equals '' in SQL, so
            // such rows are skipped.
            String query = " from lawsysini where upper(section) = :section and upper(key) = :key and upper(comment)=''";
            NpgsqlParameter secparam = new NpgsqlParameter("section", cSection.ToUpper());
            NpgsqlParameter keyparam = new NpgsqlParameter("key", cKey.ToUpper());
            NpgsqlParameter [] parameters = new NpgsqlParameter[] {secparam, keyparam};
            Object pval = AdsPGHelper.ExecuteScalar(dbFTCon, CommandType.Text, "select value " + query, parameters );
            if (pval != null && (pval as string) != null && !String.IsNullOrWhiteSpace(pval as string)) 
            { result = ((String)pval).Trim()  ; }
            else
            {
                pval = AdsPGHelper.ExecuteScalar(dbFTCon, CommandType.Text, "select data " + query, parameters );
                if (pval != null && (pval as string) != null && !String.IsNullOrWhiteSpace(pval as string))
                { result = ((String)pval).Trim(); }
            }

            return result;
        }

        /// <summary>
        /// The default goes through as text, so a missing key with default 5 yields "5" and then 5.
        /// A non-numeric stored value makes Convert.ToInt32 throw.
        /// </summary>
        public int GetSysIniValue(string cSection, string cKey, int cDefault = 0)
        {
            String result = GetSysIniValue(cSection, cKey, cDefault.ToString());
            return Convert.ToInt32(result);
        }


        //Only for use in testing so put garbage here
        static public String hello(String name)
        {
            return "Hello " + name;
        }

        /// <summary>
        /// Static and independent of any instance: it reads a connection string from cs.txt next to
        /// the executing assembly and counts law3 rows on a fresh connection.
        /// </summary>
        static public String AdsTestStatic()
        {
            String queryString;
            String result;

            String location = System.Reflection.Assembly.GetExecutingAssembly().Location;
            String currentDirectory = Path.GetDirectoryName(location);

            result = "";
            queryString = File.ReadAllText(currentDirectory + "\\cs.txt");
            using(NpgsqlConnection connection = new NpgsqlConnection(queryString)) 
            {
                connection.Open();
                using(NpgsqlCommand command = new NpgsqlCommand())
                {
                    queryString = "select count(*) from law3";
                    command.Connection = connection;
                    command.CommandText = queryString;
                    command.CommandType = CommandType.Text;

                    var val = command.ExecuteScalar();
                    Console.WriteLine(queryString);
                    Console.WriteLine(String.Format("Count: {0}", Convert.ToInt64(val)));
                    result = val.ToString() + " records";
                }
            }
            
            return result;
        }

        /// <summary>
        /// Uses the same cs.txt connection string and casts the server's now() result directly to
        /// DateTime.
        /// </summary>
        static public DateTime AdsGetDateTime()
        {
            String queryString;
            DateTime result;

            String location          = System.Reflection.Assembly.GetExecutingAssembly().Location;
            String currentDirectory  = Path.GetDirectoryName(location);

            queryString = File.ReadAllText(currentDirectory + "\\cs.txt");
            using(NpgsqlConnection connection = new NpgsqlConnection(queryString)) 
            {
                connection.Open();
                using(NpgsqlCommand command = new NpgsqlCommand())
                {
                    queryString = "select now()";
                    command.Connection = connection;
                    command.CommandText = queryString;
                    command.CommandType = CommandType.Text;

                    var val = command.ExecuteScalar();
                    Console.WriteLine(queryString);
                    DateTime d  = (DateTime)val;
                    result = d;
                }
            }

            return result;
        }

        private static void SetNativeDllDirectory()
        {
        }


        public String AdsErrorMsg(NpgsqlException error, string funcName = null)
        {
            string returnStr = "";
            if (error != null)
            {
                var innerExceptionData = JsonConvert.SerializeObject(error.InnerException);
                string callFunc = string.IsNullOrEmpty(funcName) ? "" : " in " + funcName;
                returnStr = $"PG Error {error.ErrorCode}{callFunc}:\r\n" +
                    $"{error.Message}\r\n" +
                    $"Target: {error.TargetSite}\r\n" +
                    $"Source: {error.Source}\r\n" +
                    $"Stack: {error.StackTrace}\r\n" +
                    $"InnerException: {(innerExceptionData == "null" ? "<none>" : innerExceptionData)}\r\n";
            }

            return returnStr;
        }

        /// <summary>
        /// Rewrites the whole file: it reads the existing text, appends a timestamped block and
        /// writes everything back. The check is on pathLocation, but the file written is ESlogfile.
        /// Write errors are swallowed so that logging cannot make Connect throw.
        /// </summary>
        private void WriteTextFile(string pathLocation, string ESlogfile, string errorMsg)
        {
            if (!String.IsNullOrEmpty(pathLocation))
            {
                string ExchgSyncErrors = "";
                if (File.Exists(ESlogfile))
                {
                    ExchgSyncErrors = File.ReadAllText(ESlogfile);
                }
                ExchgSyncErrors = ExchgSyncErrors + "\r\n" + DateTime.Now.ToString() + "\r\n====================\r\n" + errorMsg + "\r\n";
                try
                {
                    File.WriteAllText(ESlogfile, ExchgSyncErrors);
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Does nothing when no log delegate was supplied.
        /// </summary>
        void LogLine(String line)
        {
            if (log != null)
            {
                log(line);
            }
        }
    }

    public static class AbacusAdsExt
    {
        
        /// <summary>
        /// Returns -1 for a null reader or name and for an unknown column, where GetOrdinal throws;
        /// the FieldGet overloads treat -1 as "no value".
        /// </summary>
        public static int FieldPos(this NpgsqlDataReader reader, String fieldname)
        {
            int fieldpos = -1;
            if (reader != null && fieldname != null)
            {
				try
				{
					fieldpos = reader.GetOrdinal(fieldname);
				}
				catch (Exception)
				{
					fieldpos = -1;
				}
            }

            return fieldpos;
        }

        /// <summary>
        /// A missing column resolves to -1, which the positional overload turns into "" or
        /// default(t).
        /// </summary>
        public static t FieldGet<t>(this NpgsqlDataReader reader, string fieldName)
        {
            return FieldGet<t>(reader, FieldPos(reader, fieldName));
        }

        /// <summary>
        /// Strings default to "" rather than null, and other types to default(t). The cast unboxes
        /// the value, so the type must match exactly. FieldGet&lt;long&gt; on an int column, or any
        /// read of DBNull, throws inside and returns 0.
        /// </summary>
        public static t FieldGet<t>(this NpgsqlDataReader reader, int fieldpos)
        {
            t fieldValue = default;
            if (typeof(t) == typeof(string)) { fieldValue = (t)(object)"" ; }
            if (reader != null && fieldpos > -1)
            {
                try
                {
                    fieldValue = (t)reader.GetValue(fieldpos);
                }
                catch (Exception)
                {
                    if(typeof(t) == typeof(string)) { fieldValue = (t)(object)""; }
                    else { fieldValue = default(t); }
                }
            }

            return fieldValue;

        }
    }
}
