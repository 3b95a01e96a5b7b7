/*
 * Keeps per-user usage counters in the Stat table. UpsertStat looks up the row for the current
 * operator, type and option. When one exists it raises the count by one and updates that row;
 * otherwise it inserts a new row carrying defaults. Both save paths fill defaults through
 * StatModelMap, validate with ValidateStat, run the statement on the caller's connection and then
 * call FillNulls on the row's pk. Every method resolves its connection from the UserViewModel, and
 * lookups are always scoped to that user's appOperator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.QueryRestriction.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.Stat.Validate;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Common.Service;

namespace LorraTia.Domain.Stat.Service
{
    public class ManageStats : IManageStats
    {
        private IManageQueryRestriction manageQueryRestriction = new ManageQueryRestriction();
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        private static TableProperties currentTable = TableMap.GetTableMap("Stat");
        /// <summary>
        /// Selects every row of the table without a user filter and returns a new list holding the
        /// mapped models.
        /// </summary>
        public List<StatModel> GetStats(UserViewModel uvm)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            SelectStmt selectStmt = StatModelMap.mapStatModelToDB();
            List<Dictionary<string, string>> rtnVal = new RunSQLQuery().GetAll(selectStmt, ci);
            List<StatModel> al = StatModelMap.mapDBToStatModel(rtnVal);

            return al.Select(e => e).ToList();
        }


        /// <summary>
        /// The user comes from appOperator, never from a parameter, so callers only ever see their
        /// own counter. The three conditions are ANDed inside one parenthesised group. paramName
        /// holds bare column names here, unlike the ":"-prefixed names in StatModelMap.mapDelete.
        /// </summary>
        public StatModel GetStatsByUserIDTypeAndOption(UserViewModel uvm, string type, string optionid)
        {
            string userId = uvm.user.appOperator;

            Dictionary<string, string> fm = StatModelMap.StatModelMapToLorraTiaDB;

            var params1 = new List<SqlParams>
            {
                new SqlParams { 
                    paramName = fm["userId"],
                    paramValue = userId,
                    operation="=",
                    connector="AND",
                    openParen=true
                },
                new SqlParams {
                    paramName = fm["optionId"],
                    paramValue = optionid,
                    operation="=",
                    connector="AND"
                },
                new SqlParams {
                    paramName = fm["type"],
                    paramValue = type,
                    operation="=",
                    closeParen=true
                }
            };
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

            SelectStmt selectStmt = StatModelMap.mapStatModelToDB(params1);
            List<Dictionary<string, string>> rtnVal = new RunSQLQuery().GetAll(selectStmt, ci, params1);
            // Returns null when nothing matches; if several rows match, only the first is used.
            return StatModelMap.mapDBToStatModel(rtnVal).FirstOrDefault();
        }

        public StatModel CreateDefaultStat(UserViewModel uvm)
        {
            StatModel vm = new StatModel();
            StatModelMap.MapStatDefaults(uvm, vm);
            return vm;
        }

        /// <summary>
        /// Setting "debugcodes" to a value containing "NoUpsertStat" turns collection off. The call
        /// is logged at Error level and returns without touching jsr. The lookup uses model.type
        /// and model.optionId as given, because defaults are applied only later inside SaveStat.
        /// </summary>
        public void UpsertStat<T>(UserViewModel uvm, StatModel model, JSResponse<T> jsr)
        {
            AppSettingsStore ass = AppSettingsStore.Instance;
            string debugCodes = ass.GetSetting("debugcodes");
            if (debugCodes.Contains("NoUpsertStat"))
            {
                Logger log = Logger.Instance;
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Statistic Collection disabled",
                    username = uvm.user.webUserID
                });
                return;
            }
            StatModel sm = GetStatsByUserIDTypeAndOption(uvm, model.type, model.optionId);
            if (sm != null)
            {
                // A stored count of 4 gives 5. A stored null gives null, which MapStatDefaults
                // then turns into 1.
                model.count = sm.count + 1;
                // sm.pk must be non-null or the cast throws. Passing sm as the old row saves
                // SaveStat a second lookup.
                SaveStat(uvm, (long)sm.pk, model, jsr, sm);
                return;
            }
            else
            {
                SaveStat(uvm, model, jsr);
            }
        }

        /// <summary>
        ///  Persists a new Stat
        /// </summary>
        /// <param name="uvm">User view model of the current user</param>
        /// <param name="model">Stat Model to be used for insertion</param>
        public StatModel SaveStat<T>(UserViewModel uvm, StatModel model, JSResponse<T> jsr)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            StatModelMap.MapStatDefaults(uvm, model);
            IValidateStat validate = new ValidateStat();
            if (validate.ValidateStatInsert<T>(uvm, model, jsr) == false)
            {
                return null;
            }

            InsertStmt insertStmt = StatModelMap.mapInsert(model);
            DataAccessLayer.Commands.Common common = new DataAccessLayer.Commands.Common(ci);
            var uid = common.InsertAbacusDB(insertStmt.GetSQL(), insertStmt.paramList, StatModelMap.currentTable, "PK");
            IManageCommon mc = new ManageCommon();
            bool success = mc.FillNulls(uvm, StatModelMap.currentTable, StatModelMap.StatModelMapToLorraTiaDB["pk"], uid);
            return model;
        }

        /// <summary>
        /// Updates an existing Stat by Stat
        /// </summary>
        /// <param name="uvm">User view model of the current user</param>
        /// <param name="model">Stat Model holding the updated values</param>
        public StatModel SaveStat<T>(UserViewModel uvm, long uid, StatModel model, JSResponse<T> jsr, StatModel old = null)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            if(old == null)
            {
                old = GetStatsByUserIDTypeAndOption(uvm, model.type, model.optionId);
            }
            model.pk = uid;
            StatModelMap.MapStatDefaults(uvm, model);
            IValidateStat validate = new ValidateStat();
            if (validate.ValidateStatUpdate<T>(uvm, model, jsr) == false)
            {
                return null;
            }

            UpdateStmt updateStmt = StatModelMap.mapUpdate(model, old);
            DataAccessLayer.Commands.Common common = new DataAccessLayer.Commands.Common(ci);
            var success = common.UpdateAbacusDBwParams(updateStmt.GetSQL(), updateStmt.paramList, StatModelMap.currentTable);
            IManageCommon mc = new ManageCommon();
            success = mc.FillNulls(uvm, StatModelMap.currentTable, StatModelMap.StatModelMapToLorraTiaDB["pk"], uid);
            return GetStatsByUserIDTypeAndOption(uvm, model.type, model.optionId);
        }

        /// <summary>
        /// Deletes a Stat provided its type and option
        /// </summary>
        /// <param name="uvm">User view model of the current user</param>
        /// <param name="type">Statistic type</param>
        /// <param name="optionid">Statistic option</param>
        public bool DeleteStat(UserViewModel uvm, string type, string optionid)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            StatModel sm = GetStatsByUserIDTypeAndOption(uvm, type, optionid);
            if (sm == null)
            {
                throw new System.ArgumentException("Statistic failed validation.  No Statistic was found with the supplied ID.  You may not have permission to delete this Statistic.");
            }
            DeleteStmt deleteStmt = StatModelMap.mapDelete(sm.userId, sm.type, sm.optionId);
            DataAccessLayer.Commands.Common common = new DataAccessLayer.Commands.Common(ci);
            return common.DeleteFromAbacusDBwParams(deleteStmt.GetSQL(), deleteStmt.paramList, StatModelMap.currentTable);
        }

    }
}
