/*
 * Reads and writes law email records for a user through the data access layer, always passing the
 * user's ethical wall matter restriction into the query. Every read maps rows into LawEmailModel
 * objects and then runs processCalcField, which turns the stored date plus minutes-past-midnight
 * time into local and UTC values and refreshes case and contact numbers. Every save runs the
 * reverse step, unProcessCalcField, which turns the caller's UTC date/time back into a stored date
 * and time. The save then validates and writes, and re-reads the record through GetLawEmailByUid
 * so the caller gets it back in its calculated form.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.Event.Model;
using LorraTia.Domain.Event.Service;
using LorraTia.Domain.LawEmail.Model;
using LorraTia.Domain.LawEmail.Validate;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Common;
using LorraTia.Domain.Common.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.LawEmail.Service
{
    public class ManageLawEmails : IManageLawEmails
    {
        /// <summary>
        /// Supplies the connection for the user, and is read again at the start of every public
        /// method.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        /// <summary>
        /// The matter and contact services are used in both processCalcField and unProcessCalcField
        /// to resolve case numbers, contact numbers and ewAccess from stored uids.
        /// </summary>
        private IManageMatters manageMatters = new ManageMatters();
        private IManageContacts manageContacts = new ManageContacts();

        public List<LawEmailModel> GetLawEmails(UserViewModel uvm, Paging paging)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            // Adds the user's ethical wall matter SQL to the combined restriction that the mapped
            // select statement applies.
            string restrictions = DomainCommon.CombineRestrictions(uvm, "", uvm.restrictions.ethicalWallMatterRestrictionSQL);
            SelectStmt selectStmt = LawEmailModelMap.mapLawEmailModelToDB(uvm, restrictions, paging);
            var query = new RunSQLQuery();
            var guids = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);
            List<Dictionary<string, string>> results = query.GetAll(selectStmt, connectionInfo, selectStmt.paramList);


            List<LawEmailModel> newList = LawEmailModelMap.mapDBToLawEmailModel(results);
            // Copies the mapped list into a new list without filtering it; the model objects stay
            // the same.
            List<LawEmailModel> newList2 = (from e in newList                                            
                                          select e).ToList();
            if (paging != null)
            {
                // The scalar count reuses selectStmt and its paramList after this call, and the
                // int it returns becomes paging.totalRecordCount.
                LawEmailModelMap.GetRecordCount(selectStmt);
                int totalRecordCount = guids.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = totalRecordCount;
            }

            // Each model costs one matter lookup and one contact lookup when the matching uids are
            // set.
            processCalcFields(uvm, newList2);

            return newList2;
        }

        /// <summary>
        /// Loads every permitted row with no paging, then filters in memory. A null caseNum
        /// argument throws once any row has a case number.
        /// </summary>
        public List<LawEmailModel> GetLawEmailsByCaseNum(UserViewModel uvm, string caseNum)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var restrictions = DomainCommon.CombineRestrictions(uvm, "", uvm.restrictions.ethicalWallMatterRestrictionSQL);
            SelectStmt selectStmt = LawEmailModelMap.mapLawEmailModelToDB(uvm, restrictions, null);
            var query = new RunSQLQuery();
            List<Dictionary<string, string>> results = query.GetAll(selectStmt, connectionInfo, null);
            // The filter compares the case number stored on the row, while processCalcField may
            // later replace it with the matter's current case number.
            List<LawEmailModel> newList = LawEmailModelMap.mapDBToLawEmailModel(results);


            // The filter runs in memory after every permitted record is loaded, and compares
            // without regard to case. A record with a null caseNum is skipped.
            List<LawEmailModel> newList2 = (from e in newList
                                            where e.caseNum != null && e.caseNum.ToUpper() == caseNum.ToUpper()
                                            select e).ToList();

            processCalcFields(uvm, newList2);

            return newList2;
        }

        /// <summary>
        /// Works like GetLawEmailsByCaseNum, but matches contactNum without regard to case and
        /// skips rows whose contactNum is null.
        /// </summary>
        public List<LawEmailModel> GetLawEmailsByContactNum(UserViewModel uvm, string contactNum)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var restrictions = DomainCommon.CombineRestrictions(uvm, "", uvm.restrictions.ethicalWallMatterRestrictionSQL);
            SelectStmt selectStmt = LawEmailModelMap.mapLawEmailModelToDB(uvm, restrictions, null);
            var query = new RunSQLQuery();
            List<Dictionary<string, string>> results = query.GetAll(selectStmt, connectionInfo, null);
            List<LawEmailModel> newList = LawEmailModelMap.mapDBToLawEmailModel(results);


            List<LawEmailModel> newList2 = (from e in newList
                                            where e.contactNum != null && e.contactNum.ToUpper() == contactNum.ToUpper()
                                            select e).ToList();

            processCalcFields(uvm, newList2);

            return newList2;
        }

        /// <summary>
        /// Looks up a single record by uid with a case-sensitive equality parameter, within the
        /// user's restrictions. It returns null when no row matches or when the row is hidden from
        /// the user.
        /// </summary>
        public LawEmailModel GetLawEmailByUid(UserViewModel uvm, string uid)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            var map = LawEmailModelMap.LawEmailModelMapToLorraTiaDB;
            var paramList = new List<SqlParams>
                {
                    new SqlParams() {paramName = map["uid"], paramValue = uid, operation = "=", openParen = true, 
                        closeParen = true, CaseSensitive = true},
                };

            var restrictions = DomainCommon.CombineRestrictions(uvm, "", uvm.restrictions.ethicalWallMatterRestrictionSQL);
            SelectStmt selectStmt = LawEmailModelMap.mapLawEmailModelToDB(paramList, restrictions);

            var query = new RunSQLQuery();

            List<Dictionary<string, string>> results = query.GetAll(selectStmt, connectionInfo, paramList);
            // FirstOrDefault yields null for an empty result, and processCalcField leaves a null
            // model alone.
            LawEmailModel model = LawEmailModelMap.mapDBToLawEmailModel(results).FirstOrDefault();

            processCalcField(uvm, model);

            return model;
        }

        /// <summary>
        /// Builds an unsaved model that has only defaults and calculated fields, and no uid.
        /// </summary>
        public LawEmailModel CreateDefaultLawEmail(UserViewModel uvm)
        {
            LawEmailModel model = new LawEmailModel();

            LawEmailModelMap.MapLawEmailDefaults(uvm, model);
            processCalcField(uvm, model);

            return (model);
        }

        /// <summary>
        /// Same defaults as CreateDefaultLawEmail, wrapped in the insert/update shape that callers
        /// send back to SaveLawEmail.
        /// </summary>
        public LawEmailInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm)
        {
            LawEmailModel lemd = new LawEmailModel();
            LawEmailModelMap.MapLawEmailDefaults(uvm, lemd);
            this.processCalcField(uvm, lemd);
            return new LawEmailInsertUpdateModel(lemd);
        }

        public LawEmailModel SaveLawEmail(UserViewModel uvm, LawEmailInsertUpdateModel insertModel, JSResponse<LawEmailModel> jsr)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            LawEmailModel lemd = new LawEmailModel(insertModel);
            // Defaults are applied before unProcessCalcField, so the time conversion, the fresh
            // timestamp and the matter-derived caseNum and ewAccess override them before
            // validation runs.
            LawEmailModelMap.MapLawEmailDefaults(uvm, lemd);
            unProcessCalcField(uvm, insertModel, lemd);

            IValidateLawEmail lemdValidator = new ValidateLawEmail();
            if (!lemdValidator.ValidateLawEmailSave(uvm, lemd, jsr))
            {
                // A failed validation stops the save before any SQL runs.
                throw new ArgumentException("LawEmail failed validation. ");
            }

            InsertStmt selectStmt = LawEmailModelMap.mapInsert(lemd);
            var query = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);
            // Inserts the row and returns the new uid generated for the U_ID26 column.
            string newUID = query.InsertAbacusDBAndSetUid(selectStmt.GetSQL(), selectStmt.paramList, "U_ID26", LawEmailModelMap.currentTable);

            IManageCommon manageCommon = new ManageCommon();
            // FillNulls runs on the newly inserted row by uid, and the record is then re-read so
            // the response carries calculated fields.
            var fieldsAffected = manageCommon.FillNulls(uvm, LawEmailModelMap.currentTable, LawEmailModelMap.LawEmailModelMapToLorraTiaDB["uid"], newUID);

            return (GetLawEmailByUid(uvm, newUID));
        }

        public LawEmailModel SaveLawEmail(UserViewModel uvm, string uid, LawEmailInsertUpdateModel updateModel, JSResponse<LawEmailModel> jsr)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // The original is read through the user's restrictions, so a record the user cannot
            // see counts as not found.
            LawEmailModel origModel = GetLawEmailByUid(uvm, uid);
            if (origModel == null)
            {
                throw new ArgumentException(
                    "LawEmail Update failed validation.  No LawEmail was found with the supplied ID.  You may not have permission to update this item.");
            }

            LawEmailModel lemd = new LawEmailModel(updateModel);
            lemd.uid = uid;
            // Keeps the stored ewAccess, but unProcessCalcField replaces it whenever matterUid
            // resolves to a matter.
            lemd.ewAccess = origModel.ewAccess;
            LawEmailModelMap.MapLawEmailDefaults(uvm, lemd);
            unProcessCalcField(uvm, updateModel, lemd);

            IValidateLawEmail lemdValidator = new ValidateLawEmail();
            if (!lemdValidator.ValidateLawEmailSave(uvm, lemd, jsr))
            {
                throw new ArgumentException("LawEmail failed validation. ");
            }

            // mapUpdate receives both the new model and the original.
            UpdateStmt selectStmt = LawEmailModelMap.mapUpdate(lemd, origModel);
            var query = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);
            var updatedUID = query.UpdateAbacusDBwParams(selectStmt.GetSQL(), selectStmt.paramList, LawEmailModelMap.currentTable);

            IManageCommon manageCommon = new ManageCommon();
            var fieldsAffected = manageCommon.FillNulls(uvm, LawEmailModelMap.currentTable, LawEmailModelMap.LawEmailModelMapToLorraTiaDB["uid"], uid);

            return (GetLawEmailByUid(uvm, uid));
        }

        /// <summary>
        /// Uses the full model as both the source and the target of unProcessCalcField, and checks
        /// it with ValidateLawEmailSave_Oladdin. Unlike SaveLawEmail, it does not call FillNulls
        /// after the insert.
        /// </summary>
        public LawEmailModel SaveLawEmail_AllFields(UserViewModel uvm, LawEmailModel model, JSResponse<LawEmailModel> jsr)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            LawEmailModelMap.MapLawEmailDefaults(uvm, model);
            unProcessCalcField(uvm, model, model);

            IValidateLawEmail lemdValidator = new ValidateLawEmail();
            if (!lemdValidator.ValidateLawEmailSave_Oladdin(uvm, model, jsr))
            {
                throw new ArgumentException("LawEmail failed validation. ");
            }

            InsertStmt selectStmt = LawEmailModelMap.mapInsert(model);
            var query = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);
            string newUID = query.InsertAbacusDBAndSetUid(selectStmt.GetSQL(), selectStmt.paramList, "U_ID26", LawEmailModelMap.currentTable);

            return (GetLawEmailByUid(uvm, newUID));
        }

        public LawEmailModel SaveLawEmail_AllFields(UserViewModel uvm, string uid, LawEmailModel model, JSResponse<LawEmailModel> jsr)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // Here defaults and unProcessCalcField run before the not-found check, so a missing
            // UTC date/time can throw before the not-found error does. ewAccess is not copied from
            // the original.
            LawEmailModel origModel = GetLawEmailByUid(uvm, uid);
            model.uid = uid;
            LawEmailModelMap.MapLawEmailDefaults(uvm, model);
            unProcessCalcField(uvm, model, model);

            if (origModel == null)
            {
                throw new ArgumentException(
                    "LawEmail Update failed validation.  No LawEmail was found with the supplied ID.  You may not have permission to update this item.");
            }

            IValidateLawEmail lemdValidator = new ValidateLawEmail();
            if (!lemdValidator.ValidateLawEmailSave_Oladdin(uvm, model, jsr))
            {
                throw new ArgumentException("LawEmail failed validation. ");
            }

            UpdateStmt selectStmt = LawEmailModelMap.mapUpdate(model, origModel);
            var query = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);
            var updatedUID = query.UpdateAbacusDBwParams(selectStmt.GetSQL(), selectStmt.paramList, LawEmailModelMap.currentTable);

            return (GetLawEmailByUid(uvm, uid));
        }

        public bool DeleteLawEmail(UserViewModel uvm, string uid)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // Deleting requires the record to be visible through the user's restrictions first.
            LawEmailModel origModel = GetLawEmailByUid(uvm, uid);
            if (origModel == null)
            {
                throw new ArgumentException(
                    "LawEmail Delete failed validation.  No LawEmail was found with the supplied ID.  You may not have permission to delete this item.");
            }

            DeleteStmt selectStmt = LawEmailModelMap.mapDelete(uid);
            var query = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);
            var updatedUID = query.DeleteFromAbacusDBwParams(selectStmt.GetSQL(), selectStmt.paramList, LawEmailModelMap.currentTable);
            
            // Returns the bool reported by the data layer's delete call.
            return(updatedUID);
        }

        /* Private functions to calculate and unprocess calculated fields */

        private void processCalcFields(UserViewModel uvm, List<LawEmailModel> newList)
        {
            foreach (LawEmailModel model in newList)
            {
                processCalcField(uvm, model);
            }
        }

        /// <summary>
        /// model.time holds minutes past midnight as text, or free text, or nothing. calcTimeType
        /// records which case applied, and unProcessCalcField branches on it when saving.
        /// </summary>
        private void processCalcField(UserViewModel uvm, LawEmailModel model)
        {
            if (model != null)
            {
                // FindSystemTimeZoneById throws when the company's time zone id is not known on
                // the host.
                TimeZoneInfo userTimeZone = TimeZoneInfo.FindSystemTimeZoneById(uvm.userCompany.TimeZone);

                if (string.IsNullOrWhiteSpace(model.time))
                {
                    model.calcTimeType = "NULL";
                    model.calcStartTimeLocal = null;
                    model.calcStartTimeUTC = null;
                    // model.when must have a value on every branch, or .Value throws
                    // InvalidOperationException.
                    var date = model.when.Value;
                    model.calcWhenDateTimeLocal = date;
                    model.calcWhenDateTimeUTC = date;
                }
                else
                {
                    int minPastMid;
                    // TryParse accepts surrounding spaces, so a padded value such as " 870" counts
                    // as TIME.
                    bool isInt = Int32.TryParse(model.time, out minPastMid);
                    if (isInt)
                    {
                        model.calcTimeType = "TIME";
                        // For example, 870 minutes gives 14 hours and 30 minutes.
                        var time = new TimeSpan((minPastMid / 60), minPastMid % 60, 0);

                        model.calcStartTimeLocal = DateUtils.mpmMinutesPastMidnightTo24HrTime(minPastMid);
                        model.calcWhenDateTimeLocal = model.when.Value + time;
                        // Marks the value Unspecified so that ConvertTimeToUtc reads it as a time
                        // in userTimeZone. A Local or Utc kind would make that call throw or
                        // convert from the wrong zone.
                        model.calcWhenDateTimeLocal = DateTime.SpecifyKind(model.calcWhenDateTimeLocal.Value, DateTimeKind.Unspecified);
                        model.calcWhenDateTimeUTC = TimeZoneInfo.ConvertTimeToUtc(model.calcWhenDateTimeLocal.Value, userTimeZone);
                        // For example, 14:30 local in a zone five hours behind UTC becomes 19:30
                        // UTC, stored as "19:30:00".
                        model.calcStartTimeUTC = model.calcWhenDateTimeUTC.Value.ToString("HH:mm:ss");
                    }
                    else
                    {
                        // Time text that is not numeric is kept as it is. Both calculated date
                        // values are then only the bare date.
                        model.calcTimeType = "TEXT";
                        model.calcStartTimeLocal = null;
                        model.calcStartTimeUTC = null;
                        var date = model.when.Value;
                        model.calcWhenDateTimeLocal = date;
                        model.calcWhenDateTimeUTC = date;
                    }
                }

                if (!String.IsNullOrWhiteSpace(model.matterUid))
                {
                    var matter = manageMatters.GetMatterByUID(uvm, model.matterUid);
                    // Overwrites the case number stored on the row with the matter's case number
                    // whenever the matter can be found.
                    if (matter != null) model.caseNum = matter.caseNum;
                }

                if (!string.IsNullOrWhiteSpace(model.contactUid))
                {
                    var contact = manageContacts.GetContactByUid(uvm, model.contactUid);
                    if (contact != null) model.contactNum = contact.contactNum;
                }

                if(!string.IsNullOrWhiteSpace(model.timeStamp))
                {
                    model.calcTimeStampLocal = DateUtils.ConvertCurrentTimestampToDate(model.timeStamp);
                    // The calculated local timestamp is shifted by the company's database-to-UTC
                    // offset in minutes.
                    model.calcTimeStampUTC = model.calcTimeStampLocal.Value.AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC);
                }
            }
        }

        /// <summary>
        /// Reverses processCalcField for a save, writing stored fields onto model from values
        /// supplied in insertUpdateModel. Nothing is changed when insertUpdateModel is null.
        /// </summary>
        private void unProcessCalcField(UserViewModel uvm, LawEmailInsertUpdateModel insertUpdateModel, LawEmailModel model)
        {
            if (insertUpdateModel != null)
            {
                TimeZoneInfo userTimeZone = TimeZoneInfo.FindSystemTimeZoneById(uvm.userCompany.TimeZone);

                // The branch follows model.calcTimeType, not the time text, so the caller's
                // calculated type decides how time is rebuilt.
                if (model.calcTimeType == "TIME")
                {
                    if (!insertUpdateModel.calcWhenDateTimeUTC.HasValue)
                    {
                        throw new ArgumentException("Email failed validation.  'When' date/time cannot be null", "calcWhenDateTimeUTC");
                    }
                    // Marking the value Unspecified lets ConvertTimeFromUtc accept it whatever
                    // Kind arrived from the caller. This also changes the caller's
                    // insertUpdateModel.
                    insertUpdateModel.calcWhenDateTimeUTC = DateTime.SpecifyKind(insertUpdateModel.calcWhenDateTimeUTC.Value, DateTimeKind.Unspecified);
                    // The stored date is the local date, which can differ from the UTC date near
                    // midnight. For example, 02:00 UTC in a zone five hours behind gives the
                    // previous day.
                    model.when = TimeZoneInfo.ConvertTimeFromUtc(insertUpdateModel.calcWhenDateTimeUTC.Value, userTimeZone).Date;
                    // The local clock time is converted to minutes past midnight and right-aligned
                    // to four characters. If the helper yields "870", the stored value is " 870".
                    model.time = DateUtils.mpm24HrTimeMinutesPastMidnight(
                        TimeZoneInfo.ConvertTimeFromUtc(insertUpdateModel.calcWhenDateTimeUTC.Value, userTimeZone).ToString("HH:mm:ss")).PadLeft(4);
                }
                else if (model.calcTimeType == "NULL")
                {
                    // NULL clears the stored time, while TEXT leaves whatever time text the model
                    // already holds.
                    model.time = null;
                }
                else if (model.calcTimeType == "TEXT")
                { }

                // The timestamp is refreshed on every save, whatever the caller sent.
                model.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 1);

                if (!string.IsNullOrWhiteSpace(insertUpdateModel.matterUid))
                {
                    var matter = manageMatters.GetMatterByUID(uvm, insertUpdateModel.matterUid);
                    if (matter != null)
                    {
                        model.caseNum = matter.caseNum;
                        // The record takes its ethical wall access from the linked matter, so a
                        // changed matter changes who may see the email.
                        model.ewAccess = matter.ewAccess;
                    }
                }

                if (!string.IsNullOrWhiteSpace(insertUpdateModel.contactUid))
                {
                    var contact = manageContacts.GetContactByUid(uvm, insertUpdateModel.contactUid);
                    if (contact != null) model.contactNum = contact.contactNum;
                }
            }
        }

    }
}
