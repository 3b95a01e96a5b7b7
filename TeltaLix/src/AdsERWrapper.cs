/*
 * Wraps an Advantage extended reader so callers can read, move through, seek in and write the
 * fields of a table cursor. Most members pass straight through to the wrapped reader er. The two
 * indexer setters work on string values before writing: they trim trailing spaces and cut
 * fixed-length character values to the column width. FieldPos, FieldGet and IsDBNull(string)
 * return -1, empty or default values, or true, in place of throwing. FieldPut writes a value and
 * then reads the stored value back. The reader comes either directly or from an
 * AdsExtendedReaderWrapper, and every call acts on that reader's current record and active index.
 */
using System;

namespace TeltaLix
{
    public class AdsERWrapper
    {
        /// <summary>
        /// This field is public and settable, so outside code can swap the reader. Only
        /// IsDBNull(string), FieldPos, FieldGet and FieldPut check it for null; every other member
        /// needs it set.
        /// </summary>
        public Advantage.Data.Provider.AdsExtendedReader er;
        /// <summary>
        /// Accepts a null reader and leaves er null until something assigns it.
        /// </summary>
        public AdsERWrapper(Advantage.Data.Provider.AdsExtendedReader er = null)
        {
            this.er = er;
            return;
        }
        
        
        // Constructor that accepts IDbExtendedReader (abstract interface)
        public AdsERWrapper(TeltaLix.Database.IDbExtendedReader dr = null)
        {
            // Extract the native AdsExtendedReader from the wrapper
            if (dr is TeltaLix.Database.Ads.AdsExtendedReaderWrapper wrapper)
            {
                this.er = wrapper.NativeReader;
            }
            else
            {
                // A null argument also reaches this throw, because the type pattern never matches
                // null.
                throw new ArgumentException("Provided IDbExtendedReader is not an AdsExtendedReaderWrapper");
            }
            return;
        }
        
        /// <summary>
        /// The setter resolves the name once with GetOrdinal and then follows the same steps as the
        /// int indexer below.
        /// </summary>
        public object this[string name]
        {
            get
            {
                return er[name];
            }
            set
            {
                int i = er.GetOrdinal(name);
                string t = er.GetDataTypeName(i);
                System.Type x = er.GetFieldType(i);
                // Only columns whose CLR type is string get trimming and capping; values for all
                // other columns go to the else branch and are written unchanged.
                if (x == typeof(string))
                {
                    string s = value as string;
                    // A null value, or a non-string value sent to a string column, skips the
                    // trimming and is written as given.
                    if (s != null)
                    {
                        // Don't TRIM as the table might intentionally leading space
                        s = s.TrimEnd(new char[]{ ' ' });
                        // Only the fixed-length type names char, cichar and nchar are capped. For
                        // example, with a data length of 5, "ABCDEFG  " trims to "ABCDEFG" and is
                        // cut to "ABCDE". Other string types keep their full trimmed length.
                        if (t == "char" || t == "cichar" || t == "nchar")
                        {
                            // fixed length fields must be of a certain length
                            int cap = er.GetDataLength(i);
                            if (s.Length > cap)
                            {
                                s = s.Substring(0,cap);
                            }
                        }
                        value = s;
                    }
                    try
                    {
                        er[i] = value;
                    }
                    catch (Advantage.Data.Provider.AdsException e)
                    {
                        // An AdsException with Number 5071 is caught and the assignment returns
                        // normally; any other number is rethrown. Only string columns get this
                        // handling, since the else branch has no try.
                        if (e.Number != 5071)
                        {
                            throw;
                        }
                    }

                }
                else
                {
                    er[i] = value;
                }
            }
        }

        /// <summary>
        /// Applies the same rules as the name indexer, but to a column ordinal. Keep the two
        /// setters in step when changing either one.
        /// </summary>
        public object this[int i]
        {
            get
            {
                return er[i];
            }
            set
            {
                string t = er.GetDataTypeName(i);
                System.Type x = er.GetFieldType(i);
                if (x == typeof(string))
                {
                    string s = value as string;
                    if (s != null)
                    {
                        // Don't TRIM as the table might intentionally leading space
                        s = s.TrimEnd(new char[]{ ' ' });
                        if (t == "char" || t == "cichar" || t == "nchar")
                        {
                            // fixed length fields must be of a certain length
                            int cap = er.GetDataLength(i);
                            if (s.Length > cap)
                            {
                                s = s.Substring(0,cap);
                            }
                        }
                        value = s;
                    }
                    try
                    {
                        er[i] = value;
                    }
                    catch (Advantage.Data.Provider.AdsException e)
                    {
                        if (e.Number != 5071)
                        {
                            throw;
                        }
                    }

                }
                else
                {
                    er[i] = value;
                }
            }
        }

        public string ActiveIndex
        {
            get
            {
                return er.ActiveIndex;
            }
            set
            {
                er.ActiveIndex = value;
            }
        }
        
        public bool Seek(object[] seekValue, Advantage.Data.Provider.AdsExtendedReader.SeekType seekType)
        {
            return er.Seek(seekValue, seekType);
        }
        
