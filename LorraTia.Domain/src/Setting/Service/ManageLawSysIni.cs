/*
 * Reads and maintains the section/key/value settings table for a user's connection. Reads use
 * statements built by LawSysIniModelMap and run by RunSQLQuery. The startup, document service and
 * forms library getters each load every row through GetSettingsFromLawSysIni, pick the entries
 * they need and return a dictionary with fixed keys and defaults for absent entries. Inserts and
 * updates apply MapLawSysIniDefaults, validate key and value, write the row, then fill its nulls.
 * Updates and deletes first confirm the row exists and throw ArgumentException otherwise. The
 * _Stub methods return built-in values without touching the database.
 */
namespace LorraTia.Domain.Setting.Service
{
    using LorraTia.Common.Models;
    using LorraTia.Common.Models.UserInfo;
    using LorraTia.DataAccessLayer.Commands;
    using LorraTia.DataAccessLayer.Common;
    using LorraTia.DataAccessLayer.Query;
    using LorraTia.Domain.Common.Service;
    using LorraTia.Domain.LawSysIni.Validate;
    using LorraTia.Domain.Setting.Model;
    using LorraTia.Domain.User.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;

    public class ManageLawSysIni : IManageLawSysIni
    {
        /// <summary>
        /// Each instance creates its own helper; it is used only to turn the user into connection
        /// info at the start of each database method.
        /// </summary>
        private LorraTia.Domain.User.Service.IManageUserViewModels manageUserViewModels = new LorraTia.Domain.User.Service.ManageUserViewModels();

        public List<LawSysIniModel> GetSettingsFromLawSysIni(UserViewModel uvm)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // get the lawsysini collection from the lorraTia db
            SelectStmt select = LawSysIniModelMap.mapLawSysIniModelToDB(null);

            // NextBridge should be used by default unless you can't get all settings
            var coldict = new RunSQLQuery().GetAll(select, connInfo, null);
            // The select was built with no parameters, so every row of the table is mapped and
            // returned.
            List<LawSysIniModel> settings = LawSysIniModelMap.mapDBToLawSysIniModel(coldict);

            return settings;
        }


        public LawSysIniModel GetLawSysIniByUid(UserViewModel uvm, object uid)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var map = LawSysIniModelMap.LawSysIniModelMapToLorraTiaDB;
            // One case-sensitive equality condition on the primary key column, inside its own
            // parentheses; the same list is passed to the builder and to GetAll.
            var sqlparams = new List<SqlParams> {
                new SqlParams { paramName = map["pk"], paramValue = uid, operation = "=" ,openParen=true, closeParen=true, CaseSensitive=true}
            };

            // get the lawsysini collection from the lorraTia db
            SelectStmt select = LawSysIniModelMap.mapLawSysIniModelToDB(sqlparams);

            // NextBridge should be used by default unlsss you can't get all settings
            var coldict = new RunSQLQuery().GetAll(select, connInfo, sqlparams);
            // Returns the first matching row, or null when uid matches nothing.
            LawSysIniModel setting = LawSysIniModelMap.mapDBToLawSysIniModel(coldict).FirstOrDefault();

