/*
 * Reads, creates, updates, patches and deletes matter records for the user described by a
 * UserViewModel, each call opening its own connection from that user's connection info. Reads
 * combine the user's matter query restriction with the ethical-wall restriction into one filter,
 * map rows back into models, and fill the two calculated timestamp fields. Writes set defaults and
 * a fresh timestamp, can generate the case number, and validate, throwing ArgumentException on
 * failure. They then send the main-table statement plus any sister-table statements in one list,
 * fill nulls, and re-read the record. Updates, patches and deletes first look up the existing row
 * through the user's restrictions, so users can only change matters they can already see.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.BillingFormatCode.Model;
using LorraTia.Domain.Common;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.LawDict.Validate;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Validate;
using LorraTia.Domain.MatterWithMatterExt.Model;
using LorraTia.Domain.QueryRestriction.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace LorraTia.Domain.Matter.Service
{
    public class ManageMatters : IManageMatters
    {
        /// <summary>
        /// Table metadata for "Matter", shared by every instance; it supplies the join fragments
        /// for the extended read and the table alias used to look up query restrictions.
        /// </summary>
        static LorraTia.DataAccessLayer.Common.TableProperties currentTable = DataAccessLayer.Common.TableMap.GetTableMap("Matter");
        /// <summary>
        /// Used only by GetConvertedSQL to load a stored query restriction by ID and table alias.
        /// </summary>
        IManageQueryRestriction manageQueryRestriction = new ManageQueryRestriction();
        /// <summary>
        /// Turns the caller's UserViewModel into connection info; every public method calls it
        /// first.
        /// </summary>
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        /// <summary>
        /// Applies both the matter query restriction and the ethical-wall restriction; the
        /// null-conditional reads let a user with no restrictions object get a filter built from
        /// nulls instead of an exception.
        /// </summary>
        public List<MatterModel> GetMatters(UserViewModel uvm, Paging paging)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            string filterCriteria = DomainCommon.CombineRestrictions
                (uvm, uvm.restrictions?.matterRestrictionSQL
                    , uvm.restrictions?.ethicalWallMatterRestrictionSQL
                    );

            SelectStmt select = MatterModelMap.mapMatterModelToDB(uvm, filterCriteria, paging);
            List<Dictionary<string, string>> matterListDB = (new RunSQLQuery()).GetAll(select, ci, select.paramList);
            List<MatterModel> matterList = MatterModelMap.mapDBToMatterModel(matterListDB);

            var c = new DataAccessLayer.Query.Common(ci);

            // A null paging object means one unpaged query with no count; otherwise the total is
            // written back into the caller's paging object.
            if (paging != null)
            {
                // This runs only after the rows are read, because the same select is then reused
                // for the count; the call's return value is discarded, so select.GetSQL() below
                // relies on the select as it stands after this call.
                SelectGenerateWithPaging.GetRecordCount(select);
                int rc = c.ScalarQueryAbacusDB<int>(select.GetSQL(), select.paramList);
                paging.totalRecordCount = rc;
            }
            processCalcFields(uvm, matterList);
            return matterList;
        }

        /// <summary>
        /// Loads matters restricted only by the ethical wall, without the user's query restriction.
        /// </summary>
        public List<MatterModel> GetMatters_EW_NoLawQueryRestrictions(UserViewModel uvm, Paging paging)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            string filterCriteria = DomainCommon.CombineRestrictions
                (uvm, ""
                    , uvm.restrictions.ethicalWallMatterRestrictionSQL
                    );

            SelectStmt select = MatterModelMap.mapMatterModelToDB(uvm, filterCriteria, paging);
            List<Dictionary<string, string>> matterListDB = (new RunSQLQuery()).GetAll(select, ci, select.paramList);
            List<MatterModel> matterList = MatterModelMap.mapDBToMatterModel(matterListDB);

            var c = new DataAccessLayer.Query.Common(ci);

            if (paging != null)
            {
                SelectGenerateWithPaging.GetRecordCount(select);
                int rc = c.ScalarQueryAbacusDB<int>(select.GetSQL(), select.paramList);
                paging.totalRecordCount = rc;
            }
            processCalcFields(uvm, matterList);
            return matterList;
        }

        /// <summary>
        /// Same filter and paging as GetMatters, plus billing format code columns and two joins,
        /// mapped into the wider MatterWithMatterExtModel.
        /// </summary>
        public List<MatterWithMatterExtModel> GetMattersWithMatterExt(UserViewModel uvm, Paging paging)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            string filterCriteria = DomainCommon.CombineRestrictions
                (uvm, uvm.restrictions?.matterRestrictionSQL
                    , uvm.restrictions?.ethicalWallMatterRestrictionSQL
                    );

            SelectStmt select = MatterModelMap.mapMatterModelToDB(uvm, filterCriteria, paging);
            // Appends the billing format code description and task-based billing flag under the
            // bfc_ aliases, which the extended row mapper is expected to read.
            select.Select = select.Select + ", [" + BillingFormatCodeModelMap.BillingFormatCodeModelMapToLorraTiaDB["codeDescription"] + "] as bfc_CodeDescription, [" + BillingFormatCodeModelMap.BillingFormatCodeModelMapToLorraTiaDB["taskBasedBilling"] + "] as bfc_TaskBasedBilling ";
            // Both join fragments are added before the count step, so a paged count runs against
            // the same joined FROM clause as the row query.
            select.From += currentTable.joins["ACTGMATTER"];
            select.From += currentTable.joins["BILLINGFORMATCODE"];
            List<Dictionary<string, string>> matterListDB = (new RunSQLQuery()).GetAll(select, ci, select.paramList);
            List<MatterWithMatterExtModel> matterList = MatterWithMatterExtModelMap.mapDBToMatterWithMatterExtModel(matterListDB);

            var c = new DataAccessLayer.Query.Common(ci);

            if (paging != null)
            {
                SelectGenerateWithPaging.GetRecordCount(select);
                int rc = c.ScalarQueryAbacusDB<int>(select.GetSQL(), select.paramList);
                paging.totalRecordCount = rc;
            }

            processCalcFields(uvm, matterList);
            return matterList;
        }

        /// <summary>
        /// Returns the extended model type but runs only the plain matter select, so the billing
        /// format fields are left to whatever the mapper does when the bfc_ columns are absent.
        /// </summary>
        public List<MatterWithMatterExtModel> GetMattersWithOutMatterExt(UserViewModel uvm, Paging paging)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            string filterCriteria = DomainCommon.CombineRestrictions
                (uvm, uvm.restrictions?.matterRestrictionSQL
                    , uvm.restrictions?.ethicalWallMatterRestrictionSQL
                    );

            SelectStmt select = MatterModelMap.mapMatterModelToDB(uvm, filterCriteria, paging);
            List<Dictionary<string, string>> matterListDB = (new RunSQLQuery()).GetAll(select, ci, select.paramList);
            List<MatterWithMatterExtModel> matterList = MatterWithMatterExtModelMap.mapDBToMatterWithMatterExtModel(matterListDB);

            var c = new DataAccessLayer.Query.Common(ci);

            if (paging != null)
            {
                SelectGenerateWithPaging.GetRecordCount(select);
                int rc = c.ScalarQueryAbacusDB<int>(select.GetSQL(), select.paramList);
                paging.totalRecordCount = rc;
            }

            processCalcFields(uvm, matterList);
            return matterList;
        }

        /// <summary>
        /// Loads every matter visible to the user with no paging and then keeps those whose uid
        /// equals the given value by ordinal, case-sensitive string comparison; the result is
        /// empty, not null, when nothing matches.
        /// </summary>
        public List<MatterModel> GetMattersByUID(UserViewModel uvm, string uid)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            string filterCriteria = DomainCommon.CombineRestrictions
                (uvm, uvm.restrictions?.matterRestrictionSQL
                    , uvm.restrictions?.ethicalWallMatterRestrictionSQL
                    );

            SelectStmt select = MatterModelMap.mapMatterModelToDB(uvm, filterCriteria, null);
            // No parameter list is passed here because the uid filter is applied in memory below,
            // not in SQL.
            List<Dictionary<string, string>> matterListDB = (new RunSQLQuery()).GetAll(select, ci, null);
            List<MatterModel> matterList = MatterModelMap.mapDBToMatterModel(matterListDB);
            List<MatterModel> results = matterList.Where(e => e.uid == uid).ToList();
            processCalcFields(uvm, results);
            return results;
        }

        /// <summary>
        /// Looks up one matter by uid in SQL through the user's restrictions and returns null when
        /// it does not exist or the user may not see it; the save, patch and delete paths use this
        /// null to decide access.
        /// </summary>
        public MatterModel GetMatterByUID(UserViewModel uvm, string uid)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            var fieldMap = MatterModelMap.MatterModelMapToLorraTiaDB;
            List<SqlParams> paramlist = new List<SqlParams>
            {
                new SqlParams { paramName = fieldMap["uid"], paramValue = uid, operation = "=", openParen = true, closeParen = true, CaseSensitive = true }
            };
            string filterCriteria = DomainCommon.CombineRestrictions
                (uvm, uvm.restrictions?.matterRestrictionSQL
                    , uvm.restrictions?.ethicalWallMatterRestrictionSQL
                    );

            SelectStmt select = MatterModelMap.mapMatterModelToDB(paramlist, filterCriteria);
            List<Dictionary<string, string>> matterListDB = (new RunSQLQuery()).GetAll(select, ci, paramlist);
            // FirstOrDefault returns null on no rows, and processCalcField skips a null model.
            var result = MatterModelMap.mapDBToMatterModel(matterListDB).FirstOrDefault<MatterModel>();
            processCalcField(uvm, result);
            return result;
        }

        /// <summary>
        /// Same lookup with an empty filter, so neither the query restriction nor the ethical wall
        /// applies; the insert paths use it to return a record the user may not be able to read
        /// back.
        /// </summary>
        public MatterModel GetMatterByUID_NoRestrictions(UserViewModel uvm, string uid)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            var fieldMap = MatterModelMap.MatterModelMapToLorraTiaDB;
            List<SqlParams> paramlist = new List<SqlParams>
            {
                new SqlParams { paramName = fieldMap["uid"], paramValue = uid, operation = "=", openParen = true, closeParen = true, CaseSensitive = true }
            };
            SelectStmt select = MatterModelMap.mapMatterModelToDB(paramlist, "");
            List<Dictionary<string, string>> matterListDB = (new RunSQLQuery()).GetAll(select, ci, paramlist);
            var result = MatterModelMap.mapDBToMatterModel(matterListDB).FirstOrDefault<MatterModel>();
            processCalcField(uvm, result);
            return result;
        }

        /// <summary>
        /// Case numbers are matched as an exact case-sensitive parameter and are not treated as
        /// unique here, so more than one matter can come back.
        /// </summary>
        public List<MatterModel> GetMattersByCaseNum(UserViewModel uvm, string caseNum)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            var fieldMap = MatterModelMap.MatterModelMapToLorraTiaDB;
            List<SqlParams> paramlist = new List<SqlParams>
            {
                new SqlParams { paramName = fieldMap["caseNum"], paramValue = caseNum, operation = "=", openParen = true, closeParen = true, CaseSensitive = true }
            };
            string filterCriteria = DomainCommon.CombineRestrictions
                (uvm, uvm.restrictions?.matterRestrictionSQL
                    , uvm.restrictions?.ethicalWallMatterRestrictionSQL
                    );

            SelectStmt select = MatterModelMap.mapMatterModelToDB(paramlist, filterCriteria);
            List<Dictionary<string, string>> matterListDB = (new RunSQLQuery()).GetAll(select, ci, paramlist);
            List<MatterModel> matterList = MatterModelMap.mapDBToMatterModel(matterListDB);
            processCalcFields(uvm, matterList);
            return matterList;
        }

        /// <summary>
        /// Builds an unsaved matter holding the mapper's defaults, with calculated timestamps
        /// filled from whatever timeStamp the defaults set.
        /// </summary>
        public MatterModel CreateDefaultMatter(UserViewModel uvm)
        {
            MatterModel newMatter = new MatterModel();
            MatterModelMap.MapMatterDefaults(uvm, newMatter);
            processCalcField(uvm, newMatter);
            return newMatter;
        }

        /// <summary>
        /// Same defaults as CreateDefaultMatter, wrapped in the insert/update model shape that
        /// SaveMatter and PatchMatter accept.
        /// </summary>
        public MatterInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm)
        {
            MatterModel newMatter = new MatterModel();
            MatterModelMap.MapMatterDefaults(uvm, newMatter);
            processCalcField(uvm, newMatter);
            return new MatterInsertUpdateModel(newMatter);
        }

        public MatterModel SaveMatter(UserViewModel uvm,
            MatterInsertUpdateModel insertModel, JSResponse<MatterModel> jsr)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            MatterModel newMatter = new MatterModel(insertModel);
            MatterModelMap.MapMatterDefaults(uvm, newMatter);
            // Runs after the defaults, so the server-generated timestamp replaces any timestamp
            // from the caller or the defaults.
            unProcessCalcField(uvm, insertModel, newMatter);

            // When the company auto-increments matter numbers, any caseNum the caller supplied is
            // overwritten. The new value is derived from the caseNum of the row with the highest
            // primary key, not from the largest caseNum.
            if (uvm.userCompany.autoIncrementMatterNumber)
            {
                string sq = @"Select " + MatterModelMap.MatterModelMapToLorraTiaDB["caseNum"] + " from " + MatterModelMap.currentTable.DBTableName
                  + " where " + MatterModelMap.MatterModelMapToLorraTiaDB["pk"] + " = (select max(" + MatterModelMap.MatterModelMapToLorraTiaDB["pk"] + ") from " + MatterModelMap.currentTable.DBTableName + ")";
                var queryCommands = new DataAccessLayer.Query.Common(ci);
                var maxCaseNum = queryCommands.ScalarQueryAbacusDB<string>(sq, null);
                newMatter.caseNum = ZalsaLixConvertedFunctions.AutoIncrementingIdentifier(maxCaseNum);
            }


            IValidateMatter validateMatter = new ValidateMatter();
            // The validator receives jsr, so field messages reach the caller through it even
            // though the failure surfaces as the exception below.
            bool valid = validateMatter.ValidateMatterSave_Insert<MatterModel>(uvm, newMatter, jsr);
            if (!valid)
            {
                throw new ArgumentException("Matter failed validation. ");
            }

            // The model is turned into a name/value dictionary so the mapper can build column
            // lists for the main table and, through the same values, for any sister tables.
            var expando = ObjectUtils.ToDynamic(newMatter) as IDictionary<string, object>;
            InsertStmt insert = MatterModelMap.mapInsert(expando, ci, null);
            List<InsertStmt_wSisterTables> insertStmtList = new List<InsertStmt_wSisterTables>();
            var insertMain = new InsertStmt_wSisterTables();
            insertMain.tableProperties = MatterModelMap.currentTable;
            insertMain.insertStmt = insert;
            insertMain.FkName = null; // not needed for main
            insertMain.PkName = MatterModelMap.MatterModelMapToLorraTiaDB["pk"];
            insertMain.IsMain = true;
            insertStmtList.Add(insertMain);
            // Sister-table inserts are added after the main entry; the entry flagged IsMain with
            // PkName set is the one that produces the key the others depend on.
            if (MatterModelMap.currentTable.canHaveSisterTables)
            {
                List<InsertStmt_wSisterTables> tempInsertSisterList = MatterModelMap.mapInsertSister(expando, ci, null);
                foreach (InsertStmt_wSisterTables tempInsert in tempInsertSisterList)
                {
                    insertStmtList.Add(tempInsert);
                }
            }
            var commands = new DataAccessLayer.Commands.Common(ci);
            // Executes the whole list and returns the new record's uid, which every later step
            // uses to find the row again.
            string uid = commands.InsertAbacusDBAndSetUid_Sis(insertStmtList, "U_ID3");

            IManageCommon manageCommon = new ManageCommon();
            // Fills null columns on the new row, found by its uid.
            bool madeChange = manageCommon.FillNulls(uvm, MatterModelMap.currentTable, MatterModelMap.MatterModelMapToLorraTiaDB["uid"], uid);

            // Reads the new row twice, with and without restrictions. If only the unrestricted
            // read finds it, the user created a matter they cannot see, so jsr.error is replaced
            // with an access warning. The unrestricted copy is still returned.
            MatterModel returnfromsqlMatter = this.GetMatterByUID(uvm, uid);
            MatterModel returnangularMatter = this.GetMatterByUID_NoRestrictions(uvm, uid);
            if (returnfromsqlMatter == null && returnangularMatter != null)
            {
                jsr.error = new Dictionary<string, List<string>>() {
                { "Access Information", new List<string>(){"You added a record that you will not have access to."} } };
            }
            return returnangularMatter;
        }

        public MatterModel SaveMatter(UserViewModel uvm,
            string uid,
            MatterInsertUpdateModel updateModel, JSResponse<MatterModel> jsr)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            // The restricted read both supplies the old values for the update and acts as the
            // permission check.
            MatterModel oldMatter = this.GetMatterByUID(uvm, uid);
            MatterModel newMatter = new MatterModel(updateModel);
            newMatter.uid = uid;
            // The false flag here differs from the true passed by the patch path; both calls also
            // get the old matter.
            MatterModelMap.MapMatterDefaults(uvm, newMatter, oldMatter, false);
            unProcessCalcField(uvm, updateModel, newMatter);
            // This check comes after the defaults and timestamp steps, so a missing or hidden
            // matter still fails with this message and nothing is written.
            if (oldMatter == null)
            {
                throw new ArgumentException("Matter Update failed validation.  No Matter was found with the supplied ID.  You may not have permission to update this item.");
            }
            IValidateMatter validateMatter = new ValidateMatter();
            bool valid = validateMatter.ValidateMatterSave_Update<MatterModel>(uvm, newMatter, jsr);
            if (!valid)
            {
                throw new ArgumentException("Matter failed validation. ");
            }
            // The update statement is built from both the new and the old model.
            UpdateStmt update = MatterModelMap.mapUpdate(newMatter, oldMatter);
            var commands = new DataAccessLayer.Commands.Common(ci);
            bool r = commands.UpdateAbacusDBwParams(update.GetSQL(), update.paramList, MatterModelMap.currentTable);
            IManageCommon manageCommon = new ManageCommon();
            bool madeChange = manageCommon.FillNulls(uvm, MatterModelMap.currentTable, MatterModelMap.MatterModelMapToLorraTiaDB["uid"], uid);

            // The result is re-read through the user's restrictions, so it is null if the saved
            // values move the matter out of the user's view.
            return this.GetMatterByUID(uvm, uid);
        }

        /// <summary>
        /// Insert variant that also carries user-defined fields in insertModel.Extra; otherwise it
        /// follows the same steps as the insert SaveMatter.
        /// </summary>
        public MatterModel PatchMatter(UserViewModel uvm
            , MatterCustomFieldModel insertModel, JSResponse<MatterModel> jsr)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            MatterModel newMatter = new MatterModel(insertModel);
            MatterModelMap.MapMatterDefaults(uvm, newMatter);
            unProcessCalcField(uvm, insertModel, newMatter);

            if (uvm.userCompany.autoIncrementMatterNumber)
            {
                string sq = @"Select " + MatterModelMap.MatterModelMapToLorraTiaDB["caseNum"] + " from " + MatterModelMap.currentTable.DBTableName
                    + " where " + MatterModelMap.MatterModelMapToLorraTiaDB["pk"] + " = (select max(" + MatterModelMap.MatterModelMapToLorraTiaDB["pk"] + ") from " + MatterModelMap.currentTable.DBTableName + ")";

                var queryCommands = new DataAccessLayer.Query.Common(ci);
                var maxCaseNum = queryCommands.ScalarQueryAbacusDB<string>(sq, null);
                newMatter.caseNum = ZalsaLixConvertedFunctions.AutoIncrementingIdentifier(maxCaseNum);
            }


            // Defaults to true so that a model with no extra fields passes this part.
            bool validExtended = true;
            if (insertModel.ContainsExtra)
            {
                IValidateLawDict validateLawDict = new ValidateLawDict();
                // Extra fields are checked against the field dictionary for the matter table
                // alias, and messages go into the same jsr as the main validation.
                validExtended = validateLawDict.LawDictUserDefinedFieldsAreValid4<MatterModel>(uvm, MatterModelMap.currentTable.DBTableAlias, insertModel.Extra, jsr);
            }

            IValidateMatter validateMatter = new ValidateMatter();
            bool valid = validateMatter.ValidateMatterSave_Insert<MatterModel>(uvm, newMatter, jsr);
            // Both validations have already run, so jsr holds messages from each before the single
            // exception is thrown.
            if (!valid || !validExtended)
            {
                throw new ArgumentException("Matter failed validation. ");
            }

            var expando = ObjectUtils.ToDynamic(newMatter) as IDictionary<string, object>;
            // Merges the extra fields into the same dictionary as the model's own properties;
            // under the IDictionary contract Add rejects a key already present, so an extra field
            // named like a model property throws here.
            foreach (var keyValuePair in insertModel.Extra)
            {
                expando.Add(keyValuePair.Key, keyValuePair.Value);
            }

            // Extra is passed separately as well, so the mapper can tell user-defined fields apart
            // from model properties when building the main and sister inserts.
            InsertStmt insert = MatterModelMap.mapInsert(expando, ci, insertModel.Extra);
            List<InsertStmt_wSisterTables> insertStmtList = new List<InsertStmt_wSisterTables>();
            var insertMain = new InsertStmt_wSisterTables();
            insertMain.tableProperties = MatterModelMap.currentTable;
            insertMain.insertStmt = insert;
            insertMain.FkName = null; // not needed for main
            insertMain.PkName = MatterModelMap.MatterModelMapToLorraTiaDB["pk"];
            insertMain.IsMain = true;
            insertStmtList.Add(insertMain);
            if (MatterModelMap.currentTable.canHaveSisterTables)
            {
                List<InsertStmt_wSisterTables> tempInsertSister = MatterModelMap.mapInsertSister(expando, ci, insertModel.Extra);
                foreach (InsertStmt_wSisterTables tempInsert in tempInsertSister)
                {
                    insertStmtList.Add(tempInsert);
                }
            }
            var commands = new DataAccessLayer.Commands.Common(ci);
            string uid = commands.InsertAbacusDBAndSetUid_Sis(insertStmtList, "U_ID3");

            IManageCommon manageCommon = new ManageCommon();
            bool madeChange = manageCommon.FillNulls(uvm, MatterModelMap.currentTable, MatterModelMap.MatterModelMapToLorraTiaDB["uid"], uid);

            // Same visibility check and warning as the insert SaveMatter: the unrestricted copy is
            // returned and jsr.error is replaced when the user cannot read their own new record.
            MatterModel returnfromsqlMatter = this.GetMatterByUID(uvm, uid);
            MatterModel returnangularMatter = this.GetMatterByUID_NoRestrictions(uvm, uid);
            if (returnfromsqlMatter == null && returnangularMatter != null)
            {
                jsr.error = new Dictionary<string, List<string>>() {
                { "Access Information", new List<string>(){"You added a record that you will not have access to."} } };
            }
            return returnangularMatter;
        }

        /// <summary>
        /// Partial update with user-defined fields; the existing row must be visible through the
        /// user's restrictions, and both main and sister tables are updated in one call.
        /// </summary>
        public MatterModel PatchMatter(UserViewModel uvm, string uid,
            MatterCustomFieldModel updateModel, JSResponse<MatterModel> jsr)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            MatterModel oldMatter = this.GetMatterByUID(uvm, uid);
            MatterModel newMatter = new MatterModel(updateModel);
            newMatter.uid = uid;
            MatterModelMap.MapMatterDefaults(uvm, newMatter, oldMatter, true);
            unProcessCalcField(uvm, updateModel, newMatter);
            if (oldMatter == null)
            {
                throw new ArgumentException("Matter Update failed validation.  No Matter was found with the supplied ID.  You may not have permission to update this item.");
            }

            bool validExtended = true;
            if (updateModel.ContainsExtra)
            {
                IValidateLawDict validateLawDict = new ValidateLawDict();
                validExtended = validateLawDict.LawDictUserDefinedFieldsAreValid4<MatterModel>(uvm, MatterModelMap.currentTable.DBTableAlias, updateModel.Extra, jsr);
            }

            
            // A private matter sent without an access list keeps the stored list, so the patch
            // validation below and the update do not see private access with no access entries.
            if (newMatter.privateAccess == true && newMatter.access == null)
            {
                newMatter.access = oldMatter.access;
            }
        
            IValidateMatter validateMatter = new ValidateMatter();
            // Uses the patch-specific validation rather than the full update validation.
            bool valid = validateMatter.ValidateMatterSave_PatchUpdate<MatterModel>(uvm, newMatter, jsr);
            if (!valid || !validExtended)
            {
                throw new ArgumentException("Matter failed validation. ");
            }

            var expando = ObjectUtils.ToDynamic(newMatter) as IDictionary<string, object>;
            foreach (var keyValuePair in updateModel.Extra)
            {
                expando.Add(keyValuePair.Key, keyValuePair.Value);
            }

            // Extra is passed both inside the dictionary and separately, as on the insert path.
            UpdateStmt update = MatterModelMap.mapUpdate(expando, ci, updateModel.Extra);
            List<UpdateStmt_wSisterTables> updateStmtList = new List<UpdateStmt_wSisterTables>();
            var updateMain = new UpdateStmt_wSisterTables();
            updateMain.tableProperties = MatterModelMap.currentTable;
            updateMain.updateStmt = update;
            updateMain.FkName = null; // not needed for main
            updateMain.PkName = MatterModelMap.MatterModelMapToLorraTiaDB["pk"];
            updateMain.IsMain = true;
            updateStmtList.Add(updateMain);
            if (MatterModelMap.currentTable.canHaveSisterTables)
            {
                // Sister-table updates are keyed by the existing row's primary key, taken from the
                // restricted read, rather than by uid.
                List<UpdateStmt_wSisterTables> tempUpdateSister = MatterModelMap.mapUpdateSister(expando, ci, oldMatter.pk, updateModel.Extra);
                foreach (UpdateStmt_wSisterTables tempUpdate in tempUpdateSister)
                {
                    updateStmtList.Add(tempUpdate);
                }
            }
            var commands = new DataAccessLayer.Commands.Common(ci);
            bool r = commands.UpdateAbacusDBwParams_Sis(updateStmtList);

            IManageCommon manageCommon = new ManageCommon();
            bool madeChange = manageCommon.FillNulls(uvm, MatterModelMap.currentTable, MatterModelMap.MatterModelMapToLorraTiaDB["uid"], uid);

            // Re-read through restrictions, so the result is null if the patch moves the matter
            // out of the user's view.
            return this.GetMatterByUID(uvm, uid);
        }

        /// <summary>
        /// Deletes a matter the user can see, together with its sister-table rows, and returns the
        /// command layer's result; a missing or hidden matter throws before any statement is built.
        /// </summary>
        public bool DeleteMatter(UserViewModel uvm, string uid)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            MatterModel oldMatter = this.GetMatterByUID(uvm, uid);
            if (oldMatter == null)
            {
                throw new ArgumentException("Matter failed validation.  No Matter was found with the supplied ID.  You may not have permission to delete this item.");
            }
            // Deletes are keyed by the primary key from the restricted read, not by the uid
            // supplied.
            DeleteStmt delete = MatterModelMap.mapDelete(oldMatter.pk);
            List<DeleteStmt_wSisterTables> deleteStmtList = new List<DeleteStmt_wSisterTables>();
            var deleteMain = new DeleteStmt_wSisterTables();
            deleteMain.tableProperties = MatterModelMap.currentTable;
            deleteMain.deleteStmt = delete;
            deleteMain.FkName = null; // not needed for main
            deleteMain.PkName = MatterModelMap.MatterModelMapToLorraTiaDB["pk"];
            deleteMain.IsMain = true;
            deleteStmtList.Add(deleteMain);
            if (MatterModelMap.currentTable.canHaveSisterTables)
            {
                List<DeleteStmt_wSisterTables> tempDeleteSister = MatterModelMap.mapDeleteSister(oldMatter.pk, ci);
                foreach (DeleteStmt_wSisterTables tempDelete in tempDeleteSister)
                {
                    deleteStmtList.Add(tempDelete);
                }
            }
            var commands = new DataAccessLayer.Commands.Common(ci);
            return commands.DeleteAbacusDBwParams_Sis(deleteStmtList);
        }

        /// <summary>
        /// Loads the first stored query restriction matching the user's matter restriction ID and
        /// the Matter table alias and converts its xSQL text to SQL. It returns an empty string
        /// when none is found, including when uvm or its restrictions are null, since the ID is
        /// read with null-conditionals.
        /// </summary>
        string GetConvertedSQL(UserViewModel uvm)
        {
            IManageUserViewModels manage = new ManageUserViewModels();
            var restriction = manageQueryRestriction.GetQueryRestrictionsByIDAndAlias(uvm, uvm?.restrictions?.matterRestrictionID, currentTable.DBTableAlias).FirstOrDefault();
            if (restriction == null)
                return "";
            string sqlQueryRestrictions = xSQLUtilities.ConvertXsqlToSql(restriction.queryString);

            return sqlQueryRestrictions;
        }

        void processCalcFields(UserViewModel uvm, List<MatterModel> newMatterList)
        {
            foreach (MatterModel matter in newMatterList)
            {
                processCalcField(uvm, matter);
            }
        }

        /// <summary>
        /// The extended model is not a MatterModel, so its three timestamp fields are copied into a
        /// temporary MatterModel, converted by the shared logic, and copied back.
        /// </summary>
        void processCalcFields(UserViewModel uvm, List<MatterWithMatterExtModel> newMatterList)
        {
            foreach (MatterWithMatterExtModel matter in newMatterList)
            {
                var tempMatter = new MatterModel()
                {
                    calcTimeStampLocal = matter.calcTimeStampLocal
                    ,
                    calcTimeStampUTC = matter.calcTimeStampUTC
                    ,
                    timeStamp = matter.timeStamp
                };
                processCalcField(uvm, tempMatter);
                matter.calcTimeStampLocal = tempMatter.calcTimeStampLocal;
                matter.calcTimeStampUTC = tempMatter.calcTimeStampUTC;
                matter.timeStamp = tempMatter.timeStamp;
            }
        }

        /// <summary>
        /// Derives the two display timestamps from the stored timestamp; null models are skipped,
        /// which lets single-record reads pass a FirstOrDefault result directly.
        /// </summary>
        void processCalcField(UserViewModel uvm, MatterModel model)
        {
            if (model != null)
            {
                model.calcTimeStampLocal = DateUtils.ConvertCurrentTimestampToDate(model.timeStamp, 3);
                // UTC is the local value plus TimeZoneOffset_DbToUTC minutes; with an offset of
                // 300, a local value of 10:00 becomes 15:00. Reading .Value throws
                // InvalidOperationException if the conversion produced no date.
                model.calcTimeStampUTC = model.calcTimeStampLocal.Value.AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC);
            }
        }

        /// <summary>
        /// On every save or patch, the stored timestamp is set to the current database-time
        /// timestamp, ignoring any value sent by the caller; the null check is on the incoming
        /// model, while the target model is assumed non-null.
        /// </summary>
        void unProcessCalcField(UserViewModel uvm, MatterInsertUpdateModel insertUpdateModel, MatterModel model)
        {
            if (insertUpdateModel != null)
            {
                model.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
            }
        }

    }
}
