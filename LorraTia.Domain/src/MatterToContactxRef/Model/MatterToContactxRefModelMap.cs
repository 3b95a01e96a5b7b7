/*
 * Translates between matter-to-contact cross-reference rows and MatterToContactxRefModel, and
 * builds the select, insert, update and delete statements for that table. One dictionary, mapping
 * model property names to column names, drives all of them. Row mapping reads columns through it,
 * the plain select lists its columns under the table alias, and the shared select, insert, update
 * and delete generators receive it together with the table properties loaded once from the table
 * map. uid is the key handed to every insert, update and delete.
 */
using LorraTia.Domain.User.Model;
using LorraTia.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;

namespace LorraTia.Domain.MatterToContactxRef.Model {
    public static class MatterToContactxRefModelMap {
        /// <summary>
        /// Keys are model property names and values are column names. Adding an entry adds that
        /// column to every generated select, and the row reader then expects that column in every
        /// row.
        /// </summary>
        private static Dictionary<string, string> matterToContactxRefViewModelMapToLorraTiaDB = new Dictionary<string, string>{ 
            {"uid", "u_id"},
            {"pk", "pk"},
            {"contactNum", "id"},
            {"caseNum", "casenum"},
            {"type", "type"},
            {"matter", "matter"},
            {"last", "last"},
            {"description", "descript"},
            {"contactuid", "u_id1"},
            {"matteruid", "u_id3"},
            {"cpShare", "cpshare"},
            {"entry", "entry"},
            {"appOperator", "operator"}
        }; 
       
        public static Dictionary<string, string> MatterToContactxRefModelMapToLorraTiaDB {
            get { return matterToContactxRefViewModelMapToLorraTiaDB; }
        }

        public static TableProperties currentTable = TableMap.GetTableMap("MatterToContactxRef");

        /// <summary>
        /// Each dictionary in dbFields is one row keyed by column name; a missing column throws
        /// KeyNotFoundException instead of leaving the property empty.
        /// </summary>
        public static List<MatterToContactxRefModel> mapDBToMatterToContactxRefModel(UserViewModel uvm, List<Dictionary<string, string>> dbFields) {
            List<MatterToContactxRefModel> MatterToContactxRefModeles = new List<MatterToContactxRefModel>();
            Dictionary<string, string> matterToContactxRefFieldNames = MatterToContactxRefModelMapToLorraTiaDB;
            bool boolResult;
            int intResult;
            DateTime dateResult;

            foreach (Dictionary<string, string> dbField in dbFields) {
                // appOperator comes from the current user, not from the row's operator column. pk
                // is parsed as an int and then widened to long, so a blank value or one past
                // int.MaxValue becomes null. cpShare accepts only True or False text in any letter
                // case, so 1 or 0 become null.
                MatterToContactxRefModel vm = new MatterToContactxRefModel {
                    appOperator = uvm.user.appOperator,
                    entry = DateTime.TryParse(dbField[matterToContactxRefFieldNames["entry"]], out dateResult) ? (DateTime?)dateResult : null,
                    uid = dbField[matterToContactxRefFieldNames["uid"]],
                    pk = int.TryParse(dbField[matterToContactxRefFieldNames["pk"]], out intResult) ? (long?)intResult : (long?)null,
                    caseNum = dbField[matterToContactxRefFieldNames["caseNum"]],
                    contactNum = dbField[matterToContactxRefFieldNames["contactNum"]],
                    type = dbField[matterToContactxRefFieldNames["type"]],
                    matter = dbField[matterToContactxRefFieldNames["matter"]],
                    last = dbField[matterToContactxRefFieldNames["last"]],
                    description = dbField[matterToContactxRefFieldNames["description"]],
                    contactuid = dbField[matterToContactxRefFieldNames["contactuid"]],
                    matteruid = dbField[matterToContactxRefFieldNames["matteruid"]],
                    cpShare = bool.TryParse(dbField[matterToContactxRefFieldNames["cpShare"]], out boolResult) ? (bool?)boolResult : (bool?)null
                };
                MatterToContactxRefModeles.Add(vm);
            }
            return MatterToContactxRefModeles;
        }
        
