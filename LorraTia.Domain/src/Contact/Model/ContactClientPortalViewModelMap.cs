/*
 * Describes the Contact data as ViewSql objects for three views: a list, a wider list from
 * GetModelMap_ForOladdin, and a detail view. Each method builds a main "Contact" table whose
 * fields come from DomainCommon.CreateField, which resolves names through ContactModel and the
 * ContactModelMapToLorraTiaDB map. The detail method also adds two LawCode lookup tables, paired
 * with the contactClass and attorney fields. Every method ends with GetFilterMap, which must run
 * after all tables are added because it only marks fields already present in viewSql.Tables.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Domain.LawCode.Model;

namespace LorraTia.Domain.Contact.Model
{
    public static class ContactClientPortalViewModelMap
    {
        /// <summary>
        /// Returns a single-table view of 21 Contact field names, with no lookup tables joined.
        /// </summary>
        public static ViewSql GetModelMap_ForList()
        {
            var viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            var modelType = new ContactModel();
            var modelMap = ContactModelMap.ContactModelMapToLorraTiaDB;

            //Main model
            string tableRefName = "Contact";
            TableProperties objTableMap = TableMap.GetTableMap(tableRefName);

            ViewSql.Table tableMain = new ViewSql.Table()
            {
                TableRefName = tableRefName,
                CurrentTable = objTableMap,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };

            // Field names are keys of ContactModelMapToLorraTiaDB and resolve against ContactModel.
            tableMain.Fields.AddRange(
                DomainCommon.CreateField(
                    new[] { "uid", "contactNum", "lastname", "firstname", "contactClass", "dayphone", "evephone", "faxphone", "cellphone", "attorney", "email", "active", "timeStamp", "addrLabel1", "addrLabel2", "addrLabel3", "addrLabel4", "city", "state", "zip", "open" },
                    modelType,
                    modelMap)
                );
            viewSql.Tables.Add(tableMain);

            GetFilterMap(viewSql);

            return viewSql;
        }

        /// <summary>
        /// Same shape as GetModelMap_ForList, with five more names (pk, vendorRec, referredBy,
        /// rateLevel and appOperator) appended after the same 21.
        /// </summary>
        public static ViewSql GetModelMap_ForOladdin()
        {
            var viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            var modelType = new ContactModel();
            var modelMap = ContactModelMap.ContactModelMapToLorraTiaDB;

            //Main model
            string tableRefName = "Contact";
            TableProperties objTableMap = TableMap.GetTableMap(tableRefName);

            ViewSql.Table tableMain = new ViewSql.Table()
            {
                TableRefName = tableRefName,
                CurrentTable = objTableMap,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };

            tableMain.Fields.AddRange(
                DomainCommon.CreateField(new[] {
                    "uid", "contactNum", "lastname", "firstname", "contactClass", "dayphone", "evephone", "faxphone", "cellphone", "attorney", "email", "active", "timeStamp", "addrLabel1", "addrLabel2", "addrLabel3", "addrLabel4", "city", "state", "zip", "open",
                    "pk", "vendorRec", "referredBy", "rateLevel", "appOperator"
                },
                    modelType,
                    modelMap)
                );
            viewSql.Tables.Add(tableMain);

            GetFilterMap(viewSql);

            return viewSql;
        }

        /// <summary>
        /// Builds the main table plus two LawCode lookup tables, so the result holds three entries
        /// in viewSql.Tables.
        /// </summary>
        public static ViewSql GetModelMap_ForDetail()
        {
            var viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            var modelType = new ContactModel();
            var modelMap = ContactModelMap.ContactModelMapToLorraTiaDB;

            //Main model
            string tableRefName = "Contact";
            TableProperties objTableMap = TableMap.GetTableMap(tableRefName);

            ViewSql.Table tableMain = new ViewSql.Table()
            {
                TableRefName = tableRefName,
                CurrentTable = objTableMap,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };

            // Adds vendorRec, dear and referredBy beyond the list set, but leaves out pk,
            // rateLevel and appOperator.
            tableMain.Fields.AddRange(
                DomainCommon.CreateField(new[] { "uid", "contactNum", "lastname", "firstname", "contactClass", "dayphone", "evephone", "faxphone", "cellphone", "attorney", "email",
                        "vendorRec", "timeStamp", "active", "open", "dear", "referredBy",
                        "addrLabel1", "addrLabel2", "addrLabel3", "addrLabel4", "city", "state", "zip", "open"
                },
                    modelType,
                    modelMap)
                );
            viewSql.Tables.Add(tableMain);

            //Contact Class
            LawCodeModel modelLawCode = new LawCodeModel();
            // One LawCodeModel and one map serve both lookup tables, since both request the same
            // three fields.
            var modelMapLawCode = LawCodeModelMap.LawCodeModelMapToLorraTiaDB;

            // Unlike the main table, the lookup tables get no TableRefName, and isMainTable is
            // false. The third argument matches the contactClass name in the main field list.
            TableProperties objTableMapContactClass = TableMap.CopyTableMap("LawCode", "LAWCODE_CLASS", "contactClass");
            ViewSql.Table tableContactClass = new ViewSql.Table()
            {
                CurrentTable = objTableMapContactClass,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            tableContactClass.Fields.AddRange(
               DomainCommon.CreateField(new[] { "description", "codeType", "color" },
                   modelLawCode,
                   modelMapLawCode)
               );
            viewSql.Tables.Add(tableContactClass);

            //Attorney
            TableProperties objTableMapAttorney = TableMap.CopyTableMap("LawCode", "LAWCODE_WHO", "attorney");
            ViewSql.Table tableAttorney = new ViewSql.Table()
            {
                CurrentTable = objTableMapAttorney,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            tableAttorney.Fields.AddRange(
               DomainCommon.CreateField(new[] { "description", "codeType", "color" },
                   modelLawCode,
                   modelMapLawCode)
               );
            viewSql.Tables.Add(tableAttorney);

            // The LawCode field names description, codeType and color are not in the filter list,
            // so only main-table fields can be marked here.
            GetFilterMap(viewSql);
            return viewSql;
        }


        /// <summary>
        /// Sets isSimpleFilterable on every field, in any table, whose FieldName equals one of six
        /// fixed names. It never clears the flag, so fields outside the list keep whatever value
        /// they already had.
        /// </summary>
        static private void GetFilterMap(ViewSql viewSql)
        {
            var listOfFilterable = new[] { "lastname", "firstname", "contactNum", "contactClass", "attorney", "email" };
            foreach (var vsTable in viewSql.Tables)
            {
                foreach (var item in vsTable.Fields)
                {
                    // Enumerable.Contains on strings compares exactly and case-sensitively, so
                    // "lastName" would not match "lastname". In GetModelMap_ForList, all six
                    // filter names are among the requested field names.
                    if (listOfFilterable.Contains(item.FieldName))
                    {
                        item.isSimpleFilterable = true;
                    }
                }
            }
        }
    }
}
