/*
 * Assembles the ViewSql used by the mobile time-ticket view: a main TimeTicket table joined with
 * TimeKeeper, Matter and Contact entries, each listing the model properties it exposes. Every
 * entry pairs a table map from TableMap with fields built by DomainCommon.CreateField from a blank
 * model and its database map. The main table carries a wide set of ticket columns, including
 * activity and task codes, text, the hold flag, flat rate amount and the UTC calculation
 * timestamp, while Matter and Contact each add only uid. GetFilterMap then marks the number and
 * timekeeper fields as simple-filterable.
 */
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;

namespace LorraTia.Domain.TimeTicket.Model
{
    public static class TimeTicketMobileViewModelMap
    {
        /// <summary>
        /// Each call builds a new ViewSql and Tables list, filled in the order TimeTicket,
        /// TimeKeeper, Matter, Contact, before any filter flags are set.
        /// </summary>
        public static ViewSql GetModelMap()
        {
            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            //TimeTicket Model
            var TimeTicketModel = new TimeTicketModel();
            var TimeTicketModelMapToDB = TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB;
            var ttTable = "TimeTicket";
            var _TimeTicketTable = DataAccessLayer.Common.TableMap.GetTableMap(ttTable);
            // isMainTable is true on this entry alone, and only this entry gets a TableRefName,
            // taken from the same string used for the lookup.
            ViewSql.Table TimeTicketTable = new ViewSql.Table()
            {
                TableRefName = ttTable,
                CurrentTable = _TimeTicketTable,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            // Fields are named with nameof against TimeTicketModel, so these strings track the
            // property names; calcTimeStampUTC is included but its local-time counterpart is not.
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
                    nameof(TimeTicketModel.flatRateAmount),
                    nameof(TimeTicketModel.onHold),
                    nameof(TimeTicketModel.activityCode),
                    nameof(TimeTicketModel.taskCode),
                    nameof(TimeTicketModel.text),
                    nameof(TimeTicketModel.abdb_uid),
                    nameof(TimeTicketModel.calcTimeStampUTC)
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

            // Matter and Contact use CopyTableMap with the strings passed as written, whereas
            // TimeTicket and TimeKeeper use GetTableMap.
            var _MatterTable = DataAccessLayer.Common.TableMap.CopyTableMap("Matter", "MATTERS", "matters");
            ViewSql.Table MatterTable = new ViewSql.Table()
            {
                CurrentTable = _MatterTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            // Only uid is taken from Matter in this view.
            MatterTable.Fields.AddRange(
                DomainCommon.CreateField(new[]
                {
                    nameof(MatterModel.uid)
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

            // Must follow the last Tables.Add: the pass changes existing fields in place, and any
            // table added afterwards stays unflagged.
            GetFilterMap(viewSql);
            return viewSql;
        }

        static void GetFilterMap(ViewSql viewSql)
        {
            // The four names are matched against FieldName with exact, case-sensitive equality.
            var simpleFilterableFields = new[] { nameof(TimeTicketModel.ticketNum), nameof(TimeTicketModel.matterNum), nameof(TimeTicketModel.clientNum), nameof(TimeTicketModel.timeKeeper) };
            foreach (var table in viewSql.Tables)
            {
                foreach (var field in table.Fields)
                {
                    // Every table's fields are scanned, so a matching name in TimeKeeper, Matter
                    // or Contact would be flagged too; flags are only ever set, never cleared.
                    if (simpleFilterableFields.Contains(field.FieldName))
                    {
                        field.isSimpleFilterable = true;
                    }
                }
            }
        }
    }
}
