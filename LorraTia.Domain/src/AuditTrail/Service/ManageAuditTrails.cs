/*
 * Reads audit trail records over the current user's company connection and writes accounting audit
 * entries. Each read first resolves the connection from the UserViewModel. It then gets a
 * SelectStmt from the law or accounting model map, runs it through RunSQLQuery and maps the rows
 * to models. Finally it fills in calculated local and UTC timestamps using the company's
 * TimeZoneOffset_DbToUTC. The paged reads also run a count on the same statement to set
 * paging.totalRecordCount, and the type and uid lookups add a correlated subquery that returns one
 * matching time ticket uid as calcTimeticket_uid.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.AuditTrail.Model;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Contact.Service;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Domain.TimeTicket.Model;

namespace LorraTia.Domain.AuditTrail.Service
{
    public class ManageAuditTrails : IManageAuditTrails
    {
        /// <summary>
        /// Resolves the per-user ConnectionInfo that every method here passes to the query and
        /// command objects.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        private IManageMatters manageMatters = new ManageMatters();

        private IManageContacts manageContacts = new ManageContacts();

        /// <summary>
        /// Returns one page of law audit entries when paging is given, or every row the map selects
        /// when paging is null; the empty modelFilterClause leaves all filtering to the map and
        /// paging.
        /// </summary>
        public List<AuditTrailLawModel> GetAuditTrailsLaw(UserViewModel uvm, Paging paging)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            string modelFilterClause = "";

            SelectStmt SQL = AuditTrailLawModelMap.mapAuditTrailModelToDB(uvm, modelFilterClause, paging);

            LorraTia.DataAccessLayer.Query.Common dbCommand = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);
            List<Dictionary<string, string>> rec_dbFields =
                new RunSQLQuery().GetAll(SQL, connectionInfo, (ICollection<SqlParams>)SQL.paramList);
            List<AuditTrailLawModel> entities = AuditTrailLawModelMap.mapDBToAuditTrailModel(rec_dbFields);

            // The count runs after the rows are fetched and reuses the same SelectStmt object and
            // paramList, handed first to GetRecordCount, so the total is counted with the same
            // filter parameters as the page.
            if (paging != null)
            {
                AuditTrailLawModelMap.GetRecordCount(SQL);
                int totalCount = dbCommand.ScalarQueryAbacusDB<int>(SQL.GetSQL(), SQL.paramList);
                paging.totalRecordCount = totalCount;
            }

            // Timestamps are calculated only after mapping, so every returned entity carries
            // calcTimeStampLocal and calcTimeStampUTC.
            processCalcFields(uvm, entities);

            return entities;
        }
        
        /// <summary>
        /// Same flow as GetAuditTrailsLaw but for accounting entries, whose local timestamp comes
        /// from entryDate rather than modifiedDate.
        /// </summary>
        public List<AuditTrailAcctgModel> GetAuditTrailsAcctg(UserViewModel uvm, Paging paging)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            string modelFilterClause = "";

            SelectStmt SQL = AuditTrailAcctgModelMap.mapAuditTrailModelToDB(uvm, modelFilterClause, paging);

            LorraTia.DataAccessLayer.Query.Common dbCommand = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);
            List<Dictionary<string, string>> rec_dbFields =
                new RunSQLQuery().GetAll(SQL, connectionInfo, (ICollection<SqlParams>)SQL.paramList);
            List<AuditTrailAcctgModel> entities = AuditTrailAcctgModelMap.mapDBToAuditTrailModel(rec_dbFields);

            if (paging != null)
            {
                AuditTrailAcctgModelMap.GetRecordCount(SQL);
                int totalCount = dbCommand.ScalarQueryAbacusDB<int>(SQL.GetSQL(), SQL.paramList);
                paging.totalRecordCount = totalCount;
            }
            processCalcFields(uvm, entities);

            return entities;
        }

        public List<AuditTrailLawModel> GetAuditTrailsByType(UserViewModel uvm, string type)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            Dictionary<string, string> vsMapToLorraTiaDB = AuditTrailLawModelMap.AuditTrailModelMapToLorraTiaDB;

            // A single case-insensitive equality on the type column, wrapped in its own
            // parentheses; the same list is later passed to GetAll as the query parameters.
            List<SqlParams> where = new List<SqlParams>
            {
                new SqlParams{paramName = vsMapToLorraTiaDB["type"], paramValue = type,
                    operation = "=", openParen = true, closeParen = true , CaseSensitive = false},
            };

            string Join = "";
            SelectStmt SQL = AuditTrailLawModelMap.mapAuditTrailModelToDB(where, Join);

            // Appends a scalar subquery where a time ticket matches when its abdb_uid equals '04'
            // followed by the audit trail uid, so uid 123 pairs with abdb_uid 04123. LIMIT 1 keeps
            // the column to one value when several tickets match, and no match leaves it null.
            SQL.Select +=
            ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " + TableMap.GetTableMap("TimeTicket").DBTableName +
            " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('04' , " + TableMap.GetTableMap("AuditTrail").DBTableAlias + "." + AuditTrailLawModelMap.AuditTrailModelMapToLorraTiaDB["uid"] + ") LIMIT 1) as calcTimeticket_uid ";

            List<Dictionary<string, string>> rec_dbFields =
                new RunSQLQuery().GetAll(SQL, connectionInfo, where);
            List<AuditTrailLawModel> entities = AuditTrailLawModelMap.mapDBToAuditTrailModel(rec_dbFields);

            processCalcFields(uvm, entities);

            return entities;
        }

        /// <summary>
        /// Looks up one law audit entry by exact, case-sensitive uid; returns null when no row
        /// matches, since FirstOrDefault yields null and processCalcFieldLaw skips a null model.
        /// </summary>
        public AuditTrailLawModel GetAuditTrailByUid(UserViewModel uvm, string uid)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            Dictionary<string, string> vsMapToLorraTiaDB = AuditTrailLawModelMap.AuditTrailModelMapToLorraTiaDB;

            List<SqlParams> where = new List<SqlParams>
            {
                new SqlParams{paramName = vsMapToLorraTiaDB["uid"], paramValue = uid,
                    operation = "=", openParen = true, closeParen = true , CaseSensitive = true},
            };

            string Join = "";
            SelectStmt SQL = AuditTrailLawModelMap.mapAuditTrailModelToDB(where, Join);

            // The time ticket subquery is added only for companies with accounting access, so
            // calcTimeticket_uid is not selected for others.
            if (uvm.userCompany.hasAccountingAccess)
            {
                SQL.Select +=
                ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " + TableMap.GetTableMap("TimeTicket").DBTableName +
                " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('04' , " + TableMap.GetTableMap("AuditTrail").DBTableAlias + "." + AuditTrailLawModelMap.AuditTrailModelMapToLorraTiaDB["uid"] + ") LIMIT 1) as calcTimeticket_uid ";
            }

            List<Dictionary<string, string>> rec_dbFields =
                new RunSQLQuery().GetAll(SQL, connectionInfo, where);
            AuditTrailLawModel entity = AuditTrailLawModelMap.mapDBToAuditTrailModel(rec_dbFields).FirstOrDefault();

            processCalcFieldLaw(uvm, entity);

            return entity;
        }

        /// <summary>
        /// Applies the accounting defaults to insertModel in place, inserts it and returns that
        /// same object with the defaults set.
        /// </summary>
        public AuditTrailAcctgModel SaveAuditTrailAcctg(UserViewModel uvm, AuditTrailAcctgModel insertModel, JSResponse<AuditTrailAcctgModel> jsr)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            AuditTrailAcctgModelMap.MapAuditTrailDefaults(uvm, insertModel);

            InsertStmt SQL = AuditTrailAcctgModelMap.mapInsert(insertModel);

            LorraTia.DataAccessLayer.Commands.Common commandDB = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);
            var results = commandDB.InsertAbacusDB(SQL.GetSQL(), SQL.paramList, AuditTrailAcctgModelMap.currentTable, "None");

            return insertModel;
        }

        //helper functions
        private void processCalcFields(UserViewModel uvm, List<AuditTrailLawModel> newList)
        {
            foreach (var item in newList)
            {
                processCalcFieldLaw(uvm, item);
            }
        }

        private void processCalcFields(UserViewModel uvm, List<AuditTrailAcctgModel> newList)
        {
            foreach (var item in newList)
            {
                processCalcFieldAcctg(uvm, item);
            }
        }

        /// <summary>
        /// Sets calcTimeStampLocal to modifiedDate and shifts it by TimeZoneOffset_DbToUTC minutes
        /// for calcTimeStampUTC, so an offset of 300 turns a modifiedDate of 10:00 into 15:00 UTC.
        /// A null model is skipped; a non-null one needs a modifiedDate value for .Value to read.
        /// </summary>
        private void processCalcFieldLaw(UserViewModel uvm, AuditTrailLawModel model)
        {
            if (model != null)
            {
                model.calcTimeStampLocal = model.modifiedDate;
                model.calcTimeStampUTC = model.calcTimeStampLocal.Value.AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC);
            }
        }

        /// <summary>
        /// The accounting counterpart takes the local time from entryDate and shifts it the same
        /// way, so an entryDate of 08:00 with an offset of -60 gives 07:00 UTC.
        /// </summary>
        private void processCalcFieldAcctg(UserViewModel uvm, AuditTrailAcctgModel model)
        {
            if (model != null)
            {
                model.calcTimeStampLocal = model.entryDate;
                model.calcTimeStampUTC = model.calcTimeStampLocal.Value.AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC);
            }
        }
    }
}
