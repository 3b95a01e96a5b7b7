/*
 * Builds the ViewSql descriptions that a client-portal audit-trail grid is driven by: an
 * AuditTrail main table with Contact, Matter and LawCode tables joined to it, each carrying a
 * chosen list of field names. The field names are passed to DomainCommon.CreateField together with
 * a model instance and that model's name-to-column map. GetModelMap serves the list view.
 * GetModelMap_ForDetail also joins a user table and changes a few field choices. Both end by
 * calling GetFilterMap, which walks every table and field already added to set filter flags, so it
 * must stay the final step.
 */
using LorraTia.DataAccessLayer.Common;
    using LorraTia.DataAccessLayer.Models;
    using LorraTia.Domain.Common;
    using LorraTia.Domain.Contact.Model;
    using LorraTia.Domain.LawCode.Model;
    using LorraTia.Domain.Matter.Model;
    using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.AuditTrail.Model
{
    /// <summary>
    /// This map is used for the Client Portal Specific API. 
    /// This object is a datamap for a UI Grid.  Specifically the Sql is describing tables and fields to join in order to
    /// set ui grid so that filtering and sorting work automatically (without special backend code to deal with sorting 
    /// and filtering calculated fields)
    /// </summary>
    class AuditTrailClientPortalViewModelMap
    {
        /// <summary>
        /// Only the AuditTrail table is marked isMainTable and given a TableRefName; the joined
        /// tables leave TableRefName unset and are described only by their TableProperties. They
        /// are added to vs.Tables in the order main, Contact, Matter, LawCode.
        /// </summary>
        public static ViewSql GetModelMap()
        {

            ViewSql vs = new ViewSql();
            vs.Tables = new List<ViewSql.Table>();

            AuditTrailLawModel auditTrailLawModel = new AuditTrailLawModel();
            Dictionary<string, string> auditTrailLawModelMap = AuditTrailLawModelMap.AuditTrailModelMapToLorraTiaDB;
            string auditTrailInstance = "AuditTrail";
            var auditTrailTableProps = TableMap.GetTableMap(auditTrailInstance);

            ViewSql.Table junctTable = new ViewSql.Table()
            {
                TableRefName = auditTrailInstance,
                CurrentTable = auditTrailTableProps,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            // The list view takes phone from the audit row, and GetFilterMap later flags it as
            // filterable; the detail view leaves phone out and takes cpShare instead.
            junctTable.Fields.AddRange(DomainCommon.CreateField(new[] { "when", "time", "duration", "uid", "contactNum",
                "caseNum", "billStatus", "note", "appOperator", "phone", "timeStamp","contactUid", "matterUid",  "type" }, auditTrailLawModel, auditTrailLawModelMap));
            vs.Tables.Add(junctTable);


            
            ContactModel contactModel = new ContactModel();
            Dictionary<string, string> contactLorraTiaDB = ContactModelMap.ContactModelMapToLorraTiaDB;
            var contactsTableProps = TableMap.GetTableMap("Contact");

            ViewSql.Table contactsMap = new ViewSql.Table()
            {
                CurrentTable = contactsTableProps,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            // Only the contact's last and first name are joined, enough to show whose audit row it
            // is without pulling the whole contact.
            contactsMap.Fields.AddRange(DomainCommon.CreateField(new[] { "lastname", "firstname" }, contactModel, contactLorraTiaDB));
            vs.Tables.Add(contactsMap);

            MatterModel matterModel = new MatterModel();
            Dictionary<string, string> matterModelMap = MatterModelMap.MatterModelMapToLorraTiaDB;
            var mattersTableProps = TableMap.GetTableMap("Matter");

            ViewSql.Table mattersMap = new ViewSql.Table()
            {
                CurrentTable = mattersTableProps,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            mattersMap.Fields.AddRange(DomainCommon.CreateField(new[] { "matter" }, matterModel, matterModelMap));
            vs.Tables.Add(mattersMap);

            //joining a copy of the LawCode map, but not copying the lawCodeUID (we only need a way to get note type description)
            LawCodeModel lawCodeModel = new LawCodeModel();
            Dictionary<string, string> lawCodeModelMap = LawCodeModelMap.LawCodeModelMapToLorraTiaDB;
            // Unlike the Contact and Matter joins, the LawCode properties come from CopyTableMap
            // with "LAWCODE" and "noteType" rather than GetTableMap, and only description and code
            // are requested from that copy.
            var lawCodeTableProps = TableMap.CopyTableMap("LawCode", "LAWCODE", "noteType");

            ViewSql.Table lawCodeMap = new ViewSql.Table()
            {
                CurrentTable = lawCodeTableProps,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            lawCodeMap.Fields.AddRange(DomainCommon.CreateField(new[] { "description", "code" }, lawCodeModel, lawCodeModelMap));
            vs.Tables.Add(lawCodeMap);


            // GetFilterMap works on the fields already in vs, so a table added after this call
            // would carry no filter flags.
            GetFilterMap(vs);
            return vs;
        }

        /// <summary>
        /// Same shape as GetModelMap, but for the detail screen. The AuditTrail field list swaps
        /// phone for cpShare, the LawCode join requests codeType instead of code, and a fifth table
        /// supplying user names is joined after LawCode.
        /// </summary>
        public static ViewSql GetModelMap_ForDetail()
        {

            ViewSql vs = new ViewSql();
            vs.Tables = new List<ViewSql.Table>();

            AuditTrailLawModel auditTrailLawModel = new AuditTrailLawModel();
            Dictionary<string, string> auditTrailLawModelMap = AuditTrailLawModelMap.AuditTrailModelMapToLorraTiaDB;
            string auditTrailInstance = "AuditTrail";
            var auditTrailTableProps = TableMap.GetTableMap(auditTrailInstance);

            ViewSql.Table junctTable = new ViewSql.Table()
            {
                TableRefName = auditTrailInstance,
                CurrentTable = auditTrailTableProps,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            // cpShare appears only in this detail list; because phone is absent here, GetFilterMap
            // can flag only caseNum and type in this view.
            junctTable.Fields.AddRange(DomainCommon.CreateField(new[] { "when", "time", "duration", "uid", "contactNum",
                "caseNum", "billStatus", "note", "appOperator", "type", "contactUid", "matterUid", "cpShare", "timeStamp" }, auditTrailLawModel, auditTrailLawModelMap));
            vs.Tables.Add(junctTable);



            ContactModel contactModel = new ContactModel();
            Dictionary<string, string> contactLorraTiaDB = ContactModelMap.ContactModelMapToLorraTiaDB;
            var contactsTableProps = TableMap.GetTableMap("Contact");

            ViewSql.Table contactsMap = new ViewSql.Table()
            {
                CurrentTable = contactsTableProps,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            contactsMap.Fields.AddRange(DomainCommon.CreateField(new[] { "lastname", "firstname" }, contactModel, contactLorraTiaDB));
            vs.Tables.Add(contactsMap);



            MatterModel matterModel = new MatterModel();
            Dictionary<string, string> matterModelMap = MatterModelMap.MatterModelMapToLorraTiaDB;
            var mattersTableProps = TableMap.GetTableMap("Matter");

            ViewSql.Table mattersMap = new ViewSql.Table()
            {
                CurrentTable = mattersTableProps,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            mattersMap.Fields.AddRange(DomainCommon.CreateField(new[] { "matter" }, matterModel, matterModelMap));
            vs.Tables.Add(mattersMap);

            //joining a copy of the LawCode map, but not copying the lawCodeUID (we only need a way to get note type description)
            LawCodeModel lawCodeModel = new LawCodeModel();
            Dictionary<string, string> lawCodeModelMap = LawCodeModelMap.LawCodeModelMapToLorraTiaDB;
            var lawCodeTableProps = TableMap.CopyTableMap("LawCode", "LAWCODE", "noteType");

            ViewSql.Table lawCodeMap = new ViewSql.Table()
            {
                CurrentTable = lawCodeTableProps,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            lawCodeMap.Fields.AddRange(DomainCommon.CreateField(new[] { "description", "codeType" }, lawCodeModel, lawCodeModelMap));
            vs.Tables.Add(lawCodeMap);


            UserModel userModel = new UserModel();
            Dictionary<string, string> userModelMap = UserModelMap.UserModelMapToLorraTiaDB;
            // The user table is also built through CopyTableMap, with "LAWUSERS" and "lawUser",
            // and contributes username, firstname and lastname alongside the audit row.
            var userTableProps = TableMap.CopyTableMap("User", "LAWUSERS", "lawUser");

            ViewSql.Table userMap = new ViewSql.Table()
            {
                CurrentTable = userTableProps,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            userMap.Fields.AddRange(DomainCommon.CreateField(new[] { "username", "firstname", "lastname" }, userModel, userModelMap));
            vs.Tables.Add(userMap);

            GetFilterMap(vs);
            return vs;
        }


        /// <summary>
        /// Sets isSimpleFilterable on every field, in any table, whose FieldName exactly matches an
        /// entry of filterFields. The match is case-sensitive, so "CaseNum" would not be flagged.
        /// Flags are only ever set here, never cleared. A name that appears in two tables is
        /// flagged in both.
        /// </summary>
        private static void GetFilterMap(ViewSql viewSql)
        {
            //fields that have filters should be called out here
            string[] filterFields = { "caseNum", "phone", "type"};
            foreach (var tbl in viewSql.Tables)
            {
                foreach (var fld in tbl.Fields)
                {
                    // Contains here is the LINQ array search with default string equality, so it
                    // makes an ordinal, case-sensitive comparison.
                    if (filterFields.Contains(fld.FieldName))
                    {
                        fld.isSimpleFilterable = true;
                    }
                }
            }
        }
    }
}
