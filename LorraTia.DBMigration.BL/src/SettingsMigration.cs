/*
 * Holds the settings shared across the migration: connection details for the Advantage source (a
 * dictionary connection and a free-table connection) and for the Postgres destination, destination
 * database and schema names, the customer id, and role passwords. The constructor loads
 * DBMigration-BL.json, decrypts the secret values and builds default connection strings. Later
 * Update* calls rewrite parts of those strings as the target database and schemas become known.
 * SourceDB and the migration services read this same instance, so changes made here reach queries
 * built from it afterwards.
 */
using System;
using System.Linq;
using System.Text;
using LorraTia.PostgresProvider;
using LorraTia.AdvantageProvider;
using System.IO;
using Microsoft.Extensions.Configuration;
using Npgsql;
using LorraTia.DBMigration.BL.Util;

namespace LorraTia.DBMigration.BL
{
    public class SettingsMigration
    {
        /// <summary>
        /// Connection to the Advantage data dictionary; UpdateADSConnectionInfo_DatabasePath
        /// replaces its connection string whole.
        /// </summary>
        internal LorraTia.AdvantageProvider.ConnectionInfo ADSConnectionInfo { get; set; }
        /// <summary>
        /// Free-table connection used for files such as lawsysini; AddSettingConnxString_FreeFile
        /// points it at a folder.
        /// </summary>
        internal LorraTia.AdvantageProvider.ConnectionInfo ADSConnectionInfo_FreeFile { get; set; }
        /// <summary>
        /// Destination connection whose Database and SearchPath parts are rewritten by the Update*
        /// methods below.
        /// </summary>
        public LorraTia.PostgresProvider.ConnectionInfo PGConnectionInfo { get; set; }

        public Environment Environment { get; set; } = Environment.OnPrem;


        private IConfigurationRoot configJson { get; set; }

        public string LogFilePath { get; set; }
        public string SourceDBFilePath { get; set; }
        public string DestinationDBName { get; set; }
        public string DestinationDBEncoding { get; set; }
        /// <summary>
        /// Needs CustomerId set first, or ToLower throws; CustomerId ABC1 gives al_abc1.
        /// </summary>
        public string TableSpaceName { get { return "al_" + CustomerId.ToLower(); } }
        public string ALSchemaName { get; set; }
        public string AuditSchemaName { get; set; }


        private string ADSDbUser { get; set; }
        private string ADSDbPwd { get; set; }
        internal string PGDbUser { get; set; }
        private string PGDbPwd { get; set; } //this is the account used to create db (postgres user)
        /// <summary>
        /// Base passwords for the per-customer roles, decrypted from config; GetALDBPwdsForPG
        /// appends the customer id to each.
        /// </summary>
        internal string PGDbPwd_alrw { get; set; }
        internal string PGDbPwd_alro { get; set; }
        internal string PGDbPwd_alrwc { get; set; }
        internal string PGDbPwd_alcserw { get; set; }
        internal string PGDbPwd_alpsrwc { get; set; }


        /// <summary>
        /// Salt read from config and used by Decrypt_HBDecrypt.
        /// </summary>
        private string HBSalt1 { get; set; }

        /// <summary>
        /// Both limits are required: the constructor throws if either config value is missing or is
        /// not an integer.
        /// </summary>
        public int PGDb_FieldMaxPerTable { get; set; }
        public int PGDb_ByteLimitWhenTransferringData { get; set; }
        public string CustomerId { get; set; }
        public bool IsNewDBInstallation { get; set; }
        public bool DefaultDatabase { get; set; } = true;
        public bool IsSilentInstallation { get; set; }
        /// <summary>
        /// Data path handed to AbacusCOM for the memo conversions (setting AbacusCOM_DataPath).
        /// </summary>
        internal string AbacusCOMDataPath { get; set; }
        /// <summary>
        /// Folder on the database server under which PROD tablespaces are made (setting
        /// PGDb_TableSpaceLocation).
        /// </summary>
        internal string TableSpaceLocation { get; set; }

        /// <summary>
        /// Key used to decrypt config values and new-database scripts.
        /// </summary>
        private string sKey = "<encryption-key>";

