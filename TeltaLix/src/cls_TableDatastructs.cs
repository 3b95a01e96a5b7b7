/*
 * Declares DBTableAttribute, which tags a class or struct with a table name, along with plain row
 * classes for several tables. LawSysIniManager looks up a section/key setting in an already-loaded
 * list of LawSysIni rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Linq;
using System.Data.Odbc;
using Topshelf;
using System.Data;
using Npgsql;
using TeltaLix;



namespace TeltaLix;

/// <summary>
/// Allowed only on classes and structs. The table name is fixed when the attribute is constructed
/// and read back through GetDBTableName.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class |
                       System.AttributeTargets.Struct)
]
public class DBTableAttribute : System.Attribute
{
    string DBTableName;

    public DBTableAttribute(string dBTableName)
    {
        DBTableName = dBTableName;
    }

    public string GetDBTableName()
    {
        return DBTableName;
    }
}
/// <summary>
/// Property names are lower-case with underscores, matching the column names of the SQL
/// information_schema.columns view.
/// </summary>
public class TableSchema
{
    public string table_schema { get; set; }
    public string table_catalog { get; set; }
    public string table_name { get; set; }
    public string column_name { get; set; }
    public int ordinal_position { get; set; }
    public string data_type { get; set; }
    public int character_maximum_length { get; set; }
}
public class LawUsers
{
    public long Pk { get; set; }
    public string Operator { get; set; }
    public string EmailAddr { get; set; }
}
public class LawEws
{
    public long Pk { get; set; }
    public short? Mode { get; set; }
    public string Config { get; set; }
    public bool? Enabled { get; set; }
}
public class LawPersist
{
    public long Pk { get; set; }
    public string Operator { get; set; }
    public string Json { get; set; }
    public string Note { get; set; }
    public string Name { get; set; }
}
public class LawDict
{
    public long Pk { get; set; }
    public string Dbf_Alias { get; set; }
    public string Field_Name { get; set; }
    public string Field_Type { get; set; }
    public decimal Field_Len { get; set; }
    public decimal Field_Dec { get; set; }
    public string Display { get; set; }
    public string Descript { get; set; }
    public string Picture { get; set; }
    public string Valid { get; set; }
    public string Listbox { get; set; }
    public string Reader { get; set; }
    public decimal Field_Num { get; set; }
    public string Axs { get; set; }
}
public class LawSys
{
    public long Pk { get; set; }
    public string Version { get; set; }
    public string TimeZone { get; set; }
    public decimal RecordNo { get; set; }
    public string DateFormat { get; set; }
    public decimal U_Id1 { get; set; }
    public decimal U_Id2 { get; set; }
    public decimal U_Id3 { get; set; }
    public decimal U_Id4 { get; set; }
    public decimal U_Id6 { get; set; }
    public decimal U_Id7 { get; set; }
    public decimal U_Id8 { get; set; }
    public decimal U_Id9 { get; set; }
}
public class LawSysIni
{
    public string Section { get; set; }
    public string Key { get; set; }
    public string Comment { get; set; }
    public string Value { get; set; }
    public string Data { get; set; }
    public int Pk { get; set; }
}
public static class LawSysIniManager
{
    /// <summary>
    /// Section and key match ignoring case and surrounding spaces. Value is preferred, with Data
    /// used when it is null. For a non-string T the text goes through Convert.ToInt32, so "15"
    /// returns 15 and non-numeric text throws. The result comes back as T.
    /// </summary>
    public static T GetSysIniValue<T>(List<LawSysIni> lawsysinilist, string section, string key, T defaultValue = default)
    {
        // Compares upper-cased, trimmed section and key, takes the first match in list order, and
        // falls back from Value to Data. A null Section or Key in any row checked before the match
        // throws NullReferenceException.
        var retVal = (lawsysinilist.Where(x => x.Section.ToUpper().Trim() == section.ToUpper().Trim() && x.Key.ToUpper().Trim() == key.ToUpper().Trim()).Select(x => x.Value ?? x.Data).FirstOrDefault());
        // When no row matches, or the match has both Value and Data null, defaultValue is
        // returned.
        if (retVal == null)
            return defaultValue;
        else if (typeof(T) != typeof(string))
            return (T)(object)Convert.ToInt32(retVal);
        else
            return (T)(object)retVal;
    }
}
