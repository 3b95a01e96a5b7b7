/*
 * Defines the database abstractions that the Advantage classes here implement. There is a
 * connection with query execution, a forward reader with forgiving field helpers, an extended
 * reader that adds seeking, record locking and in-place edits, a named parameter, and a provider
 * tying it together. The provider interface also carries the lawgraph exchange-id methods and the
 * system ini lookups, so callers can use them without naming the Advantage types.
 */
using System;
using System.Collections.Generic;

namespace TeltaLix.Database;

/// <summary>
/// Seek modes passed to IDbExtendedReader.Seek. Only HardSeek selects the native hard seek.
/// </summary>
public enum DbSeekType
{
    HardSeek = 0,
    SoftSeek = 1
}

/// <summary>
/// A single database connection. Open reports success as a bool, and IsAlive reports its current
/// state.
/// </summary>
public interface IDbConnection : IDisposable
{
    bool Open();
    void Close();
    bool IsAlive { get; }
    IDbDataReader ExecuteReader(string sql, params object[] parameters);
    object ExecuteScalar(string sql, params object[] parameters);
    int ExecuteNonQuery(string sql, params object[] parameters);
}

/// <summary>
/// Read-only reader. The FieldGet, FieldPos and IsDBNull(string) members are expected to return
/// fallbacks rather than throw.
/// </summary>
public interface IDbDataReader : IDisposable
{
    bool Read();
    object this[string name] { get; }
    object this[int ordinal] { get; }
    T FieldGet<T>(string fieldName);
    T FieldGet<T>(int fieldPos);
    string FieldGet(int fieldPos);
    int FieldPos(string fieldName);
    bool IsDBNull(string fieldName);
    int GetDataLength(int iCol);
    void Close();
}

public interface IDbExtendedReader : IDbDataReader
{
    /// <summary>
    /// These redeclare the base indexers with setters. Implementers provide both versions, and a
    /// caller holding this interface gets the writable one.
    /// </summary>
    object this[string name] { get; set; }
    object this[int ordinal] { get; set; }

    bool BOF { get; }
    bool EOF { get; }
    string ActiveIndex { get; set; }
    int RecordNumber { get; }
    int RecordCache { get; set; }

    bool Seek(object[] values, DbSeekType seekType);

    void GotoBOF();
    void GotoTop();
    void GotoBottom();
    bool ReadPrevious();

    bool IsRecordDeleted();
    bool IsRecordLocked(int recordNumber = 0);
    void LockRecord();
    void UnlockRecord(int recordNumber = 0);
    void WriteRecord();

    void AppendRecord();
    void DeleteRecord();

    void SetBoolean(int fieldIndex, bool value);
    void SetString(int fieldIndex, string value);
    void SetFloat(int fieldIndex, double value);
    void SetInt16(int fieldIndex, short value);
    void SetDateTime(int fieldIndex, DateTime value);

    int FieldCount { get; }
    bool IsDBNull(int fieldIndex);
    string GetDataTypeName(int fieldIndex);

    string Filter { get; set; }
}

/// <summary>
/// Name and value pair for a query parameter. The Advantage provider creates it through
/// CreateParameter.
/// </summary>
public interface IDbParameter
{
    string Name { get; }
    object Value { get; }
}

/// <summary>
/// Entry point for database access. Connect must be called before any query, table or lawgraph
/// member.
/// </summary>
public interface IDbProvider : IDisposable
{
    IDbConnection Connection { get; }
    IDbConnection FTConnection { get; }

    bool Connect(string pathLocation = null, string logFile = null);
    void Disconnect();

    IDbDataReader ExecuteSQLReader(string command, params object[] parameters);
    IDbExtendedReader ExecuteSQLExtendedReader(string command, params object[] parameters);
    object ExecuteScalar(string sql, params object[] parameters);

    IDbParameter CreateParameter(string name, object value);
    List<IDbParameter> CreateParameters();
    DbParameterCollection CreateParameterCollection();

    IDbExtendedReader GetLawTable(string tableName);
    IDbExtendedReader GetLawFTTable(string tableName);

    string GetSysIniValue(string cSection, string cKey, string cDefault = "");
    int GetSysIniValue(string cSection, string cKey, int nDefault = 0);

    bool SaveExchID(AbacusPM pm, string table, string uid, string exid, string timestamp);
    bool SaveExchID(string user, string emailaddr, string table, string uid, string exid, string timestamp);
    string GetExchIDByUID(AbacusPM pm, string table, string uid, out string timestamp);
    string GetExchIDByUID(string user, string emailaddr, string table, string uid, out string timestamp);
    string GetUIDByExchID(AbacusPM pm, string table, string exid, out string timestamp);
    string GetUIDByExchID(string user, string emailaddr, string table, string exid, out string timestamp);
    /// <summary>
    /// Parameter order matches the implementation: table kind, operator, email address, then the
    /// uid list.
    /// </summary>
    int RemoveFromLawGraph(string v, string mOperator, string cEmailAddress, string[] vs);

    void FlushConnectionPool();
}
