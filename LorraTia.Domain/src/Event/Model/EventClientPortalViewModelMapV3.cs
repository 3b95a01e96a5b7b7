/*
 * Builds ViewSql query descriptions for client portal events in three shapes: a list, a uid-only
 * list and a detail view. The list shape takes a UserViewModel and appends calculated fields to
 * the contact table, adding a time ticket lookup only when the user's company has accounting
 * access. The uid-only shape holds just the event table with a single field. The detail shape has
 * the event, contact and matter tables plus six copies of the law code table. Each method ends
 * with GetFilterMap, which marks a fixed set of event field names as simple-filterable on whatever
 * tables were added.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.LawNote.Model;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Event.Model
{
    /// <summary>
    /// Stateless; each method creates a new ViewSql with new table objects on every call.
    /// </summary>
    public static class EventClientPortalViewModelMapV3
    {
        /// <summary>
        /// Gets the event view sql for Client portal list
        /// </summary>
        /// <returns></returns>
        public static ViewSql GetModelMap_ForListV3(UserViewModel uvm)
        {
            // Tables starts empty, and the event table is added first as the main table.
            var viewSql = new ViewSql
            {
                Tables = new List<ViewSql.Table>()
            };
            var eventModel = new EventModel();
            var eventModelMapToLorraTiaDB = EventModelMap.EventModelMapToLorraTiaDB;

            const string tableRef = "Event";
            var eventTableProperties = TableMap.GetTableMap(tableRef);
            var eventTable = new ViewSql.Table
            {
                TableRefName = tableRef,
                CurrentTable = eventTableProperties,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };


            // These are the same 28 literal event field names as the non-V3 list shape, and five
            // of them are later flagged filterable.
            eventTable.Fields.AddRange(DomainCommon.CreateField(new[]
            {
                "uid",
                "who",
                "title",
                "when",
                "where",
                "caseNum",
                "contactNum",
                "duration",
                "time",
                "note",
                "contactUid",
                "matterUid",
                "priority",
                "type",
                "status",
                "cpShare",
                "timeStamp",
                "reminder1",
                "reminder2",
                "parent",
                "eventNo",
                "alarmMins",
                "sendNameReminder",
                "banner",
                "appOperator",
                "entry",
                "rule",
                "billStatus"
            }, eventModel, eventModelMapToLorraTiaDB));
            viewSql.Tables.Add(eventTable);

            var contactModel = new ContactModel();
            var contactModelMapToLorraTiaDB = ContactModelMap.ContactModelMapToLorraTiaDB;
            var contactTableProperties = TableMap.GetTableMap("Contact");
            var contactTable = new ViewSql.Table
            {
                CurrentTable = contactTableProperties,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            // The contact fields are created first, and the calculated fields below are appended
            // to this same table before it is added to viewSql.
            contactTable.Fields.AddRange(DomainCommon.CreateField(new[]
            {
                "lastname",
                "firstname"
            }, contactModel, contactModelMapToLorraTiaDB));


            // The two calculated name fields are always appended to the contact table, with
            // isCalculated set and isSimpleFilterable false. Their names are not in the filter
            // list, so GetFilterMap leaves them false.
            var calcFields = new List<ViewSql.Table.Field>()
            {
                new ViewSql.Table.Field
                {
                    DBFieldName = "''",
                    FieldName = "calcFirstNameLastName",
                    FieldType = DbType.AnsiString,
                    isSimpleFilterable = false,
                    isCalculated = true
                },
                new ViewSql.Table.Field
                {
                    DBFieldName = "''",
                    FieldName = "calcLastNameFirstName",
                    FieldType = DbType.AnsiString,
                    isSimpleFilterable = false,
                    isCalculated = true
                }
            };
            // uvm is dereferenced here, so a null uvm or userCompany throws NullReferenceException
            // before the contact table is added. Without accounting access only the two name
            // fields are appended; with it, calcTimeticket_uid is appended as a third.
            if (uvm.userCompany.hasAccountingAccess)
            {
                // DBFieldName is a scalar subquery. It selects the time ticket uid column from the
                // TimeTicket table where that table's abdb_uid column equals CONCAT of the literal
                // '02' and the column looked up under the uid key, qualified with the Event table
                // alias so it correlates with the outer row. LIMIT 1 keeps the result to at most
                // one row, and with no match the subquery yields NULL. For example, a uid column
                // holding 57 is compared against '0257'.
                calcFields.Add(new ViewSql.Table.Field
                {
                    DBFieldName =
                        "(select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " +
                        TableMap.GetTableMap("TimeTicket").DBTableName + " where " +
                        TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('02' , " +
                        TableMap.GetTableMap("Event").DBTableAlias + "." +
                        LawNoteModelMap.LawNoteModelMapToLorraTiaDB[nameof(EventModel.uid)] + ") LIMIT 1)",
                    FieldName = "calcTimeticket_uid",
                    FieldType = DbType.AnsiString,
                    isSimpleFilterable = false,
                    isCalculated = true
                });
            }

            // Appended after the CreateField fields, so the calculated fields come last in the
            // contact table's field list.
            contactTable.Fields.AddRange(calcFields);
            // The contact table is added only now, after its calculated fields, so it sits second
            // in Tables, after the event table.
            viewSql.Tables.Add(contactTable);

            var matterModel = new MatterModel();
            var matterModelMapToLorraTiaDB = MatterModelMap.MatterModelMapToLorraTiaDB;
            var matterTableProperties = TableMap.GetTableMap("Matter");
            var matterTable = new ViewSql.Table
            {
                CurrentTable = matterTableProperties,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            // Matter contributes only the matter field and is added third.
            matterTable.Fields.AddRange(DomainCommon.CreateField(new[]
            {
                "matter"
            }, matterModel, matterModelMapToLorraTiaDB));
            viewSql.Tables.Add(matterTable);

            // Runs last so that every table, including the calculated contact fields, is scanned.
            GetFilterMap(viewSql);
            return viewSql;
        }

        /// <summary>
        /// Gets the event view sql for Client portal list
        /// </summary>
        /// <returns></returns>
        public static ViewSql GetModelMap_UidListV3(UserViewModel uvm)
        {
            // Builds just the main event table, with no contact, matter or law code tables.
            var viewSql = new ViewSql
            {
                Tables = new List<ViewSql.Table>()
            };
            var eventModel = new EventModel();
            var eventModelMapToLorraTiaDB = EventModelMap.EventModelMapToLorraTiaDB;

            const string tableRef = "Event";
            var eventTableProperties = TableMap.GetTableMap(tableRef);
            var eventTable = new ViewSql.Table
            {
                TableRefName = tableRef,
                CurrentTable = eventTableProperties,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };


            // The single uid field is not in the filter list, so GetFilterMap below flags nothing
            // in this shape.
            eventTable.Fields.AddRange(DomainCommon.CreateField(new[]
            {
                nameof(EventModel.uid)
            }, eventModel, eventModelMapToLorraTiaDB));
            viewSql.Tables.Add(eventTable);

            GetFilterMap(viewSql);
            return viewSql;
        }

        /// <summary>
        /// Gets the event view sql for Client portal detail
        /// </summary>
        /// <returns></returns>
        public static ViewSql GetModelMap_ForDetailV3()
        {
            // Unlike the list shape, this takes no user, so no calculated fields are added; the
            // result holds the event, contact and matter tables and six law code tables, nine in
            // all.
            var viewSql = new ViewSql
            {
                Tables = new List<ViewSql.Table>()
            };
            var eventModel = new EventModel();
            var eventModelMapToLorraTiaDB = EventModelMap.EventModelMapToLorraTiaDB;

            const string tableRef = "Event";
            var eventTableProperties = TableMap.GetTableMap(tableRef);
            var eventTable = new ViewSql.Table
            {
                TableRefName = tableRef,
                CurrentTable = eventTableProperties,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };


            // The same 18 event fields as the non-V3 detail shape, named with nameof so property
            // renames carry through.
            eventTable.Fields.AddRange(DomainCommon.CreateField(new[]
            {
                nameof(EventModel.uid),
                nameof(EventModel.who),
                nameof(EventModel.title),
                nameof(EventModel.when),
                nameof(EventModel.where),
                nameof(EventModel.caseNum),
                nameof(EventModel.contactNum),
                nameof(EventModel.duration),
                nameof(EventModel.time),
                nameof(EventModel.note),
                nameof(EventModel.contactUid),
                nameof(EventModel.matterUid),
                nameof(EventModel.priority),
                nameof(EventModel.type),
                nameof(EventModel.status),
                nameof(EventModel.cpShare),
                nameof(EventModel.appOperator),
                nameof(EventModel.timeStamp)
            }, eventModel, eventModelMapToLorraTiaDB));
            viewSql.Tables.Add(eventTable);

            var contactModel = new ContactModel();
            var contactModelMapToLorraTiaDB = ContactModelMap.ContactModelMapToLorraTiaDB;
            var contactTableProperties = TableMap.GetTableMap("Contact");
            var contactTable = new ViewSql.Table
            {
                CurrentTable = contactTableProperties,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            contactTable.Fields.AddRange(DomainCommon.CreateField(new[]
            {
                "lastname",
                "firstname"
            }, contactModel, contactModelMapToLorraTiaDB));
            viewSql.Tables.Add(contactTable);

            var matterModel = new MatterModel();
            var matterModelMapToLorraTiaDB = MatterModelMap.MatterModelMapToLorraTiaDB;
            var matterTableProperties = TableMap.GetTableMap("Matter");
            var matterTable = new ViewSql.Table
            {
                CurrentTable = matterTableProperties,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            matterTable.Fields.AddRange(DomainCommon.CreateField(new[]
            {
                "matter"
            }, matterModel, matterModelMapToLorraTiaDB));
            viewSql.Tables.Add(matterTable);

            // One LawCodeModel and map serve all six law code tables, and each table takes
            // description, codeType and color.
            var lawCodeModel = new LawCodeModel();
            var lawCodeModelMapToLorraTiaDB = LawCodeModelMap.LawCodeModelMapToLorraTiaDB;
            // Each CopyTableMap call labels a copy of the LawCode table and pairs it with an event
            // field name: where, type, status, who, priority and, for LAWCODE_WHAT, title.
            var lawCodeTypeWhereProperties = TableMap.CopyTableMap("LawCode", "LAWCODE_WHERE", "where");
            var lawCodeTypeWhereTable = new ViewSql.Table
            {
                CurrentTable = lawCodeTypeWhereProperties,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            lawCodeTypeWhereTable.Fields.AddRange(DomainCommon.CreateField(new[]
            {
                nameof(LawCodeListView.description),
                nameof(LawCodeListView.codeType),
                nameof(LawCodeListView.color)
            }, lawCodeModel, lawCodeModelMapToLorraTiaDB));
            viewSql.Tables.Add(lawCodeTypeWhereTable);

            var lawCodeTypeProperties = TableMap.CopyTableMap("LawCode", "LAWCODE_TYPE", "type");
            var lawCodeTypeTable = new ViewSql.Table
            {
                CurrentTable = lawCodeTypeProperties,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            lawCodeTypeTable.Fields.AddRange(DomainCommon.CreateField(new[]
            {
                nameof(LawCodeListView.description),
                nameof(LawCodeListView.codeType),
                nameof(LawCodeListView.color)
            }, lawCodeModel, lawCodeModelMapToLorraTiaDB));
            viewSql.Tables.Add(lawCodeTypeTable);

            var lawCodeStatusProperties = TableMap.CopyTableMap("LawCode", "LAWCODE_STATUS", "status");
            var lawCodeStatusTable = new ViewSql.Table
            {
                CurrentTable = lawCodeStatusProperties,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            lawCodeStatusTable.Fields.AddRange(DomainCommon.CreateField(new[]
            {
                nameof(LawCodeListView.description),
                nameof(LawCodeListView.codeType),
                nameof(LawCodeListView.color)
            }, lawCodeModel, lawCodeModelMapToLorraTiaDB));
            viewSql.Tables.Add(lawCodeStatusTable);

            var lawCodeWhoProperties = TableMap.CopyTableMap("LawCode", "LAWCODE_WHO", "who");
            var lawCodeWhoTable = new ViewSql.Table
            {
                CurrentTable = lawCodeWhoProperties,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            lawCodeWhoTable.Fields.AddRange(DomainCommon.CreateField(new[]
            {
                nameof(LawCodeListView.description),
                nameof(LawCodeListView.codeType),
                nameof(LawCodeListView.color)
            }, lawCodeModel, lawCodeModelMapToLorraTiaDB));
            viewSql.Tables.Add(lawCodeWhoTable);


            var lawCodePriorityProperties = TableMap.CopyTableMap("LawCode", "LAWCODE_PRIORITY", "priority");
            var lawCodePriorityTable = new ViewSql.Table
            {
                CurrentTable = lawCodePriorityProperties,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            lawCodePriorityTable.Fields.AddRange(DomainCommon.CreateField(new[]
            {
                nameof(LawCodeListView.description),
                nameof(LawCodeListView.codeType),
                nameof(LawCodeListView.color)
            }, lawCodeModel, lawCodeModelMapToLorraTiaDB));
            viewSql.Tables.Add(lawCodePriorityTable);


            var lawCodeWhatProperties = TableMap.CopyTableMap("LawCode", "LAWCODE_WHAT", "title");
            var lawCodeWhatTable = new ViewSql.Table
            {
                CurrentTable = lawCodeWhatProperties,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            lawCodeWhatTable.Fields.AddRange(DomainCommon.CreateField(new[]
            {
                nameof(LawCodeListView.description),
                nameof(LawCodeListView.codeType),
                nameof(LawCodeListView.color)
            }, lawCodeModel, lawCodeModelMapToLorraTiaDB));
            viewSql.Tables.Add(lawCodeWhatTable);
            // Flags are set after all nine tables are added, and only the five event fields match,
            // because the law code, contact and matter field names are outside the filter list.
            GetFilterMap(viewSql);
            return viewSql;
        }

        /// <summary>
        /// Sets the filtermap of the table to filter in the sql.
        /// </summary>
        /// <param name="viewSql"></param>
        private static void GetFilterMap(ViewSql viewSql)
        {
            // The filter names are all EventModel properties, but the loop below checks FieldName
            // on every table, not only the event table.
            string[] filterMap =
            {
                nameof(EventModel.who),
                nameof(EventModel.title),
                nameof(EventModel.where),
                nameof(EventModel.caseNum),
                nameof(EventModel.contactNum)
            };

            foreach (var t in viewSql.Tables)
            {
                foreach (var field in t.Fields)
                {
                    // Enumerable.Contains with the default comparer is case-sensitive and ordinal,
                    // so "Title" would not match "title".
                    if (filterMap.Contains(field.FieldName))
                    {
                        // The flag is only ever set to true; any other field keeps the value it
                        // was given at creation, so the calculated fields stay false.
                        field.isSimpleFilterable = true;
                    }
                }
            }
        }
    }
}
