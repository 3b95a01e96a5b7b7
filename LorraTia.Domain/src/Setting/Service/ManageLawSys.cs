/*
 * Reads and writes the single settings row for a user's connection. Reads build a select through
 * LawSysModelMap, add the database timestamp column, run it and map the rows back. SaveLawSys
 * loads the current row by primary key, writes an update, fills that row's nulls, then reads it
 * again. CheckVersion does not use the database and compares two dotted version strings.
 */
namespace LorraTia.Domain.Setting.Service
{
    using LorraTia.DataAccessLayer.Commands;
    using LorraTia.DataAccessLayer.Common;
    using LorraTia.DataAccessLayer.Models;
    using LorraTia.DataAccessLayer.Query;
    using LorraTia.Domain.Common.Service;
    using LorraTia.Domain.Setting.Model;
    using LorraTia.Domain.User.Model;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;

    public class ManageLawSys : LorraTia.Domain.Setting.Service.IManageLawSys
    {
        private LorraTia.Domain.User.Service.IManageUserViewModels manageUserViewModels = new LorraTia.Domain.User.Service.ManageUserViewModels();

        public LawSysModel GetSettingsFromLawSys(UserViewModel uvm)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // get the lawsys collection from the lorraTia db
            SelectStmt select = LawSysModelMap.mapLawSysModelToDB(uvm, "");
            // Appended to the select list before the query runs, so the database timestamp comes
            // back with the row.
            select.Select += ManageTimeStamp.GetDatabaseTimeStampForSQLSelect();

            var coldict = new RunSQLQuery().GetAll(select, connInfo, null);
            IEnumerable<LawSysModel> setting = LawSysModelMap.mapDBToLawSysModel(coldict).Select(e => e);
            // Only the first mapped row is returned; the result is null when the table yields
            // none.
            var setting1 = setting.FirstOrDefault();

            return setting1;
        }

        public LawSysModel GetLawSysByPK(UserViewModel uvm, object pk)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var map = LawSysModelMap.LawSysModelMapToLorraTiaDB;
            // One case-sensitive equality condition on the primary key column, inside its own
            // parentheses; the same list goes both to the statement builder and to GetAll.
            var sqlparams = new List<SqlParams> {
                new SqlParams { paramName = map["pk"], paramValue = pk, operation = "=" ,openParen=true, closeParen=true, CaseSensitive=true}
            };

            // get the lawsys collection from the lorraTia db
            SelectStmt select = LawSysModelMap.mapLawSysModelToDB(sqlparams);
            select.Select += ManageTimeStamp.GetDatabaseTimeStampForSQLSelect();

            var coldict = new RunSQLQuery().GetAll(select, connInfo, sqlparams);
            LawSysModel setting = LawSysModelMap.mapDBToLawSysModel(coldict).FirstOrDefault();

            return setting;
        }

        public LawSysModel SaveLawSys<T>(UserViewModel uvm, object pk, LawSysModel model, LorraTia.Common.Models.JSResponse<T> jsr)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // Loaded before anything is written; a null result stops the save below with an
            // ArgumentException, so no update is issued when no row matches pk.
            LawSysModel lawSysmodel = GetLawSysByPK(uvm, pk); // get the current settings row per primary key

            // map the wizard step model to the metadata model
            LawSysModelMap.MapLawSysDefaults(uvm, model);

            if (lawSysmodel == null)
            {
                throw new ArgumentException("LawSys Update failed validation.  No LawSys was found with the supplied ID.  You may not have permission to update this item.");
            }

            // Update the lawsys in the LorraTiaDB and LawFile
            UpdateStmt lawfilelawsys = LawSysModelMap.mapUpdate(model, lawSysmodel);

            // Update isn't going to update "NULL" values.  We have to go after them with replace
            // NextBridge should be used by default unlsss you can't get all settings
            LorraTia.DataAccessLayer.Commands.Common dbupdate = new LorraTia.DataAccessLayer.Commands.Common(connInfo);
            var boolUpdateNB = dbupdate.UpdateAbacusDBwParams(lawfilelawsys.GetSQL(), lawfilelawsys.paramList, LawSysModelMap.currentTable);

            var mdb = new ManageCommon();
            // Runs after the update with the same table, primary key column and pk, so it acts on
            // the row just written.
            var s = mdb.FillNulls(uvm, LawSysModelMap.currentTable
                                , LawSysModelMap.LawSysModelMapToLorraTiaDB["pk"]
                                , pk);

            // The row is read again instead of returning model, so the result shows what the
            // update and FillNulls left in the database.
            return GetLawSysByPK(uvm, pk);
        }

        public string CheckVersion(UserViewModel uvm, string version, string versionToCheckAgainst)
        {
            try
            {
                // System.Version needs two to four numeric parts, so "5", "1.a" or a null argument
                // throws, and the catch returns an empty string.
                Version thisVersion = new Version(version);
                Version againstVersion = new Version(versionToCheckAgainst);
                // Parts compare numerically from left to right: "1.2.10" against "1.2.9" gives GT,
                // and "1.2" against "1.2.0" gives LT because a missing part ranks below zero.
                int i = thisVersion.CompareTo(againstVersion);
                if (i > 0)
                    return "GT";
                else if (i < 0)
                    return "LT";
                else
                    return "EQ";
            }
            catch
            {
                return "";
            }
        }


    }
}
