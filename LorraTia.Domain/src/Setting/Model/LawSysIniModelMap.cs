/*
 * Maps LawSysIni rows to LawSysIniModel objects and builds the select, insert, update and delete
 * statements for the table. All of them come from one column map in which every model name equals
 * its column name. Reads go through mapLawSysIniModelToDB, the query runner and
 * mapDBToLawSysIniModel. Writes pass the map, the table properties and the pk key to the shared
 * generators. MapLawSysIniDefaults touches only the comment.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Setting.Model
{
    public static class LawSysIniModelMap
    {
        #region ZalsaLixDB
        // AM4CompanyDB.LawSysIni
        private static Dictionary<string, string> lawSysIniModelMapToLorraTiaDB = new Dictionary<string, string>
        {
                {"pk","pk"},
                {"section","section"},
                {"key","key"},
                {"comment", "comment"},
                {"value","value"},
                {"data","data"}
        };


        public static Dictionary<string, string> LawSysIniModelMapToLorraTiaDB => lawSysIniModelMapToLorraTiaDB;

        public static TableProperties currentTable = TableMap.GetTableMap("LawSysIni");


        #endregion

        #region Mapping

        /// <summary>
        /// Each row must hold all six mapped columns, or the indexer throws. Only pk is parsed, so
        /// a pk of "12" becomes 12 and an empty one becomes null; the rest stay as text.
        /// </summary>
        public static List<LawSysIniModel> mapDBToLawSysIniModel(List<Dictionary<string, string>> dbFields)
        {
            var resultList = new List<LawSysIniModel>();
            var fieldsMap = LawSysIniModelMapToLorraTiaDB;

            foreach (var dbField in dbFields)
            {
                var tOut = new LawSysIniModel();
                tOut.pk = long.TryParse(dbField[fieldsMap["pk"]], out var outpk1) ? outpk1 : default(long?);
                tOut.section = dbField[fieldsMap["section"]];
                tOut.key = dbField[fieldsMap["key"]];
                tOut.comment = dbField[fieldsMap["comment"]];
                tOut.value = dbField[fieldsMap["value"]];
                tOut.data = dbField[fieldsMap["data"]];
                resultList.Add(tOut);
            }
            return resultList;
        }


        public static DataAccessLayer.Common.SelectStmt mapLawSysIniModelToDB(
            List<SqlParams> sqlParams = null)
        {
            // Null parameters leave the where text empty, and the same null list goes on to the
            // select generator.
            var where = "";
            if (sqlParams != null)
            {
                where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            return SelectGenerate.mapSelect(lawSysIniModelMapToLorraTiaDB, currentTable, where, sqlParams);

        }


        /// <summary>
        /// A null, empty or blank comment becomes a single space, so both "" and "   " end up as "
        /// "; any other comment is left as it is.
        /// </summary>
        public static void MapLawSysIniDefaults(UserViewModel uvm, LawSysIniModel vm)
        {
            vm.comment = string.IsNullOrWhiteSpace(vm.comment) ? " " : vm.comment;
        }


        public static DataAccessLayer.Common.UpdateStmt mapUpdate(LawSysIniModel vm, LawSysIniModel origVm)
        {
            return UpdateGenerate.mapUpdate(vm, origVm, lawSysIniModelMapToLorraTiaDB, currentTable, vm.pk, "pk");
        }

        public static DataAccessLayer.Common.InsertStmt mapInsert(LawSysIniModel vm)
        {
            return InsertGenerate.mapInsert(vm, lawSysIniModelMapToLorraTiaDB, currentTable, vm.pk,
                "pk");
        }

        public static DataAccessLayer.Common.DeleteStmt mapDelete(object uid)
        {
            return DeleteGenerate.mapDelete(lawSysIniModelMapToLorraTiaDB, currentTable, uid, "pk");
        }

        #endregion
    }
}
