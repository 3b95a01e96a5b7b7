/*
 * Maps ZipModel objects to and from rows of the table in currentTable, and builds the select,
 * insert, update and delete statements for that table. One map from property names to column names
 * drives every builder. The row reader turns each string-valued row back into a ZipModel, parsing
 * pk into a number.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace LorraTia.Domain.Zip.Model
{
    public static class ZipModelMap
    {

        /// <summary>
        /// Keys are ZipModel property names and values are column names. The statement builders and
        /// the row reader all index through this map.
        /// </summary>
        private static Dictionary<string, string> zipModelMapToLorraTiaDB = new Dictionary<string, string> {
            { "pk", "pk" },
            { "zipCode", "zipcode" },
            { "city", "city" },
            { "state", "state" },
        };
        public static Dictionary<string, string> ZipModelMapToLorraTiaDB { get { return zipModelMapToLorraTiaDB; } }

        public static TableProperties currentTable = TableMap.GetTableMap("Zip");

        public static List<ZipModel> mapDBToZipModel(List<Dictionary<string, string>> dbFields)
        {
            List<ZipModel> model = new List<ZipModel>();
            Dictionary<string, string> modelMap = ZipModelMapToLorraTiaDB;

            foreach (Dictionary<string, string> item in dbFields)
            {
                long pk;
                model.Add(new ZipModel
                {
                    pk = long.TryParse(item[modelMap["pk"]], out pk) ? pk : (long?)null,
                    zipCode = item[modelMap["zipCode"]],
                    city = item[modelMap["city"]],
                    state = item[modelMap["state"]],
                });
            }
            return model;
        }

        public static SelectStmt mapZipModelToDB(List<SqlParams> sqlParams = null)
        {
            string whereClause = "";
            // With no parameters the where text stays empty and the select returns every row.
            if (sqlParams != null)
            {
                whereClause = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            return SelectGenerate.mapSelect(zipModelMapToLorraTiaDB, currentTable, whereClause, sqlParams);
        }

        /// <summary>
        /// The body is empty, so a ZipModel passes through unchanged. ManageZips still calls it
        /// before creating a default model and before every save.
        /// </summary>
        public static void MapZipDefaults(ZipModel vm)
        {
        }

        public static UpdateStmt mapUpdate(ZipModel vm, ZipModel origVm)
        {
            // The row is chosen by vm.pk against the pk column, so vm.pk must be set before this
            // is called. The update overload of SaveZip copies it from the stored row first.
            return UpdateGenerate.mapUpdate<ZipModel>(vm, origVm, zipModelMapToLorraTiaDB, currentTable, vm.pk, "pk");
        }

        public static InsertStmt mapInsert(ZipModel vm)
        {
            return InsertGenerate.mapInsert<ZipModel>(vm, zipModelMapToLorraTiaDB, currentTable, vm.pk, "pk");
        }

        public static DeleteStmt mapDelete(object uid)
        {
            // uid is matched against the pk column; the parameter takes any object.
            return DeleteGenerate.mapDelete(zipModelMapToLorraTiaDB, currentTable, uid, "pk");
        }
    }
}
