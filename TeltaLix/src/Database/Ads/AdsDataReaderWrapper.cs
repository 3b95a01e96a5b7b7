/*
 * Adapts a forward-only Advantage data reader to IDbDataReader. Reading and the indexers pass
 * straight to the reader. FieldPos, the FieldGet overloads and IsDBNull(string) catch lookup and
 * conversion errors and return -1, an empty string, a default value or true. The constructor
 * rejects a null reader, which is why no member checks it for null.
 */
using System;
using System.Data;
using Advantage.Data.Provider;

namespace TeltaLix.Database.Ads
{
    /// <summary>
    /// ADS implementation of IDbDataReader wrapping AdsDataReader
    /// </summary>
    public class AdsDataReaderWrapper : IDbDataReader
    {
        private readonly AdsDataReader _reader;

        public AdsDataReaderWrapper(AdsDataReader reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        public bool Read() => _reader.Read();

        public object this[string name] => _reader[name];

        public object this[int ordinal] => _reader[ordinal];

        public T FieldGet<T>(string fieldName)
        {
            return FieldGet<T>(FieldPos(fieldName));
        }

        /// <summary>
        /// String results start as "", and a negative position or a failed unboxing cast gives ""
        /// or default(T). The stored object must already be exactly type T.
        /// </summary>
        public T FieldGet<T>(int fieldPos)
        {
            T r = default(T);
            if (typeof(T) == typeof(string))
            {
                r = (T)((object)"");
            }

            if (fieldPos > -1)
            {
                try
                {
                    r = (T)_reader.GetValue(fieldPos);
                }
                catch (Exception)
                {
                    if (typeof(T) == typeof(string))
                    {
                        r = (T)((object)"");
                    }
                    else
                    {
                        r = default(T);
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// This non-generic overload reads through GetString. A call such as FieldGet(2) with no
        /// type argument binds here, and a failed read returns "".
        /// </summary>
        public string FieldGet(int fieldPos)
        {
            string r = "";
            if (fieldPos > -1)
            {
                try
                {
                    r = _reader.GetString(fieldPos);
                }
                catch (Exception)
                {
                    r = "";
                }
            }
            return r;
        }

        /// <summary>
        /// Returns -1 for a null name or one that GetOrdinal rejects, which the FieldGet overloads
        /// treat as "no field".
        /// </summary>
        public int FieldPos(string fieldName)
        {
            int r = -1;
            if (fieldName != null)
            {
                try
                {
                    r = _reader.GetOrdinal(fieldName);
                }
                catch (Exception)
                {
                    r = -1;
                }
            }
            return r;
        }

        public int GetDataLength(int iCol) => _reader.GetDataLength(iCol);

        /// <summary>
        /// Returns true for a null name or a failed lookup, so an unknown field reads as null.
        /// </summary>
        public bool IsDBNull(string fieldName)
        {
            bool r = true;
            if (fieldName != null)
            {
                try
                {
                    int i = _reader.GetOrdinal(fieldName);
                    r = _reader.IsDBNull(i);
                }
                catch (Exception)
                {
                }
            }
            return r;
        }

        public void Close() => _reader.Close();

        public void Dispose() => _reader.Dispose();
    }
}
