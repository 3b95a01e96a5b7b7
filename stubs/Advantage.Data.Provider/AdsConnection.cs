// Stand-in for Advantage.Data.Provider.AdsConnection (Advantage Database Server ADO.NET provider).
// The "Data Source" of the connection string names a SQLite database file: a data dictionary path
// (e.g. ...\abacus.add) is that file itself; a folder of free tables is served by the file
// free_tables.sqlite inside that folder. The Advantage system tables (system.tables, system.columns,
// system.iota) are built from the SQLite schema.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Advantage.Data.Provider
{
    public class AdsConnection : IDisposable
    {
        internal SqliteConnection Sqlite;
        internal string DatabaseFile;

        public AdsConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public void Open()
        {
            if (Sqlite != null && Sqlite.State == ConnectionState.Open)
                throw new InvalidOperationException("The connection is already open.");

            DatabaseFile = GetDatabaseFile(ConnectionString);
            Sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DatabaseFile, Pooling = false }.ToString());
            Sqlite.Open();
            Sqlite.CreateFunction("now", () => DateTime.Now);
            Sqlite.CreateFunction("ads_right", (string s, int n) => s == null ? null : s.Length <= n ? s : s.Substring(s.Length - n));
            Execute("ATTACH DATABASE ':memory:' AS system;" +
                    "CREATE TABLE system.iota (iota INTEGER); INSERT INTO system.iota VALUES (1);" +
                    "CREATE TABLE system.tables (Name VARCHAR(200), Table_Primary_Key VARCHAR(200), Table_Relative_Path VARCHAR(260));" +
                    "CREATE TABLE system.columns (Name VARCHAR(128), Parent VARCHAR(200), Field_Num INTEGER, Field_Type INTEGER," +
                    " Field_Length INTEGER, Field_Decimal INTEGER, Field_Min_Value INTEGER, Field_Max_Value INTEGER," +
                    " Field_Can_Be_Null LOGICAL, Field_Default_Value VARCHAR(255), Field_Validation_Msg VARCHAR(255), Comment MEMO);");
        }

        public void Close()
        {
            if (Sqlite != null)
            {
                Sqlite.Dispose();
                Sqlite = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        public AdsCommand CreateCommand()
        {
            return new AdsCommand(null, this);
        }

        internal static string GetDatabaseFile(string connectionString)
        {
            Match m = Regex.Match(connectionString ?? "", @"data\s*source\s*=\s*([^;]*)", RegexOptions.IgnoreCase);
            if (!m.Success || m.Groups[1].Value.Trim().Trim('\'', '"').Length == 0)
                throw new ArgumentException("The connection string names no Data Source.");

            string path = m.Groups[1].Value.Trim().Trim('\'', '"');
            if (Path.DirectorySeparatorChar == '/')
                path = path.Replace('\\', '/');
            if (Directory.Exists(path) || path.EndsWith("/") || path.EndsWith("\\"))
                path = Path.Combine(path, "free_tables.sqlite");
            return path;
        }

        internal void Execute(string sql, params SqliteParameter[] parameters)
        {
            using (SqliteCommand cmd = Sqlite.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddRange(parameters);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Fills system.tables and system.columns from the SQLite schema of the database file.</summary>
        internal void RefreshSystemTables()
        {
            Execute("DELETE FROM system.tables; DELETE FROM system.columns;");

            var tables = new List<KeyValuePair<string, string>>();
            using (SqliteCommand cmd = Sqlite.CreateCommand())
            {
                cmd.CommandText = "SELECT name, sql FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name";
                using (SqliteDataReader r = cmd.ExecuteReader())
                    while (r.Read())
                        tables.Add(new KeyValuePair<string, string>(r.GetString(0), r.GetString(1)));
            }

            foreach (KeyValuePair<string, string> table in tables)
            {
                bool autoinc = table.Value.IndexOf("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase) >= 0;
                string pk = "";
                using (SqliteCommand cmd = Sqlite.CreateCommand())
                {
                    cmd.CommandText = "SELECT cid, name, type, \"notnull\", dflt_value, pk FROM pragma_table_info($t)";
                    cmd.Parameters.AddWithValue("$t", table.Key);
                    using (SqliteDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                        {
                            bool isPk = r.GetInt32(5) > 0;
                            if (isPk)
                                pk = pk.Length == 0 ? r.GetString(1) : pk + ";" + r.GetString(1);
                            AdsType type = AdsType.FromDeclared(r.GetString(2), isPk && autoinc);
                            // This stub gives every column Field_Min_Value and Field_Max_Value of
                            // 0 and a NULL Field_Validation_Msg and Comment, whatever the table
                            // defines.
                            Execute("INSERT INTO system.columns VALUES ($n, $p, $num, $type, $len, $dec, 0, 0, $null, $def, NULL, NULL)",
                                new SqliteParameter("$n", r.GetString(1)), new SqliteParameter("$p", table.Key),
                                new SqliteParameter("$num", r.GetInt32(0) + 1), new SqliteParameter("$type", type.Code),
                                new SqliteParameter("$len", type.Length), new SqliteParameter("$dec", type.Decimals),
                                new SqliteParameter("$null", !r.GetBoolean(3) && !isPk),
                                new SqliteParameter("$def", r.IsDBNull(4) ? (object)DBNull.Value : r.GetString(4)));
                        }
                }
                // Every table's Table_Relative_Path is the name of the one SQLite file here,
                // whereas Advantage gives each table its own file.
                Execute("INSERT INTO system.tables VALUES ($n, $pk, $path)",
                    new SqliteParameter("$n", table.Key), new SqliteParameter("$pk", pk),
                    new SqliteParameter("$path", Path.GetFileName(DatabaseFile)));
            }
        }
    }
}
