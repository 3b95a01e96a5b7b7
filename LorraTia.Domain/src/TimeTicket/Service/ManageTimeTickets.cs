/*
 * Reads, creates, updates, patches and deletes time tickets for one user, then tries to write an
 * accounting audit entry after each write. Each read builds a query from the ticket map, the
 * user's combined matter and ethical-wall restrictions and field-level restrictions. It adds a
 * computed local timestamp column, runs the query on the user's connection and maps the rows back
 * to models. Each write validates the model, runs a statement built by the map, and then reads the
 * row again through GetTimeTicketByUid, so the result and the audit show what the restricted query
 * returns. Inserts take a second step: a stored procedure assigns the ticket number once the row
 * exists.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.AuditTrail.Model;
using LorraTia.Domain.AuditTrail.Service;
using LorraTia.Domain.Common;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.QueryRestriction.Model;
using LorraTia.Domain.QueryRestriction.Service;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.TimeTicket.Validate;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Common;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using CommonDBCommands = LorraTia.DataAccessLayer.Commands.Common;

namespace LorraTia.Domain.TimeTicket.Service
{
    /// <summary>
    /// Each public method gets its connection info from the user view model it is passed, so no
    /// connection is held between calls.
    /// </summary>
    public class ManageTimeTickets : IManageTimeTickets
    {
        /// <summary>
        /// Within this class it is used only by GetConvertedSQL, to load the user's stored matter
        /// restriction.
        /// </summary>
        private IManageQueryRestriction manageQueryRestriction = new ManageQueryRestriction();
        /// <summary>
        /// Supplies the connection info that every database call in this class runs on.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        private static TableProperties currentTable = TableMap.GetTableMap("TimeTicket");

        /// <summary>
        /// Returns all tickets the user may see, with no parameter list, so only the combined
        /// restrictions and the field-level restrictions narrow the rows.
        /// </summary>
        public List<TimeTicketModel> GetTimeTickets(UserViewModel uvm)
        {
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // Joins the user's matter restriction and ethical-wall restriction into one filter for
            // the query. Both arguments guard against null restrictions with ?.
            var CombinedRestrictionSQLStatements =  DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL);

            // Null is passed for the parameter list, so the restriction text is the only filter
            // given to the query builder, and GetAll below is called without parameters to match.
            var baseQueryWMatter = TimeTicketModelMap.mapTimeTicketModelToDB(null, CombinedRestrictionSQLStatements);
            // Adds calcTimeStampLocal: the modified time, or the created time when that is null,
            // shifted by the gap between the session's local clock and UTC, counted in whole
            // minutes. For a session at UTC+5:30 the gap is day 0, hour 5, minute 30, so
            // (0*24+5)*60+30 = 330 minutes, and a stored 08:00 becomes 13:30. At UTC-5 it gives
            // -300, and 14:00 becomes 09:00.
            baseQueryWMatter.Select += ", COALESCE(UTCModifiedDate, UTCCreatedDate) + \r\n" +
               "               CAST(\r\n" +
               "                 (DATE_PART('day', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC')) * 24 +\r\n" +
               "               DATE_PART('hour', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC'))) *60 +\r\n" +
               "               DATE_PART('minute', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC')) \r\n" +
               "                 as integer  )   *interval '1 minute'  calcTimeStampLocal ";

            // Changes the query object in place, using the database column names for client and
            // matter. The ?? only replaces a mapped name that is null; a key absent from the
            // dictionary makes the indexer throw KeyNotFoundException before the call.
            DomainCommon.CreateRestrictions_FieldLevel(uvm, null, baseQueryWMatter, 
                                                                        TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["clientNum"] ?? "", 
                                                                        TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["matterNum"] ?? "",false);

            // Each row comes back as a dictionary from column name to string value, which
            // mapDBToTimeTicketModel turns into typed models.
            List<Dictionary<string, string>> dbTimeTickets = new RunSQLQuery().GetAll(baseQueryWMatter, connectionInfo);
            List<TimeTicketModel> convertedDBData = TimeTicketModelMap.mapDBToTimeTicketModel(dbTimeTickets);

            return convertedDBData;
        }
        /// <summary>
        /// Uses the same pipeline as GetTimeTickets, plus one case-sensitive equality condition on
        /// the matter column, so restrictions still apply on top of the matter match.
        /// </summary>
        public List<TimeTicketModel> GetTimeTicketsByMatterNum(UserViewModel uvm, string matterNum)
        {
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            Dictionary<string, string> TimeTicketMapToDB = TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB;
            // The same list goes to the query builder and to GetAll, so the condition placed in
            // the SQL and the value bound when it runs come from one object.
            List<SqlParams> paramList = new List<SqlParams>
            {
                new SqlParams { paramName = TimeTicketMapToDB["matterNum"], paramValue = matterNum, operation = "=", openParen = true, closeParen = true, CaseSensitive = true  }
            };
            string restriction = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL); 
            var baseQueryWMatter = TimeTicketModelMap.mapTimeTicketModelToDB(paramList, restriction);
            // This is the same computed calcTimeStampLocal column as in GetTimeTickets, so every
            // read method returns the same column set.
            baseQueryWMatter.Select += ", COALESCE(UTCModifiedDate, UTCCreatedDate) + \r\n" +
               "               CAST(\r\n" +
               "                 (DATE_PART('day', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC')) * 24 +\r\n" +
               "               DATE_PART('hour', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC'))) *60 +\r\n" +
               "               DATE_PART('minute', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC')) \r\n" +
               "                 as integer  )   *interval '1 minute'  calcTimeStampLocal ";
            DomainCommon.CreateRestrictions_FieldLevel(uvm, null, baseQueryWMatter,
                                                                        TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["clientNum"] ?? "",
                                                                        TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["matterNum"] ?? "",false);
            // Passing paramList here supplies the value for the matter condition added when the
            // query was built.
            List<Dictionary<string, string>> dbTimeTickets = new RunSQLQuery().GetAll(baseQueryWMatter, connectionInfo,paramList);
            return TimeTicketModelMap.mapDBToTimeTicketModel(dbTimeTickets);
        }
        /// <summary>
        /// Like GetTimeTicketsByMatterNum, but the single equality condition is on the client
        /// column, so it can return many tickets across that client's matters.
        /// </summary>
        public List<TimeTicketModel> GetTimeTicketByClientNum(UserViewModel uvm, string clientNum)
        {
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            Dictionary<string, string> TimeTicketMapToDB = TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB;
            List<SqlParams> paramList = new List<SqlParams>
            {
                new SqlParams { paramName = TimeTicketMapToDB["clientNum"], paramValue = clientNum, operation = "=", openParen = true, closeParen = true, CaseSensitive = true  }
            };
            // The same restriction text as in the other read methods, so a client match still
            // hides any matter the user is barred from.
            string restriction = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL);
            var baseQueryWMatter = TimeTicketModelMap.mapTimeTicketModelToDB(paramList, restriction); 

            baseQueryWMatter.Select += ", COALESCE(UTCModifiedDate, UTCCreatedDate) + \r\n" +
               "               CAST(\r\n" +
               "                 (DATE_PART('day', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC')) * 24 +\r\n" +
               "               DATE_PART('hour', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC'))) *60 +\r\n" +
               "               DATE_PART('minute', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC')) \r\n" +
               "                 as integer  )   *interval '1 minute'  calcTimeStampLocal ";
            DomainCommon.CreateRestrictions_FieldLevel(uvm, null, baseQueryWMatter,
                                                                        TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["clientNum"] ?? "",
                                                                        TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["matterNum"] ?? "",false);
            List<Dictionary<string, string>> dbTimeTickets = new RunSQLQuery().GetAll(baseQueryWMatter, connectionInfo,paramList);
            return TimeTicketModelMap.mapDBToTimeTicketModel(dbTimeTickets);
        }
        /// <summary>
        /// Finds one ticket by uid through the restricted query. A null result means either no such
        /// row or a row the user's restrictions hide. The update, patch and delete paths rely on
        /// that to refuse the request, and the write paths use it to return the stored state.
        /// </summary>
        public TimeTicketModel GetTimeTicketByUid(UserViewModel uvm, object uid)
        {
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            Dictionary<string, string> TimeTicketMapToDB = TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB;
            List<SqlParams> paramList = new List<SqlParams>
            {
                new SqlParams { paramName = TimeTicketMapToDB["uid"], paramValue = uid, operation = "=", openParen = true, closeParen = true, CaseSensitive = true  }
            };
            string restriction = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL); 
            var baseQueryWMatter = TimeTicketModelMap.mapTimeTicketModelToDB(paramList, restriction); 
            baseQueryWMatter.Select += ", COALESCE(UTCModifiedDate, UTCCreatedDate) + \r\n" +
               "               CAST(\r\n" +
               "                 (DATE_PART('day', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC')) * 24 +\r\n" +
               "               DATE_PART('hour', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC'))) *60 +\r\n" +
               "               DATE_PART('minute', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC')) \r\n" +
               "                 as integer  )   *interval '1 minute'  calcTimeStampLocal ";
            DomainCommon.CreateRestrictions_FieldLevel(uvm, null, baseQueryWMatter,
                                                                        TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["clientNum"] ?? "",
                                                                        TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["matterNum"] ?? "",false);
            List<Dictionary<string, string>> dbTimeTickets = new RunSQLQuery().GetAll(baseQueryWMatter, connectionInfo,paramList);
            // FirstOrDefault gives null when no row passes the filters. If more than one row came
            // back, only the first would be returned.
            return TimeTicketModelMap.mapDBToTimeTicketModel(dbTimeTickets).FirstOrDefault();
        }

        /// <summary>
        /// Builds a ticket with only the defaults MapTimeTicketDefaults sets for this user; nothing
        /// is read from or written to the database.
        /// </summary>
        public TimeTicketModel CreateDefaultTimeTicket(UserViewModel uvm)
        {
            var localTimeTicket = new TimeTicketModel();

            TimeTicketModelMap.MapTimeTicketDefaults(uvm, localTimeTicket);

            return localTimeTicket;
        }

        /// <summary>
        /// Applies the same defaults as CreateDefaultTimeTicket and wraps the result in the
        /// insert/update model, so callers get a pre-filled body to send back to SaveTimeTicket or
        /// PatchTimeTicket.
        /// </summary>
        public TimeTicketInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm)
        {
            var localTimeTicket = new TimeTicketModel();

            TimeTicketModelMap.MapTimeTicketDefaults(uvm, localTimeTicket);

            var returnModel = new TimeTicketInsertUpdateModel(localTimeTicket);

            return returnModel;
        }
        /// <summary>
        /// Insert path, in order: build the model, apply defaults, validate, insert, assign the
        /// ticket number by stored procedure, run FillNulls, read back, audit. An exception thrown
        /// after the insert leaves the new row in place.
        /// </summary>
        public TimeTicketModel SaveTimeTicket(UserViewModel uvm, TimeTicketInsertUpdateModel insertModel, JSResponse<TimeTicketModel> jsr)
        {
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            TimeTicketModel _tt = new TimeTicketModel(insertModel);

            // Defaults are applied before validation, so the validator checks the values that will
            // actually be written.
            TimeTicketModelMap.MapTimeTicketDefaults(uvm, _tt);

            Validate.IValidateTimeTicket validateTimeTicket = new ValidateTimeTicket();
            // The validator gets jsr along with the model. On a false result an ArgumentException
            // with a fixed message is thrown before anything is written.
            if (!validateTimeTicket.ValidateTimeTicketSave(uvm, _tt, jsr))
            {
                throw new System.ArgumentException("Time Ticket failed validation. ");
            }

            LorraTia.DataAccessLayer.Common.InsertStmt insertStmt = TimeTicketModelMap.mapInsert(_tt);
            CommonDBCommands dbCommands = new CommonDBCommands(connectionInfo);
            // The uid column name is passed along with the SQL, and the new row's key comes back
            // as an object, which is used both as the new uid and as the key for later lookups.
            var results = dbCommands.InsertAbacusDB(insertStmt.GetSQL(), insertStmt.paramList, TimeTicketModelMap.currentTable, TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"]);
            // Convert.ToInt64 turns the returned key object into the model's long uid.
            _tt.uid = Convert.ToInt64(results);

            //stored procedure assigns the ticket number
            List<SqlParams> paramListAbacusDB = new List<SqlParams> {
                new SqlParams() { paramName = "TimeTicketUid", paramValue =  Convert.ToInt32(results) },
                new SqlParams() { paramName = "MatterNum", paramValue = _tt.matterNum}
            };

            // This must run after the insert, because the procedure is keyed by the new row's uid
            // and its matter. Only the first returned row is read.
            var resultsSP = dbCommands.QueryAbacusSP("sp_WebAPI_AssignTicketNumber", paramListAbacusDB).FirstOrDefault();
            // An empty result, or a vttnum value that is not a whole number, throws. At this point
            // the row is already inserted but has no ticket number, as the message says.
            if (resultsSP == null || !(Int64.TryParse(resultsSP["vttnum"], out long spTicketNum)))
            {
                // Convert.ToInt32 in the parameter list above throws OverflowException for keys
                // above Int32.MaxValue; that happens after the insert has already run.
                throw new System.ArgumentException(
                    "Record Saved, but Ticket Number could not be assigned."
                    );
            }
            // Sets the number on the local model only; the returned model comes from the read-back
            // below.
            _tt.ticketNum = (int)spTicketNum;
            ManageCommon managecommon = new ManageCommon();
            // Runs on the new row's key after the ticket number is assigned, before the read-back,
            // so the returned model reflects whatever this call changes.
            var boolFillNulls = managecommon.FillNulls(uvm, TimeTicketModelMap.currentTable, TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"], results);

            // The read goes through the user's restrictions. If they hide the new row, the result
            // is null, the audit call below fails inside its own catch, and null is returned.
            TimeTicketModel returnObject = GetTimeTicketByUid(uvm, results);
            addRecordToAuditTrail(uvm, null, returnObject, (int)CrudAction.Add);

            return returnObject;
        }

        /// <summary>
        /// Full update: the stored row must be visible to the user. Ticket number, billing status,
        /// transaction ID and invoice number are copied from the stored row and are not taken from
        /// the caller.
        /// </summary>
        public TimeTicketModel SaveTimeTicket(UserViewModel uvm, long uid, TimeTicketInsertUpdateModel updateModel, JSResponse<TimeTicketModel> jsr)
        {
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            // Loaded before any change, both to confirm access and to serve as the before-image
            // for the update statement and the audit entry.
            var timeticketDB = GetTimeTicketByUid(uvm, uid);

            TimeTicketModel timeticketModel = new TimeTicketModel(updateModel);
            timeticketModel.uid = uid;

            // A missing row and a row hidden by restrictions both end here, which is why the
            // message mentions permission.
            if (timeticketDB == null)
            {
                throw new System.ArgumentException(
                    "Time Ticket Update failed validation.  No TimeTicket was found with the supplied ID.  You may not have permission to update this item."
                    );
            }
            // The stored row is passed in so defaults can draw on it. The false flag is the
            // difference from the patch path, which passes true.
            TimeTicketModelMap.MapTimeTicketDefaults(uvm, timeticketModel, timeticketDB, false);
            // These four fields are copied after defaults are applied and before validation, so
            // the caller cannot change them through a full update.
            timeticketModel.ticketNum = timeticketDB.ticketNum;
            timeticketModel.billingStatus = timeticketDB.billingStatus;
            timeticketModel.transID = timeticketDB.transID;
            timeticketModel.invoiceNum = timeticketDB.invoiceNum;

            Validate.IValidateTimeTicket validateTimeTicket = new ValidateTimeTicket();
            if (!validateTimeTicket.ValidateTimeTicketSave(uvm, timeticketModel, jsr))
            {
                throw new System.ArgumentException("Time Ticket failed validation. ");
            }

            // mapUpdate gets both the new model and the stored row, unlike the patch path, which
            // builds its update from a dictionary of the new model alone.
            UpdateStmt updateStmt = TimeTicketModelMap.mapUpdate(timeticketModel, timeticketDB);
            CommonDBCommands dbCommands = new CommonDBCommands(connectionInfo);
            var wasupdated = dbCommands.UpdateAbacusDBwParams(updateStmt.GetSQL(), updateStmt.paramList, TimeTicketModelMap.currentTable);
            ManageCommon managecommon = new ManageCommon();
            var boolFillNulls = managecommon.FillNulls(uvm, TimeTicketModelMap.currentTable, TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"], uid);
            // Read back after FillNulls, so the returned model and the audit after-image show the
            // row as stored.
            var timeticketUpdated = GetTimeTicketByUid(uvm, uid);
            // The before-image is the snapshot taken at the start of the method, not a fresh read,
            // so the audit compares the state at request time with the result.
            addRecordToAuditTrail(uvm, timeticketDB, timeticketUpdated, (int)CrudAction.Update);
            return timeticketUpdated;
        }
        /// <summary>
        /// The ticket must be visible through the user's restrictions before it is deleted; the
        /// result is whatever DeleteFromAbacusDB reports.
        /// </summary>
        public bool DeleteTimeTicket(UserViewModel uvm, object uid)
        {
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            var timeticketDB = GetTimeTicketByUid(uvm, uid);

            if (timeticketDB == null)
            {
                throw new System.ArgumentException(
                    "Time Ticket failed validation.  No Time Ticket was found with the supplied ID.  You may not have permission to delete this Time Ticket."
                    );

            }
            DeleteStmt deleteStmt = TimeTicketModelMap.mapDelete(uid);
            CommonDBCommands dbCommands = new CommonDBCommands(connectionInfo);
            // The audit call below runs whatever this returns, so a false result is still recorded
            // as a deletion.
            var wasdeleted = dbCommands.DeleteFromAbacusDB(deleteStmt.GetSQL(), uid);
            // Passing a null after-model sends the audit to its default branch, labelled Deleted,
            // and leaves the After text empty.
            addRecordToAuditTrail(uvm, timeticketDB, null, (int)CrudAction.Delete);

            return wasdeleted;
        }

        /// <summary>
        /// Insert by patch: it matches the first SaveTimeTicket step for step, except that the
        /// insert is built from a dictionary view of the model together with the connection info.
        /// </summary>
        public TimeTicketModel PatchTimeTicket(UserViewModel uvm, TimeTicketInsertUpdateModel insertModel, JSResponse<TimeTicketModel> jsr)
        {
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            TimeTicketModel _tt = new TimeTicketModel(insertModel);

            TimeTicketModelMap.MapTimeTicketDefaults(uvm, _tt);

            Validate.IValidateTimeTicket validateTimeTicket = new ValidateTimeTicket();
            if (!validateTimeTicket.ValidateTimeTicketSave(uvm, _tt, jsr))
            {
                throw new System.ArgumentException("Time Ticket failed validation. ");
            }

            // The model is turned into a name-to-value dictionary because this mapInsert overload
            // takes a dictionary. The as cast gives null if ToDynamic returns anything other than
            // an IDictionary.
            IDictionary<string, object> timeticketDBmodel = ObjectUtils.ToDynamic(_tt) as IDictionary<string, object>;
            LorraTia.DataAccessLayer.Common.InsertStmt insertStmt = TimeTicketModelMap.mapInsert(timeticketDBmodel, connectionInfo, null);
            CommonDBCommands dbCommands = new CommonDBCommands(connectionInfo);
            var results = dbCommands.InsertAbacusDB(insertStmt.GetSQL(), insertStmt.paramList, TimeTicketModelMap.currentTable, TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"]);
            _tt.uid = Convert.ToInt64(results);

            //stored procedure assigns the ticket number
            List<SqlParams> paramListAbacusDB = new List<SqlParams> {
                new SqlParams() { paramName = "TimeTicketUid", paramValue =  Convert.ToInt32(results) },
                new SqlParams() { paramName = "MatterNum", paramValue = _tt.matterNum}
            };
            // The ticket number is assigned in the same way as in SaveTimeTicket, keyed by the new
            // uid and the matter.
            var resultsSP = dbCommands.QueryAbacusSP("sp_WebAPI_AssignTicketNumber", paramListAbacusDB).FirstOrDefault();
            // As in SaveTimeTicket, failing here leaves an inserted row without a ticket number.
            if (resultsSP == null || !(Int64.TryParse(resultsSP["vttnum"], out long spTicketNum)))
            {
                throw new System.ArgumentException(
                    "Record Saved, but Ticket Number could not be assigned."
                    );
            }
            _tt.ticketNum = (int)spTicketNum;
            ManageCommon managecommon = new ManageCommon();
            var boolFillNulls = managecommon.FillNulls(uvm, TimeTicketModelMap.currentTable, TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"], results);
            // Read back through the restricted query, so a row the user cannot see comes back as
            // null.
            TimeTicketModel returnObject = GetTimeTicketByUid(uvm, results);
            addRecordToAuditTrail(uvm, null, returnObject, (int)CrudAction.Add);


            return returnObject;
        }

        /// <summary>
        /// Patch update: it differs from the full update in the true flag passed to
        /// MapTimeTicketDefaults, a separate patch validator, and an update built from a dictionary
        /// of the new model only. It does not copy ticket number, billing status, transaction ID or
        /// invoice number from the stored row.
        /// </summary>
        public TimeTicketModel PatchTimeTicket(UserViewModel uvm, long uid, TimeTicketInsertUpdateModel updateModel, JSResponse<TimeTicketModel> jsr)
        {
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            var timeticketDB = GetTimeTicketByUid(uvm, uid);
            
            TimeTicketModel timeticketModel = new TimeTicketModel(updateModel);
            timeticketModel.uid = uid;
            
            if (timeticketDB == null)
            {
                throw new System.ArgumentException(
                    "Time Ticket Update failed validation.  No TimeTicket was found with the supplied ID.  You may not have permission to update this item."
                    );
            }
            // The true flag selects the patch behaviour of MapTimeTicketDefaults, with the stored
            // row available as the source.
            TimeTicketModelMap.MapTimeTicketDefaults(uvm, timeticketModel, timeticketDB, true); 
            Validate.IValidateTimeTicket validateTimeTicket = new ValidateTimeTicket();
            // Patch updates use their own validation rule, not the one used by both save paths.
            if (!validateTimeTicket.ValidateTimeTicketSave_PatchUpdate(uvm, timeticketModel, jsr))
            {
                throw new System.ArgumentException("Time Ticket failed validation. ");
            }

            // The as cast gives null if ToDynamic does not return an IDictionary.
            IDictionary<string, object> timeticketDBmodel = ObjectUtils.ToDynamic(timeticketModel) as IDictionary<string, object>;

            // No stored row is passed, so the update statement is built from the patch model's
            // dictionary and connection info alone.
            UpdateStmt updateStmt = TimeTicketModelMap.mapUpdate(timeticketDBmodel, connectionInfo, null);
            CommonDBCommands dbCommands = new CommonDBCommands(connectionInfo);
            var wasupdated = dbCommands.UpdateAbacusDBwParams(updateStmt.GetSQL(), updateStmt.paramList, TimeTicketModelMap.currentTable);
            ManageCommon managecommon = new ManageCommon();
            var boolFillNulls = managecommon.FillNulls(uvm, TimeTicketModelMap.currentTable, TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"], uid);
            TimeTicketModel timeticketUpdated = GetTimeTicketByUid(uvm, uid);
            // The before-image is the row loaded at the start of the method, and the after-image
            // is the fresh read.
            addRecordToAuditTrail(uvm, timeticketDB, timeticketUpdated, (int)CrudAction.Update);
            return timeticketUpdated;
        }

    /// <summary>
    /// Builds a text note and before/after images of a ticket and saves them as an accounting audit
    /// entry. The whole body sits in a catch-all, so any failure, including a null model in the
    /// branch that reads it, is dropped and never reaches the calling save or delete.
    /// </summary>
    private void addRecordToAuditTrail(UserViewModel uvm, TimeTicketModel BeforeModel, TimeTicketModel AfterModel, int crudAction)
        {
            try
            {
                string actionText = "Deleted";
                string note = "";
                string ClientMatter = "";
                // Add reads the after model and Update reads the before model. Any other action
                // code, delete included, falls to the default and reads the before model, so that
                // model must not be null for such codes.
                switch (crudAction)
                {
                    case (int)CrudAction.Add:
                        actionText = "Added";
                        // For client 100, matter 200 and ticket 5 the note becomes "Added
                        // Client/Matter/Ticket #: 100/200/5".
                        ClientMatter = $"{AfterModel.clientNum}/{AfterModel.matterNum}/{AfterModel.ticketNum}";
                        break;
                    case (int)CrudAction.Update:
                        actionText = "Modified";
                        ClientMatter = $"{BeforeModel.clientNum}/{BeforeModel.matterNum}/{BeforeModel.ticketNum}";
                        break;
                    default:
                        actionText = "Deleted";
                        ClientMatter = $"{BeforeModel.clientNum}/{BeforeModel.matterNum}/{BeforeModel.ticketNum}";
                        break;
                }
                // The prefix and the slash-separated identifiers are built apart, so each action
                // only chooses its word and which model supplies the numbers.
                note += actionText + " Client/Matter/Ticket #: ";
                note += ClientMatter;

                // Each line of the before and after images is labelled with the database column
                // name from the map, not the model property name.
                var TimeTicketMapToDB = TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB;
                string Before = "";
                string After = "";
                // A null model leaves its image empty, so an add has no Before text and a delete
                // has no After text.
                if (BeforeModel != null)
                {
                    Before += $"{TimeTicketMapToDB["ticketNum"]}: {BeforeModel.ticketNum}\r\n";
                    Before += $"{TimeTicketMapToDB["date"]}: {BeforeModel.date}\r\n";
                    Before += $"{TimeTicketMapToDB["hours"]}: {BeforeModel.hours}" + "\r\n";
                    Before += $"{TimeTicketMapToDB["type"]}: {BeforeModel.type}" + "\r\n";
                    Before += $"{TimeTicketMapToDB["taskCode"]}: {BeforeModel.taskCode}" + "\r\n";
                    Before += $"{TimeTicketMapToDB["billingStatus"]}: {BeforeModel.billingStatus}" + "\r\n";
                    Before += $"{TimeTicketMapToDB["taxStatus"]}: {BeforeModel.taxStatus}" + "\r\n";
                    Before += $"{TimeTicketMapToDB["invoiceNum"]}: {BeforeModel.invoiceNum}\r\n";
                    Before += $"{TimeTicketMapToDB["flatRateAmount"]}: {BeforeModel.flatRateAmount}\r\n";
                    Before += $"{TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["text"]}: {BeforeModel.text}\r\n";
                    Before += $"{TimeTicketMapToDB["onHold"]}: {BeforeModel.onHold}\r\n";
                    Before += $"{TimeTicketMapToDB["nonBillableHours"]}: {BeforeModel.nonBillableHours}" + "\r\n";
                    Before += $"{TimeTicketMapToDB["activityCode"]}: {BeforeModel.activityCode}" + "\r\n";
                    Before += $"{TimeTicketMapToDB["clientNum"]}: {BeforeModel.clientNum}" + "\r\n";
                    Before += $"{TimeTicketMapToDB["matterNum"]}: {BeforeModel.matterNum}" + "\r\n";
                    Before += $"{TimeTicketMapToDB["abdb_uid"]}: {BeforeModel.abdb_uid}" + "\r\n";
                    Before += $"{TimeTicketMapToDB["masterMatterNum"]}: {BeforeModel.masterMatterNum}" + "\r\n";
                    Before += $"{TimeTicketMapToDB["uid"]}: {BeforeModel.uid}\r\n";
                    Before += $"{TimeTicketMapToDB["transID"]}: {BeforeModel.transID}\r\n";
                    // The last line has no trailing CRLF, so the image has one line per field and
                    // no blank line at the end.
                    Before += $"{TimeTicketMapToDB["calcTimeStampUTC"]}: {BeforeModel.calcTimeStampUTC}";
                }
                if (AfterModel != null)
                {
                    // The field list and order match the Before block, so the two images can be
                    // compared line by line.
                    After += $"{TimeTicketMapToDB["ticketNum"]}: {AfterModel.ticketNum}\r\n";
                    After += $"{TimeTicketMapToDB["date"]}: {AfterModel.date}\r\n";
                    After += $"{TimeTicketMapToDB["hours"]}: {AfterModel.hours}" + "\r\n";
                    After += $"{TimeTicketMapToDB["type"]}: {AfterModel.type}" + "\r\n";
                    After += $"{TimeTicketMapToDB["taskCode"]}: {AfterModel.taskCode}" + "\r\n";
                    After += $"{TimeTicketMapToDB["billingStatus"]}: {AfterModel.billingStatus}" + "\r\n";
                    After += $"{TimeTicketMapToDB["taxStatus"]}: {AfterModel.taxStatus}" + "\r\n";
                    After += $"{TimeTicketMapToDB["invoiceNum"]}: {AfterModel.invoiceNum}\r\n";
                    After += $"{TimeTicketMapToDB["flatRateAmount"]}: {AfterModel.flatRateAmount}\r\n";
                    After += $"{TimeTicketMapToDB["text"]}: {AfterModel.text}\r\n";
                    After += $"{TimeTicketMapToDB["onHold"]}: {AfterModel.onHold}\r\n";
                    After += $"{TimeTicketMapToDB["nonBillableHours"]}: {AfterModel.nonBillableHours}" + "\r\n";
                    After += $"{TimeTicketMapToDB["activityCode"]}: {AfterModel.activityCode}" + "\r\n";
                    After += $"{TimeTicketMapToDB["clientNum"]}: {AfterModel.clientNum}" + "\r\n";
                    After += $"{TimeTicketMapToDB["matterNum"]}: {AfterModel.matterNum}" + "\r\n";
                    After += $"{TimeTicketMapToDB["abdb_uid"]}: {AfterModel.abdb_uid}" + "\r\n";
                    After += $"{TimeTicketMapToDB["masterMatterNum"]}: {AfterModel.masterMatterNum}" + "\r\n";
                    After += $"{TimeTicketMapToDB["uid"]}: {AfterModel.uid}\r\n";
                    After += $"{TimeTicketMapToDB["transID"]}: {AfterModel.transID}\r\n";
                    After += $"{TimeTicketMapToDB["calcTimeStampUTC"]}: {AfterModel.calcTimeStampUTC}";
                }
                // The action code is stored as the numeric CrudAction value, and the operator
                // comes from the user view model.
                AuditTrailAcctgModel auditTrailAcctgModel = new AuditTrailAcctgModel
                {
                    activityCode = crudAction,
                    appOperator = uvm.user.appOperator,
                    area = 0,
                    note = note,
                    tableAffected = "Time Tickets",
                    before = Before,
                    after = After
                };
                ManageAuditTrails AuditTrailManager = new ManageAuditTrails();
                JSResponse<AuditTrailAcctgModel> jsr = new JSResponse<AuditTrailAcctgModel>();
                // A fresh response object is passed, and the method does not read it afterwards,
                // so validation messages from the audit save do not reach the caller.
                AuditTrailManager.SaveAuditTrailAcctg(uvm, auditTrailAcctgModel, jsr);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the SQL form of the user's stored matter restriction for the Matter table alias,
        /// or an empty string when no such restriction is found.
        /// </summary>
        private string GetConvertedSQL(UserViewModel uvm)
        {
            IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

            DataAccessLayer.Common.TableProperties table = DataAccessLayer.Common.TableMap.GetTableMap("Matter");
            // The restriction ID and the Matter table's alias together pick the stored
            // restriction; only the first match is used. The ?. operators pass a null ID when the
            // user or its restrictions are null.
            QueryRestrictionModel localWoEMatterModel = manageQueryRestriction.GetQueryRestrictionsByIDAndAlias(uvm, uvm?.restrictions?.matterRestrictionID, table.DBTableAlias).FirstOrDefault();
            // With no matching restriction there is nothing to convert, so an empty string is
            // returned instead of calling the converter with null.
            if (localWoEMatterModel == null) { return ""; }
            // Hands the stored query string to ConvertXsqlToSql and returns its result unchanged.
            return LorraTia.Common.xSQLUtilities.ConvertXsqlToSql(localWoEMatterModel.queryString);

        }
    }

}
