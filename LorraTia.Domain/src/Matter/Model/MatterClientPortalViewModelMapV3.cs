/*
 * Builds ViewSql descriptions for matter views. Each public method creates the matter table as the
 * only main table, then appends related tables, each with a chosen list of model fields. The
 * related tables are chosen from: matter-to-contact xref, contact, law codes, court, accounting
 * and billing format code. The main table comes from TableMap.GetTableMap and the related ones
 * from TableMap.CopyTableMap, each with its own second argument. Fields come from
 * DomainCommon.CreateField, using each model's property-to-column map. Each method ends with
 * GetFilterMap, which must run after every table is added because it only flags fields present at
 * that moment; every call builds fresh objects.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.MatterToContactxRef.Model;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

/**This view doesnt need the xref table for filtering, but when we join to the contact, it must match the policy at hand before it gets the data for the view
 * NOTICE that matter table is always the main table
 * Difference from MatterClientPortalViewModelMap is that we are using the Data Access Layer V3
 */

namespace LorraTia.Domain.Matter.Model
{
    public static class MatterClientPortalViewModelMapV3
    {

        /// <summary>
        /// Builds the list view from the matter, xref and contact tables, in that order in
        /// viewSql.Tables.
        /// </summary>
        public static ViewSql GetModelMapV3(UserViewModel uvm)
        {
            #region masterCode

            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            MatterModel matterModel = new MatterModel();
            Dictionary<string, string> matterModelDB = MatterModelMap.MatterModelMapToLorraTiaDB;
            string tableRefName = "Matter";
            TableProperties matterModelCurrentTableMap = TableMap.GetTableMap(tableRefName);
            // Only this table sets TableRefName and isMainTable = true; the related tables below
            // leave TableRefName unset.
            ViewSql.Table matterTable = new ViewSql.Table()
            {
                TableRefName = tableRefName,
                CurrentTable = matterModelCurrentTableMap,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };

            // Each name must be a key in MatterModelMapToLorraTiaDB, and the fields are appended
            // in the order listed. Of these, matter, caseNum, attorney, caseCode and crtCaseNum
            // are later flagged filterable by GetFilterMap; court, opened, closed and the rest are
            // not.
            matterTable.Fields.AddRange(Domain.Common.DomainCommon.CreateField(new string[] {"uid","matter","caseNum","attorney","caseCode","court","crtCaseNum","opened","closed","timeStamp", "pk" }, matterModel, matterModelDB));
            viewSql.Tables.Add(matterTable);


            MatterToContactxRefModel matterToContactxRefModel = new MatterToContactxRefModel();
            Dictionary<string, string> matterToContactxRefModelDB = MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB;

            TableProperties matterToContactxRefModelCurrentTableMap = TableMap.CopyTableMap("MatterToContactxRef", "XREF", "xref");

            ViewSql.Table matterToContactxRefTable = new ViewSql.Table()
            {
                CurrentTable = matterToContactxRefModelCurrentTableMap,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            // Only type, cpShare and contactuid are taken from the xref map. None of them is in
            // GetFilterMap's list, so none becomes simple-filterable.
            matterToContactxRefTable.Fields.AddRange(Domain.Common.DomainCommon.CreateField(new string[] {"type","cpShare", "contactuid" }, matterToContactxRefModel, matterToContactxRefModelDB));
            viewSql.Tables.Add(matterToContactxRefTable);

            // This should work since we are mapping to the Matter Query <SqlDbType Error> if you want this to work, cant be doing the when and case here. instead put in context and simulate ngif
            List<ViewSql.Table.Field> derivedField = new List<ViewSql.Table.Field>();
            // These calculated fields are raw SQL. They sit on the xref table but read
            // XREF_NAMES.first and XREF_NAMES.last, and XREF_NAMES is the second argument given
            // for the contact table below. Changing that argument breaks both expressions. For
            // example, first " A " and last " B " give "A B" here and "B, A" for
            // lastNameFirstName. Neither name is in GetFilterMap's list, so both stay
            // unfilterable.
            derivedField.Add(new ViewSql.Table.Field() { DBFieldName = "CONCAT(trim(XREF_NAMES.first) , ' ' , trim(XREF_NAMES.last))" , FieldName = "firstNamelastName", FieldType = DbType.AnsiString, isSimpleFilterable = false, isCalculated = true});
            derivedField.Add(new ViewSql.Table.Field() { DBFieldName = "CONCAT(trim(XREF_NAMES.last) , ', ' , trim(XREF_NAMES.first))", FieldName = "lastNameFirstName", FieldType = DbType.AnsiString, isSimpleFilterable = false, isCalculated = true });
            matterToContactxRefTable.Fields.AddRange(derivedField);

            ContactModel contactModel = new ContactModel();
            Dictionary<string, string> contactModelDB = ContactModelMap.ContactModelMapToLorraTiaDB;
            // XREF_NAMES must stay identical to the prefix used in the two CONCAT expressions on
            // the xref table.
            TableProperties contactModelCurrentTableMap = TableMap.CopyTableMap("Contact", "XREF_NAMES", "contact");

            ViewSql.Table contactTable = new ViewSql.Table()
            {
                CurrentTable = contactModelCurrentTableMap,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            // uid is also a field name on the matter table. GetFilterMap matches by FieldName
            // alone, so any name added to its list is flagged on every table that has a field with
            // that name.
            contactTable.Fields.AddRange(Domain.Common.DomainCommon.CreateField(new string[] { "lastname", "firstname", "uid", "contactNum" }, contactModel, contactModelDB));
            // Contact must be added before GetFilterMap runs on the next statements. That call
            // walks only the tables already in viewSql.Tables, so a table appended afterwards
            // would keep its fields unflagged.
            viewSql.Tables.Add(contactTable);
            //This needs to happen here since we have access to the Matter, Contact, and Xrefs
            GetFilterMap(viewSql);

            return viewSql;
            #endregion
        }
        /// <summary>
        /// Builds the detail view from matter, the xref table (cpShare and contactuid only), two
        /// law code tables and the court. It has no contact table and no derived name fields.
        /// </summary>
        public static ViewSql GetModelMap_ForDetailV3()
        {
            #region masterCode
            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            MatterModel matterModel = new MatterModel();
            Dictionary<string, string> matterModelDB = MatterModelMap.MatterModelMapToLorraTiaDB;
            string tableRefName = "Matter";
            TableProperties matterModelCurrentTableMap = TableMap.GetTableMap(tableRefName);
            ViewSql.Table matterTable = new ViewSql.Table()
            {
                TableRefName = tableRefName,
                CurrentTable = matterModelCurrentTableMap,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };

            // Same matter fields as the list view, with pk moved to second place; Fields keeps
            // this order.
            matterTable.Fields.AddRange(Domain.Common.DomainCommon.CreateField(new string[] { "uid", "pk", "matter", "caseNum", "attorney", "caseCode", "court", "crtCaseNum", "opened", "closed", "timeStamp" }, matterModel, matterModelDB));
            viewSql.Tables.Add(matterTable);

            MatterToContactxRefModel matterToContactxRefModel = new MatterToContactxRefModel();
            Dictionary<string, string> matterToContactxRefModelDB = MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB;
            // Here the xref copy is made with XREF_CPSHARE rather than XREF, and no field in this
            // method refers to either text.
            TableProperties matterToContactxRefModelCurrentTableMap = TableMap.CopyTableMap("MatterToContactxRef", "XREF_CPSHARE", "xref");

            ViewSql.Table matterToContactxRefTable = new ViewSql.Table()
            {
                CurrentTable = matterToContactxRefModelCurrentTableMap,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            matterToContactxRefTable.Fields.AddRange(Domain.Common.DomainCommon.CreateField(new string[] {"cpShare", "contactuid" }, matterToContactxRefModel, matterToContactxRefModelDB));
            viewSql.Tables.Add(matterToContactxRefTable);

            LawCode.Model.LawCodeModel lawcode = new LawCode.Model.LawCodeModel();
            Dictionary<string, string> lawcodeDB = LawCode.Model.LawCodeModelMap.LawCodeModelMapToLorraTiaDB;
            // LawCode is added twice from the same lawcode instance and map. The second arguments
            // LAWCODE_CASECODE and LAWCODE_WHO give two separate entries in viewSql.Tables, and
            // each lists description, codeType and color.
            TableProperties lawcodeCurrentTableMap = TableMap.CopyTableMap("LawCode", "LAWCODE_CASECODE", "casecode");

            ViewSql.Table lawcodeTable = new ViewSql.Table()
            {
                CurrentTable = lawcodeCurrentTableMap ,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            lawcodeTable.Fields.AddRange(Domain.Common.DomainCommon.CreateField(new string[] { "description", "codeType", "color" }, lawcode, lawcodeDB));
            viewSql.Tables.Add(lawcodeTable);

            // Reassigning this local does not affect lawcodeTable, whose CurrentTable still refers
            // to the earlier copy.
            lawcodeCurrentTableMap = TableMap.CopyTableMap("LawCode", "LAWCODE_WHO", "attorney");

            ViewSql.Table lawcode1Table = new ViewSql.Table()
            {
                CurrentTable = lawcodeCurrentTableMap,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            lawcode1Table.Fields.AddRange(Domain.Common.DomainCommon.CreateField(new string[] { "description", "codeType", "color" }, lawcode, lawcodeDB));
            viewSql.Tables.Add(lawcode1Table);

            LawCourt.Model.LawCourtModel lawCourt = new LawCourt.Model.LawCourtModel();
            Dictionary<string, string> lawCourtDB = LawCourt.Model.LawCourtModelMap.LawCourtModelMapToLorraTiaDB;
            TableProperties lawCourtCurrentTableMap = TableMap.CopyTableMap("LawCourt", "LAWCOURT", "lawcourt");

            ViewSql.Table lawCourtTable = new ViewSql.Table()
            {
                CurrentTable = lawCourtCurrentTableMap,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            // Only the court name is taken. No related field in this view is in GetFilterMap's
            // list, so only the matter table's fields become filterable.
            lawCourtTable.Fields.AddRange(Domain.Common.DomainCommon.CreateField(new string[] { "name" }, lawCourt, lawCourtDB));
            viewSql.Tables.Add(lawCourtTable);

            // Flagging runs after all five tables are present.
            GetFilterMap(viewSql);

            return viewSql;
            #endregion
        }

        /// <summary>
        /// Extends the list view with accounting and billing format data. The tables are matter,
        /// xref with the same two derived name fields, MatterActg, contact and BillingFormatCode,
        /// in that order.
        /// </summary>
        public static ViewSql GetModelMapwMatterExtV3()
        {
            #region masterCode

            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            MatterModel matterModel = new MatterModel();
            Dictionary<string, string> matterModelDB = MatterModelMap.MatterModelMapToLorraTiaDB;
            string tableRefName = "Matter";
            TableProperties matterModelCurrentTableMap = TableMap.GetTableMap(tableRefName);
            ViewSql.Table matterTable = new ViewSql.Table()
            {
                TableRefName = tableRefName,
                CurrentTable = matterModelCurrentTableMap,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };

            // Same matter fields as the list view, without pk.
            matterTable.Fields.AddRange(Domain.Common.DomainCommon.CreateField(new string[] { "uid", "matter", "caseNum", "attorney", "caseCode", "court", "crtCaseNum", "opened", "closed", "timeStamp" }, matterModel, matterModelDB));
            viewSql.Tables.Add(matterTable);


            MatterToContactxRefModel matterToContactxRefModel = new MatterToContactxRefModel();
            Dictionary<string, string> matterToContactxRefModelDB = MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB;

            TableProperties matterToContactxRefModelCurrentTableMap = TableMap.CopyTableMap("MatterToContactxRef", "XREF", "xref");

            ViewSql.Table matterToContactxRefTable = new ViewSql.Table()
            {
                CurrentTable = matterToContactxRefModelCurrentTableMap,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            matterToContactxRefTable.Fields.AddRange(Domain.Common.DomainCommon.CreateField(new string[] { "type", "cpShare", "contactuid" }, matterToContactxRefModel, matterToContactxRefModelDB));
            viewSql.Tables.Add(matterToContactxRefTable);

            // This should work since we are mapping to the Matter Query <SqlDbType Error> if you want this to work, cant be doing the when and case here. instead put in context and simulate ngif
            List<ViewSql.Table.Field> derivedField = new List<ViewSql.Table.Field>();
            derivedField.Add(new ViewSql.Table.Field() { DBFieldName = "CONCAT(trim(XREF_NAMES.first) , ' ' , trim(XREF_NAMES.last))", FieldName = "firstNamelastName", FieldType = DbType.AnsiString, isSimpleFilterable = false, isCalculated = true });
            derivedField.Add(new ViewSql.Table.Field() { DBFieldName = "CONCAT(trim(XREF_NAMES.last) , ', ' , trim(XREF_NAMES.first))", FieldName = "lastNameFirstName", FieldType = DbType.AnsiString, isSimpleFilterable = false, isCalculated = true });
            matterToContactxRefTable.Fields.AddRange(derivedField);

            MatterActgModel matterActgModel = new MatterActgModel();
            Dictionary<string, string> matterActgModelDB = MatterActgModelMap.MatterActgModelMapToLorraTiaDB;
            // The accounting table is copied with ACTGMATTER and contributes only
            // billingFormatCode, resolved through MatterActgModelMapToLorraTiaDB.
            TableProperties matterActgModelCurrentTableMap = TableMap.CopyTableMap("MatterActg", "ACTGMATTER", "matterActg"); ;

            ViewSql.Table matterActgModelTable = new ViewSql.Table()
            {
                CurrentTable = matterActgModelCurrentTableMap,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            matterActgModelTable.Fields.AddRange(Domain.Common.DomainCommon.CreateField(new string[] { "billingFormatCode" }, matterActgModel, matterActgModelDB));
            viewSql.Tables.Add(matterActgModelTable);

            ContactModel contactModel = new ContactModel();
            Dictionary<string, string> contactModelDB = ContactModelMap.ContactModelMapToLorraTiaDB;
            TableProperties contactModelCurrentTableMap = TableMap.CopyTableMap("Contact", "XREF_NAMES", "contact");

            ViewSql.Table contactTable = new ViewSql.Table()
            {
                CurrentTable = contactModelCurrentTableMap,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            contactTable.Fields.AddRange(Domain.Common.DomainCommon.CreateField(new string[] { "lastname", "firstname", "uid", "contactNum" }, contactModel, contactModelDB));
            viewSql.Tables.Add(contactTable);

            LawCode.Model.BillingFormatCodeModel billingFormatCodeModel = new LawCode.Model.BillingFormatCodeModel();
            Dictionary<string, string> billingFormatCodeModelDB = BillingFormatCode.Model.BillingFormatCodeModelMap.BillingFormatCodeModelMapToLorraTiaDB;
            TableProperties billingFormatCodeCurrentTableMap = TableMap.CopyTableMap("BillingFormatCode", "BILLINGFORMATCODE", "bfc");

            ViewSql.Table billingFormatCodeTable = new ViewSql.Table()
            {
                CurrentTable = billingFormatCodeCurrentTableMap,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            // codeDescription and taskBasedBilling must be keys of
            // BillingFormatCodeModelMapToLorraTiaDB, the map passed alongside the model.
            billingFormatCodeTable.Fields.AddRange(Domain.Common.DomainCommon.CreateField(new string[] { "codeDescription", "taskBasedBilling" }, billingFormatCodeModel, billingFormatCodeModelDB));
            // BillingFormatCode is the last of the five tables, so the GetFilterMap call that
            // follows scans them all.
            viewSql.Tables.Add(billingFormatCodeTable);
            //This needs to happen here since we have access to the Matter, Contact, and Xrefs
            GetFilterMap(viewSql);

            return viewSql;
            #endregion
        }


        /*Write out the criteria that you want the simple filter to search by - look for word "matter" in the model map that you want to search on*/
        private static void GetFilterMap(ViewSql viewSql)
        {
            // string[].Contains uses the default ordinal comparison, so case must match exactly: a
            // field named "casenum" would not be flagged. Matching runs across every table, so a
            // related table with a field of one of these names is flagged too.
            string[] matterFilterable = { "matter", "caseNum", "attorney", "caseCode", "crtCaseNum"};
            foreach (ViewSql.Table table in viewSql.Tables)
            {
                foreach (ViewSql.Table.Field field in table.Fields)
                {
                    if (matterFilterable.Contains(field.FieldName))
                    {
                        // The flag is only ever set to true, never cleared, so a field already
                        // marked filterable before this call stays filterable.
                        field.isSimpleFilterable = true;
                    }
                }
            }
        }

    }
}
