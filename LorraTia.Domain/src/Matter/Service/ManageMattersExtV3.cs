/*
 * Builds and runs the queries that read extended matter records for a user. The list method
 * assembles a view definition from the MatterExt view plus seven joined tables and turns it into a
 * grouped, paged SELECT. It narrows that SELECT with the user's field-level and row restrictions,
 * then runs it and maps the rows into models; when paging is given, it reuses the same statement
 * as a count query. The single-record method builds its statement from combined restriction SQL
 * instead and filters the mapped rows in memory. Both methods take their connection from the
 * user's view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Common.Models;
using LorraTia.Domain.Matter.Validate;
using LorraTia.Domain.Common;
using LorraTia.Domain.Common.Model;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.TimeKeeper.Model;

namespace LorraTia.Domain.Matter.Service
{
    public class ManageMattersExtV3 : IManageMattersExtV3
    {
        private static TableProperties currentTable = TableMap.GetTableMap("Matter");
        /// <summary>
        /// Resolves the per-user connection details that both query methods pass to the data layer.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        /// <summary>
        /// Run Get Query to return List of MatterExtModel.
        /// </summary>
        public List<MatterExtModel> GetMattersExtV3(UserViewModel uvm, Paging paging)
        {
            ConnectionInfo conn = manageUserViewModels.getUserConnectionInfo(uvm);
            SelectStmtV3 selectStmt = new SelectStmtV3();

            // This viewSql is the shared accumulator: each joined-table call below adds its
            // columns and join to this same object, and the select, from and paging steps later
            // read all of it.
            ViewSql viewSql = CommonModelMapV3.GetModelMap_ForModel<MatterExtModel>(
                uvm: uvm,
                viewName: "MatterExt",
                model: new MatterExtModel(),
                MapDBToModel_ViewName: MatterExtModelMapV3.MatterExtModelMapToLorraTiaDB,
                MapDBToModel_FieldNamesOfModel: MatterExtModelMapV3.GetSimpleFilterFieldList());

            // Each join lists the model fields it contributes to the result; the table name and
            // alias identify this join in the generated statement.
            CommonModelMapV3.GetModelMap_ForJoinedTable<MatterModel>(
                uvm: uvm,
                viewSql: viewSql,
                model: new MatterModel(),
                MapDBToModel_ViewName: MatterModelMapV3.MatterModelMapToLorraTiaDB,
                MapDBToModel_NamesOfModelFields: new[]
                    {"matter", "caseCode", "attorney", "opened", "closed", "uid"}
                ,
                JoinTableName: "Matter",
                tableJoinedName: "MATTERS",
                tableJoinedNameAlias: "matter");

            CommonModelMapV3.GetModelMap_ForJoinedTable<ContactModel>(
                uvm: uvm,
                viewSql: viewSql,
                model: new ContactModel(),
                MapDBToModel_ViewName: ContactModelMap.ContactModelMapToLorraTiaDB,
                MapDBToModel_NamesOfModelFields: new[] { "contactNum", "firstname", "lastname" },
                JoinTableName: "Contact",
                tableJoinedName: "NAMES",
                tableJoinedNameAlias: "contact");

            CommonModelMapV3.GetModelMap_ForJoinedTable<BillingFormatCodeModel>(
                uvm: uvm,
                viewSql: viewSql,
                model: new BillingFormatCodeModel(),
                MapDBToModel_ViewName: BillingFormatCode.Model.BillingFormatCodeModelMap.BillingFormatCodeModelMapToLorraTiaDB,
                MapDBToModel_NamesOfModelFields: new[] { "code", "codeDescription", "taskBasedBilling" },
                JoinTableName: "BillingFormatCode",
                tableJoinedName: "BFC",
                tableJoinedNameAlias: "bfc");

            CommonModelMapV3.GetModelMap_ForJoinedTable<BillingModeCodeModel>(
                uvm: uvm,
                viewSql: viewSql,
                model: new BillingModeCodeModel(),
                MapDBToModel_ViewName: BillingModeCode.Model.BillingModeCodeModelMap.BillingModeCodeModelMapToLorraTiaDB,
                MapDBToModel_NamesOfModelFields: new[] { "code", "codeDescription" },
                JoinTableName: "BillingModeCode",
                tableJoinedName: "BMC",
                tableJoinedNameAlias: "bmc");

            CommonModelMapV3.GetModelMap_ForJoinedTable<BillingFreqCodeModel>(
             uvm: uvm,
             viewSql: viewSql,
             model: new BillingFreqCodeModel(),
             MapDBToModel_ViewName: LorraTia.Domain.BillingFreqCode.Model.BillingFreqCodeModelMap.BillingFreqCodeModelMapToLorraTiaDB,
             MapDBToModel_NamesOfModelFields: new[] { "code", "codeDescription" },
             JoinTableName: "BillingFreqCode",
             tableJoinedName: "BFreqC",
             tableJoinedNameAlias: "bFreqC");

             // TimeKeeper is joined twice, once as TIMEKEEPER_ORIG (oTK) and once as
             // TIMEKEEPER_ASSG (aTK); the distinct table names and aliases keep the two sets of
             // first and last names apart.
             CommonModelMapV3.GetModelMap_ForJoinedTable<TimeKeeperModel>(
                 uvm: uvm,
                 viewSql: viewSql,
                 model: new TimeKeeperModel(),
                 MapDBToModel_ViewName: TimeKeeperModelMap.TimeKeeperModelMapToLorraTiaDB,
                 MapDBToModel_NamesOfModelFields: new[] { "firstName", "lastName" },
                 JoinTableName: "TimeKeeper",
                 tableJoinedName: "TIMEKEEPER_ORIG",
                 tableJoinedNameAlias: "oTK");

             CommonModelMapV3.GetModelMap_ForJoinedTable<TimeKeeperModel>(
                 uvm: uvm,
                 viewSql: viewSql,
                 model: new TimeKeeperModel(),
                 MapDBToModel_ViewName: TimeKeeperModelMap.TimeKeeperModelMapToLorraTiaDB,
                 MapDBToModel_NamesOfModelFields: new[] { "firstName", "lastName" },
                 JoinTableName: "TimeKeeper",
                 tableJoinedName: "TIMEKEEPER_ASSG",
                 tableJoinedNameAlias: "aTK");
        
            // Grouping, not DISTINCT, is requested for the generated select.
            bool UseDistinct = false;
            bool UseGroupBy = true;

            // These three calls fill selectStmt from viewSql. Restrictions are appended
            // afterwards, and only the final GetSQL call joins all the parts into query text.
            SelectGenerateWithPagingV3.GenerateSelect(
                selectStmt, viewSql, UseDistinct, UseGroupBy);
            SelectGenerateWithPagingV3.GenerateFrom(
                selectStmt, viewSql);
            SelectGenerateWithPagingV3.GeneratePaging(
                selectStmt, viewSql, paging);

            // Adds the user's field-level restriction against the mapped client id and matter
            // number columns. The names come from the V3 map wrapped in brackets, so a mapped name
            // of ClientId puts [ClientId] into the WHERE text that the replacement below rewrites.
            DomainCommon.CreateRestrictions_FieldLevelV3(
                 uvm: uvm,
                 propertyName: null,
                 selectStmt: selectStmt,
                 propertyFieldName: "[" + MatterExtModelMapV3.MatterExtModelMapToLorraTiaDB["clientId"] + "]",
                 propertyFieldName2: "[" + MatterExtModelMapV3.MatterExtModelMapToLorraTiaDB["matterNum"] + "]",
                 isNumericType: false);

            // since client id isn't explicitly an operable field, we need to apply the mapped field name for the client number
            // instead of adding the aliasing to the sql builder, we're going to just edit the final SQL string
            // change the SQL to refer to the now joined table name for the contact number instead of the alias of the reference field (clientId)
            selectStmt.Where = selectStmt.Where.Replace("[ClientId]", "NAMES.[id]");
                
           // The replacement above only touches WHERE text present at that point; anything this
           // call appends is left as written. It adds restrictions and WHERE text built from
           // viewSql, keyed on the mapped matter number column.
           DomainCommon.CreateRestrictionsAndWhereV3(uvm, viewSql, selectStmt, MatterExtModelMapV3.MatterExtModelMapToLorraTiaDB["matterNum"]);

            LorraTia.DataAccessLayer.Query.Common query = new LorraTia.DataAccessLayer.Query.Common(conn);
            var sql = selectStmt.GetSQL();
            // Runs the assembled SQL with the parameters collected while the restrictions were
            // built, then maps the rows into MatterExtModel instances.
            var resultSet = query.QueryAbacusDB(sql, selectStmt.paramList);
            List<MatterExtModel> list = MatterExtModelMapV3.mapDBToMatterExtModel(resultSet);

            LorraTia.DataAccessLayer.Query.Common queryRec = new LorraTia.DataAccessLayer.Query.Common(conn);
            // The count runs only when paging is supplied; without paging, totalRecordCount is
            // never set and the caller gets just the list.
            if (paging != null)
            {
                // GetRecordCount rewrites selectStmt into a count form, so it must come after the
                // data query has used the statement. The same paramList is reused, so the count
                // sees the same restrictions, and the result is written back onto the caller's
                // paging object.
                SelectGenerateWithPagingV3.GetRecordCount(selectStmt);
                int count = queryRec.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = count;
            }
            return list;
        }

        /// <summary>
        /// Run Get Query to return single MatterExtModel.
        /// </summary>
        public MatterExtModel GetMattersExtByUidV3(UserViewModel uvm, string matterNum)
        {
            ConnectionInfo conn = manageUserViewModels.getUserConnectionInfo(uvm);
            // Merges the user's matter restriction SQL with the ethical-wall matter restriction
            // SQL; when restrictions is null, the null-conditional access passes null for both.
            string combined = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL);
            var selectStmt = MatterExtModelMap.mapMatterExtModelToDB(combined);

            // Only the client id column gets a field-level restriction here, with no second field.
            // The bracketed name is then rewritten to NAMES.[id], as in the list method.
            DomainCommon.CreateRestrictions_FieldLevel(uvm, null, selectStmt, "[" + MatterExtModelMap.MatterExtModelMapToLorraTiaDB["clientId"] + "]", null, false);

            // since client id isn't explicitly an operable field, we need to apply the mapped field name for the client number
            // instead of adding the aliasing to the sql builder, we're going to just edit the final SQL string
            // change the SQL to refer to the now joined table name for the contact number instead of the alias of the reference field (clientId)
            selectStmt.Where = selectStmt.Where.Replace("[ClientId]", "NAMES.[id]");

            LorraTia.DataAccessLayer.Query.Common query = new LorraTia.DataAccessLayer.Query.Common(conn);
            // The statement is run through RunSQLQuery, and the SQL is not narrowed to matterNum.
            var resultSet =  new RunSQLQuery().GetAll(selectStmt, conn);
            List<MatterExtModel> list = MatterExtModelMap.mapDBToMatterExtModel(resultSet);

            // The match is done in memory by exact, case-sensitive string equality, and no match
            // gives null. Example: rows with matterNum 100 and 1001 and a request for 100 return
            // only the first row.
            return list.Where(v => v.matterNum == matterNum).FirstOrDefault();
        }
    }
}