            return setting;
        }

        public LawSysIniModel GetSettingFromLawSysIniBySectionAndKey(UserViewModel uvm, string section, string key)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var map = LawSysIniModelMap.LawSysIniModelMapToLorraTiaDB;
            // Two equality conditions, key then section, joined by the AND connector and grouped
            // by one pair of parentheses opened on the first and closed on the second, so a row
            // must match both.
            var sqlparams = new List<SqlParams> { 
                new SqlParams { paramName = map["key"], paramValue = key, operation = "=", connector = "AND", openParen = true}
                , new SqlParams { paramName = map["section"], paramValue = section, operation = "=", closeParen = true} };

            SelectStmt select = LawSysIniModelMap.mapLawSysIniModelToDB(sqlparams);
            string generatedSQL = select.GetSQL();

            // NextBridge should be used by default unlsss you can't get all settings
            var coldict = new RunSQLQuery().GetAll(select, connInfo, sqlparams);

            List< LawSysIniModel> settings = LawSysIniModelMap.mapDBToLawSysIniModel(coldict);

            // If several rows share the section and key, only the first mapped one is returned;
            // the result is null when none match.
            return settings.FirstOrDefault();
        }

        public Dictionary<string, string> GetStartUpSettings_Stub(UserViewModel uvm, CompanyInfo companyInfo)
        {
            // Same six keys as GetStartUpSettings, filled with fixed values.
            var mysettings = new Dictionary<string, string>();

            mysettings.Add("FirmName", "XXXX");
            mysettings.Add("CustomerId", "YYYY");
            mysettings.Add("IsAESEnabled", "0");
            mysettings.Add("IsTLSEnabled", "0");
            mysettings.Add("AutoIncrementNames", "0");
            mysettings.Add("AutoIncrementMatters", "0");

            return mysettings;
        }

        public Dictionary<string, string> GetStartUpSettings(UserViewModel uvm, CompanyInfo companyInfo)
        {
            List< LawSysIniModel> settings = GetSettingsFromLawSysIni(uvm);
            // && binds tighter than ||, so each line is one section/key pair. The dictionary is
            // keyed by key alone, which works because the six keys differ. Two rows with the same
            // section and key make ToDictionary throw.
            var myselectedsettings = (from x in settings
                                     where x.section == "Main" && x.key == "FirmName"
                                         || x.section == "Main" && x.key == "CustID"
                                         || x.section == "AES" && x.key == "Enabled"
                                         || x.section == "AES" && x.key == "TLS"
                                         || x.section == "AutoIncrement" && x.key == "Names"
                                         || x.section == "AutoIncrement" && x.key == "Matters"
                                      select new { key = x.key, value = x.value }).ToDictionary(x => x.key, x => x.value);

            var mysettings = new Dictionary<string, string>();

            // Stored keys are renamed for callers: CustID to CustomerId, Enabled to IsAESEnabled,
            // TLS to IsTLSEnabled, and Names and Matters to AutoIncrementNames and
            // AutoIncrementMatters. A missing FirmName or CustID becomes "", and a missing flag
            // becomes "0". A table holding only Main/FirmName = "X" returns FirmName "X",
            // CustomerId "" and all four flags "0".
            if (myselectedsettings.ContainsKey("FirmName"))
                mysettings.Add("FirmName", myselectedsettings["FirmName"]);
            else
                mysettings.Add("FirmName", "");

            if (myselectedsettings.ContainsKey("CustID"))
                mysettings.Add("CustomerId", myselectedsettings["CustID"]);
            else
                mysettings.Add("CustomerId", "");

            if (myselectedsettings.ContainsKey("Enabled"))
                mysettings.Add("IsAESEnabled", myselectedsettings["Enabled"]);
            else
                mysettings.Add("IsAESEnabled", "0");

            if (myselectedsettings.ContainsKey("TLS"))
                mysettings.Add("IsTLSEnabled", myselectedsettings["TLS"]);
            else
                mysettings.Add("IsTLSEnabled", "0");

            if (myselectedsettings.ContainsKey("Names"))
                mysettings.Add("AutoIncrementNames", myselectedsettings["Names"]);
            else
                mysettings.Add("AutoIncrementNames", "0");

            if (myselectedsettings.ContainsKey("Matters"))
                mysettings.Add("AutoIncrementMatters", myselectedsettings["Matters"]);
            else
                mysettings.Add("AutoIncrementMatters", "0");

            return mysettings;
        }

        public Dictionary<string, string> GetDocServiceSettings_Stub(UserViewModel uvm)
        {
            // Fixed values for the same four keys GetDocServiceSettings returns, with ServerIP set
            // to this machine's name.
            var mysettings = new Dictionary<string, string>();

            mysettings.Add("DocsPath", "C:\\DocsRepo2\\");
            mysettings.Add("ServerIP", Environment.MachineName);
            mysettings.Add("ServerPort", "8082");
            mysettings.Add("Pwd", "<DOC_SERVICE_PASSWORD>");

            return mysettings;
        }

        public Dictionary<string, string> GetDocServiceSettings(UserViewModel uvm)
        {
            List< LawSysIniModel> settings = GetSettingsFromLawSysIni(uvm);
            // Every row of the DocService section is taken by key. Duplicate keys in that section
            // make ToDictionary throw, and keys other than the four below are dropped.
            var myselectedsettings = (from x in settings
                                     where x.section == "DocService"
                                      select new { key = x.key, value = x.value }).ToDictionary(x => x.key, x => x.value);

            var mysettings = new Dictionary<string, string>();

            // Each of the four keys keeps its stored value, or "" when the section lacks it;
            // unlike the startup settings, there is no "0" default.
            if (myselectedsettings.ContainsKey("DocsPath"))
                mysettings.Add("DocsPath", myselectedsettings["DocsPath"]);
            else
                mysettings.Add("DocsPath", "");

            if (myselectedsettings.ContainsKey("ServerIP"))
                mysettings.Add("ServerIP", myselectedsettings["ServerIP"]);
            else
                mysettings.Add("ServerIP", "");

            if (myselectedsettings.ContainsKey("ServerPort"))
                mysettings.Add("ServerPort", myselectedsettings["ServerPort"]);
            else
                mysettings.Add("ServerPort", "");

            if (myselectedsettings.ContainsKey("Pwd"))
                mysettings.Add("Pwd", myselectedsettings["Pwd"]);
            else
                mysettings.Add("Pwd", "");

            return mysettings;
        }

        public Dictionary<string, string> GetFormsLibrarySettings(UserViewModel uvm)
        {
            List< LawSysIniModel> settings = GetSettingsFromLawSysIni(uvm);
            // Reads the row's data field, not value, and returns it under DocumentConfigJSON, or
            // "" when no FormsLib/Config row exists.
            var myselectedsettings = (from x in settings
                                     where x.section == "FormsLib" && x.key == "Config"
                                      select new { key = x.key, data = x.data }).ToDictionary(x => x.key, x => x.data);

            var mysettings = new Dictionary<string, string>();

            if (myselectedsettings.ContainsKey("Config"))
                mysettings.Add("DocumentConfigJSON", myselectedsettings["Config"]);
            else
                mysettings.Add("DocumentConfigJSON", "");

            return mysettings;
        }

        public Dictionary<string, string> GetFormsLibrarySettings_Stub(UserViewModel uvm)
        {
            var mysettings = new Dictionary<string, string>();
            // Single-quoted JSON-style configuration text, returned whole under
            // DocumentConfigJSON.
            string sql = @"{
                  'ADIROPTIONS' : 
                  [
                    '',
                    'Matter',
                    'CaseNum',
                    'CaseCode',
                    'Attorney',
                    'LinkedNameID',
                    'LinkedLastFirst',
                    'Operator',
                    'FormID',
                    'User-defined',
                    'User1',
                    'User2',
                    'User3',
                    'User4'
                  ],
                  'AFILEOPTIONS' : 
                  [
                    '',
                    'Matter',
                    'CaseNum',
                    'CaseCode',
                    'Attorney',
                    'LinkedNameID',
                    'LinkedLastFirst',
                    'Operator',
                    'FormID',
                    'User-defined',
                    'User1',
                    'User2',
                    'User3',
                    'User4',
                    'MM-DD-YY',
                    'YYYYMMDD',
                    'HH:MM:SS'
                  ],
                  'AUSERDEFINED' : 
                  [
                    '',
                    '',
                    '',
                    '',
                    '',
                    '',
                    '',
                    '',
                    '',
                    ''
                  ],
                  'CDESIGNMATTERID' : '1234',
                  'CDOCSFNAME1' : 'Matter',
                  'CDOCSFNAME2' : 'CaseNum',
                  'CDOCSFNAME3' : 'FormID',
                  'CDOCSFNAME4' : '',
                  'CDOCSFNAME5' : '',
                  'CDOCSROOTDIR' : 'C:\\Abacus\\Docs\\',
                  'CDOCSROOTDIRUNC' : '\\\\docshost.example\\C$\\Abacus\\Docs\\',
                  'CDOCSSUBDIR1' : 'CaseNum',
                  'CDOCSSUBDIR2' : '',
                  'CDOCSSUBDIR3' : '',
                  'CDOCSSUBDIR4' : '',
                  'CDOCSSUBDIR5' : '',
                  'CFILE' : 'LawFrm.cfg',
                  'CFLATTENEDSUFFIX' : 'Final',
                  'CMASTERDIR' : 'C:\\Abacus\\v23\\Data01\\',
                  'CNAMELINKTYPE' : 'CLIENT',
                  'CPDFALF' : 'Abacus.alf',
                  'CWPALF' : 'Abacus.alf',
                  'HTARGETEXT' : 
                  {
                    '.af' : '.pdf',
                    '.dot' : '.doc',
                    '.frm' : '.wpd',
                    '.wpt' : '.wpd',
                    '.xlt' : '.xls',
                    '.dotx' : '.docx',
                    '.xltx' : '.xlsx'
                  },
                  'NDEFAULTBIN' : 1,
                  'NDEFAULTDUPLEX' : 1
                }";
            // Puts this machine's name into the UNC root-directory entry, so that path points at
            // the local host.
            sql = sql.Replace("docshost.example", Environment.MachineName);

            mysettings.Add("DocumentConfigJSON", sql);

            return mysettings;
        }

        public LawSysIniModel CreateDefaultLawSysIni(UserViewModel uvm)
        {
            // A new model holding only the defaults MapLawSysIniDefaults sets; nothing is written
            // to the database.
            LawSysIniModel model = new LawSysIniModel();
            LawSysIniModelMap.MapLawSysIniDefaults(uvm, model);
            return model;
        }

        public LawSysIniModel SaveLawSysIni<T>(UserViewModel uvm, LawSysIniModel model, JSResponse<T> jsr)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // map the wizard step model to the metadata model
            LawSysIniModelMap.MapLawSysIniDefaults(uvm, model);

            // Validate!
            IValidateLawSysIni validator = new ValidateLawSysIni();
            // Defaults are applied before validation, so the checks see the model as it will be
            // stored. Because || short-circuits, the value check is skipped when the key check
            // fails. Either failure throws, and the validator is handed jsr.
            if (!validator.LawSysIniNameSupplied(uvm, model.key, jsr)
                || !validator.LawSysIniValueSupplied(uvm, model.value, jsr))
                throw new ArgumentException("Setting failed validation. ");

            // Insert the LawSysIni
            InsertStmt lawfilelawsysini = LawSysIniModelMap.mapInsert(model);

            // NextBridge should be used by default unless you can't get all settings
            LorraTia.DataAccessLayer.Commands.Common dbupdate = new LorraTia.DataAccessLayer.Commands.Common(connInfo);
            // The insert reports the new PK column value, which is stored on the model and then
            // used to fill nulls on that new row.
            var lawwizinsertpk = dbupdate.InsertAbacusDB(lawfilelawsysini.GetSQL(), lawfilelawsysini.paramList, LawSysIniModelMap.currentTable, "PK");
            model.pk = Convert.ToInt64(lawwizinsertpk);

            var mdb = new ManageCommon();
            // Runs after the insert for the same row. Unlike the update overload, the model is not
            // read again, so it carries only what was sent plus the new pk.
            var v = mdb.FillNulls(uvm, LawSysIniModelMap.currentTable
                                , LawSysIniModelMap.LawSysIniModelMapToLorraTiaDB["pk"]
                                , lawwizinsertpk);

            return model;
        }

        public LawSysIniModel SaveLawSysIni<T>(UserViewModel uvm, object uid, LawSysIniModel model, JSResponse<T> jsr)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            LawSysIniModel lawSysInimodel;

            // uid is turned into text, so it must not be null. A blank or whitespace uid switches
            // to looking up the row by section and key instead of by primary key.
            if (!String.IsNullOrWhiteSpace(uid.ToString()))
            {
                lawSysInimodel = GetLawSysIniByUid(uvm, uid); // get the current settings row per primary key
            }
            else
            {
                lawSysInimodel = GetSettingFromLawSysIniBySectionAndKey(uvm, model.section, model.key);
                if (lawSysInimodel != null)
                {
                    // On a match, the found pk is copied into both model and uid, so the update,
                    // FillNulls and the final reload all target that row. For example, uid "" with
                    // section "Main" and key "FirmName" updates the existing Main/FirmName row.
                    model.pk = lawSysInimodel.pk;
                    uid = lawSysInimodel.pk;
                }
            }

            // map the wizard step model to the metadata model
            LawSysIniModelMap.MapLawSysIniDefaults(uvm, model);

            // Reached with null when neither lookup finds a row, so this method never inserts; a
            // new row goes through the overload without uid.
            if (lawSysInimodel == null)
            {
                throw new ArgumentException("LawSysIni Update failed validation.  No LawSysIni was found with the supplied ID.  You may not have permission to update this item.");
            }

            // Validate the same way we did for save
            IValidateLawSysIni validator = new ValidateLawSysIni();
            if (!validator.LawSysIniNameSupplied(uvm, model.key, jsr)
                || !validator.LawSysIniValueSupplied(uvm, model.value, jsr))
                throw new ArgumentException("Setting failed validation. ");

            // Update the lawsysIni in the LorraTiaDB and LawFile
            UpdateStmt lawfilelawsysini = LawSysIniModelMap.mapUpdate(model, lawSysInimodel);

            // update the data in NextBridge
            // NextBridge should be used by default unlsss you can't get all settings
            LorraTia.DataAccessLayer.Commands.Common dbupdate = new LorraTia.DataAccessLayer.Commands.Common(connInfo);
            // mapUpdate gets both the incoming and the stored model, and the statement runs
            // against LawSysIniModelMap.currentTable.
            bool boolUpdateNB = dbupdate.UpdateAbacusDBwParams(lawfilelawsysini.GetSQL(), lawfilelawsysini.paramList, LawSysIniModelMap.currentTable);

            var mdb = new ManageCommon();
            var s = mdb.FillNulls(uvm, LawSysIniModelMap.currentTable
                                , LawSysIniModelMap.LawSysIniModelMapToLorraTiaDB["pk"]
                                , uid);

            // Returns the row as read back after the update and FillNulls, not the model that was
            // passed in.
            return GetLawSysIniByUid(uvm, uid);
        }

        public bool DeleteLawSysIni(UserViewModel uvm, object uid)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // Existence is checked first, so a uid matching no row throws instead of running a
            // delete.
            LawSysIniModel lawSysInimodel = GetLawSysIniByUid(uvm, uid);

            if (lawSysInimodel == null)
            {
                throw new ArgumentException("LawSysIni Delete failed validation.  No LawSysIni was found with the supplied ID.  You may not have permission to delete this item.");
            }
            DeleteStmt lawsysinidelete = LawSysIniModelMap.mapDelete(uid);

            // Delete the LawSysLawSysIni in NextBridge and the LawFile
            // NextBridge should be used by default unlsss you can't get all settings
            LorraTia.DataAccessLayer.Commands.Common dbupdate = new LorraTia.DataAccessLayer.Commands.Common(connInfo);

            // update the data in NextBridge
            bool boolDeleteNB = dbupdate.DeleteFromAbacusDBwParams(lawsysinidelete.GetSQL(), lawsysinidelete.paramList, LawSysIniModelMap.currentTable);

            // The delete command's result is passed straight back to the caller.
            return boolDeleteNB;
        }
    }
}
