// Stand-in for Advantage.Data.Provider.AdsDataReader (Advantage Database Server ADO.NET provider):
// reads a SQLite result and gives each value the .NET type Advantage gives for the column's type.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Advantage.Data.Provider
{
    public class AdsDataReader : DbDataReader
    {
        private readonly SqliteDataReader reader;
        private readonly AdsType[] types;

        internal AdsDataReader(SqliteDataReader reader, SqliteConnection connection)
        {
            this.reader = reader;
            types = new AdsType[reader.FieldCount];
            DataTable schema = types.Length > 0 ? reader.GetSchemaTable() : null;
            for (int i = 0; i < types.Length; i++)
            {
                // The reader drops the "(length)" of a declared type: take it from the table's own columns.
                string declared = reader.GetDataTypeName(i);
                DataRow column = schema.Rows[i];
                if (column["BaseTableName"] is string table && column["BaseColumnName"] is string name)
                    using (SqliteCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "SELECT type FROM pragma_table_info($t, $s) WHERE name = $c";
                        cmd.Parameters.AddWithValue("$t", table);
                        cmd.Parameters.AddWithValue("$s", column["BaseCatalogName"] as string ?? "main");
                        cmd.Parameters.AddWithValue("$c", name);
                        declared = cmd.ExecuteScalar() as string ?? declared;
                    }
                types[i] = AdsType.FromDeclared(declared, false);
            }
        }

        public override object GetValue(int ordinal)
        {
            if (reader.IsDBNull(ordinal))
                return DBNull.Value;
            AdsType t = types[ordinal];
            switch (t.Code)
            {
                case 0:
                    object raw = reader.GetValue(ordinal);
                    return raw is long l && l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : raw;
                case 1: return reader.GetBoolean(ordinal);
                case 2: case 18: return reader.GetDecimal(ordinal);
                case 3: return reader.GetDateTime(ordinal).Date;
                case 14: case 22: return reader.GetDateTime(ordinal);
                case 13: return reader.GetTimeSpan(ordinal);
                case 6: case 7: case 16: return reader.GetValue(ordinal);
                case 10: case 17: return reader.GetDouble(ordinal);
                case 11: case 15:
                    long v = reader.GetInt64(ordinal);
                    return v >= int.MinValue && v <= int.MaxValue ? (object)(int)v : v;
                case 12: return reader.GetInt16(ordinal);
                case 19: case 21: return reader.GetInt64(ordinal);
                default:
                    string s = reader.GetString(ordinal);
                    return t.IsFixedChar && t.Length > s.Length ? s.PadRight(t.Length) : s;
            }
        }

        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < reader.FieldCount; i++)
                if (reader.GetName(i) == name)
                    return i;
            for (int i = 0; i < reader.FieldCount; i++)
                if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                    return i;
            throw new IndexOutOfRangeException("Column not found: " + name);
        }

        public int GetDataLength(int ordinal) => types[ordinal].Length;
        public override Type GetFieldType(int ordinal) => types[ordinal].Code == 0 ? reader.GetFieldType(ordinal) : types[ordinal].ClrType;
        public override string GetDataTypeName(int ordinal) => reader.GetDataTypeName(ordinal);
        public override string GetName(int ordinal) => reader.GetName(ordinal);
        public override int FieldCount => reader.FieldCount;
        public override bool HasRows => reader.HasRows;
        public override bool IsClosed => reader.IsClosed;
        public override int RecordsAffected => reader.RecordsAffected;
        public override int Depth => 0;
        public override bool Read() => reader.Read();
        public override bool NextResult() => reader.NextResult();
        public override void Close() => reader.Close();
        public override bool IsDBNull(int ordinal) => reader.IsDBNull(ordinal);
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override string GetString(int ordinal) => (string)GetValue(ordinal);
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal));
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override Guid GetGuid(int ordinal) => reader.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
                values[i] = GetValue(i);
            return n;
        }

        /// <summary>Column schema, as DataTable.Load reads it.</summary>
        public override DataTable GetSchemaTable()
        {
            // Only these seven schema columns are given, with AllowDBNull true and IsKey and
            // IsUnique false for every column. Advantage reports these from the table instead.
            var schema = new DataTable("SchemaTable");
            schema.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            schema.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
            schema.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
            schema.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
            schema.Columns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
            schema.Columns.Add(SchemaTableColumn.IsKey, typeof(bool));
            schema.Columns.Add(SchemaTableColumn.IsUnique, typeof(bool));
            for (int i = 0; i < FieldCount; i++)
                schema.Rows.Add(GetName(i), i, types[i].Length, GetFieldType(i), true, false, false);
            return schema;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                reader.Dispose();
            base.Dispose(disposing);
        }
    }
}
