/*
 * Reads, creates, updates, patches and deletes law note records for the current user. Each method
 * gets its connection from the user view model and builds its statement through LawNoteModelMap,
 * adding the ethical wall restriction SQL and field-level restrictions keyed on the contact and
 * matter uid columns. Rows come back as LawNoteModel objects, and processCalcField derives their
 * calc* date and time fields from the stored when, time and timeStamp values. Writes run the
 * reverse path: defaults are mapped, unProcessCalcField turns the calc fields back into stored
 * fields, validation runs, the statement executes and FillNulls runs. Each write then re-reads the
 * record through GetLawNoteByUid, so the caller gets database values filtered by the same
 * restrictions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common;

using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;

using LorraTia.Domain.Common;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.LawNote.Model;
using LorraTia.Domain.LawNote.Validate;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;

using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.TimeTicket.Model;

using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Contact.Service;

namespace LorraTia.Domain.LawNote.Service
{
    public class ManageLawNotes : IManageLawNotes
    {
        /// <summary>
        /// Created once per service instance; only unProcessCalcField uses manageMatters and
        /// manageContacts, to copy caseNum, ewAccess and contactNum from the linked matter and
        /// contact.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        private IManageMatters manageMatters = new ManageMatters();
        private IManageContacts manageContacts = new ManageContacts();

        /// <summary>
        /// paging may be null, which skips the total count; when it is given,
        /// paging.totalRecordCount is set by a second, count-only query over the same statement.
        /// </summary>
        public List<LawNoteModel> GetLawNotes(UserViewModel uvm, LorraTia.Common.Models.Paging paging)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            string whereSQL = "";
            
            // Starts from an empty where clause, so the only row filter here is the user's ethical
            // wall matter restriction.
            whereSQL = DomainCommon.CombineRestrictions(uvm, whereSQL, uvm.restrictions.ethicalWallMatterRestrictionSQL);

            SelectStmt selectStmt = LawNoteModelMap.mapLawNoteModelToDB(uvm, whereSQL, paging);

            // The contact and matter uid column names are wrapped in square brackets before being
            // handed over as the fields to restrict on.
            DomainCommon.CreateRestrictions_FieldLevel(uvm, null, selectStmt, "[" + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["contactUid"] + "]", "[" + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["matterUid"] + "]", true);

            //since this came from the general LawNotes page, we will get just the first time ticket...  hacky 
            if (uvm.userCompany.hasAccountingAccess)
            {
                // Adds a scalar subquery column calcTimeticket_uid holding the uid of one time
                // ticket whose abdb_uid equals the literal '04' joined to this note's uid; LIMIT 1
                // keeps it to one value even when several tickets match. It is only added for
                // companies with accounting access.
                selectStmt.Select = selectStmt.Select + ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"]
                + " from " + TableMap.GetTableMap("TimeTicket").DBTableName
                + " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('04' , " 
                    + TableMap.GetTableMap("LawNote").DBTableAlias + "." 
                    + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"] + ") LIMIT 1) as calcTimeticket_uid ";
            }

            // This query-side Common is only needed for the count query further down.
            LorraTia.DataAccessLayer.Query.Common common = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);
            var q = new RunSQLQuery();
            // Parameters come from selectStmt.paramList, which holds whatever the mapping and
            // restriction calls added.
            List<Dictionary<string, string>> dictList = q.GetAll(selectStmt, connectionInfo, selectStmt.paramList);

            List<LawNoteModel> lawNotes = LawNoteModelMap.mapDBToLawNoteModel(dictList);


            if (paging != null)
            {
                // The return value is not used, so this call works by changing selectStmt in
                // place; it must come after the data query, since GetSQL below then yields the
                // count rather than the rows.
                LawNoteModelMap.GetRecordCount(selectStmt);
                int count = common.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = count;
            }

            // Fills the calc* fields of every returned note.
            processCalcFields(uvm, lawNotes);

            return lawNotes;
        }

        /// <summary>
        /// Returns every visible note whose type equals the given value, compared without case
        /// sensitivity and with no paging. Unlike the other reads, it adds the time ticket subquery
        /// whatever the company's accounting access.
        /// </summary>
        public List<LawNoteModel> GetLawNotesByType(UserViewModel uvm, string type)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            Dictionary<string,string> dict = LawNoteModelMap.LawNoteModelMapToLorraTiaDB;

            // A single parenthesised equality condition; the same list is later passed to GetAll
            // as the query parameters.
            List<SqlParams> whereList = new List<SqlParams> {
                new SqlParams() { paramName = dict["type"], paramValue =  type, operation = "=", openParen = true, closeParen = true, CaseSensitive = false }
            };
            
            string whereSQL = "";
            
            whereSQL = DomainCommon.CombineRestrictions(uvm, whereSQL, uvm.restrictions.ethicalWallMatterRestrictionSQL);

            SelectStmt selectStmt = LawNoteModelMap.mapLawNoteModelToDB(whereList, whereSQL);

            DomainCommon.CreateRestrictions_FieldLevel(uvm, null, selectStmt, "[" + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["contactUid"] + "]", "[" + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["matterUid"] + "]", true);

            //since this came from a matter/contact grid, we will get just the first time ticket...  hacky 
            selectStmt.Select = selectStmt.Select + ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"]
                + " from " + TableMap.GetTableMap("TimeTicket").DBTableName
                + " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('04' , "
                + TableMap.GetTableMap("LawNote").DBTableAlias + "."
                + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"] + ") LIMIT 1) as calcTimeticket_uid ";

            var q = new RunSQLQuery();
            List<Dictionary<string, string>> dictList = q.GetAll(selectStmt, connectionInfo, whereList);

            List<LawNoteModel> lawNotes = LawNoteModelMap.mapDBToLawNoteModel(dictList);

            processCalcFields(uvm, lawNotes);

            return lawNotes;
        }

        /// <summary>
        /// Returns null when no row matches or when the restrictions hide the note. The update,
        /// patch and delete methods rely on that null as their visibility check. The uid comparison
        /// is case-sensitive.
        /// </summary>
        public LawNoteModel GetLawNoteByUid(UserViewModel uvm, string uid)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            Dictionary<string, string> dict = LawNoteModelMap.LawNoteModelMapToLorraTiaDB;

            List<SqlParams> whereList = new List<SqlParams> {
                new SqlParams() { paramName = dict["uid"], paramValue =  uid, operation = "=", openParen = true, closeParen = true, CaseSensitive = true }
            };

            string whereSQL = "";

            whereSQL = DomainCommon.CombineRestrictions(uvm, whereSQL, uvm.restrictions.ethicalWallMatterRestrictionSQL);

            SelectStmt selectStmt = LawNoteModelMap.mapLawNoteModelToDB(whereList, whereSQL);

            DomainCommon.CreateRestrictions_FieldLevel(uvm, null, selectStmt, "[" + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["contactUid"] + "]", "[" + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["matterUid"] + "]", true);

            //since this came from a matter/contact grid, we will get just the first time ticket...  hacky 
            if (uvm.userCompany.hasAccountingAccess)
            {
                selectStmt.Select = selectStmt.Select + ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"]
                    + " from " + TableMap.GetTableMap("TimeTicket").DBTableName
                    + " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('04' , "
                    + TableMap.GetTableMap("LawNote").DBTableAlias + "."
                    + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"] + ") LIMIT 1) as calcTimeticket_uid ";
            }

            var q = new RunSQLQuery();
            List<Dictionary<string, string>> dictList = q.GetAll(selectStmt, connectionInfo, whereList);

            // FirstOrDefault gives null on no rows, and processCalcField ignores a null model.
            LawNoteModel LawNote = LawNoteModelMap.mapDBToLawNoteModel(dictList).FirstOrDefault();

            processCalcField(uvm, LawNote);

            return LawNote;

        }

        /// <summary>
        /// Builds an unsaved note with the user's defaults and calc fields filled; nothing is
        /// written to the database.
        /// </summary>
        public LawNoteModel CreateDefaultLawNote(UserViewModel uvm)
        {
            LawNoteModel LawNote = new LawNoteModel();

            LawNoteModelMap.MapLawNoteDefaults(uvm, LawNote);

            processCalcField(uvm, LawNote);

            return LawNote;
        }

        /// <summary>
        /// Same defaults as CreateDefaultLawNote, wrapped in the insert/update model that the save
        /// methods accept.
        /// </summary>
        public LawNoteInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm)
        {
            LawNoteModel LawNote = new LawNoteModel();

            LawNoteModelMap.MapLawNoteDefaults(uvm, LawNote);

            processCalcField(uvm, LawNote);

            LawNoteInsertUpdateModel insertUpdateModel = new LawNoteInsertUpdateModel(LawNote);

            return insertUpdateModel;
        }

        /// <summary>
        /// Insert path. The order matters: defaults first, then unProcessCalcField converts the
        /// calc fields into stored when/time and fills caseNum, contactNum and phone, and only then
        /// is the complete record validated. Failed validation throws ArgumentException.
        /// </summary>
        public LawNoteModel SaveLawNote(UserViewModel uvm, LawNoteInsertUpdateModel insertModel, LorraTia.Common.Models.JSResponse<LawNoteModel> jsr)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            LawNoteModel LawNote = new LawNoteModel(insertModel);

            LawNoteModelMap.MapLawNoteDefaults(uvm, LawNote);

            unProcessCalcField(uvm, insertModel, LawNote);

            IValidateLawNote validate = new ValidateLawNote();
            if (!validate.ValidateLawNoteSave(uvm, LawNote, jsr))
            { throw new ArgumentException("Law Note failed validation. "); }

                        
            InsertStmt insertStmt = LawNoteModelMap.mapInsert(LawNote);
            LorraTia.DataAccessLayer.Commands.Common common = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);
            // Runs the insert and returns the new record's uid, which the FillNulls call and the
            // re-read below depend on.
            string newUID = common.InsertAbacusDBAndSetUid(insertStmt.GetSQL(), insertStmt.paramList, "U_ID4", LawNoteModelMap.currentTable);

            IManageCommon manageCommon = new ManageCommon();
            // Runs on the new row, identified by its uid column.
            bool retVal = manageCommon.FillNulls(uvm, LawNoteModelMap.currentTable, LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"], newUID);
            
             //go get the nulls set as Abacus Db does not handle defaults very well 

            return GetLawNoteByUid(uvm, newUID);
        }


        /// <summary>
        /// Update path. The existing note must be visible to this user, or ArgumentException is
        /// thrown before anything is written.
        /// </summary>
        public LawNoteModel SaveLawNote(UserViewModel uvm, string uid, LawNoteInsertUpdateModel updateModel, LorraTia.Common.Models.JSResponse<LawNoteModel> jsr)
        {


            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            LawNoteModel OriginalLawNote = GetLawNoteByUid(uvm, uid);

            if (OriginalLawNote == null)
            { throw new ArgumentException("Law Note Update failed validation.  No Law Note was found with the supplied ID.  You may not have permission to update this item."); }

            LawNoteModel LawNote = new LawNoteModel(updateModel);
            LawNote.uid = uid;
            // ewAccess is carried over from the stored note, but unProcessCalcField replaces it
            // with the matter's value when a matterUid is supplied and that matter is found.
            LawNote.ewAccess = OriginalLawNote.ewAccess;

            // The original note is passed in, with false here where the patch update passes true.
            LawNoteModelMap.MapLawNoteDefaults(uvm, LawNote, OriginalLawNote, false);

            unProcessCalcField(uvm, updateModel, LawNote);

            IValidateLawNote validate = new ValidateLawNote();
            if (!validate.ValidateLawNoteSave(uvm, LawNote, jsr))
            { throw new ArgumentException("Law Note failed validation. "); }

            // Builds the update from both the new and the original model.
            UpdateStmt updateStmt = LawNoteModelMap.mapUpdate(LawNote, OriginalLawNote);
            LorraTia.DataAccessLayer.Commands.Common common = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);
            bool commandSuccessful = common.UpdateAbacusDBwParams(updateStmt.GetSQL(), updateStmt.paramList, LawNoteModelMap.currentTable);

            IManageCommon manageCommon = new ManageCommon();
            bool retVal = manageCommon.FillNulls(uvm, LawNoteModelMap.currentTable, LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"], uid);

            return GetLawNoteByUid(uvm, uid);
        }

        /// <summary>
        /// Throws when the note is not visible to the user; otherwise returns the success flag of
        /// the delete command.
        /// </summary>
        public bool DeleteLawNote(UserViewModel uvm, string uid)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            if (GetLawNoteByUid(uvm, uid) == null)
            {
                throw new ArgumentException("LawNote Delete failed validation.  No LawNote was found with the supplied ID.  You may not have permission to delete this item.");
            }

            DeleteStmt deleteStmt = LawNoteModelMap.mapDelete(uid);
            LorraTia.DataAccessLayer.Commands.Common common = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);
            bool commandSuccessful = common.DeleteFromAbacusDBwParams(deleteStmt.GetSQL(), deleteStmt.paramList, LawNoteModelMap.currentTable);

            return commandSuccessful;
        }
        
        /// <summary>
        /// Applies processCalcField to each model in place; an empty list does nothing.
        /// </summary>
        private void processCalcFields(UserViewModel uvm, List<LawNoteModel> newList)
        {
            foreach (var model in newList)
            {
                processCalcField(uvm, model);
            }

        }
        /// <summary>
        /// Insert variant that goes through the dynamic dictionary mapper. It follows the same
        /// defaults, unprocess and validate order as SaveLawNote.
        /// </summary>
        public LawNoteModel PatchLawNote(UserViewModel uvm,  LawNoteInsertUpdateModel insertModel, LorraTia.Common.Models.JSResponse<LawNoteModel> jsr)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            LawNoteModel LawNote = new LawNoteModel(insertModel);

            LawNoteModelMap.MapLawNoteDefaults(uvm, LawNote);

            unProcessCalcField(uvm, insertModel, LawNote);

            IValidateLawNote validate = new ValidateLawNote();
            if (!validate.ValidateLawNoteSave(uvm, LawNote, jsr))
            { throw new ArgumentException("Law Note failed validation. "); }


            //have to use ObjectToDynamic extension to be able to get Non-Nullable columns to Null
            // https://stackoverflow.com/questions/26093797/how-do-you-create-an-extension-method-for-all-objects
            //we use the IDictionry bc our mapper code is tested to work with this
            var dictionary = LawNote.ToDynamic() as IDictionary<string, object>;

            // Named arguments select the dictionary-based mapInsert overload, which also takes the
            // connection info.
            InsertStmt insertStmt = LawNoteModelMap.mapInsert(vm: dictionary, connectionInfo: connectionInfo);
            LorraTia.DataAccessLayer.Commands.Common common = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);
            string newUID = common.InsertAbacusDBAndSetUid(insertStmt.GetSQL(), insertStmt.paramList, "U_ID4", LawNoteModelMap.currentTable);

            IManageCommon manageCommon = new ManageCommon();
            bool retVal = manageCommon.FillNulls(uvm, LawNoteModelMap.currentTable, LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"], newUID);

            //go get the nulls set as Abacus Db does not handle defaults very well 

            return GetLawNoteByUid(uvm, newUID);
        }



        /// <summary>
        /// Patch update. It checks visibility like SaveLawNote, but passes true to
        /// MapLawNoteDefaults and uses the patch-specific validator.
        /// </summary>
        public LawNoteModel PatchLawNote(UserViewModel uvm, string uid, LawNoteInsertUpdateModel updateModel, LorraTia.Common.Models.JSResponse<LawNoteModel> jsr)
        {


            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            LawNoteModel OriginalLawNote = GetLawNoteByUid(uvm, uid);

            if (OriginalLawNote == null)
            { throw new ArgumentException("Law Note Update failed validation.  No Law Note was found with the supplied ID.  You may not have permission to update this item."); }

            LawNoteModel LawNote = new LawNoteModel(updateModel);
            LawNote.uid = uid;
            LawNote.ewAccess = OriginalLawNote.ewAccess;

            LawNoteModelMap.MapLawNoteDefaults(uvm, LawNote, OriginalLawNote, true);

            unProcessCalcField(uvm, updateModel, LawNote);

            IValidateLawNote validate = new ValidateLawNote();
            if (!validate.ValidateLawNoteSave_PatchUpdate(uvm, LawNote, jsr))
            { throw new ArgumentException("Law Note failed validation. "); }

            //don't use the mapUpdate, use the Dynamic version since it can look at null values
            var dictionary = LawNote.ToDynamic() as IDictionary<string, object>;

            // The dictionary overload builds the update from the new model alone, with no original
            // to compare against.
            UpdateStmt updateStmt = LawNoteModelMap.mapUpdate(vm: dictionary, connectionInfo: connectionInfo);

            LorraTia.DataAccessLayer.Commands.Common common = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);
            bool commandSuccessful = common.UpdateAbacusDBwParams(updateStmt.GetSQL(), updateStmt.paramList, LawNoteModelMap.currentTable);

            IManageCommon manageCommon = new ManageCommon();
            bool retVal = manageCommon.FillNulls(uvm, LawNoteModelMap.currentTable, LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"], uid);

            return GetLawNoteByUid(uvm, uid);
        }

        /// <summary>
        /// Sorts the stored time string into three cases: blank gives "NULL", an integer gives
        /// "TIME" as minutes past midnight, anything else gives "TEXT". Example: time "570" with a
        /// when date gives a local value of 09:30 on that day; in a company zone five hours behind
        /// UTC, calcWhenDateTimeUTC is 14:30 and calcStartTimeUTC is "14:30:00".
        /// </summary>
        private void processCalcField(UserViewModel uvm, LawNoteModel model)
        {
            if (model != null)
            {
                // FindSystemTimeZoneById throws when the company's TimeZone id is not known on the
                // host, even for notes that never use the zone.
                TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(uvm.userCompany.TimeZone);

                //convert 'time' field (minutes past midnight) to calcStartTimeLocal (24 hour time)
                if (string.IsNullOrWhiteSpace(model.time))
                {
                    model.calcTimeType = "NULL";
                    
                    model.calcStartTimeLocal = null;
                    model.calcStartTimeUTC = null;

                    // For "NULL" and "TEXT" notes, the local and UTC when values are both the raw
                    // when, with no zone conversion.
                    if (model.when.HasValue)
                    {
                        DateTime mpmTime = model.when.Value;
                        model.calcWhenDateTimeLocal = mpmTime;
                        model.calcWhenDateTimeUTC = mpmTime;
                    }
                }
                else
                {
                    int mpm;
                    // int.TryParse allows leading spaces, so space-padded values such as " 570"
                    // are read as "TIME".
                    bool isTime = int.TryParse(model.time, out mpm);
                    
                    if (isTime)
                    {
                        model.calcTimeType = "TIME";
                        
                        // A duration of mpm minutes, added to the when date's midnight below.
                        TimeSpan mpmTicks = new TimeSpan(0, mpm, 0);
                        model.calcStartTimeLocal = DateUtils.mpmMinutesPastMidnightTo24HrTime(mpm);

                        if (model.when.HasValue)
                        {
                            DateTime mpmTime = model.when.Value;

                            // Marking the value Unspecified lets ConvertTimeToUtc read it as a
                            // time in the company zone; ConvertTimeToUtc throws ArgumentException
                            // on a Local or Utc kind that doesn't match the zone, and also on a
                            // time that falls in a daylight-saving gap.
                            model.calcWhenDateTimeLocal = mpmTime.Add(mpmTicks);
                            model.calcWhenDateTimeLocal = DateTime.SpecifyKind(model.calcWhenDateTimeLocal.Value, DateTimeKind.Unspecified);
                            model.calcWhenDateTimeUTC = TimeZoneInfo.ConvertTimeToUtc(model.calcWhenDateTimeLocal.Value, timeZoneInfo);

                            // calcStartTimeUTC is only set when a when date exists; otherwise it
                            // keeps whatever the model already held.
                            model.calcStartTimeUTC = model.calcWhenDateTimeUTC.Value.ToString("HH:mm:ss");
                        }
                    }
                    else
                    {
                        //could be a text timestamp

                        model.calcTimeType = "TEXT";

                        model.calcStartTimeLocal = null;
                        model.calcStartTimeUTC = null;

                        if (model.when.HasValue)
                        {
                            DateTime mpmTime = model.when.Value;                          
                            model.calcWhenDateTimeLocal = mpmTime;
                            model.calcWhenDateTimeUTC = mpmTime;
                        }
                    }
                }

                // calcTimeStampUTC is the decoded timestamp shifted by the company's
                // TimeZoneOffset_DbToUTC minutes; an offset of 300 moves it five hours later.
                model.calcTimeStampLocal = DateUtils.ConvertCurrentTimestampToDate(model.timeStamp, 3);
                model.calcTimeStampUTC = model.calcTimeStampLocal.Value.AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC);
            }
        }

        /// <summary>
        /// Reverse of processCalcField for writes, selected by model.calcTimeType. It does nothing
        /// when insertUpdateModel is null, so timeStamp, caseNum, contactNum and phone are then
        /// left as mapped.
        /// </summary>
        private void unProcessCalcField(UserViewModel uvm, LawNoteInsertUpdateModel insertUpdateModel, LawNoteModel model)
        {
            if (insertUpdateModel != null)
            {
                //convert calcWhenDateTimeUTC to 'when' (date) and 'time' (minutes past midnight)

                TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(uvm.userCompany.TimeZone);

                if (model.calcTimeType == "TIME")
                {
                    // A "TIME" note must arrive with calcWhenDateTimeUTC, since both when and time
                    // are derived from it.
                    if (!insertUpdateModel.calcWhenDateTimeUTC.HasValue)
                    {
                        throw new ArgumentException("LawNote failed validation.  'When' date/time cannot be null", "calcWhenDateTimeUTC");
                    }

                    // Marking the value Unspecified lets ConvertTimeFromUtc accept it as UTC; a
                    // Local kind would make that call throw.
                    insertUpdateModel.calcWhenDateTimeUTC = DateTime.SpecifyKind(insertUpdateModel.calcWhenDateTimeUTC.Value, DateTimeKind.Unspecified);

                    // when takes the local calendar date. time takes the local clock time as
                    // minutes past midnight, left-padded with spaces to four characters: UTC 14:30
                    // in a zone five hours behind gives 09:30, so if the helper returns "570" the
                    // stored time is " 570".
                    model.when = TimeZoneInfo.ConvertTimeFromUtc(insertUpdateModel.calcWhenDateTimeUTC.Value, timeZoneInfo).Date;

                    model.time = DateUtils.mpm24HrTimeMinutesPastMidnight(TimeZoneInfo.ConvertTimeFromUtc(insertUpdateModel.calcWhenDateTimeUTC.Value, timeZoneInfo).ToString("HH:mm:ss")).PadLeft(4);
                }
                else if (model.calcTimeType == "NULL")
                {
                    // Clears time only; when keeps the value mapped from the request.
                    model.time = null;
                }
                else if (model.calcTimeType == "TEXT")
                {
                    //nothing TEXT should be bound correctly
                }

                //set timeStamp field to now
                model.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);

                //fill caseNum field based on matterUid
                if (!string.IsNullOrWhiteSpace(insertUpdateModel.matterUid))
                {
                    // The matter is looked up with the user's own restrictions. If it is missing
                    // or hidden, caseNum and ewAccess are left unchanged.
                    MatterModel matter = manageMatters.GetMatterByUID(uvm, insertUpdateModel.matterUid);
                    if (matter != null)
                    {
                        model.caseNum = matter.caseNum;
                        model.ewAccess = matter.ewAccess;
                    }
                }

                //fill contactNum field based on contactUid                
                if (!string.IsNullOrWhiteSpace(insertUpdateModel.contactUid))
                {
                    // Same pattern for the contact: contactNum is only copied when the contact is
                    // found.
                    ContactModel contact = manageContacts.GetContactByUid(uvm, insertUpdateModel.contactUid);
                    if (contact != null) model.contactNum = contact.contactNum;
                }

                //format phone number
                if (!string.IsNullOrWhiteSpace(model.phone))
                {
                    // Eight spaces are appended so the fixed Substring offsets stay in range for
                    // short input, then parentheses and hyphens are removed. Example:
                    // "555-123-4567" splits into "555", "123" and "4567" plus padding; after Trim
                    // the result is "(555)123-4567".
                    string p = model.phone + "        ";
                    p = p.Replace("(", "");
                    p = p.Replace(")", "");
                    p = p.Replace("-", "");
                    string s1 = p.Substring(0, 3) ?? "";
                    s1 = s1.Replace(" ", "");
                    string s2 = p.Substring(3, 3) ?? "";
                    s2 = s2.Replace(" ", "");
                    string s3 = p.Substring(6) ?? "";
                    model.phone = "(" + s1 + ")" + s2 + "-" + s3;
                    model.phone = model.phone.Trim();
                    // Input made only of punctuation, such as "()-", leaves empty parts; it is
                    // stored as the same blank mask used when no phone is given.
                    if (model.phone == "()-") model.phone = "(   )   -";
                }
                else
                {
                    // Null, empty or whitespace-only phones are stored as the blank mask.
                    model.phone = "(   )   -";
                }
            }
        }
    }
}
