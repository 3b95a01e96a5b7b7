/*
 * Maps dynamic request models for user-defined custom tables onto insert, update and count
 * statements. Insert and update look up the custom table by name to get its database table and
 * alias. They then build a column map in which every key of the dynamic model maps to itself,
 * starting from a copy of the shared PK entry, and pass it to the generic statement generators
 * using "pk" as the key column. MapCustomTableDefaults fills in audit fields before a write.
 */
using LorraTia.Common;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.LawDictCustomTable.Model;
using LorraTia.Domain.LawDictCustomTable.Service;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;

namespace LorraTia.Domain.CustomTable.Model
{
    public static class CustomTableModelMap
    {
        /// <summary>
        /// Base column map shared by insert and update. Each of them deep-copies it before adding
        /// request keys, so these calls leave the static dictionary unchanged.
        /// </summary>
        private static Dictionary<string, string> customTableModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            {"PK", "pk" },
        };

        public static Dictionary<string, string> CustomTableModelMapToLorraTiaDB
        {
            get { return customTableModelMapToLorraTiaDB; }
        }

        /// <summary>
        /// Overwrites OPERATOR and ENTRY only when the dynamic model already carries those keys,
        /// and never adds them. vm must cast to IDictionary&lt;String, Object&gt;, as an
        /// ExpandoObject does, or the cast throws. ENTRY is derived from the company's
        /// database-to-UTC offset.
        /// </summary>
        public static void MapCustomTableDefaults(UserViewModel uvm, dynamic vm)
        {
            if (((IDictionary<String, Object>)vm).ContainsKey("OPERATOR"))
            {
                vm.OPERATOR = uvm.user.appOperator;
            }

            if (((IDictionary<String, Object>)vm).ContainsKey("ENTRY"))
            {
                vm.ENTRY = DateUtils.ConvertCurrentTimestampToDate(DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3), 1);
            }
        }

        /// <summary>
        /// Mutates and returns the same statement object. The select list becomes Count(*), and
        /// ordering and paging are cleared, so the count covers every matching row rather than one
        /// page.
        /// </summary>
        public static SelectStmt GetRecordCount(SelectStmt SQL)
        {
            SQL.Select = " Count(*) ";
            SQL.OrderBy = "";
            SQL.Limit = "";
            SQL.Offset = "";
            return SQL;
        }

        /// <summary>
        /// Throws when no custom table matches tblName for this user. The table properties built
        /// here are also handed back to the caller through the ref parameter.
        /// </summary>
        public static InsertStmt mapInsert(UserViewModel uvm, dynamic vm, string tblName, ConnectionInfo connectionInfo, ref TableProperties tableProperties)
        {
            IManageLawDictCustomTables manager = new ManageLawDictCustomTables();
            var customTable = (LawDictCustomTableModel)manager.GetLawDictCustomTableByTable(uvm, tblName);
            if (customTable == null)
            {
                throw new Exception("Custom table not found. " + tblName);
            }

            Dictionary<string, TableProperties> dbTables = new Dictionary<string, TableProperties>()
                {
                    { "LawDictCustomTable", new TableProperties(){DBTableName = customTable.tableNameInDB, DBTableAlias = customTable.lawDictAlias,joins = new Dictionary<string, string>(), defaultSortField="PK", defaultSortOrder="ASC"
                    , applyEthicalWall=false
                    } },
                };

            TableProperties tpMatter = dbTables["LawDictCustomTable"];

            // Copied so the identity mappings added below don't accumulate in the shared static
            // map across calls.
            Dictionary<string, string> DBCustomTableModelMapToLorraTiaDB = ObjectUtils.DeepCopy(customTableModelMapToLorraTiaDB);
            foreach (var item in vm)
            {
            	DBCustomTableModelMapToLorraTiaDB.Add(item.Key, item.Key);
            }

            tableProperties = tpMatter;
            return InsertGenerate.mapPatchInsert(vm, DBCustomTableModelMapToLorraTiaDB, tpMatter, connectionInfo, null, "pk");
        }

        public static UpdateStmt mapUpdate(UserViewModel uvm, ConnectionInfo connectionInfo, dynamic vm, string tblName
            , Dictionary<string, object> customFields = null
            )
        {
            IManageLawDictCustomTables manager = new ManageLawDictCustomTables();
            var customTable = (LawDictCustomTableModel)manager.GetLawDictCustomTableByTable(uvm, tblName);
            if (customTable == null)
            {
                throw new Exception("Custom table not found. " + tblName);
            }

            Dictionary<string, TableProperties> dbTables = new Dictionary<string, TableProperties>()
                {
                    { "LawDictCustomTable", new TableProperties(){DBTableName = customTable.tableNameInDB, DBTableAlias = customTable.lawDictAlias,joins = new Dictionary<string, string>(), defaultSortField="PK", defaultSortOrder="ASC"
                    , applyEthicalWall=false
                    } },
                };

            TableProperties tpMatter = dbTables["LawDictCustomTable"];

            Dictionary<string, string> DBCustomTableModelMapToLorraTiaDB = ObjectUtils.DeepCopy(customTableModelMapToLorraTiaDB);
            foreach (var item in vm)
            {
                // Keys already present, such as PK from the base map, are skipped, since
                // Dictionary.Add throws on a duplicate key.
                if (!DBCustomTableModelMapToLorraTiaDB.ContainsKey(item.Key))
                {
                    DBCustomTableModelMapToLorraTiaDB.Add(item.Key, item.Key);
                }
            }
            // The record is the one of the route's pk; a PK in the body is not written.
            DBCustomTableModelMapToLorraTiaDB.Remove("PK");

            // vm.pk supplies the key value of the row to update. A dynamic model without a pk
            // member fails here at runtime.
            return UpdateGenerate.mapPatchUpdate(vm, DBCustomTableModelMapToLorraTiaDB, tpMatter, connectionInfo, vm.pk, "pk");
        }
    }
}
