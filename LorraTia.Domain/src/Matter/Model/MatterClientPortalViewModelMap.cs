/*
 * Builds ViewSql layouts that list the tables and columns used for matter data. Each public method
 * starts with the Matter table as the only main table. It then appends further tables in a fixed
 * order, each built from a table map and a set of model field names resolved through that model's
 * name-to-column dictionary. The three layouts differ in which tables they add: contacts, law
 * codes and court, or accounting and billing-format tables. Every method ends by passing its
 * ViewSql to GetFilterMap, which flags the matter fields that simple filters may use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.LawCourt.Model;
using LorraTia.Domain.MatterToContactxRef.Model;
using LorraTia.Domain.BillingFormatCode.Model;

namespace LorraTia.Domain.Matter.Model
{
    public static class MatterClientPortalViewModelMap
    {
        /// <summary>
        /// Builds a fresh ViewSql with tables in the order Matter, MatterToContactxRef, Contact.
        /// Only Matter is marked as the main table and given a TableRefName.
        /// </summary>
        public static ViewSql GetModelMap()
        {
            var viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            //Matter foi the main table
            var matterModel = new MatterModel();
            // Name-to-column dictionary for MatterModel; CreateField takes it together with the
            // matterModel instance and the listed names.
            Dictionary<string, string> matterModelMapToLorraTiaDB =
                MatterModelMap.MatterModelMapToLorraTiaDB;
            var Matter = "Matter";
            // Only the main table is fetched with GetTableMap; every other table in this class
            // comes from CopyTableMap, called with a source map name plus two further names.
            var matterTable = TableMap.GetTableMap(Matter);
            var matterTables = new ViewSql.Table()
            {
                TableRefName = Matter,
                CurrentTable = matterTable,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            // These names are looked up in the matter model map, so each one must exist in
            // MatterModelMap.MatterModelMapToLorraTiaDB.
            matterTables.Fields.AddRange(DomainCommon.CreateField(
                new[] { "uid", "matter", "caseNum", "attorney", "caseCode", "court", "crtCaseNum", "opened", "closed",
                    "timeStamp", "pk" }, matterModel, matterModelMapToLorraTiaDB));
            viewSql.Tables.Add(matterTables);

            // MatterToContactxRef
            var matterToContactxRef = new MatterToContactxRefModel();
            Dictionary<string, string> matterToContactxRefModelMapToLorraTiaDB =
                MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB;
            // This layout and GetModelMapwMatterExt copy the cross-reference under "XREF", while
            // GetModelMap_ForDetail copies the same source under "XREF_CPSHARE".
            var xrefTable = TableMap.CopyTableMap("MatterToContactxRef", "XREF", "xref");
            var matterToContactxRefTable = new ViewSql.Table()
            {
                CurrentTable = xrefTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            // "type" is requested here and in the extended layout, but not in the detail layout,
            // which takes only cpShare and contactuid.
            matterToContactxRefTable.Fields.AddRange(DomainCommon.CreateField(
                new[] { "type", "cpShare", "contactuid" },
                matterToContactxRef, matterToContactxRefModelMapToLorraTiaDB));
            viewSql.Tables.Add(matterToContactxRefTable);

            // CONTACT
            var contactModel = new ContactModel();
            Dictionary<string, string> contactModelMapToLorraTiaDB =
                ContactModelMap.ContactModelMapToLorraTiaDB;
            // Contact is copied under "XREF_NAMES" and "contact"; GetModelMapwMatterExt makes the
            // identical call.
            var contactTable = TableMap.CopyTableMap("Contact", "XREF_NAMES", "contact");
            var contactTables = new ViewSql.Table()
            {
                CurrentTable = contactTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            // These names come from nameof, so renaming a ContactModel property changes the string
            // passed here. The matching key in ContactModelMapToLorraTiaDB has to change with it,
            // as with the matter names above.
            contactTables.Fields.AddRange(DomainCommon.CreateField(
                new[]
                {
                    nameof(ContactModel.lastname), nameof(ContactModel.firstname),
                    nameof(ContactModel.uid), nameof(ContactModel.contactNum)
                }, contactModel, contactModelMapToLorraTiaDB));
            viewSql.Tables.Add(contactTables);

            // Must run after every table has been added, because GetFilterMap only visits fields
            // already present in viewSql.Tables.
            GetFilterMap(viewSql);

            return viewSql;
        }

        /// <summary>
        /// Uses the same Matter fields as GetModelMap, except that "pk" is placed second instead of
        /// last. The cross-reference is copied as "XREF_CPSHARE" without "type", and there is no
        /// Contact table. Instead LawCode appears twice and LawCourt once, giving five tables in
        /// all.
        /// </summary>
        public static ViewSql GetModelMap_ForDetail()
        {
            var viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            // Matter
            var matterModel = new MatterModel();
            Dictionary<string, string> matterModelMapToLorraTiaDB =
                MatterModelMap.MatterModelMapToLorraTiaDB;
            var Matter = "Matter";
            var matterTable = TableMap.GetTableMap(Matter);
            var matterTables = new ViewSql.Table()
            {
                TableRefName = Matter,
                CurrentTable = matterTable,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            matterTables.Fields.AddRange(DomainCommon.CreateField(
                new[]
                {
                    "uid", "pk", "matter", "caseNum", "attorney", "caseCode", "court", "crtCaseNum",
                    "opened", "closed", "timeStamp"
                }, matterModel, matterModelMapToLorraTiaDB));
            viewSql.Tables.Add(matterTables);

            // MatterToContactxRef
            var matterToContactxRef = new MatterToContactxRefModel();
            Dictionary<string, string> matterToContactxRefModelMapToLorraTiaDB =
                MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB;
            var xrefTable = TableMap.CopyTableMap("MatterToContactxRef", "XREF_CPSHARE", "xref");
            var matterToContactxRefTable = new ViewSql.Table()
            {
                CurrentTable = xrefTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            matterToContactxRefTable.Fields.AddRange(DomainCommon.CreateField(
                new[] { "cpShare", "contactuid" },
                matterToContactxRef, matterToContactxRefModelMapToLorraTiaDB));
            viewSql.Tables.Add(matterToContactxRefTable);

            // LawCode CaseCode - lawcode_casecode
            var lawModel = new LawCodeModel();
            Dictionary<string, string> lawCodeModelMapToLorraTiaDB =
                LawCodeModelMap.LawCodeModelMapToLorraTiaDB;
            // LawCode is copied twice, under "LAWCODE_CASECODE"/"casecode" and
            // "LAWCODE_WHO"/"attorney", so one source table yields two separate entries. Both
            // reuse lawModel, the same dictionary and the same field names, so the entries differ
            // only in the names given to CopyTableMap.
            var lawCodeTable = TableMap.CopyTableMap("LawCode", "LAWCODE_CASECODE", "casecode");
            var lawCodeTables = new ViewSql.Table()
            {
                CurrentTable = lawCodeTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            lawCodeTables.Fields.AddRange(DomainCommon.CreateField(
                new[] { "description", "codeType", "color" }, lawModel, lawCodeModelMapToLorraTiaDB));
            viewSql.Tables.Add(lawCodeTables);

            // LawCode CaseCode - lawcode_who
            var lawCodeTable2 = TableMap.CopyTableMap("LawCode", "LAWCODE_WHO", "attorney");
            var lawCodeTables2 = new ViewSql.Table()
            {
                CurrentTable = lawCodeTable2,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            lawCodeTables2.Fields.AddRange(DomainCommon.CreateField(
                new[] { "description", "codeType", "color" }, lawModel, lawCodeModelMapToLorraTiaDB));
            viewSql.Tables.Add(lawCodeTables2);

            // Law Court
            var lawModel3 = new LawCourtModel();
            Dictionary<string, string> lawCourtModelMapToLorraTiaDB =
                LawCourtModelMap.LawCourtModelMapToLorraTiaDB;
            // LawCourt contributes only its "name" field.
            var lawCourtTable = TableMap.CopyTableMap("LawCourt", "LAWCOURT", "lawcourt");
            var lawCourtTables = new ViewSql.Table()
            {
                CurrentTable = lawCourtTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            lawCourtTables.Fields.AddRange(DomainCommon.CreateField(
                new[] { "name" }, lawModel3, lawCourtModelMapToLorraTiaDB));
            viewSql.Tables.Add(lawCourtTables);

            // Only the Matter table holds names from the simple-filter list. The LawCode entries
            // copied under "casecode" and "attorney" carry description, codeType and color, so
            // none of their fields are flagged.
            GetFilterMap(viewSql);

            return viewSql;
        }

        /// <summary>
        /// The Matter fields are the same as in GetModelMap except that "pk" is left out. Tables
        /// are added in the order Matter, MatterToContactxRef, MatterActg, Contact,
        /// BillingFormatCode.
        /// </summary>
        public static ViewSql GetModelMapwMatterExt()
        {
            var viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            //Matter foi the main table
            var matterModel = new MatterModel();
            Dictionary<string, string> matterModelMapToLorraTiaDB =
                MatterModelMap.MatterModelMapToLorraTiaDB;
            var Matter = "Matter";
            var matterTable = TableMap.GetTableMap(Matter);
            var matterTables = new ViewSql.Table()
            {
                TableRefName = Matter,
                CurrentTable = matterTable,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            matterTables.Fields.AddRange(DomainCommon.CreateField(
                new[] { "uid", "matter", "caseNum", "attorney", "caseCode", "court", "crtCaseNum", "opened", "closed",
                    "timeStamp"
                }, matterModel, matterModelMapToLorraTiaDB));
            viewSql.Tables.Add(matterTables);

            // MatterToContactxRef
            var matterToContactxRef = new MatterToContactxRefModel();
            Dictionary<string, string> matterToContactxRefModelMapToLorraTiaDB =
                MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB;
            var xrefTable = TableMap.CopyTableMap("MatterToContactxRef", "XREF", "xref");
            var matterToContactxRefTable = new ViewSql.Table()
            {
                CurrentTable = xrefTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            matterToContactxRefTable.Fields.AddRange(DomainCommon.CreateField(
                new[] { "type", "cpShare", "contactuid" },
                matterToContactxRef, matterToContactxRefModelMapToLorraTiaDB));
            viewSql.Tables.Add(matterToContactxRefTable);

            // MatterActg
            var matterActgModel = new MatterActgModel();
            Dictionary<string, string> matterActgModelMapToLorraTiaDB =
                MatterActgModelMap.MatterActgModelMapToLorraTiaDB;
            // MatterActg supplies a single field, billingFormatCode.
            var matterActgTable = TableMap.CopyTableMap("MatterActg", "ACTGMATTER", "matterActg");
            var matterActgTables = new ViewSql.Table()
            {
                CurrentTable = matterActgTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            matterActgTables.Fields.AddRange(DomainCommon.CreateField(
                new[] { nameof(MatterActgModel.billingFormatCode) },
                matterActgModel, matterActgModelMapToLorraTiaDB));
            viewSql.Tables.Add(matterActgTables);

            // CONTACT
            var contactModel = new ContactModel();
            Dictionary<string, string> contactModelMapToLorraTiaDB =
                ContactModelMap.ContactModelMapToLorraTiaDB;
            var contactTable = TableMap.CopyTableMap("Contact", "XREF_NAMES", "contact");
            var contactTables = new ViewSql.Table()
            {
                CurrentTable = contactTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            contactTables.Fields.AddRange(DomainCommon.CreateField(
                new[]
                {
                    nameof(ContactModel.lastname), nameof(ContactModel.firstname),
                    nameof(ContactModel.uid), nameof(ContactModel.contactNum)
                }, contactModel, contactModelMapToLorraTiaDB));
            viewSql.Tables.Add(contactTables);

            // BillingFormatCode
            var billingFormatCodeModel = new BillingFormatCodeModel();
            Dictionary<string, string> BillingFormatCodeModelMapToLorraTiaDB =
                BillingFormatCodeModelMap.BillingFormatCodeModelMapToLorraTiaDB;
            // The third name "bfc" is the same prefix as the "bfc_codedescription" and
            // "bfc_taskbasedbilling" keys read in mapDBToMatterExtModel.
            var BillingFormatCodeTable = TableMap.CopyTableMap("BillingFormatCode", "BILLINGFORMATCODE", "bfc");
            var billingFormatCodeTables = new ViewSql.Table()
            {
                CurrentTable = BillingFormatCodeTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            billingFormatCodeTables.Fields.AddRange(DomainCommon.CreateField(
                new[] { nameof(BillingFormatCodeModel.codeDescription), nameof(BillingFormatCodeModel.taskBasedBilling) },
                billingFormatCodeModel, BillingFormatCodeModelMapToLorraTiaDB));
            viewSql.Tables.Add(billingFormatCodeTables);

            GetFilterMap(viewSql);

            return viewSql;
        }

        /// <summary>
        /// Sets isSimpleFilterable on every field, in every table, whose FieldName equals one of
        /// five matter property names. It only ever sets the flag to true and never clears it.
        /// </summary>
        private static void GetFilterMap(ViewSql viewSql)
        {
            // "uid", "pk", "court", "opened", "closed" and "timeStamp" are selected into Matter
            // but are not in this list, so they are never flagged here.
            string[] fieldNameForSimpleFilter =
            {
                nameof(MatterModel.matter), nameof(MatterModel.caseNum), nameof(MatterModel.attorney),
                nameof(MatterModel.caseCode), nameof(MatterModel.crtCaseNum)
            };
            // All tables are scanned, not only the main one, so a joined table's field would also
            // be flagged if its FieldName matched one of the five names.
            foreach (var table in viewSql.Tables)
            {
                foreach (var tableField in table.Fields)
                {
                    // Contains on a string array uses default string equality, so the match is
                    // exact and case-sensitive: "caseNum" matches but "casenum" does not.
                    if (fieldNameForSimpleFilter.Contains(tableField.FieldName))
                    {
                        tableField.isSimpleFilterable = true;
                    }
                }
            }
        }
    }
}
