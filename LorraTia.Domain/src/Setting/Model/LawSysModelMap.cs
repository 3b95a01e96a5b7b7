/*
 * Maps LawSys rows to LawSysModel objects and builds the statements that read and write the table.
 * There are two select builders. The one taking a user view model writes the select list by hand,
 * so it still works when the VERSION column is absent. The one taking SqlParams uses the shared
 * select generator. Several model names differ from their columns, such as allowMobileAccess
 * stored as mobileaxs and zalsaLixVersion stored as version.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Query;

namespace LorraTia.Domain.Setting.Model
{
    public static class LawSysModelMap
    {
        #region ZalsaLixDB
        // AM4CompanyDB.dbo.LawSys
        //LawSys
        private static Dictionary<string, string> lawSysModelMapToLorraTiaDB = new Dictionary<string, string>
        {
                {"pk","pk"},
                {"timezone","timezone"},
                {"dateformat","dateformat"},
                {"allowMobileAccess","mobileaxs"},
                {"allowClientPortalAccess", "cpaxs"},
                {"roundStyle","roundstyle"},
                {"docServiceType","docservice"},
                { "zalsaLixVersion", "version" },
                { "forceOut", "forceout" }
        };

        public static Dictionary<string, string> LawSysModelMapToLorraTiaDB => lawSysModelMapToLorraTiaDB;

        public static TableProperties currentTable = TableMap.GetTableMap("LawSys");

        #endregion

        #region Mapping

        /// <summary>
        /// Each row must contain every mapped column except version, plus an offset column that is
        /// not in the map; a missing key makes the indexer throw. A missing version column yields
        /// null.
        /// </summary>
        public static List<LawSysModel> mapDBToLawSysModel(List<Dictionary<string, string>> dbFields)
        {
            var resultList = new List<LawSysModel>();
            var fieldsMap = LawSysModelMapToLorraTiaDB;
            foreach (var dbField in dbFields)
            {
                // When their text does not parse, roundStyle and docServiceType fall back to 0
                // rather than null, so an empty roundstyle gives 0; the two booleans fall back to
                // null.
                resultList.Add(new LawSysModel
                {
                    pk = long.TryParse(dbField[fieldsMap["pk"]], out var outpk1) ? outpk1 : default(long?),
                    dateformat = dbField[fieldsMap["dateformat"]],
                    timezone = dbField[fieldsMap["timezone"]],
                    allowMobileAccess = bool.TryParse(dbField[fieldsMap["allowMobileAccess"]], out var outbool1) ? outbool1 : default(bool?),
                    allowClientPortalAccess = bool.TryParse(dbField[fieldsMap["allowClientPortalAccess"]], out var outbool2) ? outbool2 : default(bool?),
                    roundStyle = Int32.TryParse(dbField[fieldsMap["roundStyle"]], out var round) ? round : 0,
                    docServiceType = long.TryParse(dbField[fieldsMap["docServiceType"]], out var doc) ? doc : 0,
                    forceOut = dbField[fieldsMap["forceOut"]],
                    zalsaLixVersion = dbField.ContainsKey(fieldsMap["zalsaLixVersion"])?dbField[fieldsMap["zalsaLixVersion"]]:null,
                    calcTimezoneOffset_DbToUTC = Int32.TryParse(dbField["offset"],out var calcOffset)?calcOffset:0
                });
            };
            return resultList;
        }

        public static SelectStmt mapLawSysModelToDB(
            UserViewModel uvm,
            string where = "")
        {

            string addlFields = "";
            SelectStmt ss = new SelectStmt();

            var manager = new Common.Service.ManageCommon();
            var fieldsMap = LawSysModelMapToLorraTiaDB;
            // This check decides the shape of the select list built below, so it has to run first.
            var zalsaLixVersionFieldExist = manager.CheckFieldExists(uvm, "VERSION", "LAWSYS");

            if (!zalsaLixVersionFieldExist)
            {
                // Without the column, an empty string literal named [version] is put at the front
                // of the list, so the result still carries a version column.
                addlFields = "'' as [" + fieldsMap["zalsaLixVersion"] + "], ";
            }
            foreach (KeyValuePair<string, string> kvp in fieldsMap)
            {
                // When the column is missing, zalsaLixVersion is skipped because the literal
                // already provides it. Otherwise every mapped column is selected.
                if ((zalsaLixVersionFieldExist == false && kvp.Key != "zalsaLixVersion") | zalsaLixVersionFieldExist == true)
                    addlFields += currentTable.DBTableAlias + ".[" + kvp.Value + "], ";
            }
            // The list ends in ", ". The space has to be trimmed first, because TrimEnd(',') alone
            // would stop at the trailing space and keep the comma.
            addlFields = addlFields.TrimEnd();
            addlFields = addlFields.TrimEnd(',');
            ss.Select = addlFields;
            ss.From = currentTable.DBTableName +" as " + currentTable.DBTableAlias;

            // A join is appended only when its key occurs anywhere in the where text, as a plain
            // substring match.
            foreach ( KeyValuePair<string,string> kvp in currentTable.joins)
            {
                if (where.Contains(kvp.Key))
                {
                    ss.From = ss.From + currentTable.joins[kvp.Key];
                }
            }

            // The where text is copied in unchanged, and the empty default adds no joins.
            ss.Where = where;
            return ss;



        }

        public static SelectStmt mapLawSysModelToDB(
            List<SqlParams> sqlParams = null)
        {
            // Null parameters leave the where text empty; this overload does not check for the
            // VERSION column.
            var where = "";
            if (sqlParams != null)
            {
                where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            return SelectGenerate.mapSelect(lawSysModelMapToLorraTiaDB, currentTable, where, sqlParams);

        }


        public static void MapLawSysDefaults(UserViewModel uvm, LawSysModel vm)
        {
        }


        public static UpdateStmt mapUpdate(LawSysModel vm, LawSysModel origVm)
        {
            return UpdateGenerate.mapUpdate(vm, origVm, lawSysModelMapToLorraTiaDB, currentTable, vm.pk, "pk");
        }

        public static InsertStmt mapInsert(LawSysModel vm)
        {
            return InsertGenerate.mapInsert(vm, lawSysModelMapToLorraTiaDB, currentTable, vm.pk,"pk");
        }

        public static DeleteStmt mapDelete(object uid)
        {
            // The delete is keyed on "pk", like update and insert.
            return DeleteGenerate.mapDelete(lawSysModelMapToLorraTiaDB, currentTable, uid, "pk");
        }

        #endregion
    }
}
