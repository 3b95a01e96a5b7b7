/*
 * Builds the SQL view description for one custom table picked by name. It loads the table's
 * dictionary record and turns its database table name and alias into TableProperties. It returns a
 * ViewSql holding that table as its only, main table, with no fields listed.
 */
using System;
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.User.Model;
using static LorraTia.DataAccessLayer.Models.ViewSql.Table;
using static LorraTia.DataAccessLayer.Models.ViewSql.Table.Field;
using LorraTia.Domain.LawDictCustomTable.Service;

namespace LorraTia.Domain.CustomTable.Model
{
    internal class CustomTableClientPortalViewModelMap
    {
        public static ViewSql GetModelMap(UserViewModel uvm, string tblName)
        {
            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            string tableRefName = "CustomTable";

            IManageLawDictCustomTables manageLawDictCustomTables = new ManageLawDictCustomTables();

            LawDictCustomTable.Model.LawDictCustomTableModel custTable = manageLawDictCustomTables.GetLawDictCustomTableByTable(uvm, tblName);
            // An unknown table name stops here with an exception naming the table, before any view
            // is built.
            if (custTable == null)
            {
                throw new Exception("Custom table not found. " + tblName);
            }


            // The properties give no joins, sort by PK ascending by default and do not apply the
            // ethical wall; the dictionary has one entry, read back just below.
            Dictionary<string, TableProperties> _DBMap = new Dictionary<string, TableProperties>() {
                { "LawDictCustomTable", new TableProperties() { DBTableName = custTable.tableNameInDB, DBTableAlias = custTable.lawDictAlias,
                    joins = new Dictionary<string, string>() { }, defaultSortField="PK", defaultSortOrder="ASC", applyEthicalWall=false
                }} //End LawDictCustomTable
            };

            TableProperties CustomTableTableProperties = _DBMap["LawDictCustomTable"];
            
            //make json object for first table
            ViewSql.Table MainTable = new ViewSql.Table()
            {
                TableRefName = tableRefName,
                CurrentTable = CustomTableTableProperties,
                isMainTable = true,
                Fields= new List<ViewSql.Table.Field> {
                }
            };
            viewSql.Tables.Add(MainTable);

            return viewSql;
        }
    }
}