        /// <summary>
        /// Config values are read first, so the ADS and PG defaults are built with their user and
        /// password; a bad integer value there makes the constructor throw.
        /// </summary>
        public SettingsMigration()
        {
            // The JSON file is looked up in the process's current directory, so the working
            // directory at construction time decides which file is read; a load failure is
            // rethrown with its message by handleException.
            configJson = new ConfigurationBuilder()
           .SetBasePath(Directory.GetCurrentDirectory())
           .SetFileLoadExceptionHandler(handleException)
           .AddJsonFile("DBMigration-BL.json")
           .Build();
            GetConfigValues();
            SetADSDefaultConnx();
            SetPGDefaultConnx();
            SetADSFreeFileDefaultConnx();
            // Set after the defaults, so this name is not in the PG connection string until
            // UpdatePGConnectionInfo_DatabaseName runs.
            DestinationDBName = "abacusadd";
        }
        private void handleException(FileLoadExceptionContext obj)
        {
            throw new Exception("Error loading Migration Config file.  " + obj.Exception.Message);
        }
        private void GetConfigValues()
        {
            var x = configJson["ADS_ConnxString"];
            var cryptAds_DbPwd = configJson["ADS_Pwd"];
            var cryptAds_Salt1 = configJson["ADS_Salt1"];
            var PGDbPwd_cryptalrw = configJson["PGDbPwd_alrw"];
            var PGDbPwd_cryptalro = configJson["PGDbPwd_alro"];
            var PGDbPwd_cryptalrwc = configJson["PGDbPwd_alrwc"];
            var PGDbPwd_cryptalcserw = configJson["PGDbPwd_alcserw"];
            var PGDbPwd_cryptalpsrwc = configJson["PGDbPwd_alpsrwc"];

            var _aes256Crypt = new StringExtensions_Aes256Crypt();

            ADSDbPwd = _aes256Crypt.Decrypt(cryptAds_DbPwd, sKey);
            ADSDbUser = "AdsSys";
            PGDbUser = "postgres";
            PGDbPwd = "<postgres-password>";
            HBSalt1 = _aes256Crypt.Decrypt(cryptAds_Salt1, sKey);
            PGDbPwd_alrw = _aes256Crypt.DecryptAndDecode(PGDbPwd_cryptalrw, sKey);
            PGDbPwd_alro = _aes256Crypt.DecryptAndDecode(PGDbPwd_cryptalro, sKey);
            PGDbPwd_alrwc = _aes256Crypt.DecryptAndDecode(PGDbPwd_cryptalrwc, sKey);
            PGDbPwd_alcserw = _aes256Crypt.DecryptAndDecode(PGDbPwd_cryptalcserw, sKey);
            PGDbPwd_alpsrwc = _aes256Crypt.DecryptAndDecode(PGDbPwd_cryptalpsrwc, sKey);
            AbacusCOMDataPath = configJson["AbacusCOM_DataPath"];
            // Only a missing key falls back to the default folder; an empty value is kept as is.
            TableSpaceLocation = configJson["PGDb_TableSpaceLocation"] ?? "D:\\Postgres\\ClientData\\";
            int fieldMax;
            // A missing key gives null, which TryParse rejects, so that case throws as well.
            if (int.TryParse(configJson["PGDb_FieldMaxPerTable"], out fieldMax))
            {
                PGDb_FieldMaxPerTable = fieldMax;
            }
            else
            {
                throw new ArgumentException("Config value for PGDb_FieldMaxPerTable is not an integer.  Check DBMigration-BL.json.");
            }
            int byteLimit;
            if (int.TryParse(configJson["PGDb_ByteLimitWhenTransferringData"], out byteLimit))
            {
                PGDb_ByteLimitWhenTransferringData = byteLimit;
            }
            else
            {
                throw new ArgumentException("Config value for PGDb_ByteLimitWhenTransferringData is not an integer.  Check DBMigration-BL.json.");
            }
        }

        private void SetADSDefaultConnx()
        {
            var tmpdb = @"\\devhost.example\C$\abacus\V23\data01\abacus.add";
            var tmpUser = ADSDbUser;
            var tmpPwd = ADSDbPwd;
            var tmpconnx = "data source=" + tmpdb + "; User ID=" + tmpUser + "; Password=" + tmpPwd + "; ServerType=remote; TableType=ADT;Pooling=False; LockMode=PROPRIETARY; Shared=TRUE;";
            ADSConnectionInfo = new LorraTia.AdvantageProvider.ConnectionInfo("2", "2", "CompanyName", tmpconnx, 0);
        }

        private void SetADSFreeFileDefaultConnx()
        {
            var tmpdb = @"\\devhost.example\C$\abacus\V23\data01\";

            var tmpconnx = "Data Source=" + tmpdb + "; ServerType=REMOTE;";
            // Flagged as a free-table connection, unlike the dictionary connection above.
            ADSConnectionInfo_FreeFile = new LorraTia.AdvantageProvider.ConnectionInfo("2", "2", "CompanyName", tmpconnx, 0, LorraTia.AdvantageProvider.ConnxType.AdvantageTablesFreeTable);
        }

