/*
 * Builds parameterized DELETE statement parts. mapDelete turns one key field into a DeleteStmt
 * whose Where clause compares that field's mapped alias with a bind parameter of the same name.
 * mapDelete_SisterTables asks the schema for the current table's sister tables and calls mapDelete
 * once per distinct sister table, keyed on its foreign key. While it runs, it briefly adds entries
 * to the caller's modelMap so the foreign key name can be resolved.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LorraTia.DataAccessLayer.Common
{
    public class DeleteGenerate
    {
        /// <summary>
        /// The key name is looked up in modelMap, so a missing key throws KeyNotFoundException.
        /// With modelMap {"uid" -&gt; "ACCT_ID"}, the result has From set to the table name, one
        /// parameter ":ACCT_ID" holding uidValue, and Where set to "ACCT_ID = :ACCT_ID " with a
        /// trailing space.
        /// </summary>
        public static DeleteStmt mapDelete(Dictionary<string, string> modelMap, TableProperties currentTable, Object uidValue, string uidFieldName = "uid")
        {
            DeleteStmt retVal = new DeleteStmt();

            //  modelMap:
            //      the aliased fields used to query.  We just send the 'uid' in.
            //      The uid must always only be in the first table

            var alias_uid = modelMap[uidFieldName];
            retVal.paramList.Add(new SqlParams { paramName = ":" + alias_uid, paramValue = uidValue });
            retVal.From = currentTable.DBTableName;
            retVal.Where = alias_uid + " = :" + alias_uid + " ";

            return retVal;
        }


        public static List<DeleteStmt_wSisterTables> mapDelete_SisterTables(Dictionary<string, string> modelMap, TableProperties currentTable, ConnectionInfo connectionInfo, Object pk, string pkFieldName)
        {
            // For now support 1 sister table. But the return list is a list so we're ready for 1 to many.

            List<DeleteStmt_wSisterTables> retVal = new List<DeleteStmt_wSisterTables>();

            //  Get the list of sister tables associated with this view
            List<SisterTableSchema> sisterTables = null;
            var distinctSisterTables = new List<(string table_name, string fk_fieldname, string pk_fieldname)>() { };
            // Sister tables are looked up only when the table allows them; otherwise the list
            // stays empty and an empty result is returned.
            if (currentTable.canHaveSisterTables == true)
            {
                SchemaTools schemaTools = new SchemaTools();
                // Rows with the same table, foreign key and primary key collapse into one, so each
                // combination yields one delete statement.
                sisterTables = schemaTools.CheckForSisterTables(connectionInfo, currentTable.DBTableName);


                //  Loop, adding where's to the sql
                distinctSisterTables = sisterTables.Select(x => (x.table_name, x.fk_fieldname, x.pk_fieldname)).Distinct().ToList();
            }
            if (distinctSisterTables.Count > 0)
            {
                foreach (var sisterTable in distinctSisterTables)
                {
                    // Does fk exist in modelMap??  If so push it into view
                    bool addedFk = !modelMap.ContainsKey(sisterTable.fk_fieldname);
                    // The names are added as identity entries only when absent, so an alias
                    // already mapped for the foreign key wins and is what the Where clause uses;
                    // the flags record what has to be undone afterwards.
                    if (addedFk)
                        modelMap.Add( sisterTable.fk_fieldname, sisterTable.fk_fieldname);
                    
                    bool addedPk = !modelMap.ContainsKey(sisterTable.pk_fieldname);
                    if (addedPk)
                        modelMap.Add(sisterTable.pk_fieldname, sisterTable.pk_fieldname);

                    var sisterTableProperties = new TableProperties();
                    sisterTableProperties.DBTableAlias = sisterTable.table_name;
                    sisterTableProperties.DBTableName = sisterTable.table_name;
                    sisterTableProperties.applyEthicalWall = false;
                    sisterTableProperties.canHaveSisterTables = true;

                    // The sister row is matched on its foreign key column, which is bound to the
                    // parent's primary key value pk.
                    var delete_stmt = mapDelete(modelMap : modelMap, currentTable : sisterTableProperties,
                        uidValue: pk, uidFieldName: sisterTable.fk_fieldname);

                    var deleteStmt_wSisterTable = new DeleteStmt_wSisterTables();
                    deleteStmt_wSisterTable.tableProperties = sisterTableProperties;
                    deleteStmt_wSisterTable.deleteStmt = delete_stmt;
                    deleteStmt_wSisterTable.FkName = sisterTable.fk_fieldname;
                    deleteStmt_wSisterTable.PkName = sisterTable.pk_fieldname;
                    deleteStmt_wSisterTable.IsMain = false;

                    retVal.Add(deleteStmt_wSisterTable);

                    // Only the entries this loop added are removed, so the caller's dictionary
                    // ends up as it came in. If the fk and pk names are equal, the pk check sees
                    // the key that was just added, so only the fk removal runs.
                    if (addedFk && modelMap.ContainsKey(sisterTable.fk_fieldname))
                        modelMap.Remove(sisterTable.fk_fieldname);
                    
                    if (addedPk && modelMap.ContainsKey(sisterTable.pk_fieldname))
                        modelMap.Remove(sisterTable.pk_fieldname);
                }
            }

            return retVal;
        }
    }
}
