/*
 * Builds the ViewSql description for the client-portal email view. LawEmail is the main table and
 * carries most of the columns. Contact supplies the contact's names and Matter supplies the
 * matter. DomainCommon.CreateField turns each table's field-name list into fields, using a blank
 * model of that table's type and its mapping to the LorraTia database. Once all three tables are
 * in place, GetFilterMap flags some fields as simple-filterable, so it has to run last.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Domain.Common;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Service;
using System.Web;

namespace LorraTia.Domain.LawEmail.Model
{
    public static class LawEmailClientPortalViewModelMap
    {
        public static ViewSql GetModelMap()
        {
            var resViewSql = new ViewSql();
            resViewSql.Tables = new List<ViewSql.Table>();

            var lawEmailModel = new LawEmailModel();
            var lawEmailMap = LawEmailModelMap.LawEmailModelMapToLorraTiaDB;
            var lawEmailTableRefName = "LawEmail";
            // The TableMap is looked up by the same name stored in TableRefName, so the two have
            // to stay in step.
            var lawEmailTableProz = TableMap.GetTableMap(lawEmailTableRefName);
            var lawEmailResViewSqlTable = new ViewSql.Table
            {
                TableRefName = lawEmailTableRefName,
                CurrentTable = lawEmailTableProz,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };

            // The names passed in here become field.FieldName values, and GetFilterMap later
            // compares against those values.
            lawEmailResViewSqlTable.Fields.AddRange(DomainCommon.CreateField(new string[]
            {
                //LawEmail Fields
                "when",
                "time",
                "duration",
                "subject",
                "from",
                "to",
                "body",
                "uid",
                "caseNum",
                "contactNum",
                "appOperator",
                "orgUserId"
            }, lawEmailModel, lawEmailMap));
            resViewSql.Tables.Add(lawEmailResViewSqlTable);

            var contactModel = new LorraTia.Domain.Contact.Model.ContactModel();
            var contactMap = LorraTia.Domain.Contact.Model.ContactModelMap.ContactModelMapToLorraTiaDB;
            var contactTableProz = TableMap.GetTableMap("Contact");
            // Unlike the LawEmail table, this table and the Matter table get no TableRefName; only
            // CurrentTable identifies them.
            var contactResViewSqlTable = new ViewSql.Table
            {
                CurrentTable = contactTableProz,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            contactResViewSqlTable.Fields.AddRange(DomainCommon.CreateField(new string[]
            {
                //Contact Fields
                "lastname",
                "firstname"
            }, contactModel, contactMap));
            resViewSql.Tables.Add(contactResViewSqlTable);

            var matterModel = new MatterModel();
            var matterMap = MatterModelMap.MatterModelMapToLorraTiaDB;
            var matterTableProz = TableMap.GetTableMap("Matter");
            var matterResViewSqlTable = new ViewSql.Table
            {
                CurrentTable = matterTableProz,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            matterResViewSqlTable.Fields.AddRange(DomainCommon.CreateField(new string[]
            {
                //Matter Fields
                "matter"
            }, matterModel, matterMap));
            resViewSql.Tables.Add(matterResViewSqlTable);

            // Running this after the last Tables.Add matters, because the loop only sees fields
            // already added; a table added afterwards would get no filter flags.
            GetFilterMap(resViewSql);

            return resViewSql;
        }

        private static void GetFilterMap(ViewSql viewSql)
        {
            // "matter", "lastname" and "firstname" are not in this list, so those Contact and
            // Matter columns stay non-filterable.
            var filterableFields = new[] { "subject", "to", "from",
                "caseNum", "contactNum" };

            foreach (var table in viewSql.Tables)
            {
                foreach (var field in table.Fields)
                {
                    // Contains on a string array uses default string equality, so a match must be
                    // exact and case-sensitive. The check is not limited to the main table: a
                    // field with one of these names in any table would also be flagged.
                    if (filterableFields.Contains(field.FieldName))
                    {
                        field.isSimpleFilterable = true;
                    }
                }
            }
        }
    }
}
