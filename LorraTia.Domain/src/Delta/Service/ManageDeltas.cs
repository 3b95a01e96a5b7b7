/*
 * Produces incremental sync results for one data domain over a begin/end window: upserted records,
 * ids to drop, ids whose owner changed, and a RefreshRequired flag that asks the caller to reload
 * everything. GetDeltas checks the server version, validates domain and dates, and tests whether
 * the ethical-wall state changed, then calls one per-domain method. Most of those read audit-trail
 * rows through ManageAuditTrails, filtered by table, action and calcTimeStampUTC, and pull uids or
 * labelled values from each row. Upserts come from the domain's view-model service. The methods
 * append filters to the caller's Paging and, on the normal path, store a JSON copy of the query
 * paging in jsResponse.paging.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.AuditTrail.Model;
using LorraTia.Domain.AuditTrail.Service;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.Delta.Model;
using LorraTia.Domain.Delta.Validate;
using LorraTia.Domain.Event.Model;
using LorraTia.Domain.Event.Service;
using LorraTia.Domain.LawCode.Service;
using LorraTia.Domain.LawNote.Model;
using LorraTia.Domain.LawNote.Service;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.MatterToContactxRef.Model;
using LorraTia.Domain.MatterToContactxRef.Service;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.TimeTicket.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.UserGroup.Service;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LorraTia.Domain.Delta.Service
{
    /// <summary>
    /// Per-request data travels only in parameters and locals. Each method creates its own
    /// ManageAuditTrails and service objects, so two calls never share query state through this
    /// class. Each DeltaX method returns a DeltaModel. GetDeltas returns that model, the
    /// ethical-wall refresh model, or null.
    /// </summary>
    public class ManageDeltas : IManageDeltas
    {

        private ManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        /// <summary>
        /// Process-wide logger instance. Every log call in this class passes DEBUG as the message
        /// level, together with the requesting user's logLevel and webUserID, so each entry carries
        /// who asked alongside the step reached.
        /// </summary>
        private readonly global::LorraTia.Common.Logger log = global::LorraTia.Common.Logger.Instance;

        #region ***Lawgroups***
        /// <summary>
        /// Upserted holds user-group view models, but only for insert audit rows written by the
        /// current operator. Deleted holds the uids of every delete audit row in the window,
        /// whoever made it. OwnerChanged is never set. Unlike the other domains, the upsert list
        /// comes from audit rows, not from a query built on the caller's paging.
        /// </summary>
        public DeltaModel DeltaLawgroups<T>(User.Model.UserViewModel uvm, Paging paging, DateTime dtmBeginDate, DateTime dtmEndDate, JSResponse<T> jsResponse)
        {

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Lawgroups Delta started.  ", username = uvm.user.webUserID });

            // Creates a fresh audit-trail service for this call. Both audit queries below run
            // through it.
            ManageAuditTrails manageAuditTrails = new ManageAuditTrails();
            // Resolves each inserted uid into a user-group view model inside the insert loop.
            ManageUserGroupClientPortalViewModel manageUserGroupCPVM = new ManageUserGroupClientPortalViewModel();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Lawgroups Delta. Law Query check skipped, not applicable.  ", username = uvm.user.webUserID });


            //Insert changes
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Lawgroups Delta: Upsert check started.  ", username = uvm.user.webUserID });

            // Mapped user-group table. Its name, with brackets removed, is the tableName value for
            // both the insert and the delete audit queries.
            var tt = Setting.Model.UserGroupModelMap.currentTable;
            // Separate Paging for the insert audit query. It starts with no sort and no page
            // settings.
            Paging pg = new Paging();
            // These two assignments write the sort onto the caller's paging object. pg, which
            // drives the audit query, does not receive them.
            paging.sortField = "calcTimeStampUTC";
            paging.sortFieldAsc = "ASC";

            pg.complexFilters = new List<complexFilter>();
            // Replace strips square brackets from the mapped name, so a name written as "[Groups]"
            // is compared as "Groups" against the audit row's tableName.
            pg.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            // Restricts the query to insert rows, marked with action "I". The AND connector joins
            // it to the next filter.
            pg.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "I", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            // The window bounds are sent as DateTime.ToString() text, which follows the current
            // culture's format. This last filter carries no connector because nothing follows it.
            pg.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });


            // Returns the matching audit rows, or null. Both null and an empty list skip the loop,
            // leaving Upserted empty.
            List<AuditTrailLawModel> lstAuditTrail = manageAuditTrails.GetAuditTrailsLaw(uvm, pg);
            List<Object> lstUvmUser = new List<object>();

            if (lstAuditTrail != null && lstAuditTrail.Count > 0)
            {
                foreach (AuditTrailLawModel AT in lstAuditTrail)
                {
                    // Each audit row's data field is a pipe-separated list of labelled values.
                    // Array.Find returns the first element that starts with "WHO:" plus the
                    // trimmed operator code, or null. For an operator " JD " it looks for an
                    // element starting "WHO:JD", comparing ordinally, so case must match.
                    string[] arrAuditInfo = AT.data.Split('|');
                    string userName = Array.Find(arrAuditInfo, element => element.StartsWith("WHO:" + uvm.user.appOperator.Trim(), StringComparison.Ordinal));
                    if (!string.IsNullOrWhiteSpace(userName))
                    {
                        // One service lookup per matching row. The uids are not de-duplicated, so
                        // two matching insert rows for the same uid add two entries.
                        lstUvmUser.Add(manageUserGroupCPVM.GetUserGroupCPVMByUid(uvm, AT.uid));
                    }
                }
            }

            // Snapshot of pg, the insert audit filters, not of the caller's paging. It is
            // deserialized back into jsResponse.paging near the end.
            var queryString = Newtonsoft.Json.JsonConvert.SerializeObject(pg);
            

            //delete section
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Lawgroups Delta: Delete check skipped.  Deletes are not tracked in Audit Trail.  ", username = uvm.user.webUserID });


            Paging pgAcctg = new Paging();
            pgAcctg.complexFilters = new List<complexFilter>();
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "D", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Delete rows (action "D") in the same window. No operator filter applies, so deletes
            // by any user are reported.
            var lstDeleteAudTrail = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctg);

            List<string> lstDeletedUserGroupIds = new List<string>();
            if (lstDeleteAudTrail != null && lstDeleteAudTrail.Count > 0)
            {
                foreach (AuditTrailLawModel AT in lstDeleteAudTrail)
                {
                    // Uids are added in the order the audit query returned them.
                    lstDeletedUserGroupIds.Add(AT.uid);
                }
            }

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Lawgroups Delta: Changed Owner check skipped.  Does not apply  ", username = uvm.user.webUserID });
         
            // Deserializing creates a new Paging from the snapshot, so jsResponse.paging does not
            // share an instance with pg.
            jsResponse.paging = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(queryString);
      
            DeltaModel deltaModel = new DeltaModel();
            deltaModel.Upserted = lstUvmUser;
            deltaModel.Deleted = lstDeletedUserGroupIds;
            // Lawgroups never asks for a full reload, so RefreshRequired is fixed at false.
            deltaModel.RefreshRequired = false;

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Lawgroups Delta: finished.  ", username = uvm.user.webUserID });

            return deltaModel;
        }
        #endregion

        #region ***LawCodes***
        /// <summary>
        /// Returns only upserts: law-code view models whose calcTimeStampUTC falls in the window,
        /// combined with whatever filters the caller sent. Deleted and OwnerChanged are left unset,
        /// and no audit query is issued.
        /// </summary>
        public DeltaModel DeltaLawcodes<T>(User.Model.UserViewModel uvm, Paging paging, DateTime dtmBeginDate, DateTime dtmEndDate, JSResponse<T> jsResponse)
        {

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Lawcodes Delta started.  ", username = uvm.user.webUserID });

            ManageAuditTrails manageAuditTrails = new ManageAuditTrails();

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Lawcodes Delta. Law Query check skipped, not applicable.  ", username = uvm.user.webUserID });


            //Insert changes
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Lawcodes Delta: Upsert check started.  ", username = uvm.user.webUserID });
            // After these two guards, paging and its filter list are non-null. A caller-supplied
            // object is mutated in place. When the caller passed null, the new Paging stays local
            // to this method.
            if (paging == null) paging = new Paging();
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            // Appended after the caller's own filters, so both the caller's conditions and the
            // window apply to the view-model query.
            paging.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false });

            // Taken before GetLawCodeViewModel runs. jsResponse.paging therefore reflects the
            // filters as sent, even if the service changes paging while paging through results.
            var queryString = Newtonsoft.Json.JsonConvert.SerializeObject(paging);

            LawCode.Service.ManageLawCodeClientPortalViewModel mScopes = new LawCode.Service.ManageLawCodeClientPortalViewModel();
            // AsEnumerable only changes the static type. The sequence is stored in Upserted as
            // returned.
            var results = mScopes.GetLawCodeViewModel(uvm, paging).AsEnumerable();

            //delete section
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Lawcodes Delta: Delete check skipped.  Deletes are not tracked in Audit Trail.  ", username = uvm.user.webUserID });


            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Lawcodes Delta: Changed Owner check skipped.  Does not apply  ", username = uvm.user.webUserID });

            // Restores the pre-query snapshot into the response, as a new Paging instance.
            jsResponse.paging = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(queryString);

            DeltaModel deltaModel = new DeltaModel();
            // Upserted is the view-model sequence itself, not a list of ids.
            deltaModel.Upserted = results;
            deltaModel.RefreshRequired = false;

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Lawcodes Delta: finished.  ", username = uvm.user.webUserID });

            return deltaModel;
        }
        #endregion

        #region ***XREF***
        /// <summary>
        /// Matter-to-contact cross references. The method first returns early with RefreshRequired
        /// if the operator's saved query settings changed in the window. It then collects
        /// ethical-wall matter uids, queries upserts by the entry field, and collects deletes and
        /// owner changes from the xref table's audit rows.
        /// </summary>
        public DeltaModel DeltaXRef<T>(User.Model.UserViewModel uvm, Paging paging, DateTime dtmBeginDate, DateTime dtmEndDate, JSResponse<T> jsResponse)
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "xref Delta started.  ", username = uvm.user.webUserID });

            ManageAuditTrails manageAuditTrails = new ManageAuditTrails();

            //LawQuery Info
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "xref Delta: LawQuery check started.  ", username = uvm.user.webUserID });
            // The user table's audit rows are where changes to the operator's own settings are
            // recorded. The check reads them for this operator only.
            var tt1 = UserModelMap.currentTable;
            Paging pg1 = new Paging();
            pg1.complexFilters = new List<complexFilter>();
            pg1.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt1.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            // Update rows only. The uid filter matches the audit row's uid to the operator code,
            // so only the operator's own user record counts.
            pg1.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "uid", operation = "=", filterValue = uvm.user.appOperator, filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            // The four data LIKE filters share parentheses (open here, close on the fourth) and
            // are joined by OR, so a match on any one pattern selects the row. The window filter
            // is then joined outside the group.
            pg1.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "o_WEBQRYID3", filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false, connector = "OR" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "n_WEBQRYID3", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false, connector = "OR" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "o_WEBQRYID1", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false, connector = "OR" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "n_WEBQRYID1", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = true, caseSensitive = false });
            pg1.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Any row returned here means one of the watched settings changed within the window.
            List<AuditTrailLawModel> lstAudLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pg1);

            bool blnLawQueryChanged = false;
            if (lstAudLaw != null && lstAudLaw.Count > 0)
            {
                blnLawQueryChanged = true;
                // Early exit: only RefreshRequired is set. paging has not been touched yet on this
                // path, and jsResponse.paging is not assigned.
                return new DeltaModel { RefreshRequired = blnLawQueryChanged };
            }

            //ETHICAL WALL ACCESS LOST
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "xref Delta.  Start EW Check.  ", username = uvm.user.webUserID });

            //Get entities that used to have EW access
            List<string> lstLostAccessTo = new List<string>();
            // Runs only when the user has an ethical-wall matter restriction. It reads
            // uvm.restrictions, so restrictions must be non-null for every caller of this method.
            if (!string.IsNullOrWhiteSpace(uvm.restrictions.ethicalWallMatterRestrictionSQL))
            {
                // Matter table audit rows carry the ethical-wall access change markers looked up
                // below.
                var tMatLaw = MatterModelMap.currentTable;
                Paging pgMatLaw = new Paging();
                paging.sortField = "calcTimeStampUTC";
                paging.sortFieldAsc = "ASC";
                pgMatLaw.complexFilters = new List<complexFilter>();
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tMatLaw.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "uid", operation = "=", filterValue = uvm.user.appOperator, filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                // Grouped OR of the two EWAXS patterns, closed on the next filter and then joined
                // to the window filter.
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "o_EWAXS", filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false, connector = "OR" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "n_EWAXS", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = true, caseSensitive = false});
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
                List<AuditTrailLawModel> lstAuditTrailLawChanges = manageAuditTrails.GetAuditTrailsLaw(uvm, pgMatLaw);

                if (lstAuditTrailLawChanges != null && lstAuditTrailLawChanges.Count > 0)
                {
                    foreach (AuditTrailLawModel AT in lstAuditTrailLawChanges)
                    {
                        // Each matching matter row's uid is collected, with no de-duplication.
                        lstLostAccessTo.Add(AT.uid);
                    }
                }
            }



            //Insert changes
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "xref Delta: Upsert check started.  ", username = uvm.user.webUserID });
            // The null guards come after the law-query and ethical-wall steps. From here on paging
            // is guaranteed non-null.
            if (paging == null) paging = new Paging();
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            // Unlike the audit filters, the window here uses the "o" round-trip format (ISO 8601
            // text). It also targets the entry field, not calcTimeStampUTC.
            paging.complexFilters.Add(new complexFilter { fieldName = "entry", operation = "between", filterValue = dtmBeginDate.ToString("o"), filterValue2 = dtmEndDate.ToString("o"), openParen = false, closeParen = false, caseSensitive = false });

            // Snapshot of the caller's paging plus the entry window, taken before the service
            // call.
            var queryString = Newtonsoft.Json.JsonConvert.SerializeObject(paging);

            MatterToContactxRef.Service.ManageMatterToContactxRefClientPortalViewModel mMatClientPortalVM = new MatterToContactxRef.Service.ManageMatterToContactxRefClientPortalViewModel();
            // The third argument is passed as null. Results are stored in Upserted unchanged.
            var results = mMatClientPortalVM.GetMatterToContactxRefClientPortalViewModel(uvm, paging, null).AsEnumerable();


            //delete section
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "xref Delta: Delete check started.  ", username = uvm.user.webUserID });

            // Switches tt to the xref table. The delete and owner-change queries below both filter
            // on this name.
            var tt = MatterToContactxRefModelMap.currentTable;
            Paging pgAcctg = new Paging();
            pgAcctg.complexFilters = new List<complexFilter>();
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "D", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            // Delete rows for the xref table in the window, from any operator.
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            var lstDeleteAudTrailLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctg);

            List<string> lstDeletedMatterToContactxRefIds = new List<string>();
            if (lstDeleteAudTrailLaw != null && lstDeleteAudTrailLaw.Count > 0)
            {
                foreach (AuditTrailLawModel AT in lstDeleteAudTrailLaw)
                {
                    // The audit uid identifies the deleted xref row.
                    lstDeletedMatterToContactxRefIds.Add(AT.uid);
                }
            }



            //owner change section
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "xref Delta: Changed Owner check started.  ", username = uvm.user.webUserID });

            // Owner-change candidates are all update rows for the xref table in the window. Which
            // of them count is decided in memory from the data field.
            Paging pgAcctgChnOwn = new Paging();
            pgAcctgChnOwn.complexFilters = new List<complexFilter>();
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            var lstChangedOwnerAudTrailLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctgChnOwn);

            List<string> lstChangedOwnerMatterToContactxRefIds = new List<string>();
            if (lstChangedOwnerAudTrailLaw != null && lstChangedOwnerAudTrailLaw.Count > 0)
            {
                foreach (AuditTrailLawModel AT in lstChangedOwnerAudTrailLaw)
                {
                    // Example: data "A|U_ID1:7|B" splits into three elements. "U_ID1:7" starts
                    // with "U_ID1:", so the row's uid is added. A row with neither U_ID1: nor
                    // U_ID3: as an element prefix is skipped.
                    var dataArray = AT.data.Split('|');
                    var studioClientID1 = Array.Find(dataArray, element => element.StartsWith("U_ID1:", StringComparison.Ordinal));
                    var studioClientID3 = Array.Find(dataArray, element => element.StartsWith("U_ID3:", StringComparison.Ordinal));
                    // Either key alone qualifies the row. A row with both still adds its uid once.
                    if (!string.IsNullOrWhiteSpace(studioClientID1) || !string.IsNullOrWhiteSpace(studioClientID3))
                    {
                        lstChangedOwnerMatterToContactxRefIds.Add(AT.uid);
                    }
                }
            }

            // jsResponse.paging receives the xref query paging as it was before the service call.
            jsResponse.paging = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(queryString);

            DeltaModel deltaModel = new DeltaModel();
            // RefreshRequired is false here because the true case already returned at the
            // law-query check.
            deltaModel.Upserted = results;
            deltaModel.Deleted = lstDeletedMatterToContactxRefIds;
            deltaModel.OwnerChanged = lstChangedOwnerMatterToContactxRefIds;
            deltaModel.RefreshRequired = false;

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "xref Delta: finished.  ", username = uvm.user.webUserID });

            return deltaModel;

        }
        #endregion

        #region ***Time Tickets***
        /// <summary>
        /// Time tickets use the accounting audit trail (GetAuditTrailsAcctg). It records multi-line
        /// before/after text with labelled lines instead of pipe data. Deletes come from two
        /// sources: delete audit rows and the inactive time-ticket table. An owner change is
        /// reported only when a ticket's timekeeper moved away from the current operator. There is
        /// no law-query or ethical-wall step.
        /// </summary>
        public DeltaModel DeltaTimeTickets<T>(User.Model.UserViewModel uvm, Paging paging, DateTime dtmBeginDate, DateTime dtmEndDate, JSResponse<T> jsResponse)
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Time Ticket Delta started.  ", username = uvm.user.webUserID });

            ManageAuditTrails manageAuditTrails = new ManageAuditTrails();

            //LawQuery Info
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Time Ticket Delta: LawQuery check skipped, not applicable.  ", username = uvm.user.webUserID });

            //ETHICAL WALL ACCESS LOST
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Time Ticket Delta: EW check skipped, not applicable.  ", username = uvm.user.webUserID });


            //Insert changes
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Time Ticket Delta: Upsert check started.  ", username = uvm.user.webUserID });
            // Ensures a non-null paging and filter list before the window is appended for the
            // upsert query.
            if (paging == null) paging = new Paging();
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Snapshot for jsResponse.paging, taken before the view-model service runs.
            var queryString = Newtonsoft.Json.JsonConvert.SerializeObject(paging);

            TimeTicket.Service.ManageTimeTicketMobileViewModel mTimeTicket = new TimeTicket.Service.ManageTimeTicketMobileViewModel();
            // Upserts come from the mobile time-ticket view model, filtered by the caller's
            // filters and the window.
            var results = mTimeTicket.GetTimeTicketMobileViewModelwMultiTablePaging(uvm, paging).AsEnumerable();


            //delete section
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Time Ticket Delta: Delete check started.  ", username = uvm.user.webUserID });
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Time Ticket Delta: Delete check step1.  Check Audit Trail  ", username = uvm.user.webUserID });
            // Time-ticket table mapping. Accounting audit rows name it in tableAffected rather
            // than tableName.
            var tt = TimeTicketModelMap.currentTable;
            //added checking before and after conditions to return only ids for activity code Delete
            Paging pgAcctg = new Paging();
            pgAcctg.complexFilters = new List<complexFilter>();
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "tableAffected", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            // activityCode is compared to the number 3, with caseSensitive true, unlike the string
            // action codes used with the other audit trail.
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "activityCode", operation = "=", filterValue = 3, openParen = false, closeParen = false, caseSensitive = true, connector = "AND" });
            // Keeps only rows whose before text contains the "Unique Identifier:" label, since
            // that label is the only source of the deleted ticket's id below.
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "before", operation = "LIKE", filterValue = "Unique Identifier:", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // This window filter passes the DateTime values, while the other filters pass their
            // ToString() text.
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate, filterValue2 = dtmEndDate, openParen = false, closeParen = false, caseSensitive = false });
            // Returns accounting audit rows, or null. Both null and empty skip the loop.
            var lstDeleteAudTrail = manageAuditTrails.GetAuditTrailsAcctg(uvm, pgAcctg);

            List<string> lstDeleted = new List<string>();
            if (lstDeleteAudTrail != null && lstDeleteAudTrail.Count > 0)
            {
                foreach (var AT in lstDeleteAudTrail)
                {
                    // Overwrites AT.before on the returned object. Removing "\n" turns "\r\n" line
                    // breaks into "\r", so the next split works for CRLF and CR-only text alike.
                    AT.before = AT.before.Replace("\n", "");
                    // Example: "Unique Identifier: 55\r\nTimekeeper: JD" becomes "Unique
                    // Identifier: 55\rTimekeeper: JD" and splits into "Unique Identifier: 55" and
                    // "Timekeeper: JD".
                    var dataArray = AT.before.Split(new string[] { "\r" }, StringSplitOptions.None);
                    var uniqueIdentifier = Array.Find(dataArray, element => element.StartsWith("Unique Identifier:", StringComparison.Ordinal));
                    if (!string.IsNullOrWhiteSpace(uniqueIdentifier))
                    {
                        // Removing the label and trimming leaves the id. In the example, "Unique
                        // Identifier: 55" yields "55".
                        string uid = uniqueIdentifier.Replace("Unique Identifier:", "").Trim();
                        lstDeleted.Add(uid);
                    }
                }
            }

            //Step2 - Check Inactive Table
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Time Ticket Delta: Delete check step2.  Check Inactive TT Table  ", username = uvm.user.webUserID });

            // Second delete source: rows in the inactive time-ticket table whose calcTimeStampUTC
            // falls in the window.
            TimeTicket.Service.ManageTimeTicketInactiveMobileViewModel mTimeTicketInactive = new TimeTicket.Service.ManageTimeTicketInactiveMobileViewModel();
            Paging pgInactive = new Paging();
            pgInactive.pageNum = 1;
            // Only page 1 is requested, so at most 20,000 inactive rows can contribute to Deleted.
            pgInactive.recordsPerPage = 20000;//BLL limits CP requests to 20,000
            pgInactive.complexFilters = new List<complexFilter>();
            pgInactive.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Returns a list of string dictionaries, one per inactive row, or null.
            var resultsInactive = mTimeTicketInactive.GetTimeTicketInactiveMobileViewModelwMultiTablePaging(uvm, pgInactive);

            if (resultsInactive != null && resultsInactive.Count > 0)
            {
                foreach (Dictionary<string, string> iResult in resultsInactive)
                {
                    // Reads the OriginalUid key. The Dictionary indexer throws
                    // KeyNotFoundException if a row lacks it. A ticket found in both sources
                    // appears twice in Deleted.
                    lstDeleted.Add(iResult["OriginalUid"]);
                }
            }

            //not deleting - just changing the owner
            //timekeeper info
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Time Ticket Delta: Changed Owner check started.  ", username = uvm.user.webUserID });

            // Owner-change candidates: accounting rows for the time-ticket table with activityCode
            // 2 whose before text carries a unique identifier. Which of them count is decided in
            // memory.
            Paging pgAcctgChnOwn = new Paging();
            pgAcctgChnOwn.complexFilters = new List<complexFilter>();
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "tableAffected", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "activityCode", operation = "=", filterValue = 2, openParen = false, closeParen = false, caseSensitive = true, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "before", operation = "LIKE", filterValue = "Unique Identifier:", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Returns accounting audit rows, or null. Both null and empty leave OwnerChanged
            // empty.
            var lstChangedOwnerAudTrailLaw = manageAuditTrails.GetAuditTrailsAcctg(uvm, pgAcctgChnOwn);

            List<string> lstChangedOwnerTimeTickettIds = new List<string>();
            if (lstChangedOwnerAudTrailLaw != null && lstChangedOwnerAudTrailLaw.Count > 0)
            {
                foreach (var AT in lstChangedOwnerAudTrailLaw)
                {
                    // This path splits before on the full "\r\n" pair. It does not strip "\n"
                    // first as the delete path does, so CR-only text stays one element here.
                    var dataArrayTkpr = AT.before.Split(new string[] { "\r\n" }, StringSplitOptions.None);//updated to use \r\n instead of \r for tkpr field info
                    var tkprBefore = Array.Find(dataArrayTkpr, element => element.StartsWith("Timekeeper:", StringComparison.Ordinal));
                    // The trimmed before timekeeper must equal appOperator exactly, with an
                    // ordinal and untrimmed comparison. Tickets that never belonged to the current
                    // operator are skipped.
                    if (!string.IsNullOrWhiteSpace(tkprBefore) && tkprBefore.Replace("Timekeeper:", "").Trim() == uvm.user.appOperator)
                    {
                        // Example: before "Timekeeper: JD", after "Timekeeper: MK", operator "JD".
                        // Before trims to "JD", which matches the operator; after trims to "MK",
                        // which differs, so the ticket is reported.
                        string tkprBeforeTrim = tkprBefore.Replace("Timekeeper:", "").Trim();

                        var dataArrayTkprAfter = AT.after.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                        var tkprAfter = Array.Find(dataArrayTkprAfter, element => element.StartsWith("Timekeeper:", StringComparison.Ordinal));
                        // If the after text has no Timekeeper line, the row is not treated as an
                        // owner change.
                        if (!string.IsNullOrWhiteSpace(tkprAfter))
                        {
                            string tkprAfterTrim = tkprAfter.Replace("Timekeeper:", "").Trim();
                            // Equal before and after values mean another field changed, so nothing
                            // is added.
                            if (tkprBeforeTrim != tkprAfterTrim)
                            {
                                // The value added is the ticket uid, taken from the
                                // "Unique Identifier:" line of the before field. A null after
                                // field throws on Split.
                                var uniqueIdentifier = Array.Find(dataArrayTkpr, element => element.StartsWith("Unique Identifier:", StringComparison.Ordinal));
                                if (!string.IsNullOrWhiteSpace(uniqueIdentifier))
                                {
                                    // The label is stripped and the value trimmed, as in the
                                    // delete path. A before text without the identifier line adds
                                    // nothing, even when the timekeeper changed.
                                    lstChangedOwnerTimeTickettIds.Add(uniqueIdentifier.Replace("Unique Identifier:", "").Trim());
                                }
                            }
                        }
                    }
                }
            }

            // Restores the upsert paging snapshot into the response.
            jsResponse.paging = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(queryString);

            DeltaModel deltaModel = new DeltaModel();
            deltaModel.Upserted = results;
            deltaModel.Deleted = lstDeleted;
            // Only tickets reassigned away from this operator are listed, not ones reassigned to
            // them.
            deltaModel.OwnerChanged = lstChangedOwnerTimeTickettIds;
            deltaModel.RefreshRequired = false;

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Time Ticket Delta: finished.  ", username = uvm.user.webUserID });

            return deltaModel;
        }
        #endregion

        #region ***Tasks***
        public DeltaModel DeltaTasks<T>(User.Model.UserViewModel uvm, Paging paging, DateTime dtmBeginDate, DateTime dtmEndDate, JSResponse<T> jsResponse)
        {

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Task Delta started.  ", username = uvm.user.webUserID });

            ManageAuditTrails manageAuditTrails = new ManageAuditTrails();

            //Save the paging for when we use it when querying the laws database.  The passed in paging also contains info for a secondary dataset.
            var pageToBePassedToLaw = Newtonsoft.Json.JsonConvert.SerializeObject(paging);
            // A JSON round trip yields an independent copy, so filters appended to paging later
            // never reach pagingForLaw. If paging is null, the JSON is "null" and pagingForLaw is
            // null too.
            Paging pagingForLaw = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(pageToBePassedToLaw);

            //LawQuery Info
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Task Delta: LawQuery check started.  ", username = uvm.user.webUserID });
            // Same user-table settings check as the other domains, watching the WEBQRYID2
            // patterns. DeltaEvents watches the same pair.
            var tt1 = UserModelMap.currentTable;
            Paging pg1 = new Paging();
            pg1.complexFilters = new List<complexFilter>();
            pg1.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt1.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "uid", operation = "=", filterValue = uvm.user.appOperator, filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "o_WEBQRYID2", filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false, connector = "OR" });
            // This filter closes the two-pattern OR group opened on the line above.
            pg1.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "n_WEBQRYID2", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = true, caseSensitive = false });
            pg1.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Any row returned means a watched setting changed for this operator in the window.
            List<AuditTrailLawModel> lstAudLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pg1);

            bool blnLawQueryChanged = false;
            if (lstAudLaw != null && lstAudLaw.Count > 0)
            {
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Delta failed validation. User has changed the lawquery for events.  ", username = uvm.user.webUserID });
                blnLawQueryChanged = true;
                // Returns with only RefreshRequired set. Nothing else is queried, and
                // jsResponse.paging is not assigned.
                return new DeltaModel { RefreshRequired = blnLawQueryChanged };
            }

            //ETHICAL WALL ACCESS LOST
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Task Delta.  Start EW Check.  ", username = uvm.user.webUserID });

            //Get entities that used to have EW access
            List<string> lstTaskLostAccessTo = new List<string>();
            // Ethical-wall step, run only when a matter restriction SQL is present for the user.
            if (!string.IsNullOrWhiteSpace(uvm.restrictions.ethicalWallMatterRestrictionSQL))
            {
                var tMatLaw = MatterModelMap.currentTable;
                Paging pgMatLaw = new Paging();
                paging.sortField = "calcTimeStampUTC";
                paging.sortFieldAsc = "ASC";
                pgMatLaw.complexFilters = new List<complexFilter>();
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tMatLaw.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "uid", operation = "=", filterValue = uvm.user.appOperator, filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "o_EWAXS", filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false, connector = "OR" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "n_EWAXS", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = true, caseSensitive = false });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
                List<AuditTrailLawModel> lstAuditTrailLawChanges = manageAuditTrails.GetAuditTrailsLaw(uvm, pgMatLaw);

                if (lstAuditTrailLawChanges != null && lstAuditTrailLawChanges.Count > 0)
                {
                    foreach (AuditTrailLawModel AT in lstAuditTrailLawChanges)
                    {
                        // Uids of matter rows carrying EWAXS changes in the window.
                        lstTaskLostAccessTo.Add(AT.uid);
                    }
                }
            }


            //Insert changes
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Task Delta: Upsert check started.  ", username = uvm.user.webUserID });
            if (paging == null) paging = new Paging();
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(new complexFilter { fieldName = "time", operation = "=", filterValue = "TODO", openParen = false, closeParen = false, caseSensitive = false });
            paging.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Snapshot of the task query paging for jsResponse.paging.
            var queryString = Newtonsoft.Json.JsonConvert.SerializeObject(paging);


            Event.Service.ManageEventViewModels mEvents = new Event.Service.ManageEventViewModels();
            // Same service and method as DeltaEvents. Only the time filter differs.
            var results = mEvents.GetEventViewModelwithMatterAndContact(uvm, paging).AsEnumerable();


            //delete section
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Task Delta: Delete check started.  ", username = uvm.user.webUserID });
            // Event table mapping. It drives the delete and owner-change queries and is passed to
            // the law-query check.
            var tt = EventModelMap.currentTable;
            Paging pgAcctg = new Paging();
            pgAcctg.complexFilters = new List<complexFilter>();
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "D", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Delete rows for the event table, with no time filter. The list can therefore hold
            // ids of deleted events as well as deleted tasks.
            var lstDeleteAudTrail = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctg);

            List<string> lstDeleted = new List<string>();
            if (lstDeleteAudTrail != null && lstDeleteAudTrail.Count > 0)
            {
                foreach (var AT in lstDeleteAudTrail)
                {
                    // The audit uid is the deleted event row's id.
                    lstDeleted.Add(AT.uid);
                }
            }

            //not deleting - just changing the owner
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Task Delta: Changed Owner check started.  ", username = uvm.user.webUserID });

            Paging pgAcctgChnOwn = new Paging();
            pgAcctgChnOwn.complexFilters = new List<complexFilter>();
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Update rows for the event table in the window, from any operator. Owner changes are
            // picked out below.
            var lstChangedOwnerAudTrailLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctgChnOwn);

            List<string> lstChangedOwnerTaskIds = new List<string>();
            if (lstChangedOwnerAudTrailLaw != null && lstChangedOwnerAudTrailLaw.Count > 0)
            {
                foreach (var AT in lstChangedOwnerAudTrailLaw)
                {
                    // Same U_ID1:/U_ID3: element-prefix test as the other audit-based owner
                    // checks.
                    var dataArray = AT.data.Split('|');
                    var studioClientID1 = Array.Find(dataArray, element => element.StartsWith("U_ID1:", StringComparison.Ordinal));
                    var studioClientID3 = Array.Find(dataArray, element => element.StartsWith("U_ID3:", StringComparison.Ordinal));
                    if (!string.IsNullOrWhiteSpace(studioClientID1) || !string.IsNullOrWhiteSpace(studioClientID3))
                    {
                        // The uid is added once per qualifying audit row, so repeated updates can
                        // repeat it.
                        lstChangedOwnerTaskIds.Add(AT.uid);
                    }
                }
            }


            //Disappearing Info in LawQuery
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Task Delta: LawQuery Disappearing Data check started.  ", username = uvm.user.webUserID });
            var mDeltaForLaw = new ManageLawQueryforDelta();
            // Receives the caller's original paging copy, the window, the event table and
            // DomainType.Event_Task. Any ids it returns are added to Deleted, so the caller drops
            // them like deletions.
            var lstLostDataInTable = mDeltaForLaw.CheckLawQueryForChangesInOutsideTables(uvm, dtmBeginDate, dtmEndDate, pagingForLaw, tt, DomainType.Event_Task);
            if (lstLostDataInTable != null && lstLostDataInTable.Count > 0)
            {
                foreach (string s in lstLostDataInTable)
                {
                    lstDeleted.Add(s);
                }
            }


            // Restores the task upsert paging snapshot into jsResponse.paging.
            jsResponse.paging = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(queryString);

            DeltaModel deltaModel = new DeltaModel();
            // Upserted is the service's sequence as returned. Deleted may mix audit deletes and
            // ids from the law-query check.
            deltaModel.Upserted = results;
            deltaModel.Deleted = lstDeleted;
            deltaModel.OwnerChanged = lstChangedOwnerTaskIds;
            deltaModel.RefreshRequired = false;

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Task Delta: finished.  ", username = uvm.user.webUserID });

            return deltaModel;
        }
        #endregion

        #region ***Events***
        public DeltaModel DeltaEvents<T>(User.Model.UserViewModel uvm, Paging paging, DateTime dtmBeginDate, DateTime dtmEndDate, JSResponse<T> jsResponse)
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Event Delta started.  ", username = uvm.user.webUserID });

            ManageAuditTrails manageAuditTrails = new ManageAuditTrails();

            //Save the paging for when we use it when querying the laws database.  The passed in paging also contains info for a secondary dataset.
            var pageToBePassedToLaw = Newtonsoft.Json.JsonConvert.SerializeObject(paging);
            // Independent copy of the caller's paging from before any filter is appended. It is
            // null when paging was null.
            Paging pagingForLaw = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(pageToBePassedToLaw);

            //LawQuery Info
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Event Delta: LawQuery check started.  ", username = uvm.user.webUserID });
            var tt1 = UserModelMap.currentTable;
            Paging pg1 = new Paging();
            pg1.complexFilters = new List<complexFilter>();
            pg1.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt1.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            // Only the operator's own user row counts, matched by the audit uid.
            pg1.complexFilters.Add(new complexFilter { fieldName = "uid", operation = "=", filterValue = uvm.user.appOperator, filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "o_WEBQRYID2", filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false, connector = "OR" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "n_WEBQRYID2", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = true, caseSensitive = false });
            pg1.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // The watched pair is WEBQRYID2, the same as for tasks. A change therefore forces a
            // refresh in both domains.
            List<AuditTrailLawModel> lstAudLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pg1);

            bool blnLawQueryChanged = false;
            if (lstAudLaw != null && lstAudLaw.Count > 0)
            {
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Delta failed validation. User has changed the lawquery for events.  ", username = uvm.user.webUserID });
                blnLawQueryChanged = true;
                // Early return with only RefreshRequired set. The caller's paging is still
                // unmodified at this point.
                return new DeltaModel { RefreshRequired = blnLawQueryChanged };
            }

            //ETHICAL WALL ACCESS LOST
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Event Delta.  Start EW Check.  ", username = uvm.user.webUserID });

            //Get entities that used to have EW access
            List<string> lstEventLostAccessTo = new List<string>();
            // Skipped when the user has no ethical-wall matter restriction.
            if (!string.IsNullOrWhiteSpace(uvm.restrictions.ethicalWallMatterRestrictionSQL))
            {
                var tMatLaw = MatterModelMap.currentTable;
                Paging pgMatLaw = new Paging();
                paging.sortField = "calcTimeStampUTC";
                paging.sortFieldAsc = "ASC";
                pgMatLaw.complexFilters = new List<complexFilter>();
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tMatLaw.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "uid", operation = "=", filterValue = uvm.user.appOperator, filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "o_EWAXS", filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false, connector = "OR" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "n_EWAXS", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = true, caseSensitive = false });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
                List<AuditTrailLawModel> lstAuditTrailLawChanges = manageAuditTrails.GetAuditTrailsLaw(uvm, pgMatLaw);

                if (lstAuditTrailLawChanges != null && lstAuditTrailLawChanges.Count > 0)
                {
                    foreach (AuditTrailLawModel AT in lstAuditTrailLawChanges)
                    {
                        // Collects matter uids from EWAXS change rows in the window.
                        lstEventLostAccessTo.Add(AT.uid);
                    }
                }
            }


            //Insert changes
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Event Delta: Upsert check started.  ", username = uvm.user.webUserID });
            // Guards make paging non-null before the event filters are appended.
            if (paging == null) paging = new Paging();
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(new complexFilter { fieldName = "time", operation = "<>", filterValue = "TODO", openParen = false, closeParen = false, caseSensitive = false });
            paging.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Snapshot for jsResponse.paging, taken before the service call.
            var queryString = Newtonsoft.Json.JsonConvert.SerializeObject(paging);


            Event.Service.ManageEventViewModels mEvents = new Event.Service.ManageEventViewModels();
            // Upserts for events, returned as an enumerable.
            var results = mEvents.GetEventViewModelwithMatterAndContact(uvm, paging).AsEnumerable();


            //delete section
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Event Delta: Delete check started.  ", username = uvm.user.webUserID });

            var tt = EventModelMap.currentTable;
            Paging pgAcctg = new Paging();
            pgAcctg.complexFilters = new List<complexFilter>();
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "D", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Event-table delete rows in the window. They are not split by the time field.
            var lstDeleteAudTrail = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctg);

            List<string> lstDeleted = new List<string>();
            if (lstDeleteAudTrail != null && lstDeleteAudTrail.Count > 0)
            {
                foreach (var AT in lstDeleteAudTrail)
                {
                    // Deleted event row ids, in audit-query order.
                    lstDeleted.Add(AT.uid);
                }
            }

            //not deleting - just changing the owner
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Event Delta: Changed Owner check started.  ", username = uvm.user.webUserID });

            Paging pgAcctgChnOwn = new Paging();
            pgAcctgChnOwn.complexFilters = new List<complexFilter>();
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // All event-table update rows in the window. Qualifying rows are chosen below.
            var lstChangedOwnerAudTrailLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctgChnOwn);

            List<string> lstChangedOwnerEventIds = new List<string>();
            if (lstChangedOwnerAudTrailLaw != null && lstChangedOwnerAudTrailLaw.Count > 0)
            {
                foreach (var AT in lstChangedOwnerAudTrailLaw)
                {
                    var dataArray = AT.data.Split('|');
                    var studioClientID1 = Array.Find(dataArray, element => element.StartsWith("U_ID1:", StringComparison.Ordinal));
                    var studioClientID3 = Array.Find(dataArray, element => element.StartsWith("U_ID3:", StringComparison.Ordinal));
                    // Either a U_ID1: or a U_ID3: element in data marks the row as an owner
                    // change.
                    if (!string.IsNullOrWhiteSpace(studioClientID1) || !string.IsNullOrWhiteSpace(studioClientID3))
                    {
                        lstChangedOwnerEventIds.Add(AT.uid);
                    }
                }
            }

            //Disappearing Info in LawQuery
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Event Delta: LawQuery Disappearing Data check started.  ", username = uvm.user.webUserID });
            var mDeltaForLaw = new ManageLawQueryforDelta();
            // Same check as for tasks, but with DomainType.Event. Returned ids join Deleted.
            var lstLostDataInTable = mDeltaForLaw.CheckLawQueryForChangesInOutsideTables(uvm, dtmBeginDate, dtmEndDate, pagingForLaw, tt, DomainType.Event);
            if (lstLostDataInTable != null && lstLostDataInTable.Count > 0)
            {
                foreach (string s in lstLostDataInTable)
                {
                    lstDeleted.Add(s);
                }
            }


            // Snapshot written back as a new Paging instance.
            jsResponse.paging = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(queryString);

            DeltaModel deltaModel = new DeltaModel();
            deltaModel.Upserted = results;
            deltaModel.Deleted = lstDeleted;
            // Owner-changed ids come from the audit rows, not from the upsert results.
            deltaModel.OwnerChanged = lstChangedOwnerEventIds;
            deltaModel.RefreshRequired = false;

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Event Delta: finished.  ", username = uvm.user.webUserID });

            return deltaModel;
        }
        #endregion


        #region ***Phone***
        /// <summary>
        /// Phone entries are law-note rows whose type matches "PHONE". DeltaNotes reads the
        /// non-matching rows. There is no settings-change check. The method collects ethical-wall
        /// matter uids, upserts, law-note deletes and law-note owner changes.
        /// </summary>
        public DeltaModel DeltaPhones<T>(User.Model.UserViewModel uvm, Paging paging, DateTime dtmBeginDate, DateTime dtmEndDate, JSResponse<T> jsResponse)
        {

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Phone Delta started.  ", username = uvm.user.webUserID });

            ManageAuditTrails manageAuditTrails = new ManageAuditTrails();

            //LawQuery Info
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Phone Delta. Law Query check skipped, not applicable.  ", username = uvm.user.webUserID });

            //ETHICAL WALL ACCESS LOST
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Phone Delta.  Start EW Check.  ", username = uvm.user.webUserID });

            //Get entities that used to have EW access
            List<string> lstLostAccessTo = new List<string>();
            // Runs the matter EWAXS lookup only for users with a restriction SQL.
            if (!string.IsNullOrWhiteSpace(uvm.restrictions.ethicalWallMatterRestrictionSQL))
            {
                var tMatLaw = MatterModelMap.currentTable;
                Paging pgMatLaw = new Paging();
                paging.sortField = "calcTimeStampUTC";
                paging.sortFieldAsc = "ASC";
                pgMatLaw.complexFilters = new List<complexFilter>();
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tMatLaw.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "uid", operation = "=", filterValue = uvm.user.appOperator, filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "o_EWAXS", filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false, connector = "OR" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "n_EWAXS", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = true, caseSensitive = false });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
                List<AuditTrailLawModel> lstAuditTrailLawChanges = manageAuditTrails.GetAuditTrailsLaw(uvm, pgMatLaw);

                if (lstAuditTrailLawChanges != null && lstAuditTrailLawChanges.Count > 0)
                {
                    foreach (AuditTrailLawModel AT in lstAuditTrailLawChanges)
                    {
                        // Uids of matter rows whose ethical-wall access markers changed in the
                        // window.
                        lstLostAccessTo.Add(AT.uid);
                    }
                }
            }

            //Insert changes
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Phone Delta: Upsert check started.  ", username = uvm.user.webUserID });
            // paging becomes non-null here, before the type and window filters are added.
            if (paging == null) paging = new Paging();
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            // LIKE on type with "PHONE". DeltaNotes applies NOTLIKE with the same value, so
            // together they cover the law-note rows the filters reach.
            paging.complexFilters.Add(new complexFilter { fieldName = "type", operation = "LIKE", filterValue = "PHONE", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            paging.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false });
            // Snapshot for jsResponse.paging, taken after both filters are in place.
            var queryString = Newtonsoft.Json.JsonConvert.SerializeObject(paging);

            LawNote.Service.ManageLawNoteClientPortalViewModel mLawNote = new LawNote.Service.ManageLawNoteClientPortalViewModel();
            // Upserts come from the law-note client-portal service, the same one DeltaNotes uses.
            var results = mLawNote.GetLawNoteClientPortalViewModelwMultiTablePaging(uvm, paging).AsEnumerable();


            //delete section
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Phone Delta: Delete check started.  ", username = uvm.user.webUserID });

            // Law-note table mapping. The delete and owner-change queries use its name.
            var tt = LawNoteModelMap.currentTable;
            Paging pgAcctg = new Paging();
            pgAcctg.complexFilters = new List<complexFilter>();
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "D", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Delete rows for the law-note table in the window. No type filter applies, so
            // non-phone note deletes are included too.
            var lstDeleteAudTrail = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctg);

            List<string> lstDeleted = new List<string>();
            if (lstDeleteAudTrail != null && lstDeleteAudTrail.Count > 0)
            {
                foreach (var AT in lstDeleteAudTrail)
                {
                    lstDeleted.Add(AT.uid);
                }
            }

            //not deleting - just changing the owner
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Phone Delta: Changed Owner check started.  ", username = uvm.user.webUserID });

            Paging pgAcctgChnOwn = new Paging();
            pgAcctgChnOwn.complexFilters = new List<complexFilter>();
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Update rows for the law-note table in the window, from any operator.
            var lstChangedOwnerAudTrailLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctgChnOwn);

            List<string> lstChangedOwnerIds = new List<string>();
            if (lstChangedOwnerAudTrailLaw != null && lstChangedOwnerAudTrailLaw.Count > 0)
            {
                foreach (var AT in lstChangedOwnerAudTrailLaw)
                {
                    var dataArray = AT.data.Split('|');
                    var studioClientID1 = Array.Find(dataArray, element => element.StartsWith("U_ID1:", StringComparison.Ordinal));
                    var studioClientID3 = Array.Find(dataArray, element => element.StartsWith("U_ID3:", StringComparison.Ordinal));
                    // The row qualifies when either owner key appears as an element prefix in
                    // data.
                    if (!string.IsNullOrWhiteSpace(studioClientID1) || !string.IsNullOrWhiteSpace(studioClientID3))
                    {
                        lstChangedOwnerIds.Add(AT.uid);
                    }
                }
            }

            // jsResponse.paging gets the phone query paging from before the service call.
            jsResponse.paging = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(queryString);

            DeltaModel deltaModel = new DeltaModel();
            // Phone results as returned by the law-note service.
            deltaModel.Upserted = results;
            deltaModel.Deleted = lstDeleted;
            deltaModel.OwnerChanged = lstChangedOwnerIds;
            deltaModel.RefreshRequired = false;

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Phone Delta: finished.  ", username = uvm.user.webUserID });

            return deltaModel;
        }
        #endregion

        #region ***Notes - All types***
        /// <summary>
        /// Mirror of DeltaPhones over the same law-note table and service, selecting rows whose
        /// type does not match "PHONE". No settings-change check applies. Deletes and owner changes
        /// come from law-note audit rows.
        /// </summary>
        public DeltaModel DeltaNotes<T>(User.Model.UserViewModel uvm, Paging paging, DateTime dtmBeginDate, DateTime dtmEndDate, JSResponse<T> jsResponse)
        {

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Notes Delta started.  ", username = uvm.user.webUserID });

            ManageAuditTrails manageAuditTrails = new ManageAuditTrails();

            //LawQuery Info
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Notes Delta. Law Query check skipped, not applicable.  ", username = uvm.user.webUserID });

            //ETHICAL WALL ACCESS LOST
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Notes Delta.  Start EW Check.  ", username = uvm.user.webUserID });

            //Get entities that used to have EW access
            List<string> lstLostAccessTo = new List<string>();
            // Ethical-wall step, gated on the user's matter restriction SQL.
            if (!string.IsNullOrWhiteSpace(uvm.restrictions.ethicalWallMatterRestrictionSQL))
            {
                var tMatLaw = MatterModelMap.currentTable;
                Paging pgMatLaw = new Paging();
                paging.sortField = "calcTimeStampUTC";
                paging.sortFieldAsc = "ASC";
                pgMatLaw.complexFilters = new List<complexFilter>();
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tMatLaw.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "uid", operation = "=", filterValue = uvm.user.appOperator, filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "o_EWAXS", filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false, connector = "OR" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "n_EWAXS", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = true, caseSensitive = false });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
                List<AuditTrailLawModel> lstAuditTrailLawChanges = manageAuditTrails.GetAuditTrailsLaw(uvm, pgMatLaw);

                if (lstAuditTrailLawChanges != null && lstAuditTrailLawChanges.Count > 0)
                {
                    foreach (AuditTrailLawModel AT in lstAuditTrailLawChanges)
                    {
                        // Matter uids from EWAXS-marked updates in the window.
                        lstLostAccessTo.Add(AT.uid);
                    }
                }
            }

            //Insert changes
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Notes Delta: Upsert check started.  ", username = uvm.user.webUserID });
            // Guarantees a filter list before the note filters are appended.
            if (paging == null) paging = new Paging();
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            // NOTLIKE "PHONE" excludes the rows DeltaPhones returns.
            paging.complexFilters.Add(new complexFilter { fieldName = "type", operation = "NOTLIKE", filterValue = "PHONE", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            paging.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false });
            // Snapshot of the notes query paging.
            var queryString = Newtonsoft.Json.JsonConvert.SerializeObject(paging);

            LawNote.Service.ManageLawNoteClientPortalViewModel mLawNote = new LawNote.Service.ManageLawNoteClientPortalViewModel();
            // Same service call as DeltaPhones, differing only in the type filter.
            var results = mLawNote.GetLawNoteClientPortalViewModelwMultiTablePaging(uvm, paging).AsEnumerable();


            //delete section
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Notes Delta: Delete check started.  ", username = uvm.user.webUserID });

            var tt = LawNoteModelMap.currentTable;
            Paging pgAcctg = new Paging();
            pgAcctg.complexFilters = new List<complexFilter>();
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "D", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Law-note delete rows. They include phone-type deletes as well, since type is not
            // filtered here.
            var lstDeleteAudTrail = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctg);

            List<string> lstDeleted = new List<string>();
            if (lstDeleteAudTrail != null && lstDeleteAudTrail.Count > 0)
            {
                foreach (var AT in lstDeleteAudTrail)
                {
                    // Ids in audit-query order, without de-duplication.
                    lstDeleted.Add(AT.uid);
                }
            }


            //not deleting - just changing the owner
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Notes Delta: Changed Owner check started.  ", username = uvm.user.webUserID });

            Paging pgAcctgChnOwn = new Paging();
            pgAcctgChnOwn.complexFilters = new List<complexFilter>();
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Law-note update rows in the window. Owner changes are selected in the loop below.
            var lstChangedOwnerAudTrailLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctgChnOwn);
            List<string> lstChangedOwnerIds = new List<string>();
            if (lstChangedOwnerAudTrailLaw != null && lstChangedOwnerAudTrailLaw.Count > 0)
            {
                foreach (var AT in lstChangedOwnerAudTrailLaw)
                {
                    var dataArray = AT.data.Split('|');
                    var studioClientID1 = Array.Find(dataArray, element => element.StartsWith("U_ID1:", StringComparison.Ordinal));
                    var studioClientID3 = Array.Find(dataArray, element => element.StartsWith("U_ID3:", StringComparison.Ordinal));
                    // Either key suffices to report the note's uid.
                    if (!string.IsNullOrWhiteSpace(studioClientID1) || !string.IsNullOrWhiteSpace(studioClientID3))
                    {
                        lstChangedOwnerIds.Add(AT.uid);
                    }
                }
            }
           

            // Restores the notes paging snapshot.
            jsResponse.paging = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(queryString);

            DeltaModel deltaModel = new DeltaModel();
            deltaModel.Upserted = results;
            deltaModel.Deleted = lstDeleted;
            // Notes owner changes come from the same query shape as phones, so a note can appear
            // in both lists.
            deltaModel.OwnerChanged = lstChangedOwnerIds;
            deltaModel.RefreshRequired = false;

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Notes Delta: finished.  ", username = uvm.user.webUserID });

            return deltaModel;
        }
        #endregion

        #region ***Matters***
        /// <summary>
        /// The only domain method that fills LostAccessTo. It checks the WEBQRYID3 settings
        /// patterns first and returns early on a match. It then collects ethical-wall matter uids,
        /// upserts from the matter view model, matter deletes, owner changes, and ids from the
        /// law-query check.
        /// </summary>
        public DeltaModel DeltaMatters<T>(User.Model.UserViewModel uvm, Paging paging, DateTime dtmBeginDate, DateTime dtmEndDate, JSResponse<T> jsResponse)
        {

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Matter Delta started.  ", username = uvm.user.webUserID });

            ManageAuditTrails manageAuditTrails = new ManageAuditTrails();

            //Save the paging for when we use it when querying the laws database.  The passed in paging also contains info for a secondary dataset.
            var pageToBePassedToLaw = Newtonsoft.Json.JsonConvert.SerializeObject(paging);
            // Copy of the caller's paging before the window filter is added. It is what
            // CheckLawQueryForChangesInOutsideTables receives.
            Paging pagingForLaw = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(pageToBePassedToLaw);

            //LawQuery Info
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Matter Delta: LawQuery check started.  ", username = uvm.user.webUserID });
            var tt1 = UserModelMap.currentTable;
            Paging pg1 = new Paging();
            pg1.complexFilters = new List<complexFilter>();
            pg1.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt1.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "uid", operation = "=", filterValue = uvm.user.appOperator, filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            // WEBQRYID3 is also one of the four patterns DeltaXRef watches, so a change here
            // forces a refresh there too.
            pg1.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "o_WEBQRYID3", filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false, connector = "OR" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "n_WEBQRYID3", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = true, caseSensitive = false });
            pg1.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Any returned row triggers the early return below.
            List<AuditTrailLawModel> lstAudLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pg1);

            bool blnLawQueryChanged = false;
            if (lstAudLaw != null && lstAudLaw.Count > 0)
            {
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Delta failed validation. User has changed the lawquery for matters.  ", username = uvm.user.webUserID });
                blnLawQueryChanged = true;
                // Returns RefreshRequired alone. LostAccessTo and the other lists stay unset.
                return new DeltaModel { RefreshRequired = blnLawQueryChanged };
            }

            //ETHICAL WALL ACCESS LOST
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Matter Delta.  Start EW Check.  ", username = uvm.user.webUserID });

            //Get entities that used to have EW access
            List<string> lstLostAccessTo = new List<string>();
            // The ethical-wall lookup runs only when the user has a matter restriction SQL.
            // Otherwise LostAccessTo is an empty list.
            if (!string.IsNullOrWhiteSpace(uvm.restrictions.ethicalWallMatterRestrictionSQL))
            {
                var tMatLaw = MatterModelMap.currentTable;
                Paging pgMatLaw = new Paging();
                paging.sortField = "calcTimeStampUTC";
                paging.sortFieldAsc = "ASC";
                pgMatLaw.complexFilters = new List<complexFilter>();
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tMatLaw.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "uid", operation = "=", filterValue = uvm.user.appOperator, filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "o_EWAXS", filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false, connector = "OR" });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "n_EWAXS", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = true, caseSensitive = false });
                pgMatLaw.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
                List<AuditTrailLawModel> lstAuditTrailLawChanges = manageAuditTrails.GetAuditTrailsLaw(uvm, pgMatLaw);

                if (lstAuditTrailLawChanges != null && lstAuditTrailLawChanges.Count > 0)
                {
                    foreach (AuditTrailLawModel AT in lstAuditTrailLawChanges)
                    {
                        // Each uid here is a matter whose ethical-wall access markers changed in
                        // the window.
                        lstLostAccessTo.Add(AT.uid);
                    }
                }
            }

            //Insert changes
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Matter Delta: Upsert check started.  ", username = uvm.user.webUserID });
            // The window filter is built before the null guards because it does not depend on
            // paging. openParen is set as in the contacts method.
            var complexConnectorFilter = new complexFilter()
            {
                fieldName = "calcTimeStampUTC",
                operation = "between",
                filterValue = dtmBeginDate.ToString(),
                filterValue2 = dtmEndDate.ToString(),
                openParen = true,
                closeParen = false,
                caseSensitive = false
            };
            if (paging == null) paging = new Paging();
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(complexConnectorFilter);
            // Snapshot of the caller filters plus the window, taken before GetMatterViewModel
            // runs.
            var queryString = Newtonsoft.Json.JsonConvert.SerializeObject(paging);

            Matter.Service.ManageMatterViewModels mMatter = new Matter.Service.ManageMatterViewModels();
            // AsQueryable wraps the returned collection. It is stored in Upserted as is.
            var results = mMatter.GetMatterViewModel(uvm, paging).AsQueryable();


            //delete section
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Matter Delta: Delete check started.  ", username = uvm.user.webUserID });

            // Matter table mapping. It drives the deletes, the owner changes and the law-query
            // check.
            var tt = MatterModelMap.currentTable;
            Paging pgAcctg = new Paging();
            pgAcctg.complexFilters = new List<complexFilter>();
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "D", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Matter delete rows in the window, from any operator.
            var lstDeleteAudTrailLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctg);

            List<string> lstDeleted = new List<string>();
            if (lstDeleteAudTrailLaw != null && lstDeleteAudTrailLaw.Count > 0)
            {
                foreach (var AT in lstDeleteAudTrailLaw)
                {
                    // Deleted matter uids, later extended by the law-query check results.
                    lstDeleted.Add(AT.uid);
                }
            }

            //owner change section
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Matter Delta: Changed Owner check started.  ", username = uvm.user.webUserID });

            Paging pgAcctgChnOwn = new Paging();
            pgAcctgChnOwn.complexFilters = new List<complexFilter>();
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctgChnOwn.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // All matter update rows in the window. The loop keeps those with owner keys.
            var lstChangedOwnerAudTrailLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctgChnOwn);

            List<string> lstChangedOwnerMatterIds = new List<string>();
            if (lstChangedOwnerAudTrailLaw != null && lstChangedOwnerAudTrailLaw.Count > 0)
            {
                foreach (var AT in lstChangedOwnerAudTrailLaw)
                {
                    var dataArray = AT.data.Split('|');
                    var studioClientID1 = Array.Find(dataArray, element => element.StartsWith("U_ID1:", StringComparison.Ordinal));
                    var studioClientID3 = Array.Find(dataArray, element => element.StartsWith("U_ID3:", StringComparison.Ordinal));
                    // Either owner key in data qualifies the matter.
                    if (!string.IsNullOrWhiteSpace(studioClientID1) || !string.IsNullOrWhiteSpace(studioClientID3))
                    {
                        lstChangedOwnerMatterIds.Add(AT.uid);
                    }
                }
            }

            //Disappearing Info in LawQuery
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Matter Delta: LawQuery Disappearing Data check started.  ", username = uvm.user.webUserID });
            var mDeltaForLaw = new ManageLawQueryforDelta();
            // Receives the caller's original paging copy and DomainType.Matter. Returned ids are
            // appended to Deleted.
            var lstLostDataInTable = mDeltaForLaw.CheckLawQueryForChangesInOutsideTables(uvm, dtmBeginDate, dtmEndDate, pagingForLaw, tt, DomainType.Matter);
            if (lstLostDataInTable != null && lstLostDataInTable.Count > 0)
            {
                foreach (string s in lstLostDataInTable)
                {
                    lstDeleted.Add(s);
                }
            }


            jsResponse.paging = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(queryString);

            DeltaModel deltaModel = new DeltaModel();
            deltaModel.Upserted = results;
            deltaModel.Deleted = lstDeleted;
            // blnLawQueryChanged is false whenever execution reaches this line, since the true
            // case returned earlier.
            deltaModel.RefreshRequired = blnLawQueryChanged;
            // Matter uids from the ethical-wall step. The list is empty when the user has no
            // restriction SQL.
            deltaModel.LostAccessTo = lstLostAccessTo;
            deltaModel.OwnerChanged = lstChangedOwnerMatterIds;

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Matter Delta: finished.  ", username = uvm.user.webUserID });

            return deltaModel;
        }
        #endregion

        #region ***Contacts***
        /// <summary>
        /// Contacts: checks the WEBQRYID1 settings patterns first and returns early on a match.
        /// There is no ethical-wall or owner-change step. Deleted combines contact delete rows with
        /// ids from the law-query check.
        /// </summary>
        public DeltaModel DeltaContacts<T>(User.Model.UserViewModel uvm, Paging paging, DateTime dtmBeginDate, DateTime dtmEndDate, JSResponse<T> jsResponse)
        {

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Contact Delta started.  ", username = uvm.user.webUserID });

            ManageAuditTrails manageAuditTrails = new ManageAuditTrails();

            //Save the paging for when we use it when querying the laws database.  The passed in paging also contains info for a secondary dataset.
            var pageToBePassedToLaw = Newtonsoft.Json.JsonConvert.SerializeObject(paging);
            // Independent copy of the caller's paging from before the window filter is appended.
            // It is null when paging was null.
            Paging pagingForLaw = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(pageToBePassedToLaw);

            //LawQuery Info
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Contact Delta: LawQuery check started.  ", username = uvm.user.webUserID });
            var tt1 = UserModelMap.currentTable;
            Paging pg1 = new Paging();
            pg1.complexFilters = new List<complexFilter>();
            pg1.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt1.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "uid", operation = "=", filterValue = uvm.user.appOperator, filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            // WEBQRYID1 is also one of the patterns DeltaXRef watches.
            pg1.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "o_WEBQRYID1", filterValue2 = dtmEndDate.ToString(), openParen = true, closeParen = false, caseSensitive = false, connector = "OR" });
            pg1.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "n_WEBQRYID1", filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = true, caseSensitive = false });
            pg1.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            List<AuditTrailLawModel> lstAudLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pg1);

            bool blnLawQueryChanged = false;
            if (lstAudLaw != null && lstAudLaw.Count > 0)
            {
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Delta failed validation. User has changed the lawquery for contacts.  ", username = uvm.user.webUserID });
                blnLawQueryChanged = true;
                // Early exit with RefreshRequired only. The caller's paging has not been modified
                // yet.
                return new DeltaModel { RefreshRequired = blnLawQueryChanged };
            }

            //ETHICAL WALL ACCESS LOST
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Contact Delta. EW check skipped, not applicable.  ", username = uvm.user.webUserID });


            //Insert changes
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Contact Delta: Upsert check started.  ", username = uvm.user.webUserID });
            // Window filter built independently of paging, then appended after the null guards.
            var complexConnectorFilter = new complexFilter()
            {
                fieldName = "calcTimeStampUTC",
                operation = "between",
                filterValue = dtmBeginDate.ToString(),
                filterValue2 = dtmEndDate.ToString(),
                openParen = true,
                closeParen = false,
                caseSensitive = false
            };
            if (paging == null) paging = new Paging();
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(complexConnectorFilter);
            // Snapshot of the contact query paging for jsResponse.paging.
            var queryString = Newtonsoft.Json.JsonConvert.SerializeObject(paging);

            Contact.Service.ManageContactClientPortalViewModel mContact = new Contact.Service.ManageContactClientPortalViewModel();
            // The third argument is null, as in the xref service call.
            var results = mContact.GetContactClientPortalViewModelwMultiTablePaging(uvm, paging, null).AsEnumerable();


            //delete section
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Contact Delta: Delete check started.  ", username = uvm.user.webUserID });

            // Contact table mapping. It is used for the delete query and passed to the law-query
            // check.
            var tt = Contact.Model.ContactModelMap.currentTable;
            Paging pgAcctg = new Paging();
            pgAcctg.complexFilters = new List<complexFilter>();
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = tt.DBTableName.Replace("[", "").Replace("]", ""), openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "D", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pgAcctg.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            // Contact delete rows in the window, from any operator.
            var lstDeleteAudTrailLaw = manageAuditTrails.GetAuditTrailsLaw(uvm, pgAcctg);

            List<string> lstDeleted = new List<string>();
            if (lstDeleteAudTrailLaw != null && lstDeleteAudTrailLaw.Count > 0)
            {
                foreach (var AT in lstDeleteAudTrailLaw)
                {
                    lstDeleted.Add(AT.uid);
                }
            }


            //Disappearing Info in LawQuery
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Contact Delta: LawQuery Disappearing Data check started.  ", username = uvm.user.webUserID });
            var mDeltaForLaw = new ManageLawQueryforDelta();
            // Passes DomainType.Contact. Any ids returned are treated as deletions.
            var lstLostDataInTable = mDeltaForLaw.CheckLawQueryForChangesInOutsideTables(uvm, dtmBeginDate, dtmEndDate, pagingForLaw, tt, DomainType.Contact);
            if (lstLostDataInTable != null && lstLostDataInTable.Count > 0)
            {
                foreach (string s in lstLostDataInTable)
                {
                    lstDeleted.Add(s);
                }
            }


            //not deleting - just changing the owner
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Contact Delta: Change owner check skipped.  Not applicable.  ", username = uvm.user.webUserID });

            // Restores the contact paging snapshot into the response.
            jsResponse.paging = Newtonsoft.Json.JsonConvert.DeserializeObject<Paging>(queryString);

            DeltaModel deltaModel = new DeltaModel();
            deltaModel.Upserted = results;
            deltaModel.Deleted = lstDeleted;
            // Always false here, because the true case returned earlier. OwnerChanged and
            // LostAccessTo are left unset.
            deltaModel.RefreshRequired = blnLawQueryChanged;

            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Contact Delta: finished.  ", username = uvm.user.webUserID });

            return deltaModel;
        }
        #endregion

        /// <summary>
        /// Entry point. It checks the version, validates the domain and dates, and returns a
        /// refresh-only model if the ethical-wall state changed at or after the begin date.
        /// Otherwise it dispatches on the exact domain string. Failures surface as
        /// ArgumentException. A domain that passes validation but matches no branch yields null.
        /// </summary>
        public object GetDeltas<T>(User.Model.UserViewModel uvm, string domain, string beginDate, string endDate, Paging paging, JSResponse<T> jsResponse)
        {
            ManageLawSys mgrLawSys = new ManageLawSys();
            log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Get Delta logic started. ", username = uvm.user.webUserID });

            //Verify Version - this end point requires 23.26+
            var alVerOK = mgrLawSys.CheckVersion(uvm, uvm.userCompany.ALVersion, "23.26");
            // CheckVersion's result is compared as text. "LT" or an empty string rejects the
            // request, and any other value lets it continue.
            if (alVerOK == "LT" || alVerOK == "")
            {
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Delta failed validation. ZalsaLix version must be 23.26 or higher to use this end point. ", username = uvm.user.webUserID });
                // Thrown before any input validation or data access.
                throw new ArgumentException("Delta failed validation. ZalsaLix version must be 23.26 or higher to use this end point.  ");
            }

            //Validate Inputs.  Allows us to throw a handled exception
            IValidateDelta mDelta = new ValidateDelta();
            // Both validators run before the result is checked, so each can record its error on
            // jsResponse.
            var blnDeltaRequestValid = mDelta.DeltaSuppliedAndExists<T>(uvm, domain, jsResponse);
            DateTime dtmBeginDate, dtmEndDate;
            // On success this yields the parsed window used by every domain method.
            var blnDatesAreValid = mDelta.DeltaDatesAreValid(uvm, beginDate, endDate, jsResponse, out dtmBeginDate, out dtmEndDate);
            if (!blnDeltaRequestValid || !blnDatesAreValid)
            {
                // Logs the serialized jsResponse.error so the recorded validation reasons appear
                // in the trace.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Delta failed validation. " + JsonConvert.SerializeObject(jsResponse.error), username = uvm.user.webUserID });
                throw new ArgumentException("Delta failed validation. ");
            }

            //Verify stateChange / ETHICAL WALL
            Setting.Service.IManageUserOption mUserOption = new Setting.Service.ManageUserOption();
            // Reads the SYSTEM / StateChange / EWS application setting. A null setting or a null
            // value skips the ethical-wall refresh test.
            var state = mUserOption.GetApplicationSettingAppSettingAndSection(uvm, "SYSTEM", "StateChange", "EWS");
            if (state != null && state.settingValue != null)
            {//We don't have an TZ info and the value could be of many pattersn/types.  We can't say for sure it is TZ adjusted.
                string addsme = "";
                DateTime dtmEWSLastChange = global::LorraTia.Common.DateUtils.ConvertTimestampSec(state.settingValue, out addsme); //Now it is a date time object.
                // TimeZoneOffset_DbToUTC is in minutes, as AddMinutes uses it. The next line
                // subtracts it from the last-change time.
                var offsetUp = uvm.userCompany.TimeZoneOffset_DbToUTC;
                // Example: a last change of 12:00 with an offset of 300 gives 07:00 after
                // AddMinutes(-300).
                DateTime offsetEWS = dtmEWSLastChange.AddMinutes(offsetUp * -1); //The last change of Ethical Wall (state.settingValue) is UTC (roughly, we don't know for sure), but our start day is in TZ and relates to ALSRV. 
                // Refresh unless the adjusted change time is strictly earlier than dtmBeginDate.
                // With begin 08:00 and adjusted 07:00, Compare is negative and the request
                // proceeds. With begin 07:00, the values are equal and a refresh is returned.
                if (!(DateTime.Compare(offsetEWS, dtmBeginDate) < 0))
                {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = uvm.logLevel, message = "Delta Refresh Required. Ethical Wall has changed state.  All data must be re-loaded.   ", username = uvm.user.webUserID });
                    var mGetDeltaEW = new DeltaModel();
                    mGetDeltaEW.RefreshRequired = true;
                    // Returns before any domain method runs, so jsResponse.paging is not set and
                    // the caller's paging is left as sent.
                    return mGetDeltaEW;
                }
            }

            //Process requests for a delta            
            if (domain == "contacts")
            { 
                // Domain matching uses == on strings, which is ordinal and case-sensitive, so
                // "Contacts" would not match.
                return DeltaContacts<T>(uvm, paging, dtmBeginDate, dtmEndDate, jsResponse);
            }
            else if (domain == "matters")
            {
                return DeltaMatters<T>(uvm, paging, dtmBeginDate, dtmEndDate, jsResponse);
            }
            else if (domain == "notes")
            {
                return DeltaNotes<T>(uvm, paging, dtmBeginDate, dtmEndDate, jsResponse);
            }
            else if (domain == "phone")
            {
                // The phone domain key is the singular "phone", unlike the plural keys of the
                // other branches.
                return DeltaPhones<T>(uvm, paging, dtmBeginDate, dtmEndDate, jsResponse);
            }
            else if (domain == "events")
            {
                return DeltaEvents<T>(uvm, paging, dtmBeginDate, dtmEndDate, jsResponse);
            }
            else if (domain == "tasks")
            {
                return DeltaTasks<T>(uvm, paging, dtmBeginDate, dtmEndDate, jsResponse);
            }
            else if (domain == "timetickets")
            {
                return DeltaTimeTickets<T>(uvm, paging, dtmBeginDate, dtmEndDate, jsResponse);
            }
            else if (domain == "xref")
            {
                return DeltaXRef<T>(uvm, paging, dtmBeginDate, dtmEndDate, jsResponse);
            }
            else if (domain == "lawcodes")
            {
                return DeltaLawcodes<T>(uvm, paging, dtmBeginDate, dtmEndDate, jsResponse);
            }
            else if (domain == "lawgroups")
            {
                return DeltaLawgroups<T>(uvm, paging, dtmBeginDate, dtmEndDate, jsResponse);
            }

            // Reached only when the domain string matches none of the keys above. The caller
            // receives null instead of a DeltaModel.
            return null;
        }
    }
}
