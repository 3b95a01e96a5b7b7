/*
 * Adapts the Advantage extended reader to IDbExtendedReader, passing navigation, seeking, locking,
 * record writes and field setters straight to the native reader. FieldPos, FieldGet and
 * IsDBNull(string) turn lookup and cast failures into fallback values instead of exceptions. When
 * built with a command, as GetLawTable and GetLawFTTable do, the wrapper owns that command and
 * disposes it along with the reader.
 */
using System;
using System.Data;
using Advantage.Data.Provider;

namespace TeltaLix.Database.Ads;

public class AdsExtendedReaderWrapper : IDbExtendedReader
{
    private readonly AdsExtendedReader _reader;
    /// <summary>
    /// Optional command that produced the reader. It is disposed in Close and Dispose, so the
    /// caller must not reuse it.
    /// </summary>
    private readonly AdsCommand _ownerCommand;

    public AdsExtendedReaderWrapper(AdsExtendedReader reader, AdsCommand ownerCommand = null)
    {
        _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        _ownerCommand = ownerCommand;
    }

    /// <summary>
    /// Exposes the underlying reader for native features the interface does not cover.
    /// </summary>
    public AdsExtendedReader NativeReader => _reader;

    // DbDataReader / IDbDataReader members

    public bool BOF => _reader.BOF;

    public bool EOF => _reader.EOF;

    public string ActiveIndex
    {
        get => _reader.ActiveIndex;
        set => _reader.ActiveIndex = value;
    }

    public int RecordNumber => _reader.RecordNumber;

    public int RecordCache
    {
        get => _reader.RecordCache;
        // The value is narrowed to short before it reaches the native reader.
        set => _reader.RecordCache = (short)value;
    }

    public string Filter
    {
        get => _reader.Filter;
        set => _reader.Filter = value;
    }

    public int FieldCount => _reader.FieldCount;

    public bool Read()
    {
        return _reader.Read();
    }

    /// <summary>
    /// Explicit implementations of the base interface's get-only indexers, so callers holding
    /// IDbDataReader still reach the native reader.
    /// </summary>
    object IDbDataReader.this[string name] => _reader[name];

    object IDbDataReader.this[int ordinal] => _reader[ordinal];

    public object this[string name]
    {
        get => _reader[name];
        set => _reader[name] = value;
    }

    public object this[int ordinal]
    {
        get => _reader[ordinal];
        set => _reader[ordinal] = value;
    }

    public T FieldGet<T>(string fieldName)
    {
        return FieldGet<T>(FieldPos(fieldName));
    }

    /// <summary>
    /// Returns the field value cast to T. Without a cast, the default is "" for strings and
    /// default(T) otherwise, and a position of -1 or any cast failure also gives that default. The
    /// cast is an unboxing conversion, so the types must match exactly: a field holding a boxed
    /// decimal, read as int, throws and returns 0, and a DBNull read as string returns "".
    /// </summary>
    public T FieldGet<T>(int fieldPos)
    {
        T val = default(T);

        if (typeof(T) == typeof(string))
        {
            val = (T)(object)("");
        }

        if (fieldPos > -1)
        {
            try
            {
                val = (T)(_reader.GetValue(fieldPos));
            }
            catch (Exception)
            {
                if (typeof(T) == typeof(string))
                {
                    val = (T)(object)("");
                }
                else
                {
                    val = default(T);
                }
            }
        }

        return val;
    }

    /// <summary>
    /// String form of FieldGet. A position of -1 or a failure gives "".
    /// </summary>
    public string FieldGet(int fieldPos)
    {
        string val = "";

        if (fieldPos > -1)
        {
            try
            {
                val = FieldGet<string>(fieldPos);
            }
            catch (Exception)
            {
                val = "";
            }
        }

        return val;
    }

    /// <summary>
    /// Returns the column's ordinal, or -1 when the name is null or not found. FieldGet treats -1
    /// as "use the default".
    /// </summary>
    public int FieldPos(string fieldName)
    {
        int val = -1;

        if (fieldName != null)
        {
            try
            {
                val = _reader.GetOrdinal(fieldName);
            }
            catch (Exception)
            {
                val = -1;
            }
        }

        return val;
    }

    public int GetDataLength(int iCol)
    {
        return _reader.GetDataLength(iCol);
    }

    /// <summary>
    /// Reports true for a null or unknown field name, as well as for a real null value.
    /// </summary>
    public bool IsDBNull(string fieldName)
    {
        bool val = true;

        if (fieldName != null)
        {
            try
            {
                int pos = _reader.GetOrdinal(fieldName);
                val = _reader.IsDBNull(pos);
            }
            catch (Exception)
            {
            }
        }

        return val;
    }

    public bool IsDBNull(int fieldIndex)
    {
        return _reader.IsDBNull(fieldIndex);
    }

    public string GetDataTypeName(int fieldIndex)
    {
        return _reader.GetDataTypeName(fieldIndex);
    }

    public bool Seek(object[] values, DbSeekType seekType)
    {
        // HardSeek maps to the native hard seek, and any other value maps to the native soft seek.
        AdsExtendedReader.SeekType nativeSeekType = (seekType == DbSeekType.HardSeek)
            ? AdsExtendedReader.SeekType.HardSeek
            : AdsExtendedReader.SeekType.SoftSeek;

        return _reader.Seek(values, nativeSeekType);
    }

    public void GotoBOF()
    {
        _reader.GotoBOF();
    }

    public void GotoTop()
    {
        _reader.GotoTop();
    }

    public void GotoBottom()
    {
        _reader.GotoBottom();
    }

    public bool ReadPrevious()
    {
        return _reader.ReadPrevious();
    }

    public bool IsRecordDeleted()
    {
        return _reader.IsRecordDeleted();
    }

    public bool IsRecordLocked(int recordNumber = 0)
    {
        return _reader.IsRecordLocked(recordNumber);
    }

    public void LockRecord()
    {
        _reader.LockRecord();
    }

    public void UnlockRecord(int recordNumber = 0)
    {
        _reader.UnlockRecord(recordNumber);
    }

    public void WriteRecord()
    {
        _reader.WriteRecord();
    }

    public void AppendRecord()
    {
        _reader.AppendRecord();
    }

    public void DeleteRecord()
    {
        _reader.DeleteRecord();
    }

    public void SetBoolean(int fieldIndex, bool value)
    {
        _reader.SetBoolean(fieldIndex, value);
    }

    public void SetString(int fieldIndex, string value)
    {
        _reader.SetString(fieldIndex, value);
    }

    public void SetFloat(int fieldIndex, double value)
    {
        // The double is narrowed to float, so precision beyond single precision is lost.
        _reader.SetFloat(fieldIndex, (float)value);
    }

    public void SetInt16(int fieldIndex, short value)
    {
        _reader.SetInt16(fieldIndex, value);
    }

    public void SetDateTime(int fieldIndex, DateTime value)
    {
        _reader.SetDateTime(fieldIndex, value);
    }

    /// <summary>
    /// Closes the reader and disposes the owning command, if any.
    /// </summary>
    public void Close()
    {
        _reader.Close();
        _ownerCommand?.Dispose();
    }

    public void Dispose()
    {
        _reader.Dispose();
        _ownerCommand?.Dispose();
    }
}