        private void SetPGDefaultConnx()
        {
            var tmpUser = PGDbUser;
            var tmpPwd = PGDbPwd;

            var tmpconnx = "Host=127.0.0.1;Username=" + tmpUser + ";Password=" + tmpPwd + ";Database=lorratiaapi;Persist Security Info=True;SearchPath=public;Client Encoding=utf8;";
            //default to the postgres user's password.  Will be replaced when we retrieve db user & database info
            PGConnectionInfo = new LorraTia.PostgresProvider.ConnectionInfo("UserId", "CompanyId", "CompanyName", tmpconnx, 0);
        }

        public void UpdateADSConnectionInfo_DatabasePath(string newDBPath)
        {
            var user = ADSDbUser;
            var pwd = ADSDbPwd;
            // Rebuilds the whole string with the stored ADS user and password and the same options
            // as the default, so any other edits to it are lost.
            ADSConnectionInfo.connectionString = "data source=" + newDBPath + "; User ID=" + user + "; Password=" + pwd + "; ServerType=remote; TableType=ADT;Pooling=False; LockMode=PROPRIETARY; Shared=TRUE;";
        }

        public void UpdatePGConnectionInfo_DatabaseName(string newDBName)
        {
            DestinationDBName = newDBName;
            // The name and the connection string change together; Database=lorratiaapi becomes,
            // for example, Database=zalsalix_abc1.
            PGConnectionInfo.connectionString = ReAssembleConnxString("Database", newDBName, PGConnectionInfo.connectionString);
        }

        public void UpdatePGConnectionInfo_ALSchema(string newALSchema)
        {
            ALSchemaName = newALSchema;
            PGConnectionInfo.connectionString = ReAssembleConnxString("SearchPath", newALSchema, PGConnectionInfo.connectionString);
        }

        public void UpdatePGConnectionInfo_AuditSchema(string newAuditSchema)
        {
            AuditSchemaName = newAuditSchema;
            // Writes the same SearchPath key as the AL schema update, so whichever of the two runs
            // last decides the connection's search path.
            PGConnectionInfo.connectionString = ReAssembleConnxString("SearchPath", newAuditSchema, PGConnectionInfo.connectionString);
        }

        private string ReAssembleConnxString(string connxVar, string connxValue, string connxString)
        {
            var tmpStr = connxString.Split(';');
            for (int i = 0; i < tmpStr.Count(); i++)
            {
                if (tmpStr[i].ToUpper().Replace(" ", "").StartsWith(connxVar.ToUpper()))
                {
                    tmpStr[i] = connxVar + "=" + connxValue;
                }
            }
            return String.Join(";", tmpStr);
        }

