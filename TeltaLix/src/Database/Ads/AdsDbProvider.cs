/*
 * Connects to an Advantage database through a main connection and an optional free-table
 * connection. It exposes queries, direct table readers, system ini lookups and the lawgraph table,
 * which maps local record ids to exchange ids. Connect must run first. It opens both connections
 * and checks lawgraph for a time_stamp column, and that result decides which SQL the SaveExchID
 * and lookup methods build. Every lawgraph method normalises its keys the same way: operator
 * upper-cased and trimmed, email lower-cased and trimmed, table name mapped. This is what lets the
 * lookups and deletes find the rows that SaveExchID wrote. Connect reports failure as false after
 * logging, while the lawgraph methods let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Advantage.Data.Provider;
using TeltaLix.Database;
using TeltaLix.Exchange;
using Newtonsoft.Json;

namespace TeltaLix.Database.Ads;

public class AdsDbProvider : IDbProvider
{
    private readonly string _connStr;
    /// <summary>
    /// Connection string for the free-table connection. When it is null or blank, Connect leaves
    /// _ftConnection null, and GetLawFTTable then throws InvalidOperationException.
    /// </summary>
    private readonly string _connFTStr;
    /// <summary>
    /// Optional sink for error messages. When it is null, Connect errors reach only the optional
    /// log file.
    /// </summary>
    private readonly Action<string> _log;

    /// <summary>
    /// Set by Connect and cleared by Disconnect. Before Connect, the main-connection methods have
    /// no connection to use.
    /// </summary>
    private AdsConnectionWrapper _connection;
    private AdsConnectionWrapper _ftConnection;

    /// <summary>
    /// Becomes true only when Connect finds a time_stamp column in lawgraph. Before Connect, or
    /// when that check fails, it stays false and the lawgraph SQL neither writes nor reads that
    /// column.
    /// </summary>
    public bool _lawgraphHasTimeStamp = false;

    public AdsDbProvider(string connStr, string connFTStr = null, Action<string> log = null)
    {
        _connStr = connStr;
        _connFTStr = connFTStr;
        _log = log;
    }

    public IDbConnection Connection => _connection;
    public IDbConnection FTConnection => _ftConnection;

    /// <summary>
    /// Opens the main connection, then the free-table connection if one is configured, then checks
    /// lawgraph's columns. Returns whether the main connection is alive. Any exception is turned
    /// into a log message and a false result rather than thrown.
    /// </summary>
    public bool Connect(string pathLocation = null, string logFile = null)
    {
        // Closes any earlier connections first, so calling Connect again does not leave the
        // previous ones open.
        Disconnect();

        try
        {
            _connection = new AdsConnectionWrapper(_connStr);
            _connection.Open();

            if (!string.IsNullOrWhiteSpace(_connFTStr))
            {
                _ftConnection = new AdsConnectionWrapper(_connFTStr);
                // A failure here also lands in the catch blocks below, so Connect returns false
                // even though the main connection already opened.
                _ftConnection.Open();
            }

            // determine if lawgraph has a time_stamp field
            // as this is needed for SaveExchID queries to work when this column is present
            if ((_connection != null) && (_connection.IsAlive))
                _lawgraphHasTimeStamp = CheckLawgraphHasColumn("time_stamp");

            return _connection.IsAlive;
        }
        catch (AdsException e)
        {
            // Advantage errors get a detailed message with the error number, state and inner
            // exception. Any other exception gets a shorter message with its target, source and
            // stack.
            string msg = AdsErrorMsg(e, "AdsDbProvider.Connect()");
            LogLine(msg);
            WriteTextFile(pathLocation, logFile, msg);
            return false;
        }
        catch (Exception e)
        {
            string msg = $"Error in AdsDbProvider.Connect():\r\n{e.Message}\r\nTarget: {e.TargetSite}\r\nSource: {e.Source}\r\nStack: {e.StackTrace}";
            LogLine(msg);
            WriteTextFile(pathLocation, logFile, msg);
            return false;
        }
    }

    public void Disconnect()
    {
        // Each field is nulled after closing, so a second Disconnect, or one before Connect, does
        // nothing.
        _connection?.Close();
        _connection = null;

        _ftConnection?.Close();
        _ftConnection = null;
    }

    /// <summary>
    /// Returns true when lawgraph has the named column. Any failure counts as false, including a
    /// missing table or a closed connection.
    /// </summary>
    private bool CheckLawgraphHasColumn(string columnName)
    {
        try
        {
            using (var command = new AdsCommand())
            {
                command.Connection = _connection.GetNativeConnection();
                // WHERE false returns the column layout with no rows, so the check reads no data.
                command.CommandText = "SELECT * FROM lawgraph WHERE false";
                command.CommandType = CommandType.Text;

                using (var reader = command.ExecuteReader())
                {
                    try
                    {
                        // GetOrdinal throws when the column is absent, and the inner catch turns
                        // that into false.
                        reader.GetOrdinal(columnName);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }

            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Forwards to the main connection's wrapper, which does the parameter binding.
    /// </summary>
    public IDbDataReader ExecuteSQLReader(string command, params object[] parameters)
    {
        return _connection.ExecuteReader(command, parameters);
    }

    public IDbExtendedReader ExecuteSQLExtendedReader(string command, params object[] parameters)
    {
        return _connection.ExecuteExtendedReader(command, parameters);
    }

    public object ExecuteScalar(string sql, params object[] parameters) =>
        _connection.ExecuteScalar(sql, parameters);

    public IDbParameter CreateParameter(string name, object value)
    {
        return new AdsDbParameter(name, value);
    }

    public List<IDbParameter> CreateParameters()
    {
        return new List<IDbParameter>();
    }

    public DbParameterCollection CreateParameterCollection()
    {
        return new DbParameterCollection(this);
    }

    /// <summary>
    /// Opens a table by name as a navigable, updatable reader on the main connection. The caller
    /// must dispose the returned reader, which also disposes the command built here.
    /// </summary>
    public IDbExtendedReader GetLawTable(string tableName)
    {
        var conn = _connection?.GetNativeConnection();
        if (conn == null)
        {
            throw new InvalidOperationException("Database connection is not open");
        }

        var command = new AdsCommand();
        command.Connection = conn;
        command.CommandText = tableName;
        // TableDirect makes the command text a table name rather than SQL, which gives the
        // extended reader's seek, record-locking and write calls a whole table to work on.
        command.CommandType = CommandType.TableDirect;
        var reader = command.ExecuteExtendedReader();
        // The command is handed to the wrapper, which owns it from here and disposes it on Close
        // or Dispose.
        return new AdsExtendedReaderWrapper(reader, command);
    }

    /// <summary>
    /// Same as GetLawTable, but opens the table on the free-table connection.
    /// </summary>
    public IDbExtendedReader GetLawFTTable(string tableName)
    {
        var conn = _ftConnection?.GetNativeConnection();
        if (conn == null)
        {
            throw new InvalidOperationException("Free table connection is not open");
        }

        var command = new AdsCommand();
        command.Connection = conn;
        command.CommandText = tableName;
        command.CommandType = CommandType.TableDirect;
        var reader = command.ExecuteExtendedReader();
        return new AdsExtendedReaderWrapper(reader, command);
    }

    /// <summary>
    /// Looks up a setting in lawsysini on the free-table connection. It tries the value column
    /// first and the data column second, and falls back to cDefault when both are blank or not
    /// strings. Example: value "  " and data " 5 " returns "5".
    /// </summary>
    public string GetSysIniValue(string cSection, string cKey, string cDefault = "")
    {
        string returnValue = cDefault ?? "";
        // Shared WHERE clause for both queries. Section and key are upper-cased in C# to match the
        // upper() on the columns, so the lookup ignores case. Only rows with an empty comment
        // match.
        string q = " from lawsysini where upper(section) = :section and upper([key]) = :key and upper(comment)=''";

        var secParam = CreateParameter("section", cSection.ToUpper());
        var keyParam = CreateParameter("key", cKey.ToUpper());
        var parameters = new object[] { secParam, keyParam };

        object v = _ftConnection.ExecuteScalar("select value " + q, parameters);
        if (v is string s && !string.IsNullOrWhiteSpace(s))
        {
            returnValue = s.Trim();
        }
        else
        {
            // A non-string value, such as DBNull, is treated the same as a blank one and triggers
            // this second query.
            v = _ftConnection.ExecuteScalar("select data " + q, parameters);
            if (v is string d && !string.IsNullOrWhiteSpace(d))
            {
                returnValue = d.Trim();
            }
        }

        return returnValue;
    }

    /// <summary>
    /// Integer form of the lookup. The default is passed through as text, so a missing setting
    /// comes back as the default's digits and parses to nDefault. A stored "42" gives 42, while
    /// "abc" fails TryParse and gives nDefault.
    /// </summary>
    public int GetSysIniValue(string cSection, string cKey, int nDefault = 0)
    {
        string ret = "";
        int retInt = 0;

        ret = GetSysIniValue(cSection, cKey, nDefault.ToString() ?? "0");

        retInt = !string.IsNullOrWhiteSpace(ret) && int.TryParse(ret, out retInt) ? retInt : nDefault;

        return retInt;
    }

    public bool SaveExchID(AbacusPM pm, string table, string uid, string exid, string timestamp)
    {
        return SaveExchID(pm.mOperator, pm.cEmailAddress, table, uid, exid, timestamp);
    }

    /// <summary>
    /// Writes or updates the lawgraph row keyed by table, u_id, operator and emailaddr in one
    /// MERGE. It stores the exchange id, MD5 hashes of the exchange id and email, and a shortened
    /// email copy. It throws ArgumentException for an unknown table and InvalidOperationException
    /// when not connected.
    /// </summary>
    public bool SaveExchID(string user, string emailaddr, string table, string uid, string exid, string timestamp)
    {
        // sanity check values
        string type = " ";
        switch ((table ?? string.Empty).ToLower().Trim())
        {
            case "contact":
                type = "C";
                table = "law1";
                break;
            case "event":
                type = "E";
                table = "law2";
                break;
            case "todo":
                type = "T";
                table = "law2";
                break;
        }

        // Type still holds its initial single space for any other name, which is whitespace and so
        // fails here. For example, "Contacts" throws.
        if (string.IsNullOrWhiteSpace(type)) { throw new ArgumentException("Invalid table name. Must be 'contact', 'event', or 'todo'.", nameof(table)); }

        // ensure exid is clean and generate md5 hash
        string exidhash, emailaddrhash, shortemailaddr;
        if (string.IsNullOrWhiteSpace(exid)) 
        { 
            exid = string.Empty; 
            exidhash = string.Empty; 
        } 
        else
        {
            exid = exid.Trim();
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var bytesexid = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(exid));
                // Gives the 32-character lowercase hex form of the 16-byte hash, since
                // BitConverter's "AB-CD-..." output has its dashes removed and is lower-cased.
                exidhash = BitConverter.ToString(bytesexid).Replace("-", "").ToLower();
            }
        }

        // ensure emailaddr is clean and generate md5 hash and shortened version
        if (string.IsNullOrWhiteSpace(emailaddr)) 
        { 
            emailaddr = string.Empty; 
            emailaddrhash = string.Empty;
            shortemailaddr = string.Empty;
        }
        else
        {
            // The email hash and the shortened copy are taken from the trimmed address in its
            // original case. Only the emailaddr parameter below is lower-cased.
            emailaddr = emailaddr.Trim();
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var bytesemailaddr = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(emailaddr));
                emailaddrhash = BitConverter.ToString(bytesemailaddr).Replace("-", "").ToLower();
            }

            // Keeps at most the first 49 characters. A 60-character address is cut to 49, and a
            // 20-character one is kept whole.
            shortemailaddr = emailaddr.Substring(0, Math.Min(emailaddr.Length, 49));
        }

        // The time_stamp clauses and parameter are added only when Connect found the column,
        // keeping the SQL valid for both table layouts.
        string optionaltimestampupd = _lawgraphHasTimeStamp ? ", time_stamp = :timestamp" : "";
        string optionaltimestampinsnames = _lawgraphHasTimeStamp ? ", time_stamp" : "";
        string optionaltimestampinsvalues = _lawgraphHasTimeStamp ? ", :timestamp" : "";
        // try update, then try insert
        string sql =
            $"MERGE lawgraph " +
            $" ON(\"table\" = :table and u_id = :uid and operator = :operator and emailaddr = :emailaddr) " +
            $" WHEN MATCHED THEN " +
            $" UPDATE SET exid = :exid, exidh = :exidh{optionaltimestampupd}, lastmod = now(), type = :type " +
            $" WHEN NOT MATCHED THEN " +
            $" INSERT(\"table\", u_id, operator, emailaddr, emailaddrh, emailaddrp, exid, exidh{optionaltimestampinsnames}, lastmod, type)" +
            $" VALUES(:table, :uid, :operator, :emailaddr, :emailaddrh, :emailaddrp, :exid, :exidh{optionaltimestampinsvalues}, now(), :type)";

        var parameters = new List<AdsParameter>()
        {
            new AdsParameter("operator", (user ?? string.Empty).ToUpper().Trim()),
            new AdsParameter("emailaddr", (emailaddr ?? string.Empty).ToLower().Trim()),
            new AdsParameter("emailaddrh", emailaddrhash),
            new AdsParameter("emailaddrp", shortemailaddr),
            new AdsParameter("table", (table ?? string.Empty).ToLower().Trim()),
            new AdsParameter("uid", (uid ?? string.Empty).Trim()),
            new AdsParameter("exid", (exid ?? string.Empty).Trim()),
            new AdsParameter("exidh", exidhash),
            new AdsParameter("type", (type ?? string.Empty).Trim())
        };
        // The timestamp is passed as trimmed text, and an empty string when null.
        if (_lawgraphHasTimeStamp)
            parameters.Add(new AdsParameter("timestamp", (timestamp ?? string.Empty).Trim()));

        try
        {
            var conn = _connection?.GetNativeConnection();
            if (conn == null)
            {
                throw new InvalidOperationException("Database connection is not open");
            }

            int result = AdsHelper.ExecuteNonQuery(conn, CommandType.Text, sql, parameters.ToArray());
        }
        catch (Exception)
        {
            throw;
        }

        // True means only that the MERGE ran without an exception.
        return true;
    }

    public string GetExchIDByUID(AbacusPM pm, string table, string uid, out string timestamp)
    {
        return GetExchIDByUID(pm.mOperator, pm.cEmailAddress, table, uid, out timestamp);
    }

    /// <summary>
    /// Returns the exchange id stored for a local uid and sets timestamp from the same row. Both
    /// are empty when no row matches.
    /// </summary>
    public string GetExchIDByUID(string user, string emailaddr, string table, string uid, out string timestamp)
    {
        timestamp = string.Empty;
        string sql = $"select * from lawgraph where \"table\" = :table and u_id = :uid and operator = :operator and emailaddr = :emailaddr";

        var paramOp = new AdsParameter("operator", (user ?? string.Empty).ToUpper().Trim());
        var paramAddr = new AdsParameter("emailaddr", (emailaddr ?? string.Empty).ToLower().Trim());
        var paramTable = new AdsParameter("table", (LawGraphTable(table) ?? string.Empty).ToLower().Trim());
        var paramUid = new AdsParameter("uid", (uid ?? string.Empty).Trim());
        var parameters = new AdsParameter[] 
        { 
            paramOp, paramAddr, paramTable, paramUid
        };

        try
        {
            var conn = _connection?.GetNativeConnection();
            if (conn == null)
            {
                throw new InvalidOperationException("Database connection is not open");
            }

            using (var reader = AdsHelper.ExecuteReader(conn, CommandType.Text, sql, parameters))
            {
                if ((reader != null) && (reader.HasRows))
                {
                    // Only the first matching row is used, since the loop returns on its first
                    // pass.
                    while (reader.Read())
                    {
                        // time_stamp is read only when the column exists, because indexing a
                        // missing column would fail.
                        timestamp = !_lawgraphHasTimeStamp ? "" : (reader["time_stamp"]?.ToString() ?? "");
                        return (reader["exid"] ?? string.Empty).ToString();
                    }
                }
            }
        }
        catch (Exception)
        {
            throw;
        }

        return "";
    }

    public string GetUIDByExchID(AbacusPM pm, string table, string exid, out string timestamp)
    {
        return GetUIDByExchID(pm.mOperator, pm.cEmailAddress, table, exid, out timestamp);
    }

    /// <summary>
    /// Reverse of GetExchIDByUID: returns the local u_id stored for an exchange id under the same
    /// operator, email and table keys, with the same empty results when nothing matches.
    /// </summary>
    public string GetUIDByExchID(string user, string emailaddr, string table, string exid, out string timestamp)
    {
        timestamp = string.Empty;
        string sql = $"select * from lawgraph where \"table\" = :table and exid = :exid and operator = :operator and emailaddr = :emailaddr";

        var paramOp = new AdsParameter("operator", (user ?? string.Empty).ToUpper().Trim());
        var paramAddr = new AdsParameter("emailaddr", (emailaddr ?? string.Empty).ToLower().Trim());
        var paramTable = new AdsParameter("table", (LawGraphTable(table) ?? string.Empty).ToLower().Trim());
        var paramUid = new AdsParameter("exid", (exid ?? string.Empty).Trim());
        var parameters = new AdsParameter[]
        {
            paramOp, paramAddr, paramTable, paramUid
        };

        try
        {
            var conn = _connection?.GetNativeConnection();
            if (conn == null)
            {
                throw new InvalidOperationException("Database connection is not open");
            }

            using (var reader = AdsHelper.ExecuteReader(conn, CommandType.Text, sql, parameters))
            {
                if ((reader != null) && (reader.HasRows))
                {
                    while (reader.Read())
                    {
                        timestamp = !_lawgraphHasTimeStamp ? "" : (reader["time_stamp"]?.ToString() ?? "");
                        return (reader["u_id"] ?? string.Empty).ToString();
                    }
                }
            }
        }
        catch (Exception)
        {
            throw;
        }

        return "";
    }

    /// <summary>
    /// Deletes the lawgraph rows for each uid under one table, operator and email. Returns the
    /// total rows deleted, or -1 when the list is null or empty. For example, three uids of which
    /// two exist returns 2.
    /// </summary>
    public int RemoveFromLawGraph(string table, string user, string emailaddr, string[] uidList)
    {
        int result = -1;
        if ((uidList == null) || (uidList.Length == 0)) return result;

        string sql = $"delete from lawgraph where \"table\" = :table and operator = :operator and emailaddr = :emailaddr and u_id = :uid";
        try
        {
            AdsConnection conn = _connection?.GetNativeConnection();
            // Reset from -1 so that a non-empty list where nothing matches returns 0.
            result = 0;
            foreach (string uid in uidList)
            {
                // A fresh parameter set is built for each uid, with the same normalisation
                // SaveExchID uses.
                var paramTable = new AdsParameter("table", (LawGraphTable(table) ?? string.Empty).ToLower().Trim());
                var paramUser = new AdsParameter("operator", (user ?? string.Empty).ToUpper().Trim());
                var paramMailAddr = new AdsParameter("emailaddr", (emailaddr ?? string.Empty).ToLower().Trim());
                var paramUid = new AdsParameter("uid", (uid ?? string.Empty).Trim());
                var parameters = new AdsParameter[]
                {
                    paramTable, paramUser, paramMailAddr, paramUid
                };

                result += AdsHelper.ExecuteNonQuery(conn, CommandType.Text, sql, parameters);
            }
        }
        catch (Exception)
        {
            throw;
        }

        return result;
    }

    public void FlushConnectionPool()
    {
        // Static call on the Advantage provider, so it acts on its whole connection pool rather
        // than only this instance's connections.
        AdsConnection.FlushConnectionPool();
    }

    public AdsConnection GetNativeConnection()
    {
        return _connection?.GetNativeConnection();
    }

    public AdsConnection GetNativeFTConnection()
    {
        return _ftConnection?.GetNativeConnection();
    }

    public void Dispose()
    {
        Disconnect();
    }

    #region =========== Helpers ============

    private string AdsErrorMsg(AdsException? error, string? funcName = null)
    {
        string msg = "";
        if (error != null)
        {
            string innerException = JsonConvert.SerializeObject(error.InnerException);
            string funcStr = string.IsNullOrEmpty(funcName) ? "" : $" in {funcName}";

            msg = $"ADS Error {error.Number}{funcStr}:\r\n{error.Message}" +
                $"\r\nState: {(string.IsNullOrEmpty(error.State) ? "n/a" : error.State)}" +
                $"\r\nTarget: {error.TargetSite}\r\nSource: {error.Source}\r\nStack: {error.StackTrace}" +
                $"\r\nInnerException: {(innerException == "null" ? "<none>" : innerException)}\r\n";
        }

        return msg;
    }

    /// <summary>
    /// Appends a timestamped block to logFile, but only when both arguments are non-empty.
    /// pathLocation is only checked, never used in the path.
    /// </summary>
    private void WriteTextFile(string pathLocation, string logFile, string errorMsg)
    {
        if (!string.IsNullOrEmpty(pathLocation) && !string.IsNullOrEmpty(logFile))
        {
            string txt = "";
            if (File.Exists(logFile))
            {
                // The whole existing file is read and rewritten with the new block at the end.
                txt = File.ReadAllText(logFile);
            }

            txt += "\r\n" + DateTime.Now.ToString() +
                "\r\n====================\r\n" +
                errorMsg + "\r\n";
            // A failed write is ignored, so Connect still returns false instead of throwing from
            // its error handler.
            try
            {
                File.WriteAllText(logFile, txt);
            }
            catch (Exception)
            {
                // do nothing
            }
        }
    }

    private void LogLine(string line)
    {
        _log?.Invoke(line);
    }

    private static string LawGraphTable(string table)
    {
        switch ((table ?? string.Empty).ToLower().Trim())
        {
            case "contact": return "law1";
            case "event":
            case "todo": return "law2";
            default: return table;
        }
    }

    #endregion
}
