/*
 * Builds a ViewSql description for querying a view: a main table whose fields come from a
 * model-to-column map, joined tables appended afterwards, and flags that mark which fields accept
 * simple filtering. GetModelMap_ForModel creates the ViewSql and its table list, so it has to run
 * before GetModelMap_ForJoinedTable, which only appends to an existing object. Filter flags are
 * set while the main table is built. Fields of tables joined later are not flagged by this code.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.Common.Model
{
    class CommonModelMapV3
    {
        public static ViewSql GetModelMap_ForModel<M>(UserViewModel uvm, string viewName, M model, Dictionary<string, string> MapDBToModel_ViewName, SimpleFilter MapDBToModel_FieldNamesOfModel)
        {
            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            TableProperties tablePropertiesMain = LorraTia.DataAccessLayer.Common.TableMap.GetTableMap(viewName);
            ViewSql.Table mainTable = new ViewSql.Table { TableRefName = viewName, CurrentTable = tablePropertiesMain, isMainTable = true, Fields = new List<ViewSql.Table.Field>() };


            // Every key of the map becomes a field name, so the main table gets one field per map
            // entry.
            List<string> fieldNameList = new List<string>();
            foreach (KeyValuePair<string, string> kvp in MapDBToModel_ViewName) 
            {
                fieldNameList.Add(kvp.Key);
            }

            mainTable.Fields.AddRange(DomainCommon.CreateField(fieldNameList.ToArray(), model, MapDBToModel_ViewName));

            viewSql.Tables.Add(mainTable);

            // Runs after the main table is added, so that table's fields are matched against the
            // filter list.
            GetFilterMap(viewSql, MapDBToModel_FieldNamesOfModel);

            return viewSql;
        }
        public static void GetModelMap_ForJoinedTable<M>(UserViewModel uvm, ViewSql viewSql, M model, Dictionary<string, string> MapDBToModel_ViewName, string[] MapDBToModel_NamesOfModelFields, string JoinTableName, string tableJoinedName, string tableJoinedNameAlias = "")
        {

            // Table properties come from CopyTableMap using the join table name, the joined name
            // and the optional alias.
            TableProperties tblBillMap = LorraTia.DataAccessLayer.Common.TableMap.CopyTableMap(JoinTableName, tableJoinedName, tableJoinedNameAlias);

            // Marked as not the main table, so lookups that pick the main table, such as the one
            // in ValidatePaging, skip it.
            ViewSql.Table joinedChildTable = new ViewSql.Table { CurrentTable = tblBillMap, isMainTable = false, Fields = new List<ViewSql.Table.Field>() };

            // Unlike the main table, the field names come from the explicit array, so only the
            // listed fields are added, not every map key.
            joinedChildTable.Fields.AddRange(DomainCommon.CreateField(MapDBToModel_NamesOfModelFields, model, MapDBToModel_ViewName));

            viewSql.Tables.Add(joinedChildTable);
        }

        /// <summary>
        /// Matching is by exact, case-sensitive field name across every table already in the
        /// ViewSql. A field is flagged when any filter entry has its name, and unmatched fields
        /// keep the flag value they already have.
        /// </summary>
        static void GetFilterMap(ViewSql viewSql, SimpleFilter simpleFilterFields)
        {
            foreach (ViewSql.Table aTable in viewSql.Tables)
            {
                foreach (ViewSql.Table.Field fld in aTable.Fields)
                {
                    var result = simpleFilterFields.fieldNameList.Where(y => y.FieldName == fld.FieldName);
                    if (result.Any())
                    {
                        fld.isSimpleFilterable = true;
                    }
                }
            }
        }
    }
}
