using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.QuarorenTables.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.Common.Model
{
    class CommonModelMapV3
    {
        public static ViewSql GetModelMap_ForModel<M>(UserViewModel uvm, string tableRefName, M Model, Dictionary<string, string> ModelMap, SimpleFilter simpleFilterFields)
        {
            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            TableProperties tablePropertiesMain = LorraTia.DataAccessLayer.Common.TableMap.GetTableMap(tableRefName);
            ViewSql.Table mainTable = new ViewSql.Table { TableRefName = tableRefName, CurrentTable = tablePropertiesMain, isMainTable = true, Fields = new List<ViewSql.Table.Field>() };


            List<string> fieldNameList = new List<string>();
            foreach (KeyValuePair<string, string> kvp in ModelMap) 
            {
                fieldNameList.Add(kvp.Key);
            }

            mainTable.Fields.AddRange(DomainCommon.CreateField(fieldNameList.ToArray(), Model, ModelMap));

            viewSql.Tables.Add(mainTable);

            GetFilterMap(viewSql, simpleFilterFields);

            return viewSql;
        }
        public static void GetModelMap_ForJoinedTable<M>(UserViewModel uvm, ViewSql viewSql, M Model, Dictionary<string, string> ModelMap, string[] fieldNameList, string tblMapKey, string tblMapNewKey, string stringtblMapPrefix = "")
        {

            TableProperties tblBillMap = LorraTia.DataAccessLayer.Common.TableMap.CopyTableMap(tblMapKey, tblMapNewKey, stringtblMapPrefix);

            ViewSql.Table joinedChildTable = new ViewSql.Table { CurrentTable = tblBillMap, isMainTable = false, Fields = new List<ViewSql.Table.Field>() };

            joinedChildTable.Fields.AddRange(DomainCommon.CreateField(fieldNameList, Model, ModelMap));

            viewSql.Tables.Add(joinedChildTable);
        }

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
