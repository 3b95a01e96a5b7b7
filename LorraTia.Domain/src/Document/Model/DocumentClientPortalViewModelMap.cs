/*
 * Builds ViewSql descriptions of document listings. Each method puts the Document table first as
 * the main table, then adds joined tables with chosen fields, and finally runs GetFilterMap to
 * flag simple-filterable fields. GetModelMap joins Contact and Matter. GetModelMap_ForDetail also
 * selects cpShare and adds three LawCode entries and a User entry. GetModelMap_wBillingDocs joins
 * BillingDetail alone. Field lists come from DomainCommon.CreateField, which is given model
 * property names, an empty model instance and that model's static name-to-column map. Each call
 * creates a new ViewSql, table list and table entries.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Common;
using LorraTia.DataAccessLayer.Commands;

using LorraTia.Domain.Document.Model;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.BillingDetail.Model;

namespace LorraTia.Domain.Document.Model
{
    public static class DocumentClientPortalViewModelMap
    {
        /// <summary>
        /// Base listing view. Document has 19 fields (13 plus 6 in two CreateField batches, without
        /// cpShare), followed by lastname and firstname from Contact and matter from Matter. Tables
        /// enter the list in that order, with Document first.
        /// </summary>
        public static ViewSql GetModelMap()
        {
            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();
            DocumentModel arModel = new DocumentModel();
            Dictionary<string, string> map = DocumentModelMap.DocumentModelMapToLorraTiaDB;
            string tableRefName = "Document";
            // TableRefName is set only on this main entry. The joined entries below leave it unset
            // and carry just CurrentTable and isMainTable = false.
            TableProperties table = TableMap.GetTableMap(tableRefName);
            ViewSql.Table table1 = new ViewSql.Table()
            {
                TableRefName = tableRefName,
                CurrentTable = table,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            // Names are DocumentModel property names, the same keys used in DocumentModelMap's
            // column dictionary, where for example "when" is paired with column "abwhen".
            table1.Fields.AddRange(DomainCommon.CreateField(new string[] { "uid", "pk", "contactNum", "docName", "fullPath", "formPath", "author", "when", "where", "caseNum", "type", "status", "boxNumber"}, arModel, map));
            table1.Fields.AddRange(DomainCommon.CreateField(new string[] { "note", "contactUid", "matterUid", "duration", "billStatus", "appOperator" }, arModel, map));
            viewSql.Tables.Add(table1);

            ContactModel contactModel = new ContactModel();
            Dictionary<string, string> contactModelMapToLorraTiaDB = ContactModelMap.ContactModelMapToLorraTiaDB;
            TableProperties contactModelMapTable = TableMap.GetTableMap("Contact");
            ViewSql.Table contactModelViewSql = new ViewSql.Table()
            {
                CurrentTable = contactModelMapTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            // Only the contact's name parts are pulled in, and both names appear in GetFilterMap's
            // list.
            contactModelViewSql.Fields.AddRange(DomainCommon.CreateField(new string[] { "lastname", "firstname" }, contactModel, contactModelMapToLorraTiaDB));
            viewSql.Tables.Add(contactModelViewSql);


            MatterModel matterModel = new MatterModel();
            Dictionary<string, string> matterModelMapToLorraTiaDB = MatterModelMap.MatterModelMapToLorraTiaDB;
            TableProperties matterModelMapTable = TableMap.GetTableMap("Matter");
            ViewSql.Table matterModelViewSql = new ViewSql.Table()
            {
                CurrentTable = matterModelMapTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            matterModelViewSql.Fields.AddRange(DomainCommon.CreateField(new string[] { "matter" }, matterModel, matterModelMapToLorraTiaDB));
            viewSql.Tables.Add(matterModelViewSql);

           
            // Must run after every table is added, because it only walks fields already in
            // viewSql.Tables. A table added afterwards would get no flags.
            GetFilterMap(viewSql);

            return viewSql;
        }

        /// <summary>
        /// Detail view with the same Document fields as GetModelMap plus cpShare (20 in total) and
        /// the same Contact and Matter joins. It then adds three LawCode entries and one User
        /// entry.
        /// </summary>
        public static ViewSql GetModelMap_ForDetail()
        {
            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();
            DocumentModel arModel = new DocumentModel();
            Dictionary<string, string> map = DocumentModelMap.DocumentModelMapToLorraTiaDB;
            string tableRefName = "Document";
            TableProperties table = TableMap.GetTableMap(tableRefName);
            ViewSql.Table table1 = new ViewSql.Table()
            {
                TableRefName = tableRefName,
                CurrentTable = table,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            table1.Fields.AddRange(DomainCommon.CreateField(new string[] { "uid", "pk", "contactNum", "docName", "fullPath", "formPath", "author", "when", "where", "caseNum", "type", "status", "boxNumber"}, arModel, map));
            // cpShare is added only in this variant; the other two methods leave it out.
            table1.Fields.AddRange(DomainCommon.CreateField(new string[] { "note", "contactUid", "matterUid", "duration", "billStatus", "appOperator", "cpShare" }, arModel, map));
            viewSql.Tables.Add(table1);

            ContactModel contactModel = new ContactModel();
            Dictionary<string, string> contactModelMapToLorraTiaDB = ContactModelMap.ContactModelMapToLorraTiaDB;
            TableProperties contactModelMapTable = TableMap.GetTableMap("Contact");
            ViewSql.Table contactModelViewSql = new ViewSql.Table()
            {
                CurrentTable = contactModelMapTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            contactModelViewSql.Fields.AddRange(DomainCommon.CreateField(new string[] { "lastname", "firstname" }, contactModel, contactModelMapToLorraTiaDB));
            viewSql.Tables.Add(contactModelViewSql);


            MatterModel matterModel = new MatterModel();
            Dictionary<string, string> matterModelMapToLorraTiaDB = MatterModelMap.MatterModelMapToLorraTiaDB;
            TableProperties matterModelMapTable = TableMap.GetTableMap("Matter");
            ViewSql.Table matterModelViewSql = new ViewSql.Table()
            {
                CurrentTable = matterModelMapTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            matterModelViewSql.Fields.AddRange(DomainCommon.CreateField(new string[] { "matter" }, matterModel, matterModelMapToLorraTiaDB));
            viewSql.Tables.Add(matterModelViewSql);

            LawCodeModel lawCodeModel = new LawCodeModel();
            Dictionary<string, string> lawCodeModelMapToLorraTiaDB = LawCodeModelMap.LawCodeModelMapToLorraTiaDB;
            // The same LawCode field list (description, codeType, color) is added three times.
            // Each time it sits over a TableProperties from CopyTableMap with a different argument
            // pair, whose third values "where", "type" and "status" match Document field names.
            // The view therefore carries three separate LawCode entries rather than one.
            TableProperties lawCodeModelMapTable = TableMap.CopyTableMap("LawCode", "LAWCODE_WHERE", "where");
            ViewSql.Table lawCodeModelViewSql = new ViewSql.Table()
            {
                CurrentTable = lawCodeModelMapTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            lawCodeModelViewSql.Fields.AddRange(DomainCommon.CreateField(new string[] { "description", "codeType", "color" }, lawCodeModel, lawCodeModelMapToLorraTiaDB));
            viewSql.Tables.Add(lawCodeModelViewSql);
            TableProperties lawCodeModelMapTable2 = TableMap.CopyTableMap("LawCode", "LAWCODE_TYPE", "type");
            ViewSql.Table lawCodeModelViewSql2 = new ViewSql.Table()
            {
                CurrentTable = lawCodeModelMapTable2,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            lawCodeModelViewSql2.Fields.AddRange(DomainCommon.CreateField(new string[] { "description", "codeType", "color" }, lawCodeModel, lawCodeModelMapToLorraTiaDB));
            viewSql.Tables.Add(lawCodeModelViewSql2);
            TableProperties lawCodeModelMapTable3 = TableMap.CopyTableMap("LawCode", "LAWCODE_STATUS", "status");
            ViewSql.Table lawCodeModelViewSql3 = new ViewSql.Table()
            {
                CurrentTable = lawCodeModelMapTable3,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            lawCodeModelViewSql3.Fields.AddRange(DomainCommon.CreateField(new string[] { "description", "codeType", "color" }, lawCodeModel, lawCodeModelMapToLorraTiaDB));
            viewSql.Tables.Add(lawCodeModelViewSql3);


            UserModel userModel = new UserModel();
            Dictionary<string, string> userModelMapToLorraTiaDB = UserModelMap.UserModelMapToLorraTiaDB;
            // The User table comes through CopyTableMap with "LAWUSERS" and "lawUser".
            // GetFilterMap matches by FieldName only, not by table, so firstname and lastname here
            // are treated just like the Contact ones, while username is not in the list.
            TableProperties userModelMapTable = TableMap.CopyTableMap("User", "LAWUSERS", "lawUser");
            ViewSql.Table userModelViewSql = new ViewSql.Table()
            {
                CurrentTable = userModelMapTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            userModelViewSql.Fields.AddRange(DomainCommon.CreateField(new string[] { "username", "firstname", "lastname" }, userModel, userModelMapToLorraTiaDB));
            viewSql.Tables.Add(userModelViewSql);

            
            // Worked count with field names as passed to CreateField: docName, contactNum, caseNum
            // and type from Document, matter, and lastname/firstname from both Contact and User
            // give nine flagged fields. None of the LawCode fields is flagged.
            GetFilterMap(viewSql);

            return viewSql;
        }

        /// <summary>
        /// Billing variant with the 19 base Document fields and a BillingDetail entry (pk,
        /// lawDocId, invoiceNumber) made through CopyTableMap with "BILLINGDETAIL" and "bd". It has
        /// no Contact or Matter join.
        /// </summary>
        public static ViewSql GetModelMap_wBillingDocs()
        {
            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();
            DocumentModel arModel = new DocumentModel();
            Dictionary<string, string> map = DocumentModelMap.DocumentModelMapToLorraTiaDB;
            string tableRefName = "Document";
            TableProperties table = TableMap.GetTableMap(tableRefName);
            ViewSql.Table table1 = new ViewSql.Table()
            {
                TableRefName = tableRefName,
                CurrentTable = table,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            table1.Fields.AddRange(DomainCommon.CreateField(new string[] { "uid", "pk", "contactNum", "docName", "fullPath", "formPath", "author", "when", "where", "caseNum", "type", "status", "boxNumber"}, arModel, map));
            table1.Fields.AddRange(DomainCommon.CreateField(new string[] { "note", "contactUid", "matterUid", "duration", "billStatus", "appOperator"}, arModel, map));
            viewSql.Tables.Add(table1);

            BillingDetailModel billingDetailModel = new BillingDetailModel();
            Dictionary<string, string> billingDetailModelMapToLorraTiaDB = BillingDetailModelMap.BillingDetailModelMapToLorraTiaDB;
            TableProperties billingDetailModelMapTable = TableMap.CopyTableMap("BillingDetail", "BILLINGDETAIL", "bd");
            ViewSql.Table billingDetailModelViewSql = new ViewSql.Table()
            {
                CurrentTable = billingDetailModelMapTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            billingDetailModelViewSql.Fields.AddRange(DomainCommon.CreateField(new string[] { "pk", "lawDocId", "invoiceNumber" }, billingDetailModel, billingDetailModelMapToLorraTiaDB));
            viewSql.Tables.Add(billingDetailModelViewSql);


            // None of pk, lawDocId or invoiceNumber is in the filter list, and no table here
            // supplies matter, lastname or firstname. Only the four listed Document fields can be
            // flagged.
            GetFilterMap(viewSql);

            return viewSql;
        }


        /// <summary>
        /// Sets isSimpleFilterable on every field in any table whose FieldName equals one of the
        /// listed names. The comparison goes through LINQ Contains with the default string
        /// equality, so it is ordinal and case-sensitive: "DocName" would not match. The method
        /// only sets the flag to true and never clears it.
        /// </summary>
        private static void GetFilterMap(ViewSql viewSql)
        {
            // This list is separate from the four SimpleFilter fields in
            // DocumentModelMap.mapDocumentModelToDB, so editing one leaves the other unchanged.
            string[] filterableFieldNames = new string[] { "docName", "contactNum", "caseNum", "type", "matter", "lastname", "firstname" };
            foreach (var table in viewSql.Tables)
            {
                foreach (var field in table.Fields)
                {
                    if (filterableFieldNames.Contains(field.FieldName))
                    {
                        field.isSimpleFilterable = true;
                    }
                }
            }
        }

    }
}
