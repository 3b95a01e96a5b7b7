/*
 * Maps EthicalWall rows between string dictionaries and EthicalWallModel objects, and builds the
 * select statement that reads them. One column map drives both directions. mapDBToEthicalWallModel
 * looks up each row value by its mapped column name. mapEthicalWallModelToDB hands the same map,
 * with the table properties, to the shared select generator. Every model property here maps to a
 * column of the same name.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using System.Collections.Generic;

namespace LorraTia.Domain.Setting.Model
{
    public static class EthicalWallModelMap
    {
        #region ZalsaLixDB
        // AM4CompanyDB.dbo.EthicalWall
        //EthicalWall
        private static Dictionary<string, string> ethicalWallModelMapToLorraTiaDB = new Dictionary<string, string>
        {
                {"pk","pk"},
                {"mode","mode"},
                {"config","config"},
                {"enabled","enabled"}
        };

        public static Dictionary<string, string> EthicalWallModelMapToLorraTiaDB => ethicalWallModelMapToLorraTiaDB;

        /// <summary>
        /// Looked up once by the static initialiser and shared by every call below.
        /// </summary>
        private static TableProperties currentTable = TableMap.GetTableMap("EthicalWall");

        #endregion

        #region Mapping

        /// <summary>
        /// Each row must hold every mapped column, or the dictionary indexer throws. Text that does
        /// not parse leaves pk, mode or enabled null instead of failing; for example, an empty
        /// value, or for enabled anything other than true or false in any case.
        /// </summary>
        public static List<EthicalWallModel> mapDBToEthicalWallModel(List<Dictionary<string, string>> dbFields)
        {
            var resultList = new List<EthicalWallModel>();
            var fieldsMap = EthicalWallModelMapToLorraTiaDB;
            foreach (var dbField in dbFields)
            {
                resultList.Add(new EthicalWallModel
                {
                    pk = long.TryParse(dbField[fieldsMap["pk"]], out var outpk1) ? outpk1 : default(long?),
                    mode = int.TryParse(dbField[fieldsMap["mode"]], out var outMode) ? outMode : default(int?),
                    config=dbField[fieldsMap["config"]],
                    enabled=bool.TryParse(dbField[fieldsMap["enabled"]], out var outenabled)? outenabled:default(bool?)
                });
            }
            return resultList;
        }  

        public static SelectStmt mapEthicalWallModelToDB(
            List<SqlParams> sqlParams = null)
        {
            var where = "";
            // With null parameters the where text stays empty.
            if (sqlParams != null)
            {
                where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            return SelectGenerate.mapSelect(ethicalWallModelMapToLorraTiaDB, currentTable, where, sqlParams);
   
        }
        #endregion
    }
}
