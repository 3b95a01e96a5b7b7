/*
 * Builds the table-and-field descriptions (ViewSql) that the client portal uses to query events,
 * in a list shape and a richer detail shape. Each public method starts from an empty ViewSql and
 * adds the event table, flagged as the main table, followed by contact and matter tables. The
 * detail shape also adds six copies of the law code table. Field name lists become field objects
 * through DomainCommon.CreateField, which is given each model's map to database names. Both
 * methods end by calling GetFilterMap, which has to come last because it only marks fields on
 * tables already added.
 */
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.Matter.Model;

namespace LorraTia.Domain.Event.Model
{
    /// <summary>
    /// Holds no state; each call builds and returns a new ViewSql, so the list and detail methods
    /// can be called in any order.
    /// </summary>
    public static class EventClientPortalViewModelMap
    {
        /// <summary>
        /// Gets the event view sql for Client portal list
        /// </summary>
        /// <returns></returns>
        public static ViewSql GetModelMap_ForList()
        {
            // Tables starts empty, and the order of the Add calls below sets the order of tables
            // in the result, with the event table first.
            var viewSql = new ViewSql
            {
                Tables = new List<ViewSql.Table>()
            };
            var eventModel = new EventModel();
            var eventModelMapToLorraTiaDB = EventModelMap.EventModelMapToLorraTiaDB;

            // Only the event table gets a TableRefName; the contact and matter tables below carry
            // just their table map.
            const string tableRef = "Event";
            var eventTableProperties = TableMap.GetTableMap(tableRef);
            var eventTable = new ViewSql.Table
            {
                TableRefName = tableRef,
                CurrentTable = eventTableProperties,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };


            // The list shape asks for 28 event fields by literal string, so renaming an EventModel
            // property is not caught at compile time, unlike the nameof list in the detail method.
            // Five of these names (who, title, where, caseNum, contactNum) are later flagged by
            // GetFilterMap.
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

            // The contact table contributes only last and first name and, like the matter table,
            // is marked as not the main table.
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

            // Runs after all three tables are in place so the flags can reach every field; with
            // these lists only the five event fields match, since no contact or matter field name
            // is in the filter list.
            GetFilterMap(viewSql);
            return viewSql;
        }

        /// <summary>
        /// Gets the event view sql for Client portal detail
        /// </summary>
        /// <returns></returns>
        public static ViewSql GetModelMap_ForDetail()
        {
            // Starts the same way as the list shape: a new ViewSql with the event table as the
            // main table.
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


            // The detail shape asks for 18 event fields through nameof, so renaming an EventModel
            // property carries through here. It leaves out list-only fields such as the reminders,
            // parent, eventNo, banner, entry, rule and billStatus.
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

            // One LawCodeModel instance and map are passed to all six law code tables below, each
            // of which takes the same three fields.
            var lawCodeModel = new LawCodeModel();
            var lawCodeModelMapToLorraTiaDB = LawCodeModelMap.LawCodeModelMapToLorraTiaDB;
            // CopyTableMap is given the LawCode table, a distinct upper-case label for each copy,
            // and an event field name as the third argument. Here that name is where, and the
            // later copies use type, status, who, priority and title, so the same law code table
            // appears six times under different labels.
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


            // The title field is paired with the label LAWCODE_WHAT, the one copy whose label does
            // not repeat its field name.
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
            // As in the list shape, flags are set only after all nine tables have been added. The
            // law code fields description, codeType and color are not in the filter list, so they
            // keep the value CreateField gave them.
            GetFilterMap(viewSql);
            return viewSql;
        }


        /// <summary>
        /// Sets the filtermap of the table to filter in the sql.
        /// </summary>
        /// <param name="viewSql"></param>
        private static void GetFilterMap(ViewSql viewSql)
        {
            // All five filterable names come from EventModel, but matching is on FieldName alone
            // across every table, so a field on another table with the same name would also be
            // flagged.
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
                    // Enumerable.Contains on a string array uses default string equality, which is
                    // case-sensitive, so a field named "Who" would not match "who".
                    if (filterMap.Contains(field.FieldName))
                    {
                        // The flag is only ever set to true; fields not in the list keep whatever
                        // value they already had.
                        field.isSimpleFilterable = true;
                    }
                }
            }
        }
    }
}
