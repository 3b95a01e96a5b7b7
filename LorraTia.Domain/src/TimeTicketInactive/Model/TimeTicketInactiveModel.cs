/*
 * Lets inactive time tickets reuse what is built for active ones. TimeTicketInactiveModel inherits
 * every time ticket field. TimeTicketInactiveModelMap takes the filter statement built for time
 * tickets and points its WHERE text at the inactive table's alias.
 * TimeTicketInactiveMobileViewModelMap assembles a ViewSql of the inactive table plus a matter and
 * a contact table, each of those adding its uid, with four ticket columns open to simple
 * filtering.
 */
using System.Collections.Generic;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicketInactive.Model
{
    /// <summary>An inactive time ticket: a time ticket row kept in the inactive tickets table.</summary>
    public class TimeTicketInactiveModel : TimeTicketModel
    {
    }

    public class TimeTicketInactiveViewModel
    {
        public TimeTicketInactiveModel timeTicketInactive { get; set; }
    }

    public static class TimeTicketInactiveModelMap
    {
        /// <summary>
        /// Looked up once, when the class is first used; its DBTableAlias is the alias the filter
        /// rewrite below puts in.
        /// </summary>
        public static TableProperties currentTable = TableMap.GetTableMap("TimeTicketInactive");

        /// <summary>The time ticket filters on calculated fields, aimed at the inactive tickets table.</summary>
        public static SelectStmt processFiltersOnCalcFields(UserViewModel uvm, Paging paging)
        {
            // The time ticket builder writes its conditions against the time ticket table's alias;
            // a null statement, or one with no WHERE, is passed back unchanged.
            SelectStmt stmt = TimeTicketModelMap.processFiltersOnCalcFields(uvm, paging);
            // Plain text replacement of every "alias." prefix in Where: if the aliases were tt and
            // tti, "tt.hours > 0" would become "tti.hours > 0". The other parts of the statement
            // are left as built.
            if (stmt != null && stmt.Where != null)
                stmt.Where = stmt.Where.Replace(TimeTicketModelMap.currentTable.DBTableAlias + ".", currentTable.DBTableAlias + ".");
            return stmt;
        }
    }

    /// <summary>
    /// Column set of the mobile listing of inactive tickets: the time ticket columns of the inactive
    /// table, with the uid of its matter and client.
    /// </summary>
    public static class TimeTicketInactiveMobileViewModelMap
    {
        public static ViewSql GetModelMap()
        {
            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            // An empty instance passed with the time ticket column map, so the fields below are
            // named by TimeTicketModel members, which the inactive model inherits.
            var timeTicketModel = new TimeTicketInactiveModel();
            ViewSql.Table mainTable = new ViewSql.Table
            {
                TableRefName = "TimeTicketInactive",
                CurrentTable = TableMap.GetTableMap("TimeTicketInactive"),
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            mainTable.Fields.AddRange(DomainCommon.CreateField(new[]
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
                nameof(TimeTicketModel.abdb_uid)
            }, timeTicketModel, TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB));
            viewSql.Tables.Add(mainTable);

            // The matter and contact tables are given no TableRefName and add only their uid
            // field.
            ViewSql.Table matterTable = new ViewSql.Table
            {
                CurrentTable = TableMap.CopyTableMap("Matter", "MATTERS", "matters"),
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            matterTable.Fields.AddRange(DomainCommon.CreateField(new[] { nameof(MatterModel.uid) }, new MatterModel(), MatterModelMap.MatterModelMapToLorraTiaDB));
            viewSql.Tables.Add(matterTable);

            ViewSql.Table contactTable = new ViewSql.Table
            {
                CurrentTable = TableMap.CopyTableMap("Contact", "CLIENTS", "clients"),
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            contactTable.Fields.AddRange(DomainCommon.CreateField(new[] { nameof(ContactModel.uid) }, new ContactModel(), ContactModelMap.ContactModelMapToLorraTiaDB));
            viewSql.Tables.Add(contactTable);

            // The loop covers every table, but only main-table fields bear these names, so 4 of
            // the 14 main fields become simple filters and neither uid field of matter or contact
            // does; names must match exactly.
            var filterable = new[] { nameof(TimeTicketModel.ticketNum), nameof(TimeTicketModel.matterNum), nameof(TimeTicketModel.clientNum), nameof(TimeTicketModel.timeKeeper) };
            foreach (var table in viewSql.Tables)
                foreach (var field in table.Fields)
                    if (System.Array.IndexOf(filterable, field.FieldName) >= 0)
                        field.isSimpleFilterable = true;
            // A new ViewSql is built on each call; nothing is cached.
            return viewSql;
        }
    }
}
