// Stand-in for Advantage.Data.Provider.AdsCommand (Advantage Database Server ADO.NET provider).
// Advantage SQL is translated to SQLite (see Translate); CommandType.TableDirect opens a whole table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Advantage.Data.Provider
{
    public class AdsCommand : IDisposable
    {
        public AdsCommand()
        {
        }

        public AdsCommand(string commandText, AdsConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public AdsConnection Connection { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public int CommandTimeout { get; set; } = 30;
        public AdsParameterCollection Parameters { get; } = new AdsParameterCollection();

        public AdsDataReader ExecuteReader()
        {
            return new AdsDataReader(Prepare().ExecuteReader(), Connection.Sqlite);
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = Prepare())
                return cmd.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            using (AdsDataReader reader = ExecuteReader())
                return reader.Read() ? reader.GetValue(0) : null;
        }

        public void Dispose()
        {
        }

        private SqliteCommand Prepare()
        {
            if (Connection == null || Connection.Sqlite == null)
                throw new InvalidOperationException("The connection is not open.");

            string sql = CommandType == CommandType.TableDirect ? "SELECT * FROM [" + CommandText.Trim() + "]" : Translate(CommandText);
            // Unlike Advantage, whose system tables always show the dictionary, this stub fills
            // system.tables and system.columns only when a command names one of them.
            if (Regex.IsMatch(sql, @"\bsystem\s*\.\s*(tables|columns)\b", RegexOptions.IgnoreCase))
                Connection.RefreshSystemTables();

            SqliteCommand cmd = Connection.Sqlite.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandTimeout = CommandTimeout;
            foreach (AdsParameter p in Parameters)
                cmd.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value ?? DBNull.Value));
            return cmd;
        }

        /// <summary>Advantage SQL to SQLite: TOP n [START AT m], LASTAUTOINC(), right(), AUTOINC columns.</summary>
        internal static string Translate(string sql)
        {
            Match top = Regex.Match(sql, @"^(\s*select\s+(?:distinct\s+)?)top\s+(\d+)(?:\s+start\s+at\s+(\d+))?\s", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                string limit = " LIMIT " + top.Groups[2].Value;
                // Advantage counts START AT from 1 and SQLite counts OFFSET from 0, so TOP 10
                // START AT 21 becomes LIMIT 10 OFFSET 20, giving rows 21 to 30.
                if (top.Groups[3].Success)
                    limit += " OFFSET " + (long.Parse(top.Groups[3].Value) - 1);
                sql = top.Groups[1].Value + sql.Substring(top.Length).TrimEnd().TrimEnd(';') + limit;
            }
            // RIGHT is a join keyword in SQLite, so Advantage's right(s, n) is called by another name.
            sql = Regex.Replace(sql, @"\bright\s*\(", "ads_right(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\blastautoinc\s*\(\s*(statement|connection)\s*\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
            if (Regex.IsMatch(sql, @"^\s*create\s+table\b", RegexOptions.IgnoreCase))
                sql = Regex.Replace(sql, @"\bautoinc\b", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            return sql;
        }
    }

    public class AdsParameterCollection : List<AdsParameter>
    {
    }
}
