/*
 * Builds the ViewSql that describes the client portal's time-ticket view: a main TimeTicket table
 * plus TimeKeeper, Matter and Contact tables, each carrying the columns chosen here by model
 * property name. Each table pairs a table map from DataAccessLayer's TableMap with fields made by
 * DomainCommon.CreateField from a blank model and that model's map to the database. Once all four
 * tables are in place, GetFilterMap walks every field and marks the ticket, matter, client and
 * timekeeper numbers as simple-filterable.
 */
using LorraTia.DataAccessLayer.Models;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Domain.Common;

namespace LorraTia.Domain.TimeTicket.Model
{
    public static class TimeTicketClientPortalViewModelMap
    {
        /// <summary>
        /// Tables are appended in a fixed order with TimeTicket first, and the filter pass runs
        /// only after the last one, because it can flag only fields that are already in the list.
        /// </summary>
        public static ViewSql GetModelMap()
        {
            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            //TimeTicket Model
            var TimeTicketModel = new TimeTicketModel();
            var TimeTicketModelMapToDB = TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB;
            // The same string serves as the key for the table-map lookup and as TableRefName, so
            // the two cannot drift apart.
            var ttTable = "TimeTicket";
            var _TimeTicketTable = DataAccessLayer.Common.TableMap.GetTableMap(ttTable);
            // Only this entry is marked as the main table and given a TableRefName; the three
            // tables added after it leave TableRefName unset.
            ViewSql.Table TimeTicketTable = new ViewSql.Table()
            {
                TableRefName = ttTable,
                CurrentTable = _TimeTicketTable,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            // Property names come from nameof, so renaming or removing one of these
            // TimeTicketModel properties breaks the build here instead of leaving a field name
            // that no longer matches.
            TimeTicketTable.Fields.AddRange(
                DomainCommon.CreateField(new[]
                {
                    nameof(TimeTicketModel.uid),
                    nameof(TimeTicketModel.clientNum),
                    nameof(TimeTicketModel.matterNum),
                    nameof(TimeTicketModel.ticketNum),
                    nameof(TimeTicketModel.date),
                    nameof(TimeTicketModel.timeKeeper),
                    nameof(TimeTicketModel.hours),
                    nameof(TimeTicketModel.type),
                    nameof(TimeTicketModel.abdb_uid)
                }, TimeTicketModel, TimeTicketModelMapToDB));
            viewSql.Tables.Add(TimeTicketTable);

            //TimeKeeper Model
            var TimeKeeperModel = new TimeKeeper.Model.TimeKeeperModel();
            var TimeKeeperModelMapToDB = TimeKeeper.Model.TimeKeeperModelMap.TimeKeeperModelMapToLorraTiaDB;

            var _TimeKeeperTable = DataAccessLayer.Common.TableMap.GetTableMap("TimeKeeper");
            ViewSql.Table TimeKeeperTable = new ViewSql.Table()
            {
                CurrentTable = _TimeKeeperTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            TimeKeeperTable.Fields.AddRange(
                DomainCommon.CreateField(new[]
                {
                    nameof(TimeKeeperModel.lastName),
                    nameof(TimeKeeperModel.firstName)
                }, TimeKeeperModel, TimeKeeperModelMapToDB));
            viewSql.Tables.Add(TimeKeeperTable);

            //Matter Model
            var MatterModel = new Matter.Model.MatterModel();
            var MatterModelMapToDB = Matter.Model.MatterModelMap.MatterModelMapToLorraTiaDB;

            // Matter and Contact come from CopyTableMap with the strings shown, whereas TimeTicket
            // and TimeKeeper use GetTableMap.
            var _MatterTable = DataAccessLayer.Common.TableMap.CopyTableMap("Matter", "MATTERS", "matters");
            ViewSql.Table MatterTable = new ViewSql.Table()
            {
                CurrentTable = _MatterTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            // This portal view takes pk, uid and matter from Matter; Contact below contributes
            // only uid.
            MatterTable.Fields.AddRange(
                DomainCommon.CreateField(new[]
                {
                    nameof(MatterModel.pk),
                    nameof(MatterModel.uid),
                    nameof(MatterModel.matter)
                }, MatterModel, MatterModelMapToDB));
            viewSql.Tables.Add(MatterTable);

            //Contact Model
            var ContactModel = new Contact.Model.ContactModel();
            var ContactModelMapToDB = Contact.Model.ContactModelMap.ContactModelMapToLorraTiaDB;

            var _ContactTable = DataAccessLayer.Common.TableMap.CopyTableMap("Contact", "CLIENTS", "clients");
            ViewSql.Table ContactTable = new ViewSql.Table()
            {
                CurrentTable = _ContactTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            ContactTable.Fields.AddRange(
                DomainCommon.CreateField(new[]
                {
                    nameof(ContactModel.uid)
                }, ContactModel, ContactModelMapToDB));
            viewSql.Tables.Add(ContactTable);

            // Runs after all Tables.Add calls because it edits the fields in place and returns
            // nothing, so a table added after this line would get no filter flags.
            GetFilterMap(viewSql);
            return viewSql;
        }

        static void GetFilterMap(ViewSql viewSql)
        {
            var simpleFilterableFields = new[] { nameof(TimeTicketModel.ticketNum), nameof(TimeTicketModel.matterNum), nameof(TimeTicketModel.clientNum), nameof(TimeTicketModel.timeKeeper) };
            foreach (var table in viewSql.Tables)
            {
                foreach (var field in table.Fields)
                {
                    // The test covers every table, not just TimeTicket, and is an exact,
                    // case-sensitive string match, so any field whose FieldName equals one of the
                    // four names is flagged; this pass never clears a flag.
                    if (simpleFilterableFields.Contains(field.FieldName))
                    {
                        field.isSimpleFilterable = true;
                    }
                }
            }
        }
    }
}
