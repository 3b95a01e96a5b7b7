/*
 * Reads from the Advantage source database for the migration: table and column lists, table rows
 * whole or paged, row counts and file sizes, free-table files, the customer id and the stored REST
 * API settings. Each method builds a new QueryDB or QueryFreeFile from the connection info held by
 * the shared SettingsMigration, so changes made there apply to the next call. GetCustomerID and
 * GetRemoteApiSettings turn any failure into an ApplicationException with their own message.
 */
using LorraTia.AdvantageProvider;
using LorraTia.PostgresProvider;
using System.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LorraTia.DBMigration.BL
{
    public class SourceDB
    {
        private SettingsMigration settingsMigration { get; set; }
        public SourceDB(SettingsMigration _settingsMigration)
        {
            settingsMigration = _settingsMigration;
        }

        public IEnumerable<string> GetTables()
        {
            var adsQuery = new QueryDB(settingsMigration.ADSConnectionInfo);
            AdvantageProvider.Parameters parameters = new AdvantageProvider.Parameters();
            var systemTables = adsQuery.ExecuteReader<AdvantageProvider.SystemTables>("select * from system.tables", parameters);
            // Only the table names are kept, gathered into a list.
            return systemTables.Select(t => t.Name).ToList();
        }

        internal List<AdvantageProvider.SystemColumns> GetFields(string tableName)
        {
            var adsQuery = new QueryDB(settingsMigration.ADSConnectionInfo);
            AdvantageProvider.Parameters parameters = new AdvantageProvider.Parameters();
            parameters.parameter.Add(new AdvantageProvider.Parameters.Parameter() { parameterName = "parent", parameterValue = tableName });
            // The table name is bound as the :parent parameter.
            return adsQuery.ExecuteReader<AdvantageProvider.SystemColumns>("select * from system.columns where parent=:parent", parameters);
        }
        internal List<AdvantageProvider.SystemColumns> GetAllFields()
        {
            var adsQuery = new QueryDB(settingsMigration.ADSConnectionInfo);
            AdvantageProvider.Parameters parameters = new AdvantageProvider.Parameters();
            return adsQuery.ExecuteReader<AdvantageProvider.SystemColumns>("select * from system.columns", parameters);
        }

        internal List<Dictionary<string, object>> GetData(string tableName)
        {
            var adsQuery = new QueryDB(settingsMigration.ADSConnectionInfo);
            AdvantageProvider.Parameters parameters = new AdvantageProvider.Parameters();
            // The name is trimmed and wrapped in square brackets as an identifier.
            return adsQuery.ExecuteReader("select * from [" + tableName.Trim() + "]");
        }

        /// <summary>
        /// Pages with TOP limit START AT startAt. For tables that Map.GetBinaryMemoTables reports,
        /// the page is first read over compareByFields only, those values become a literal list,
        /// and the full rows are then read with an IN filter. With compareByFields id and a page of
        /// ids 5 and 7, the second query is select * from [t] where id IN (5,7).
        /// </summary>
        internal List<Dictionary<string, object>> GetData(string tableName, long limit, long startAt)
        {
            var adsQuery = new QueryDB(settingsMigration.ADSConnectionInfo);
            AdvantageProvider.Parameters parameters = new AdvantageProvider.Parameters();

            List<Dictionary<string, object>> records = new List<Dictionary<string, object>>();
            if(Map.GetBinaryMemoTables(tableName, out string compareByFields))          //if there are binary/memo fields, we need to compare on other 'varchar' fields
            {
                records = adsQuery.ExecuteReader($"select TOP {limit} START AT {startAt} {compareByFields} from [{tableName.Trim()}]");
                string pkValues = "";    
                foreach(var item in records)
                {
                    foreach(var item2 in item)
                    {
                        // Each value is followed by a comma; the last one is trimmed off after the
                        // loop.
                        pkValues = pkValues + ToSqlLiteral(item2.Value) + ",";
                    }
                }
                // An empty page leaves the list empty, so the empty page is returned as is.
                if (records.Count == 0)
                {
                    return records;
                }
                // The early return above keeps this list from being empty, which would leave IN ()
                // in the query below.
                pkValues = pkValues.TrimEnd(',');
                records = adsQuery.ExecuteReader($"select * from [{ tableName.Trim()}] where {compareByFields} IN ({pkValues})");
            }
            else
            {
                records = adsQuery.ExecuteReader($"select TOP {limit} START AT {startAt} * from [{tableName.Trim()}]");
            }
            return records;
        }

        /// <summary>
        /// Turns a value into SQL literal text: null and DBNull give NULL, numbers use the
        /// invariant culture so 1.5 stays 1.5 rather than 1,5, and anything else is quoted with
        /// single quotes doubled, so O'Brien becomes 'O''Brien'.
        /// </summary>
        private static string ToSqlLiteral(object value)
        {
            if (value == null || value is DBNull)
            {
                return "NULL";
            }
            if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is decimal || value is double || value is float)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }
        /// <summary>
        /// The row count comes from count(*) on the table, and the size from the file named by
        /// Table_Relative_Path in system.tables.
        /// </summary>
        internal void GetTableMetaData(string tableName, out long rowCount, out long sizeInBytes)
        {
            var adsQuery = new QueryDB(settingsMigration.ADSConnectionInfo);
            AdvantageProvider.Parameters parameters = new AdvantageProvider.Parameters();
            var rowCounts = adsQuery.ExecuteReader<AdvantageProvider.SystemTable>("select count(*) as Field_Count from [" + tableName + "]", parameters);

            // The parameter is added after the count query, which has no placeholders.
            parameters.parameter.Add(new AdvantageProvider.Parameters.Parameter() { parameterName = "name", parameterValue = tableName });
            var tableInfo = adsQuery.ExecuteReader<AdvantageProvider.SystemTables>("select Name, Table_Primary_Key, Table_Relative_Path from system.tables where name=:name", parameters);

            rowCount = rowCounts.FirstOrDefault().Field_Count;
            var path = tableInfo.FirstOrDefault().Table_Relative_Path;

            sizeInBytes = GetFileSize(path);
        }

        /// <summary>
        /// Resolves rel_Path against SourceDBFilePath by switching the process working directory to
        /// it for the lookup; the previous directory is restored in finally. A missing file or an
        /// error while reading it gives 0, but SetCurrentDirectory runs before the try, so a
        /// missing source folder throws to the caller.
        /// </summary>
        internal long GetFileSize(string rel_Path)
        {
            var SourceDBFilePath = settingsMigration.SourceDBFilePath;
            var currentWorkingDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(SourceDBFilePath);
            var currentWorkingDirectory2= Directory.GetCurrentDirectory();
            try
            {
                var file = new FileInfo(Path.Combine(currentWorkingDirectory2, rel_Path));
                if(file.Exists)
                {
                    return file.Length;
                }
                else
                {
                    return 0;
                }
            }
            catch
            {
                return 0;
            }
            finally
            {
                Directory.SetCurrentDirectory(currentWorkingDirectory);
            }
           
        }

        internal List<Dictionary<string, object>> GetFreeFileData(string tableName)
        {
            // Uses the free-table connection, whose folder is the one last set by
            // AddSettingConnxString_FreeFile, or else the constructor default.
            var adsQuery = new QueryFreeFile(settingsMigration.ADSConnectionInfo_FreeFile);
            return adsQuery.QueryAbacusFreeFile(tableName);
        }

        internal List <T> GetFreeFileData<T>(string tableName) where T : new()
        {
            var adsQuery = new QueryFreeFile(settingsMigration.ADSConnectionInfo_FreeFile);
            // Same read as above, returning the rows typed as T.
            return adsQuery.QueryAbacusFreeFile<T>(tableName);
        }


        /// <summary>
        /// Matches application SYSTEM, section MAIN and name CUSTOMERID case-insensitively. With no
        /// row, indexing the null row throws, and the catch turns that into the first
        /// ApplicationException; a value that is not a string, or is blank, gives the second.
        /// </summary>
        public string GetCustomerID()
        {
            string customerId = "";

            var source = new QueryDB(settingsMigration.ADSConnectionInfo);
            try
            {
                var rows = source.ExecuteReader("select value from lawworkstationoptions where upper(application) = 'SYSTEM' and upper(section)='MAIN' and upper(name)='CUSTOMERID'");
                customerId = rows.FirstOrDefault()["value"] as string;   
            }
            catch
            {
                throw new ApplicationException("Error retrieving company id from lawworkstationoptions");
            }
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ApplicationException("Error retrieving company id from lawworkstationoptions.  Customer id field may be empty.");
            }
            return customerId;
        }

        /// <summary>
        /// Returns (null, null) when lawpersist has no RestProvSettings row. Otherwise the stored
        /// password is decrypted with Decrypt_HBDecrypt and written back into both the model and
        /// the row's json, so both returned values carry the decrypted password. Any failure,
        /// including bad json, becomes an ApplicationException without the original as its inner
        /// exception.
        /// </summary>
        internal (AdvantageProvider.LawPersistModel, AdvantageProvider.RestApiSettingsModel) GetRemoteApiSettings()
        {
            var source = new QueryDB(settingsMigration.ADSConnectionInfo);
            try
            {
                AdvantageProvider.Parameters parameters = new AdvantageProvider.Parameters();
                var rows = source.ExecuteReader<AdvantageProvider.LawPersistModel>("SELECT * FROM lawpersist where name = 'RestProvSettings'", parameters);

                if (rows.Count == 0)
                {
                    return (null, null);
                }
                var row = rows.FirstOrDefault();

                AdvantageProvider.RestApiSettingsModel apiSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<AdvantageProvider.RestApiSettingsModel>(row.json);
                var decryptedPwd = settingsMigration.Decrypt_HBDecrypt(apiSettings.pwd);
                apiSettings.pwd = decryptedPwd;
                row.json = Newtonsoft.Json.JsonConvert.SerializeObject(apiSettings);

                return (row, apiSettings);
            }
            catch
            {
                throw new ApplicationException("Error retrieving Remote API settings from lawpersist");
            }
        }
    }
}
