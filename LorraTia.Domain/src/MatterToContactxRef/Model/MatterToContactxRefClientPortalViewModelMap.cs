using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.MatterToContactxRef.Model
{
    /// <summary>
    /// Query map for the client portal. It is a single table view over the link table, and its
    /// fields are named by their domain model names.
    /// </summary>
    class MatterToContactxRefClientPortalViewModelMap {


        public static DataAccessLayer.Models.ViewSql GetModelMap()
        {
            //build the ViewSql, the map that tells the system how to construct the SQL query to the database
            var viewSql = new DataAccessLayer.Models.ViewSql();
            //ensure a list of tables at least with 1 element is initialized
            viewSql.Tables = new List<DataAccessLayer.Models.ViewSql.Table>();
            //tableRefName is the name we use in the query to ask for the table from the table map
            //  (note that viewsql may have multiple sets of the same fields from the same table, so
            //   we need a unique name for each realized set of tables)
            //build an actual copy of the MatterToContactxRef Domain model object so that we fill fill it with the default value we use
            //  to indicate an unused field in that object (e.g. unused date = DateUtils.DateNoValue, unused string = String.Empty, etc)
            var model = new MatterToContactxRefModel();
            // The domain-name-to-column map resolves each listed field. A name missing from it
            // would break CreateField.
            var mapi = MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB;
            //this is the origin table for MatterToContactxRef used by convention in this Domain
            var tableRefName = "law9";
            var tableMap = DataAccessLayer.Common.TableMap.GetTableMap(tableRefName);
            //this is the table in the query we will use to get the dataset for our Domain object (MatterToContactxRef)
            var mainTable = new DataAccessLayer.Models.ViewSql.Table { TableRefName = tableRefName, CurrentTable = tableMap, isMainTable = true, Fields = new List<DataAccessLayer.Models.ViewSql.Table.Field>() };
            //add all the fields from Domain object that this current table will map to (AND always add the key fields for Domain object)
            //SQL field names matter here, the key field names supplied to the CreateField method must be spelled as they are in the table
            mainTable.Fields.AddRange(Common.DomainCommon.CreateField(new[] {
              "contactNum"
            , "caseNum"
            , "type"
            , "matter"
            , "last"
            , "description"
            , "appOperator"
            , "entry"
            , "uid"
            , "contactuid"
            , "matteruid"
            , "pk"
            , "cpShare"
            }, model, mapi));
            viewSql.Tables.Add(mainTable);
            // The filter flags must be set after the table is added, because GetFilterMap only
            // walks viewSql.Tables.
            GetFilterMap(viewSql);
            return viewSql;
        }
        /// <summary>
        /// Detail variant. Its field list matches GetModelMap, but it uses the reference name
        /// "Law9" with a capital L, so the table map lookup and TableRefName get that spelling.
        /// </summary>
        public static DataAccessLayer.Models.ViewSql GetModelMap_ForDetail()
        {
            //build the ViewSql, the map that tells the system how to construct the SQL query to the database
            var viewSql = new DataAccessLayer.Models.ViewSql();
            //ensure a list of tables at least with 1 element is initialized
            viewSql.Tables = new List<DataAccessLayer.Models.ViewSql.Table>();
            //tableRefName is the name we use in the query to ask for the table from the table map
            //  (note that viewsql may have multiple sets of the same fields from the same table, so
            //   we need a unique name for each realized set of tables)
            //build an actual copy of the MatterToContactxRef Domain model object so that we fill fill it with the default value we use
            //  to indicate an unused field in that object (e.g. unused date = DateUtils.DateNoValue, unused string = String.Empty, etc)
            var model = new MatterToContactxRefModel();
            var mapi = MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB;
            //this is the origin table for MatterToContactxRef used by convention in this Domain
            var tableRefName = "Law9";
            var tableMap = DataAccessLayer.Common.TableMap.GetTableMap(tableRefName);
            //this is the table in the query we will use to get the dataset for our Domain object (MatterToContactxRef)
            var mainTable = new DataAccessLayer.Models.ViewSql.Table { TableRefName = tableRefName, CurrentTable = tableMap, isMainTable = true, Fields = new List<DataAccessLayer.Models.ViewSql.Table.Field>() };
            //add all the fields from Domain object that this current table will map to (AND always add the key fields for Domain object)
            //SQL field names matter here, the key field names supplied to the CreateField method must be spelled as they are in the table
            mainTable.Fields.AddRange(Common.DomainCommon.CreateField(new[] {
              "contactNum"
            , "caseNum"
            , "type"
            , "matter"
            , "last"
            , "description"
            , "appOperator"
            , "entry"
            , "uid"
            , "contactuid"
            , "matteruid"
            , "pk"
            , "cpShare"
            }, model, mapi));
            viewSql.Tables.Add(mainTable);
            GetFilterMap(viewSql);
            return viewSql;
        }

        /// <summary>
        /// Marks only contactNum, caseNum, type and description as simple-filterable. Fields are
        /// matched by exact, case-sensitive FieldName.
        /// </summary>
        private static void GetFilterMap(DataAccessLayer.Models.ViewSql viewSql)
        {
            var fltAbleFields = new[] {
              "contactNum"
            , "caseNum"
            , "type"
            , "description"
            };
            foreach (var t in viewSql.Tables)
            {
                foreach (var f in t.Fields)
                {
                    if (fltAbleFields.Contains(f.FieldName))
                    {
                        f.isSimpleFilterable = true;
                    }
                }
            }
        }
    }
}
