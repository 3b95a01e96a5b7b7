/*
 * Serves the Event records of a user's database: it reads them through row restrictions, inserts,
 * updates, patches and deletes them, and converts between stored fields and client-facing
 * calculated fields. Every read builds a SelectStmt via EventModelMap from the user's combined
 * event and ethical-wall restrictions, optionally adds a time-ticket subquery column, runs it on
 * the user's connection, and passes the rows through processCalcField, which derives local and UTC
 * date-times from the stored when/time pair in the company time zone. Writes run the other way:
 * unProcessCalcField turns the client's UTC date-time back into when and time, stamps timeStamp
 * and copies matter and contact numbers, then validation, the SQL command and FillNulls follow.
 * Inserts re-read the new row both with and without restrictions to warn when the user cannot see
 * what they added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using LorraTia.Common;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Query;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;

using LorraTia.Domain.Common;
using LorraTia.Domain.Event.Model;
using LorraTia.Domain.Event.Validate;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.LawDict.Validate;

using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.TimeTicket.Service;

using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.QueryRestriction.Model;
using LorraTia.Domain.QueryRestriction.Service;
using LorraTia.Domain.LawNote.Model;

namespace LorraTia.Domain.Event.Service
{
    /// <summary>
    /// Keeps no per-request data in fields; each public method takes the UserViewModel that
    /// supplies the connection, restrictions, company time zone and accounting flag.
    /// </summary>
    public class ManageEvents : IManageEvents
    {
        /// <summary>
        /// Event table metadata, resolved once and shared by all instances; its alias is used for
        /// the restriction lookup in GetConvertedSQL.
        /// </summary>
        private static TableProperties currentTable = TableMap.GetTableMap("Event");

        /// <summary>
        /// Service collaborators created with each instance; manageMatters and manageContacts are
        /// used only by unProcessCalcField to copy matter and contact numbers onto an event being
        /// saved.
        /// </summary>
        private IManageQueryRestriction manageQueryRestriction = new ManageQueryRestriction();
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
		private IManageMatters manageMatters = new ManageMatters();
		private IManageContacts manageContacts = new ManageContacts();

        public List<EventModel> GetEvents(UserViewModel uvm, LorraTia.Common.Models.Paging paging)
        {
            ConnectionInfo dbInfo = manageUserViewModels.getUserConnectionInfo(uvm);

			// The ?. guards both restriction arguments, so a null restrictions object passes null
			// for each.
			string LimitingWhereRestrictionsSQL = DomainCommon.CombineRestrictions( uvm, uvm.restrictions?.eventRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL );

			// Paging is handed to the mapper here, and the same statement object is used again
			// below for the total count.
			SelectStmt getStmt = EventModelMap.mapEventModelToDB(uvm, LimitingWhereRestrictionsSQL, paging);
			LorraTia.DataAccessLayer.Query.Common sqlqc;
            List<Dictionary<string, string>> Events;
            List<EventModel> returnEventModel;

			// With accounting access, each row gains calcTimeticket_uid. This is the uid of one
			// time ticket whose abdb_uid equals the literal '02' joined to this event's uid
			// column, or NULL when none matches. The uid column name comes from the LawNote map
			// and is qualified with the Event alias. LIMIT 1 keeps the subquery scalar when
			// several tickets match.
			if (uvm.userCompany.hasAccountingAccess)
			{
				getStmt.Select += ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " + TableMap.GetTableMap("TimeTicket").DBTableName + " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('02' , " + TableMap.GetTableMap("Event").DBTableAlias + "." + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"] + ") LIMIT 1) as calcTimeticket_uid ";
			}

			// Created here but used only for the count query.
			sqlqc = new LorraTia.DataAccessLayer.Query.Common(dbInfo);
			Events = new RunSQLQuery().GetAll(getStmt, dbInfo, getStmt.paramList);
			
			// Paging total count
			returnEventModel = EventModelMap.mapDBToEventModel(Events);
			// The page rows are fetched and mapped before the count. GetRecordCount is called only
			// for its effect on getStmt, and that same statement's SQL is then run as a scalar int
			// query, so counting first would change the row query. The count reuses
			// getStmt.paramList and so is filtered by the same restrictions.
			if (paging != null)
			{
				EventModelMap.GetRecordCount(getStmt);
				int result = sqlqc.ScalarQueryAbacusDB<int>(getStmt.GetSQL(), getStmt.paramList);
				paging.totalRecordCount = result;
			}
			// Calculated fields are filled in place on each mapped event before returning.
			processCalcFields(uvm, returnEventModel);
			return returnEventModel;
        }

        public List<EventModel> GetEventsByName(UserViewModel uvm, string who)
        {
            ConnectionInfo dbInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // Same restriction and subquery handling as GetEvents, but with no paging, so every
            // visible event row is read before the name filter applies.
            string LimitingWhereRestrictionsSQL = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.eventRestrictionSQL, uvm.restrictions.ethicalWallMatterRestrictionSQL);

			SelectStmt getStmt = EventModelMap.mapEventModelToDB(uvm, LimitingWhereRestrictionsSQL);

			if (uvm.userCompany.hasAccountingAccess)
			{
				getStmt.Select += ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " + TableMap.GetTableMap("TimeTicket").DBTableName + " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('02' , " + TableMap.GetTableMap("Event").DBTableAlias + "." + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"] + ") LIMIT 1) as calcTimeticket_uid ";
			}

			List<Dictionary<string, string>> Events = new RunSQLQuery().GetAll(getStmt, dbInfo);
            List<EventModel> returnEventModel = EventModelMap.mapDBToEventModel(Events);

            // Filtering happens in memory with string.Contains, an ordinal, case-sensitive
            // substring test; an empty who keeps every event.
            List<EventModel> outputResponse = returnEventModel.Where(e => e.who.Contains(who)).ToList();
			processCalcFields(uvm, outputResponse);

			return outputResponse;
        }

        public List<EventModel> GetEventsByNameAndDate(UserViewModel uvm, string who, string fromDate, string toDate)
        {
            ConnectionInfo dbInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            string LimitingWhereRestrictionsSQL = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.eventRestrictionSQL, uvm.restrictions.ethicalWallMatterRestrictionSQL);

			SelectStmt getStmt = EventModelMap.mapEventModelToDB(uvm, LimitingWhereRestrictionsSQL);

			if (uvm.userCompany.hasAccountingAccess)
			{
				getStmt.Select += ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " + TableMap.GetTableMap("TimeTicket").DBTableName + " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('02' , " + TableMap.GetTableMap("Event").DBTableAlias + "." + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"] + ") LIMIT 1) as calcTimeticket_uid ";
			}

			List<Dictionary<string, string>> events = new RunSQLQuery().GetAll(getStmt, dbInfo);
            List<EventModel> returnEventModel = EventModelMap.mapDBToEventModel(events);

            DateTime _fromDate;
            DateTime _toDate;

            // Both dates must parse; if either fails, the method returns null rather than an empty
            // list, and callers must tell these apart.
            if (DateTime.TryParse(fromDate, out _fromDate) && DateTime.TryParse(toDate, out _toDate))
            {
                // Both bounds are inclusive. Events with no when are dropped, because lifted
                // comparisons against null are false. A toDate without a time parses to midnight,
                // which still matches a when stored as that day's midnight.
                List<EventModel> outputResponse = returnEventModel.Where(e => (e.who.Contains(who) && e.when >= _fromDate && e.when <= _toDate)).ToList();

				processCalcFields(uvm, outputResponse);

				return outputResponse;
            }
            return null;
        }

        public EventModel GetEventByUid(UserViewModel uvm, string uid)
        {

            ConnectionInfo dbInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            Dictionary<string, string> DataMapping = EventModelMap.EventModelMapToLorraTiaDB;

            // A single case-sensitive equality on the event uid column, wrapped in its own
            // parentheses so it stays grouped apart from the restriction SQL. The list is passed
            // both to the mapper and to GetAll.
            List<SqlParams> paramList = new List<SqlParams>
            {
                new SqlParams
                {
                    paramName = DataMapping["uid"],
                    paramValue = uid,
                    operation = "=",
                    openParen = true,
                    closeParen = true,
                    CaseSensitive = true
                }
            };

			string LimitingWhereRestrictionsSQL = DomainCommon.CombineRestrictions( uvm, uvm.restrictions?.eventRestrictionSQL, uvm.restrictions.ethicalWallMatterRestrictionSQL );
			SelectStmt getStmt = EventModelMap.mapEventModelToDB(paramList, LimitingWhereRestrictionsSQL);

			if (uvm.userCompany.hasAccountingAccess)
			{
				getStmt.Select += ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " + TableMap.GetTableMap("TimeTicket").DBTableName + " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('02' , " + TableMap.GetTableMap("Event").DBTableAlias + "." + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"] + ")  LIMIT 1) as calcTimeticket_uid ";
			}

			List<Dictionary<string, string>> eventInfo = new RunSQLQuery().GetAll(getStmt, dbInfo, paramList);
			// Null when the uid does not exist or the restrictions hide the row; processCalcField
			// ignores a null model.
			EventModel outputEvent = EventModelMap.mapDBToEventModel(eventInfo).FirstOrDefault();

			processCalcField(uvm, outputEvent);

			return outputEvent;
        }

		/// <summary>
		/// Same lookup as GetEventByUid but with an empty restriction string, so no restriction SQL
		/// is added. The save paths use it to tell a missing row from one the user cannot see.
		/// </summary>
		public EventModel GetEventByUid_NoRestrictions(UserViewModel uvm, string uid)
		{

			ConnectionInfo dbInfo = manageUserViewModels.getUserConnectionInfo(uvm);
			Dictionary<string, string> DataMapping = EventModelMap.EventModelMapToLorraTiaDB;

			List<SqlParams> paramList = new List<SqlParams>
			{
				new SqlParams
				{
					paramName = DataMapping["uid"],
					paramValue = uid,
					operation = "=",
					openParen = true,
					closeParen = true,
					CaseSensitive = true
				}
			};

			string LimitingWhereRestrictionsSQL = "";
			SelectStmt getStmt = EventModelMap.mapEventModelToDB(paramList, LimitingWhereRestrictionsSQL);

			if (uvm.userCompany.hasAccountingAccess)
			{
				getStmt.Select += ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " + TableMap.GetTableMap("TimeTicket").DBTableName + " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('02' , " + TableMap.GetTableMap("Event").DBTableAlias + "." + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"] + ") LIMIT 1) as calcTimeticket_uid ";
			}

			List<Dictionary<string, string>> eventInfo = new RunSQLQuery().GetAll(getStmt, dbInfo, paramList);
			EventModel outputEvent = EventModelMap.mapDBToEventModel(eventInfo).FirstOrDefault();

			processCalcField(uvm, outputEvent);

			return outputEvent;
		}


		/// <summary>
		/// Builds an unsaved event with mapped defaults and its calculated fields, so a client sees
		/// the same calc values it would get from a read.
		/// </summary>
		public EventModel CreateDefaultEvent(UserViewModel uvm)
		{
			EventModel defaultEvent = new EventModel();
			EventModelMap.MapEventDefaults(uvm, defaultEvent);
			processCalcField(uvm, defaultEvent);
			return defaultEvent;
		}

		/// <summary>
		/// Same defaults as CreateDefaultEvent, wrapped in the insert/update model that clients
		/// send back to SaveEvent or PatchEvent.
		/// </summary>
		public EventInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm)
		{
			EventModel defaultEvent = new EventModel();
			EventModelMap.MapEventDefaults(uvm, defaultEvent);
			processCalcField(uvm, defaultEvent);

			return new EventInsertUpdateModel(defaultEvent);
		}

		/// <summary>
		/// Insert path, where order matters. Defaults come first, then unProcessCalcField rewrites
		/// when, time and timeStamp from the client's calc fields and fills caseNum, ewAccess and
		/// contactNum, and only then does validation see the final values. A validation failure
		/// throws ArgumentException, while jsr carries the details.
		/// </summary>
		public EventModel SaveEvent(UserViewModel uvm, EventInsertUpdateModel insertModel, LorraTia.Common.Models.JSResponse<EventModel> jsr)
        {
			ConnectionInfo dbInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            EventModel insertlEvent = new EventModel(insertModel);

            EventModelMap.MapEventDefaults(uvm, insertlEvent);
			
			unProcessCalcField(uvm, insertModel, insertlEvent);

			IValidateEvent validation = new ValidateEvent();
            if (!validation.ValidateEventSave(uvm, insertlEvent, jsr))
            {
                throw new ArgumentException("Event failed validation. ");
            }

            InsertStmt insertStmt = EventModelMap.mapInsert(insertlEvent);

            LorraTia.DataAccessLayer.Commands.Common commandQuery = new LorraTia.DataAccessLayer.Commands.Common(dbInfo);
			
				// Inserts the row and returns its new uid; U_ID2 and the Event table are passed to
				// the command.
				string UID = commandQuery.InsertAbacusDBAndSetUid( insertStmt.GetSQL(), insertStmt.paramList, "U_ID2", EventModelMap.currentTable );

				List<SqlParams> spParams = new List<SqlParams>();
				spParams.Add(new SqlParams() { paramName = "EventUid", paramValue = UID });
				// A stored procedure assigns the record number for the new uid, and its first
				// result row must carry a vttnum that parses as a long. When it doesn't, the row
				// is already inserted, which is why the exception says the record was saved.
				var RNO = commandQuery.QueryAbacusSP("sp_WebAPI_AssignEventRecordNumber", spParams).FirstOrDefault();

				if (RNO == null || !long.TryParse(RNO["vttnum"], out long rnoResult))
				{
					throw new ArgumentException("Record Saved, but Event Record Number (RNO) could not be assigned.");
				}

				insertlEvent.rno = (int)rnoResult;

				IManageCommon commonService = new ManageCommon();
			
				// Runs FillNulls for the Event table on the row matched by the new uid.
				bool success = commonService.FillNulls(uvm, EventModelMap.currentTable, EventModelMap.EventModelMapToLorraTiaDB["uid"], UID);

			// Reading the row with and without restrictions separates two cases: only a row that
			// is visible unrestricted but hidden when restricted triggers the access warning.
			// Setting jsr.error replaces any error dictionary already on jsr.
			EventModel eventAlsoBlocked = GetEventByUid(uvm, UID);
			EventModel eventNoRestrictions = GetEventByUid_NoRestrictions(uvm, UID);

			if (eventAlsoBlocked == null && eventNoRestrictions != null)
			{
				jsr.error = new Dictionary<string, List<string>>();
				jsr.error.Add("Access Information", new List<string>() { "You added a record that you will not have access to." });
			}

			return eventNoRestrictions;  // return unrestricted event
        }

        /// <summary>
        /// Update path. The current row is read through the restrictions first, so a uid the user
        /// cannot see is treated as not found and nothing is written.
        /// </summary>
        public EventModel SaveEvent(UserViewModel uvm, string uid, EventInsertUpdateModel updateModel, LorraTia.Common.Models.JSResponse<EventModel> jsr)
        {
			ConnectionInfo dbInfo = manageUserViewModels.getUserConnectionInfo(uvm);
			EventModel preUpdateEvent = GetEventByUid(uvm, uid);

			if (preUpdateEvent == null)
            {
                throw new ArgumentException("Event Update failed validation.  No Event was found with the supplied ID.  You may not have permission to update this item.");
            }

            EventModel updatedEvent = new EventModel(updateModel);
            updatedEvent.uid = uid;

            // Defaults are mapped against the stored row, with the flag false where PatchEvent
            // passes true, before calc fields are unpacked and validation runs.
            EventModelMap.MapEventDefaults(uvm, updatedEvent, preUpdateEvent, false);
			
			unProcessCalcField(uvm, updateModel, updatedEvent);

			IValidateEvent validation = new ValidateEvent();
            if (!validation.ValidateEventSave(uvm, updatedEvent, jsr))
            {
                throw new ArgumentException("Event failed validation. ");
            }

            // mapUpdate receives both the new model and the stored model to build the UPDATE.
            UpdateStmt updateStmt = EventModelMap.mapUpdate(updatedEvent, preUpdateEvent);

            LorraTia.DataAccessLayer.Commands.Common commandQuery = new LorraTia.DataAccessLayer.Commands.Common(dbInfo);
            bool success = commandQuery.UpdateAbacusDBwParams( updateStmt.GetSQL(), updateStmt.paramList, EventModelMap.currentTable );
			
				IManageCommon commonService = new ManageCommon();
            
                success = commonService.FillNulls(uvm, EventModelMap.currentTable, EventModelMap.EventModelMapToLorraTiaDB["uid"], uid);

            // The result is re-read through the restrictions, so it is null if the update moved
            // the event outside what the user may see. Unlike inserts, no access warning is added.
            return GetEventByUid(uvm, uid);
        }

        /// <summary>
        /// Returns the command's result. Because of the restricted read beforehand, an event hidden
        /// from the user throws ArgumentException instead of being deleted.
        /// </summary>
        public bool DeleteEvent(UserViewModel uvm, string uid)
        {
            ConnectionInfo dbInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var preDeletedEvent = GetEventByUid(uvm, uid);
            if (preDeletedEvent == null)
            {
                throw new ArgumentException("Event failed validation.  No Event was found with the supplied ID.  You may not have permission to delete this item.");
            }

            DeleteStmt deleteStmt = EventModelMap.mapDelete(uid);

            LorraTia.DataAccessLayer.Commands.Common commandQuery = new LorraTia.DataAccessLayer.Commands.Common(dbInfo);
            bool success = commandQuery.DeleteFromAbacusDBwParams(deleteStmt.GetSQL(), deleteStmt.paramList, EventModelMap.currentTable);

            return success;
        }

        /// <summary>
        /// Insert path that also accepts user-defined fields in Extra.
        /// </summary>
        public EventModel PatchEvent(UserViewModel uvm, EventCustomFieldModel insertModel, LorraTia.Common.Models.JSResponse<EventModel> jsr)
        {
			ConnectionInfo dbInfo = manageUserViewModels.getUserConnectionInfo(uvm);
			EventModel insertEvent = new EventModel(insertModel);
            EventModelMap.MapEventDefaults(uvm, insertEvent);
			
			unProcessCalcField(uvm, insertModel, insertEvent);

			bool success = true;
            if (insertModel.ContainsExtra)
            {
                IValidateLawDict validateUserDefined = new ValidateLawDict();   //Validate

                List<string> pairs = new List<string>();
                foreach (KeyValuePair<string, object> p in insertModel.Extra)
                {
                    pairs.Add(p.Key);
                }
                // Only the Extra keys are checked against the user-defined fields for the Event
                // alias. The result is held so that the standard validation below still runs and
                // adds its own messages to jsr.
                success = validateUserDefined.LawDictUserDefinedFieldsAreValid3(uvm, EventModelMap.currentTable.DBTableAlias, pairs, jsr);
            }

            IValidateEvent validation = new ValidateEvent();
            // ValidateEventSave is evaluated first, so both validators have already run before
            // either failure throws.
            if (!validation.ValidateEventSave(uvm, insertEvent, jsr) || !success)
            {
                throw new ArgumentException("Event failed validation. ");
            }

            // The event is turned into a name-to-value dictionary and the Extra entries are added
            // to it. Under the IDictionary.Add contract, a key that is already present throws
            // ArgumentException.
            IDictionary<string, object> insertEventDynamic = ObjectUtils.ToDynamic(insertEvent) as IDictionary<string, object>;
            foreach (KeyValuePair<string, object> p in insertModel.Extra)
            {
                insertEventDynamic.Add(p.Key, p.Value);
            }

            // Besides the merged dictionary, the mapper also receives dbInfo and the Extra set.
            InsertStmt insertStmt = EventModelMap.mapInsert(insertEventDynamic, dbInfo, insertModel.Extra);

            LorraTia.DataAccessLayer.Commands.Common commandQuery = new LorraTia.DataAccessLayer.Commands.Common(dbInfo);
            string UID = commandQuery.InsertAbacusDBAndSetUid(insertStmt.GetSQL(), insertStmt.paramList, "U_ID2", EventModelMap.currentTable);

                IManageCommon commonService = new ManageCommon();
           
                success = commonService.FillNulls(uvm, EventModelMap.currentTable, EventModelMap.EventModelMapToLorraTiaDB["uid"], UID);

            // Same visibility check and access warning as the plain insert.
            EventModel eventAlsoBlocked = GetEventByUid(uvm, UID);
            EventModel eventNoRestrictions = GetEventByUid_NoRestrictions(uvm, UID);

            if (eventAlsoBlocked == null && eventNoRestrictions != null)
            {
                jsr.error = new Dictionary<string, List<string>>();
                jsr.error.Add("Access Information", new List<string>() { "You added a record that you will not have access to." });
            }

            return eventNoRestrictions;  // return unrestricted event
        }

        /// <summary>
        /// Patch update: like the update overload of SaveEvent, but with Extra fields and the patch
        /// variant of validation.
        /// </summary>
        public EventModel PatchEvent(UserViewModel uvm, string uid, EventCustomFieldModel updateModel, LorraTia.Common.Models.JSResponse<EventModel> jsr)
        {
			ConnectionInfo dbInfo = manageUserViewModels.getUserConnectionInfo(uvm);
			EventModel preUpdateEvent = GetEventByUid(uvm, uid);

            EventModel updatedEvent = new EventModel(updateModel);
            updatedEvent.uid = uid;
            // MapEventDefaults gets true here, where the full update passes false.
            EventModelMap.MapEventDefaults(uvm, updatedEvent, preUpdateEvent, true);

			unProcessCalcField(uvm, updateModel, updatedEvent);

			if (preUpdateEvent == null)
            {
                throw new ArgumentException("Event Update failed validation.  No Event was found with the supplied ID.  You may not have permission to update this item.");
            }

            bool success = true;
            if (updateModel.ContainsExtra)
            {
                IValidateLawDict validateUserDefined = new ValidateLawDict();   //Validate

                List<string> pairs = new List<string>();
                foreach (KeyValuePair<string, object> p in updateModel.Extra)
                {
                    pairs.Add(p.Key);
                }
                success = validateUserDefined.LawDictUserDefinedFieldsAreValid3(uvm, EventModelMap.currentTable.DBTableAlias, pairs, jsr);
            }

            IValidateEvent validation = new ValidateEvent();
            // ValidateEventSave_PatchUpdate replaces the full-save validation. As in the insert
            // path, the custom-field result is combined only after both checks have run.
            if (!validation.ValidateEventSave_PatchUpdate(uvm, updatedEvent, jsr) || !success)
            {
                throw new ArgumentException("Event failed validation. ");
            }

            IDictionary<string, object> updateEventDynamic = ObjectUtils.ToDynamic(updatedEvent) as IDictionary<string, object>;
            foreach (KeyValuePair<string, object> p in updateModel.Extra)
            {
                updateEventDynamic.Add(p.Key, p.Value);
            }

            // Unlike SaveEvent, the UPDATE is built from the merged dictionary and the Extra set
            // rather than from the new and stored models.
            UpdateStmt updateStmt = EventModelMap.mapUpdate(updateEventDynamic, dbInfo, updateModel.Extra);

            LorraTia.DataAccessLayer.Commands.Common commandQuery = new LorraTia.DataAccessLayer.Commands.Common(dbInfo);
            success = commandQuery.UpdateAbacusDBwParams( updateStmt.GetSQL(), updateStmt.paramList, EventModelMap.currentTable );
			
				IManageCommon commonService = new ManageCommon();
            
                success = commonService.FillNulls(uvm, EventModelMap.currentTable, EventModelMap.EventModelMapToLorraTiaDB["uid"], uid);

            // Re-read through the restrictions, so null when the patched event is no longer
            // visible.
            return GetEventByUid(uvm, uid);
        }

        /// <summary>
        /// Looks up the restriction matching the user's event restriction ID and the Event alias.
        /// Returns its xSQL converted to SQL, or an empty string when none is found.
        /// </summary>
        private string GetConvertedSQL(UserViewModel uvm)
        {
            IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
            QueryRestrictionModel restriction = manageQueryRestriction.GetQueryRestrictionsByIDAndAlias(uvm, uvm?.restrictions?.eventRestrictionID, currentTable.DBTableAlias).FirstOrDefault();
            if (restriction == null)
            {
                return "";
            }
            else
            {
                return xSQLUtilities.ConvertXsqlToSql(restriction.queryString);
            }
        }
            
        /// <summary>
        /// Mutates each event in place; an empty list does nothing.
        /// </summary>
        private void processCalcFields( UserViewModel uvm, List<EventModel> newList)
        {
            foreach( EventModel newItem in newList )
            {
                processCalcField( uvm, newItem );
            }
        }

        /// <summary>
        /// Derives client-facing calc fields from the stored when (a date at midnight) and time (a
        /// string). A blank time gives type NULL, an integer time is read as minutes past midnight
        /// and gives type TIME, and any other text gives type TEXT. Only TIME converts between the
        /// company zone and UTC; NULL and TEXT copy when unchanged into both local and UTC.
        /// </summary>
        private void processCalcField(UserViewModel uvm, EventModel model)
        {
            if ( model != null )
            {
                // TimeZone holds a system time zone ID. FindSystemTimeZoneById throws when the ID
                // is not found, for any non-null model, even one that never reaches the TIME
                // branch.
                TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById( uvm.userCompany.TimeZone );

                if ( string.IsNullOrWhiteSpace( model.time ) )
                {
                    model.calcTimeType = "NULL";
                    model.calcStartTimeLocal = null;
                    model.calcStartTimeUTC = null;

                    if ( model.when.HasValue )
                    {
                        DateTime localWhen = model.when.Value;
                        model.calcWhenDateTimeLocal = localWhen;
                        model.calcWhenDateTimeUTC = localWhen;

                    }
                }
                else
                {
                    // Example: time "540" parses to 540 minutes, a TimeSpan of 9 hours, so a when
                    // at midnight becomes 09:00 local. In a zone five hours behind UTC with no
                    // daylight shift, the UTC value is 14:00 and calcStartTimeUTC is "14:00:00".
                    bool isInt = Int32.TryParse( model.time, out int intTime );

                    if ( isInt )
                    {
                        model.calcTimeType = "TIME";
                        TimeSpan time = new TimeSpan( 0, intTime, 0 );
                        // The local start text depends only on the minutes value, so it is set
                        // even when when is null. The UTC start needs a date, because the zone
                        // offset can differ by day.
                        model.calcStartTimeLocal = DateUtils.mpmMinutesPastMidnightTo24HrTime( intTime );

                        if ( model.when.HasValue ) // need when and time for a calc local
                        {
                            DateTime localWhen = model.when.Value; // just midnight
                            model.calcWhenDateTimeLocal = localWhen.Add( time ); // now local

                            // ConvertTimeToUtc with a source zone throws if the value's Kind is
                            // Local for a non-local zone or Utc for a non-UTC zone, so the Kind is
                            // cleared first.
                            model.calcWhenDateTimeLocal = DateTime.SpecifyKind( model.calcWhenDateTimeLocal.Value, DateTimeKind.Unspecified ); // mark it unkind for conversion
                            model.calcWhenDateTimeUTC = TimeZoneInfo.ConvertTimeToUtc( model.calcWhenDateTimeLocal.Value, tz ); // convert to UTC

                            model.calcStartTimeUTC = model.calcWhenDateTimeUTC.Value.ToString( "HH:mm:ss" ); // extract UTC time
                        }
                    }
                    else
                    {
                        model.calcTimeType = "TEXT";
                        model.calcStartTimeLocal = null;
                        model.calcStartTimeUTC = null;

                        if ( model.when.HasValue )
                        {
                            DateTime localWhen = model.when.Value; // no time set, just use day midnight
                            model.calcWhenDateTimeLocal = localWhen;
                            model.calcWhenDateTimeUTC = localWhen;
                        }
                    }
                }

                // lets do the timestamps
                model.calcTimeStampLocal = DateUtils.ConvertCurrentTimestampToDate( model.timeStamp, 3 );
                // The stored timestamp is converted with argument 3 to a local date-time, then
                // shifted by the company's DB-to-UTC offset in minutes; for example, an offset of
                // 300 moves 10:00 to 15:00.
                model.calcTimeStampUTC = model.calcTimeStampLocal.Value.AddMinutes( uvm.userCompany.TimeZoneOffset_DbToUTC );
            }
        }

        /// <summary>
        /// Reverses processCalcField on writes. It turns the client's calcWhenDateTimeUTC back into
        /// the stored when and time, stamps timeStamp with the current DB time, and copies numbers
        /// from the referenced matter and contact. Nothing happens when insertUpdateModel is null.
        /// The branch follows model.calcTimeType as it stands before this call.
        /// </summary>
        private void unProcessCalcField(UserViewModel uvm, EventInsertUpdateModel insertUpdateModel, EventModel model)
        {
            if (insertUpdateModel != null)
            {
                TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById( uvm.userCompany.TimeZone );

                if (model.calcTimeType == "TIME")
                {
					// TIME needs a UTC date-time; without one, the save fails here, before
					// validation.
					if ( !insertUpdateModel.calcWhenDateTimeUTC.HasValue ) throw new System.ArgumentException("Event failed validation.  'When' date/time cannot be null", "calcWhenDateTimeUTC");
						
					// Clearing the Kind matters because ConvertTimeFromUtc throws for a Local
					// value, while an Unspecified value is read as UTC.
					insertUpdateModel.calcWhenDateTimeUTC = DateTime.SpecifyKind( insertUpdateModel.calcWhenDateTimeUTC.Value, DateTimeKind.Unspecified );
					model.when = TimeZoneInfo.ConvertTimeFromUtc( insertUpdateModel.calcWhenDateTimeUTC.Value, tz ).Date;
					// Example: 14:00 UTC in a zone five hours behind becomes 09:00 local. when
					// gets that local date, and time gets the helper's result for "09:00:00",
					// left-padded with spaces to four characters.
					model.time = DateUtils.mpm24HrTimeMinutesPastMidnight( TimeZoneInfo.ConvertTimeFromUtc( insertUpdateModel.calcWhenDateTimeUTC.Value, tz ).ToString( "HH:mm:ss" ) ).PadLeft(4); // extract local time
				}
                else if (model.calcTimeType == "NULL")
                {
                    // NULL and TEXT store the incoming value as when without any zone conversion.
                    // This matches processCalcField, which copies when into both local and UTC for
                    // those types. TEXT keeps the time text already on the model.
                    model.time = null;
                    model.when = insertUpdateModel.calcWhenDateTimeUTC.Value;
                }
                else if (model.calcTimeType == "TEXT")
                {
                    model.when = insertUpdateModel.calcWhenDateTimeUTC.Value;
                }

                // Every save overwrites timeStamp with the current DB time, whatever the client
                // sent.
                model.timeStamp = DateUtils.GetCurrentTimestamp_DBTime( uvm.userCompany.TimeZoneOffset_DbToUTC, 3 );

				// The matter lookup goes through the user's view of matters. When the uid is blank
				// or no matter comes back, caseNum and ewAccess keep their current values.
				if (!string.IsNullOrWhiteSpace(insertUpdateModel.matterUid))
                {
					MatterModel matter = manageMatters.GetMatterByUID(uvm, insertUpdateModel.matterUid );

                    if (matter != null)
                    {
                        model.caseNum = matter.caseNum;
                        model.ewAccess = matter.ewAccess;
                    }
                }

				// The same holds for the contact: contactNum is copied only when the contact is
				// found.
				if ( !string.IsNullOrWhiteSpace( insertUpdateModel.contactUid ) )
				{
					Contact.Model.ContactModel contact = manageContacts.GetContactByUid(uvm, insertUpdateModel.contactUid );

					if ( contact != null ) model.contactNum = contact.contactNum;
				}
			}
        }
    }
}