        /// <summary>
        /// Finds the first part starting with Username, ignoring case and spaces, stores its value
        /// in PGDbUser and returns it; if no part matches it returns an empty string.
        /// </summary>
        internal string GetPGDBuser()
        {
            var connectionString = PGConnectionInfo.connectionString;
            var key = "Username";
            try
            {
                var tmpStr = connectionString.Split(';');

                for (int i = 0; i < tmpStr.Count(); i++)
                {
                    if (tmpStr[i].ToUpper().Replace(" ", "").StartsWith(key.ToUpper()))
                    {
                        // A part with no '=' makes keyAndValue[1] throw; that error is wrapped below.
                        var keyAndValue = tmpStr[i].Split('=');
                        PGDbUser = keyAndValue[1];
                        return keyAndValue[1];
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Couldn't get DB user from connx string", ex);
            }
            return "";
        }


        public void AddSettingConnxString_FreeFile(string pathToFile)
        {
            // Replaces the whole free-table string, so the folder given becomes its data source.
            var connxString = "Data Source={ds}; ServerType=REMOTE;";
            connxString = connxString.Replace("{ds}", pathToFile);
            ADSConnectionInfo_FreeFile.connectionString = connxString;

        }
        /// <summary>
        /// The database name is zalsalix_ plus the customer id, the schema is the last segment of
        /// SourceDBFilePath lower-cased, and the audit schema adds _audit. With customer ABC1 and a
        /// path ending in Firm01 this gives zalsalix_ABC1, firm01 and firm01_audit, before
        /// Map.GetFieldName_ADS2PG is applied to each.
        /// </summary>
        public (string DBName,string MainSchemaName,string AuditSchemaName) GetDBNameAndSchema()
        {
            var tmpSrcDB = new SourceDB(this);
            var customerId = GetCustomerId();
            var tmpDbFiles = SourceDBFilePath.Split(Path.DirectorySeparatorChar);
            var strDBName = "zalsalix_" + customerId;

            var acctDBName = tmpDbFiles.Last().ToLower();

            var mainSchemaName = acctDBName;
            var auditSchemaName = mainSchemaName + "_audit";


            strDBName = Map.GetFieldName_ADS2PG(strDBName);
            mainSchemaName = Map.GetFieldName_ADS2PG(mainSchemaName);
            auditSchemaName = Map.GetFieldName_ADS2PG(auditSchemaName);

            return (strDBName, mainSchemaName, auditSchemaName);

        }
        /// <summary>
        /// Same naming as the overload above, but with the customer id and schema given by the
        /// caller; only the customer id is trimmed.
        /// </summary>
        public (string DBName, string MainSchemaName, string AuditSchemaName) GetDBNameAndSchema(string customerId, string schema)
        {
            var newCustomer = customerId.Trim();

            var strDBName = "zalsalix_" + newCustomer;
            var mainSchemaName = schema;
            var auditSchemaName = schema + "_audit";

            strDBName = Map.GetFieldName_ADS2PG(strDBName);
            mainSchemaName = Map.GetFieldName_ADS2PG(mainSchemaName);
            auditSchemaName = Map.GetFieldName_ADS2PG(auditSchemaName);

            return (strDBName, mainSchemaName, auditSchemaName);
        }
        /// <summary>
        /// New installations use the supplied CustomerId, trimmed but not stored back; otherwise
        /// the id is read from the source database on each call, trimmed and stored in CustomerId.
        /// </summary>
        internal string GetCustomerId()
        {
            if (IsNewDBInstallation) { return CustomerId.Trim(); }
            else
            {
                var tmpSrcDB = new SourceDB(this);
                CustomerId = tmpSrcDB.GetCustomerID().Trim();
                return CustomerId;
            }
        }
        /// <summary>
        /// Uses the config salt HBSalt1; SourceDB.GetRemoteApiSettings calls this for the stored
        /// API password.
        /// </summary>
        internal string Decrypt_HBDecrypt(string encryptedValue)
        {
            var salt = HBSalt1;
            int defaultWinAnsiCodePage = 1252;
            return HBCrypt.HB_Decrypt(encryptedValue, salt, defaultWinAnsiCodePage);
        }

        /// <summary>
        /// Each role password is its base password from config followed by the trimmed customer id,
        /// so base pw with ABC1 gives pwABC1, which is then passed through
        /// AESStaticCrypt.Encryptish.
        /// </summary>
        internal (string alrw, string alro, string alrwc, string alcserw, string alpsrwc) GetALDBPwdsForPG()
        {
            new SourceDB(this);
            var customerId = GetCustomerId();
            customerId = customerId.Trim();
            var alrw = PGDbPwd_alrw + customerId;
            var alro = PGDbPwd_alro + customerId;
            var alrwc = PGDbPwd_alrwc + customerId;
            var alcserw = PGDbPwd_alcserw + customerId;
            var alpsrwc = PGDbPwd_alpsrwc + customerId;

            var p_alrw = AESStaticCrypt.Encryptish(alrw);
            var p_alro = AESStaticCrypt.Encryptish(alro);
            var p_alrwc = AESStaticCrypt.Encryptish(alrwc);
            var p_alcserw = AESStaticCrypt.Encryptish(alcserw);
            var p_alpsrwc = AESStaticCrypt.Encryptish(alpsrwc);

            return (p_alrw, p_alro, p_alrwc, p_alcserw, p_alpsrwc);

        }
        public string UpdateLogPathLocation(string sourceDBFilePath)
        {
            // A relative path is resolved against the current directory first; on Windows C:\data
            // gives C:\data\Sync\Logs\DataMigration, which is also stored in LogFilePath.
            var fullpath = System.IO.Path.GetFullPath(sourceDBFilePath);

            // The log sits under the source path.
            LogFilePath = System.IO.Path.Combine(fullpath, "Sync", "Logs", "DataMigration");
            return LogFilePath;
        }

        internal string Decrypt_NewDatabaseScript(string content)
        {
            var _aes256Crypt = new StringExtensions_Aes256Crypt();

            // Same key as the config decryption in GetConfigValues.
            return _aes256Crypt.Decrypt(content, sKey);
        }
    }
}
