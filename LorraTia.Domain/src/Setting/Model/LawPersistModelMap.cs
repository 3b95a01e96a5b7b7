/*
 * Maps LawPersist rows to LawPersistModel objects and builds the select, insert, update and delete
 * statements for that table from one column map. Two model names differ from their columns:
 * appOperator is stored as operator and settingName as name. The statement methods only pass the
 * map, the table properties and the pk key to the shared generators, so a new column has to be
 * added to both the map and the model.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;

namespace LorraTia.Domain.Setting.Model
{
    public static class LawPersistModelMap
    {
        #region AbacusDB
        //  AM4CompanyDB.LawPersist
        private static Dictionary<string, string> lawPersistModelMapToLorraTiaDB = new Dictionary<string, string>
        {
                {"pk","pk"},
                {"appOperator","operator"},
                {"json","json"},
                {"note","note"},
                {"settingName","name"}
        };

        public static Dictionary<string, string> LawPersistModelMapToLorraTiaDB => lawPersistModelMapToLorraTiaDB;


        public static TableProperties currentTable = TableMap.GetTableMap("LawPersist");

        #endregion

        #region Mapping

        /// <summary>
        /// Every row must contain all five mapped columns, or the dictionary indexer throws. A pk
        /// that is empty or not a whole number becomes null, and the other fields are copied as
        /// text.
        /// </summary>
        public static List<LawPersistModel> mapDBToLawPersistModel(List<Dictionary<string, string>> dbFields)
        {
            var resultList = new List<LawPersistModel>();
            var fieldsMap = LawPersistModelMapToLorraTiaDB;

            foreach (var dbField in dbFields)
            {
                var tOut = new LawPersistModel();
                tOut.pk = Int64.TryParse(dbField[fieldsMap["pk"]], out Int64 outpk1) ? outpk1 : default(Int64?);
                tOut.appOperator = dbField[fieldsMap["appOperator"]];
                tOut.json = dbField[fieldsMap["json"]];
                tOut.note = dbField[fieldsMap["note"]];
                tOut.settingName = dbField[fieldsMap["settingName"]];
                resultList.Add(tOut);
            }
            return resultList;
        }


        public static DataAccessLayer.Common.SelectStmt mapLawPersistModelToDB(
            List<SqlParams> sqlParams = null)
        {
            var where = "";
            if (sqlParams != null)
            {
                where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            return SelectGenerate.mapSelect(lawPersistModelMapToLorraTiaDB, currentTable, where, sqlParams);

        }


        /// <summary>
        /// Only the operator is defaulted, taken from the signed-in user; uvm.user must not be
        /// null.
        /// </summary>
        public static void MapLawPersistDefaults(UserViewModel uvm, LawPersistModel vm)
        {
            vm.appOperator = uvm.user.appOperator;
        }


        public static UpdateStmt mapUpdate(LawPersistModel vm, LawPersistModel origVm)
        {
            // vm.pk is passed as the value for the "pk" key column.
            return UpdateGenerate.mapUpdate(vm, origVm, lawPersistModelMapToLorraTiaDB, currentTable, vm.pk, "pk");
        }

        public static InsertStmt mapInsert(LawPersistModel vm)
        {
            return InsertGenerate.mapInsert(vm, lawPersistModelMapToLorraTiaDB, currentTable, vm.pk,
                "pk");
        }

        public static DeleteStmt mapDelete(object uid)
        {
            return DeleteGenerate.mapDelete(lawPersistModelMapToLorraTiaDB, currentTable, uid, "pk");
        }

        #endregion
    }
}
