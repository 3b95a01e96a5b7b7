// Part of the stand-in for the Advantage Database Server ADO.NET provider: maps a column's declared
// type to the Advantage field-type code (as system.columns reports it) and to the .NET type that
// Advantage hands back for it.
using System;
using System.Text.RegularExpressions;

namespace Advantage.Data.Provider
{
    internal class AdsType
    {
        public int Code;
        public int Length;
        public int Decimals;

        public static AdsType FromDeclared(string declared, bool autoinc)
        {
            var t = new AdsType();
            Match m = Regex.Match(declared ?? "", @"^\s*([A-Za-z_ ]*?)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?\s*$");
            string name = m.Success ? m.Groups[1].Value.ToUpperInvariant() : "";
            if (m.Success && m.Groups[2].Success) t.Length = int.Parse(m.Groups[2].Value);
            if (m.Success && m.Groups[3].Success) t.Decimals = int.Parse(m.Groups[3].Value);

            switch (name)
            {
                case "LOGICAL": case "BOOLEAN": case "BOOL": t.Code = 1; break;
                case "NUMERIC": case "DECIMAL": t.Code = 2; break;
                case "DATE": t.Code = 3; break;
                case "CHAR": case "CHARACTER": t.Code = 4; break;
                case "MEMO": case "TEXT": case "CLOB": t.Code = 5; break;
                case "BINARY": case "BLOB": t.Code = 6; break;
                case "IMAGE": t.Code = 7; break;
                case "VARCHAR": t.Code = 8; break;
                case "DOUBLE": case "FLOAT": case "REAL": t.Code = 10; break;
                case "INTEGER": case "INT": t.Code = autoinc ? 15 : 11; break;
                case "SHORT": case "SHORTINT": case "SMALLINT": t.Code = 12; break;
                case "TIME": t.Code = 13; break;
                case "TIMESTAMP": case "DATETIME": t.Code = 14; break;
                case "AUTOINC": t.Code = 15; break;
                case "RAW": t.Code = 16; break;
                case "CURDOUBLE": t.Code = 17; break;
                case "MONEY": t.Code = 18; break;
                case "LONG": case "BIGINT": case "LONGLONG": t.Code = 19; break;
                case "CICHAR": case "CICHARACTER": t.Code = 20; break;
                case "ROWVERSION": t.Code = 21; break;
                case "MODTIME": t.Code = 22; break;
                case "NCHAR": t.Code = 26; break;
                case "NVARCHAR": t.Code = 27; break;
                case "NMEMO": t.Code = 28; break;
                default: t.Code = 0; break;
            }
            if (t.Length == 0)
            {
                switch (t.Code)
                {
                    case 1: t.Length = 1; break;
                    case 3: case 11: case 15: t.Length = 4; break;
                    case 12: t.Length = 2; break;
                    case 5: case 6: case 7: case 28: t.Length = 9; break;
                    case 10: case 14: case 17: case 18: case 19: case 21: case 22: t.Length = 8; break;
                }
            }
            return t;
        }

        public Type ClrType
        {
            get
            {
                switch (Code)
                {
                    case 1: return typeof(bool);
                    case 2: case 18: return typeof(decimal);
                    case 3: case 14: case 22: return typeof(DateTime);
                    case 13: return typeof(TimeSpan);
                    case 6: case 7: case 16: return typeof(byte[]);
                    case 10: case 17: return typeof(double);
                    case 11: case 15: return typeof(int);
                    case 12: return typeof(short);
                    case 19: case 21: return typeof(long);
                    default: return typeof(string);
                }
            }
        }

        /// <summary>Fixed-width character types come back padded to their length, as Advantage stores them.</summary>
        public bool IsFixedChar => Code == 4 || Code == 20 || Code == 26;
    }
}