        // Seek with abstract SeekType - converts abstraction to the native seek type
        public bool Seek(object[] seekValue, TeltaLix.Database.DbSeekType seekType)
        {
            // Only DbSeekType.First maps to HardSeek; every other value becomes SoftSeek.
            var nativeSeekType = seekType == TeltaLix.Database.DbSeekType.First 
                ? Advantage.Data.Provider.AdsExtendedReader.SeekType.HardSeek 
                : Advantage.Data.Provider.AdsExtendedReader.SeekType.SoftSeek;
            return er.Seek(seekValue, nativeSeekType);
        }
        
        public void Close()
        {
            er.Close();
        }
        
        public bool IsDBNull(int columnNumber)
        {
            return er.IsDBNull(columnNumber);
        }
        
        /// <summary>
        /// Starts at true and keeps it when the reader or name is null or the lookup throws. An
        /// unknown field therefore reads as null instead of raising an error.
        /// </summary>
        public bool IsDBNull(string fieldname)
        {
            bool r = true;
            if (er != null && fieldname != null)
            {
                try
                {
                    int i = er.GetOrdinal(fieldname);
                    r = er.IsDBNull(i);
                }
                catch (Exception)
                {
                }
            }
            return r;
        }
        
        public bool IsRecordDeleted()
        {
            return er.IsRecordDeleted();
        }

        public bool IsRecordLocked()
        {
            return er.IsRecordLocked();
        }

        public bool IsRecordLocked(int iRecordNumber)
        {
            return er.IsRecordLocked(iRecordNumber);
        }

        public short RecordCache
        {
            get
            {
                return er.RecordCache;
            }
            set
            {
                er.RecordCache = value;
            }
        }
        
        public int RecordNumber
        {
            get
            {
                return er.RecordNumber;
            }
            set
            {
                er.RecordNumber = value;
            }
        }
        
        public string Filter
        {
            get
            {
                return er.Filter;
            }
            set
            {
                er.Filter = value;
            }
        }
        
        public bool BOF
        {
            get
            {
                return er.BOF;
            }
        }
        
        public bool EOF
        {
            get
            {
                return er.EOF;
            }
        }
        
        public void GotoBOF()
        {
            er.GotoBOF();
        }
        
        public void GotoBottom()
        {
            er.GotoBottom();
        }
        
        public bool Read()
        {
            return er.Read();
        }
        
        public bool ReadPrevious()
        {
            return er.ReadPrevious();
        }
        
        public int GetDataLength(int iCol)
        {
            return er.GetDataLength(iCol);
        }
        public object GetValue(int columnNumber)
        {
            return er.GetValue(columnNumber);
        }
        /// <summary>
        /// Returns -1 for a null reader, a null name or a name that GetOrdinal rejects. FieldGet
        /// and FieldPut treat -1 as "no field" and skip the reader.
        /// </summary>
        public int FieldPos(string fieldname)
        {
            int r = -1;
            if (er != null && fieldname != null)
            {
                try
                {
                    r = er.GetOrdinal(fieldname);
                }
                catch (Exception)
                {
                    r = -1;
                }
            }
            return r;
        }
        public t FieldGet<t>(string fieldName)
        {
            return this.FieldGet<t>(this.FieldPos(fieldName));
        }
        /// <summary>
        /// The result starts as "" for string and as default(t) otherwise, so a missing field or a
        /// failed read gives those values.
        /// </summary>
        public t FieldGet<t>(int fieldpos)
        {
            t r;
            r = default(t);
            if (typeof(t) == typeof(string))
            {
                r = (t)( (object)"");
            }
            if (er != null && fieldpos > -1)
            {
                try {
                    // This is an unboxing cast, not a conversion, so the stored object must
                    // already be exactly type t. For example, FieldGet<long> on a boxed int throws
                    // here and returns 0.
                    r = (t)er.GetValue(fieldpos);
                } catch(Exception)
                {
                    if (typeof(t) == typeof(string))
                    {
                        r = (t)((object)"");
                    }
                    else
                    {
                        r = default(t);
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// An unknown name becomes -1, so nothing is written and the result is "" or default(t).
        /// </summary>
        public t FieldPut<t>(string fieldName, t newvalue)
        {
            return this.FieldPut<t>(this.FieldPos(fieldName), newvalue);
        }
        /// <summary>
        /// Writes through SetValue, bypassing the indexer's trimming, capping and 5071 handling,
        /// then returns the value read back from the field; a failed write throws.
        /// </summary>
        public t FieldPut<t>(int fieldpos, t newvalue)
        {
            t r;
            r = default(t);
            if (typeof(t) == typeof(string))
            {
                r = (t)((object)"");
            }
            if (er != null  && fieldpos > -1)
            {
                er.SetValue(fieldpos, newvalue);
                try {
                    // The read-back uses the same unboxing cast as FieldGet. If that cast fails,
                    // the caller gets "" or default(t) even though SetValue already wrote the
                    // field.
                    r = (t)er.GetValue(fieldpos);

                } catch(Exception)
                {
                    if (typeof(t)==typeof(string)){
                        r = (t)((object)"");
                    }else{
                        r = default(t);
                    }
                }
            }
            return r;
        }
        
    }
}
