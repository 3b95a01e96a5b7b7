/*
 * Builds the column description (ViewSql) that the law-note client-portal views read from: LawNote
 * as the main table, with Contact, Matter and LawCode joined to it, and a user table as well in
 * the detail view. Each table gets its fields from DomainCommon.CreateField, which receives a
 * blank model instance and that model's property-to-database map. Once all tables are added,
 * GetFilterMap walks every field and flags the few that can serve as simple filters, so it has to
 * run last.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.LawNote.Model
{
    class LawNoteClientPortalViewModelMap
    {
        /// <summary>
        /// List variant: four tables are appended in a fixed order with LawNote first. Only the
        /// main table gets a TableRefName and isMainTable = true.
        /// </summary>
        public static ViewSql GetModelMap()
        {
            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            // A new, empty model goes to CreateField together with maps; it carries no note data
            // of its own.
            LawNoteModel lawNoteModel = new LawNoteModel();
            // maps is reused for every table below, so it must be reassigned to the matching
            // model's map before each CreateField call.
            var maps = LawNoteModelMap.LawNoteModelMapToLorraTiaDB; var mainTableName = "LawNote";
            var mainTableProp = TableMap.GetTableMap(mainTableName);
            var mainTable = new ViewSql.Table
            {
                TableRefName = mainTableName,
                CurrentTable = mainTableProp,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            // These are the list view's columns. cpShare is absent, so it only appears in the
            // detail map.
            mainTable.Fields.AddRange(DomainCommon.CreateField(new string[] {
                    "when",
                    "time",
                    "duration",
                    "uid",
                    "contactNum",
                    "caseNum",
                    "billStatus",
                    "note",
                    "appOperator",
                    "phone",
                    "timeStamp",
                    "contactUid",
                    "matterUid",
                    "type"
                }, lawNoteModel, maps));

            viewSql.Tables.Add(mainTable);


            ContactModel contactModel = new ContactModel();
            maps = ContactModelMap.ContactModelMapToLorraTiaDB;
            var contactProp = TableMap.GetTableMap("Contact");
            // Joined tables get no TableRefName and isMainTable = false, which is what sets them
            // apart from LawNote in the result.
            var contactTable = new ViewSql.Table
            {
                CurrentTable = contactProp,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            contactTable.Fields.AddRange(DomainCommon.CreateField(new string[] {
                    "lastname",
                    "firstname"
                }, contactModel, maps));

            viewSql.Tables.Add(contactTable);

            MatterModel matterModel = new MatterModel();
            maps = MatterModelMap.MatterModelMapToLorraTiaDB;
            var matterProp = TableMap.GetTableMap("Matter");
            var matterTable = new ViewSql.Table
            {
                CurrentTable = matterProp,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            matterTable.Fields.AddRange(DomainCommon.CreateField(new string[] {
                    "matter"
                }, matterModel, maps));

            viewSql.Tables.Add(matterTable);

            LawCodeModel lawCodeModel = new LawCodeModel();
            maps = LawCodeModelMap.LawCodeModelMapToLorraTiaDB;
            // Contact and Matter use the plain GetTableMap. LawCode's table map instead comes from
            // TableMap.CopyTableMap with the extra arguments "LAWCODE" and "noteType"; the detail
            // map makes the same call.
            var LawCodeProp = TableMap.CopyTableMap("LawCode", "LAWCODE", "noteType");
            var lawCodeTable = new ViewSql.Table
            {
                CurrentTable = LawCodeProp,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            // The list view takes description and code from LawCode, while the detail view takes
            // description and codeType.
            lawCodeTable.Fields.AddRange(DomainCommon.CreateField(new string[] {
                    "description",
                    "code"
                }, lawCodeModel, maps));


            viewSql.Tables.Add(lawCodeTable);

            // Must come after every table is added, because it flags fields by scanning
            // viewSql.Tables as they stand at this point.
            GetFilterMap(viewSql);

            return viewSql;
        }

        /// <summary>
        /// Detail variant of GetModelMap with the same LawNote, Contact, Matter and LawCode tables.
        /// The main table also selects cpShare, LawCode supplies codeType instead of code, and a
        /// fifth table built from the user map adds username, firstname and lastname.
        /// </summary>
        public static ViewSql GetModelMap_ForDetail()
        {
            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            LawNoteModel lawNoteModel = new LawNoteModel();
            var maps = LawNoteModelMap.LawNoteModelMapToLorraTiaDB;
            var mainTableName = "LawNote";
            var mainTableProp = TableMap.GetTableMap(mainTableName);
            var mainTable = new ViewSql.Table
            {
                TableRefName = mainTableName,
                CurrentTable = mainTableProp,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            mainTable.Fields.AddRange(DomainCommon.CreateField(new string[] {
                    "when",
                    "time",
                    "duration",
                    "uid",
                    "contactNum",
                    "caseNum",
                    "billStatus",
                    "note",
                    "appOperator",
                    "type",
                    "contactUid",
                    "matterUid",
                    "cpShare",
                    "timeStamp",
                    "phone"
                }, lawNoteModel, maps));

            viewSql.Tables.Add(mainTable);


            ContactModel contactModel = new ContactModel();
            maps = ContactModelMap.ContactModelMapToLorraTiaDB;
            var contactProp = TableMap.GetTableMap("Contact");
            var contactTable = new ViewSql.Table
            {
                CurrentTable = contactProp,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            contactTable.Fields.AddRange(DomainCommon.CreateField(new string[] {
                    "lastname",
                    "firstname"
                }, contactModel, maps));

            viewSql.Tables.Add(contactTable);


            MatterModel matterModel = new MatterModel();
            maps = MatterModelMap.MatterModelMapToLorraTiaDB;
            var matterProp = TableMap.GetTableMap("Matter");
            var matterTable = new ViewSql.Table
            {
                CurrentTable = matterProp,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            matterTable.Fields.AddRange(DomainCommon.CreateField(new string[] {
                    "matter"
                }, matterModel, maps));

            viewSql.Tables.Add(matterTable);

            LawCodeModel lawCodeModel = new LawCodeModel();
            maps = LawCodeModelMap.LawCodeModelMapToLorraTiaDB;
            var LawCodeProp = TableMap.CopyTableMap("LawCode", "LAWCODE", "noteType");
            var lawCodeTable = new ViewSql.Table
            {
                CurrentTable = LawCodeProp,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            lawCodeTable.Fields.AddRange(DomainCommon.CreateField(new string[] {
                    "description",
                    "codeType"
                }, lawCodeModel, maps));


            viewSql.Tables.Add(lawCodeTable);

            UserModel userModel = new UserModel();
            maps = UserModelMap.UserModelMapToLorraTiaDB;
            // The user table follows the same CopyTableMap pattern as LawCode, copied from the
            // "User" map with the arguments "LAWUSERS" and "lawUser".
            var lawUsersProp = TableMap.CopyTableMap("User", "LAWUSERS", "lawUser");
            var lawUsersTable = new ViewSql.Table
            {
                CurrentTable = lawUsersProp,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            lawUsersTable.Fields.AddRange(DomainCommon.CreateField(new string[] {
                    "username",
                    "firstname",
                    "lastname"
                }, userModel , maps));

            viewSql.Tables.Add(lawUsersTable);

            GetFilterMap(viewSql);

            return viewSql;
        }

        /// <summary>
        /// Marks a field as simply filterable when its FieldName is caseNum, phone or type,
        /// checking every field of every table, joined ones included. The comparison is exact and
        /// case-sensitive, so a field named "Phone" would stay unflagged. Flags are only ever
        /// switched on here, never off.
        /// </summary>
        static void GetFilterMap(ViewSql viewSql)
        {
            string[] filterableFields = { "caseNum", "phone", "type" };
            foreach (ViewSql.Table table in viewSql.Tables)
            {
                foreach (ViewSql.Table.Field field in table.Fields)
                {
                    if (filterableFields.Contains(field.FieldName))
                    {
                        field.isSimpleFilterable = true;
                    }
                }
            }
        }
    }
}