        /// <summary>
        /// Builds a plain select of every mapped column under the table alias, such as
        /// alias.[u_id], alias.[pk] through alias.[operator], in the dictionary's enumeration
        /// order.
        /// </summary>
        public static SelectStmt mapMatterToContactxRefModelToDB( string where = "") {

            string select = "";
            SelectStmt matterToContactxRefSelectStmt = new SelectStmt();

            Dictionary<string, string> matterToContactxRefFieldNames = MatterToContactxRefModelMapToLorraTiaDB;


            foreach (KeyValuePair<string, string> keyAndValue in matterToContactxRefFieldNames) {
                select += currentTable.DBTableAlias + ".[" + keyAndValue.Value + "], ";
            }

            // strip out the extra , and space
            select = select.TrimEnd();
            select = select.TrimEnd(',');

            matterToContactxRefSelectStmt.Select = select;

            matterToContactxRefSelectStmt.From = currentTable.DBTableName + " as " + currentTable.DBTableAlias;

            // add in joins where restriction calls for them
            foreach (KeyValuePair<string, string> join in currentTable.joins) {
                // A join is added when its key appears anywhere in the where text, using a plain
                // substring test.
                if (where.Contains(join.Key)) {
                    matterToContactxRefSelectStmt.From += currentTable.joins[join.Key];
                }
            }


            matterToContactxRefSelectStmt.Where = where;

            return matterToContactxRefSelectStmt;
        }
        
        /// <summary>
        /// Example: a restriction a=1 and filters that generate b=2 give " (a=1)  AND  (b=2) ".
        /// With no filters, or blank generated text, the restriction is only wrapped in
        /// parentheses, and a blank restriction leaves just the generated part.
        /// </summary>
        public static SelectStmt mapMatterToContactxRefModelToDB(List<SqlParams> sqlParams = null, string where = "") {

            if (!string.IsNullOrWhiteSpace(where)) {
                where = " (" + where + ") ";
            }
            // Handle filters now by generating the where clause given by the filters
            if (sqlParams != null) {
                var genWhere = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
                if (!string.IsNullOrWhiteSpace(genWhere) && !string.IsNullOrWhiteSpace(where))
                    where += " AND "; // need to join now with the restriction
                if (!string.IsNullOrWhiteSpace(genWhere))
                    where += " (" + genWhere + ") ";
            }

            //Now generate the select properly for filters or not
            return SelectGenerate.mapSelect(matterToContactxRefViewModelMapToLorraTiaDB, currentTable, where, sqlParams); 
        }
        
        public static UpdateStmt mapUpdate(MatterToContactxRefModel vm, MatterToContactxRefModel origVm) {
            return UpdateGenerate.mapUpdate(vm, origVm, matterToContactxRefViewModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }

        public static InsertStmt mapInsert(MatterToContactxRefModel vm) {
            return InsertGenerate.mapInsert(vm, matterToContactxRefViewModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }
        
        /// <summary>
        /// cpShare is always overwritten rather than defaulted: it is true only when the user type
        /// is UserClient, false otherwise. A missing entry gets today's local date at midnight, and
        /// a blank uid becomes an empty string.
        /// </summary>
        public static void MapMatterToContactxRefDefaults(UserViewModel uvm, MatterToContactxRefModel vm) {
            vm.uid = string.IsNullOrWhiteSpace(vm.uid) ? "" : vm.uid;
            vm.entry = vm.entry == null ? DateTime.Now.Date : vm.entry;
            vm.cpShare = uvm.user.calcUserType == "UserClient" ? true : false;
            vm.appOperator = uvm.user.appOperator;
        }

        public static DeleteStmt mapDelete(string uid) {
            return DeleteGenerate.mapDelete(matterToContactxRefViewModelMapToLorraTiaDB, currentTable, uid, "uid");
        }

        /// <summary>
        /// Callers receive null, not an empty statement.
        /// </summary>
        public static SelectStmt processFiltersOnCalcFields(UserViewModel uvm, Paging paging) {
            // do nothing because there are no calc fields to filter on
            return null;
        }
    }
}
