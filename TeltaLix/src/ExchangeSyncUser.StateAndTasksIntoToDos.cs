using System;
using System.Net.Http;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using Npgsql;
using NpgsqlTypes;

namespace TeltaLix
{
    public partial class ExchangeSyncUser
    {
        /// <summary>
        /// Appended as written to every law3 matter query below. The empty default adds no extra
        /// condition, so any value set here must be valid SQL that continues a WHERE clause.
        /// </summary>
        private String ewFilterClause = "";

        List<LawSysIni>    lawsysini = null;
        List<LawPersist>   lawpersist = null;
        LawPersist         lawpersist_SYNCEXCH365= null;
        LawPersist         lawpersist_SYNCEXCH365STATUS= null;

        public RecordSetReader        names_rdr = null;
        LawEws             lawews = null;
        NpgsqlDataReader audittrail_rdr = null;


        AbacusPM                   pm = null;
        bool                       bCriticalSyncError = false;
        bool                       bWantLogFile = false;
        int                        nPrevAddressType = 0;


        bool Debug = false;

        //Stats
        int                nO2ANamesSynced = 0;
        int                nO2ANamesAdded = 0;
        int                nO2ANamesIgnored = 0;
        int                nO2ANamesDeleted = 0;
        int                nO2AEventsSynced = 0;
        int                nO2AEventsAdded = 0;
        int                nO2AEventsIgnored = 0;
        int                nO2AEventsDeleted = 0;
        int                nO2ATODOsSynced = 0;
        int                nO2ATODOsAdded = 0;
        int                nO2ATODOsIgnored = 0;
        int                nO2ATODOsDeleted = 0;
        int                nA2ONamesSynced  = 0;
        int                nA2ONamesAdded   = 0;
        int                nA2ONamesIgnored = 0;
        int                nA2ONamesDeleted = 0;
        int                nA2OEventsSynced  = 0;
        int                nA2OEventsAdded   = 0;
        int                nA2OEventsIgnored = 0;
        int                nA2OEventsDeleted = 0;
        int                nA2OTODOsSynced  = 0;
        int                nA2OTODOsAdded   = 0;
        int                nA2OTODOsIgnored = 0;
        int                nA2OTODOsDeleted = 0;
        int                nTotNamesSynced = 0;
        int                nTotNamesAdded = 0;
        int                nTotNamesIgnored = 0;
        int                nTotNamesDeleted = 0;
        int                nTotEventsSynced = 0;
        int                nTotEventsAdded = 0;
        int                nTotEventsIgnored = 0;
        int                nTotEventsDeleted = 0;
        int                nTotTODOsSynced = 0;
        int                nTotTODOsAdded = 0;
        int                nTotTODOsIgnored = 0;
        int                nTotTODOsDeleted = 0;
        /// <summary>
        /// Public so callers can read the throttling figures alongside the sync counters.
        /// </summary>
        public int         nThrottleCount = 0;
        public int         nThrottleTime = 0;

        public ExchangeSyncUser() {
        }

        /// <summary>
        /// Uppercase street-type words and their abbreviations. The entries "BYP " and "CTR " carry
        /// a trailing space as written.
        /// </summary>
        private static readonly string[] AddressKeywords = new string[] {
            "AVENUE", "AVE", "STREET", "ST", "BOULEVARD", "BLVD", "BYPASS", "BYP ", "CENTRE", "CTR ",
            "CIRCLE", "CRESCENT", "CRES", "DRIVE", "DR", "FREEWAY", "FWY", "GARDENS", "GDNS", "HEIGHTS",
            "HTS", "HIGHWAY", "HWY", "LANE", "LN", "ROAD", "RD", "POBOX", "PO", "BOX", "TURNPIKE", "TPKE"
        };

        /// <summary>
        /// Returns the number of created or updated task items seen, counted before the checkpoint
        /// filter. A task that is then skipped as too old still counts. TSStart is a yyyyMMddHHmmss
        /// checkpoint; blank means every task is compared by timestamp rather than by field
        /// content. LogNotes appends the decoded note to each log line for non-private tasks.
        /// </summary>
        private int TODODeDupe(ExchangeClientBase exchangeClient, string TSStart, bool LogNotes) {
            // Out buffer required by pm.EncodeSubject; its contents are not read afterwards.
            int[]             codes = new int[5];
            int               nTaskCount = 0;
            bool              moreChangesAvailable = false;
            AbTask            taskItem;
            LawEvents         lawevent = new LawEvents();
            string            who, what, lastFirst;
            string            explicitWho;
            string            lastName = "";
            string            firstName = "";
            string            tmpnote = "";
            string            bodyText;
            bool              isBillable;
            int               nStart = 0;
            // With a checkpoint, older tasks are skipped and existing rows are compared field by
            // field through TaskChanged. Without one, every task is considered and only the
            // Exchange stamp decides.
            bool              checkPoint = TSStart.Trim().Length > 0;

            string            uniqueID;

            bool              bExists, bAdded, bFound, bMatched, bDeletedInPM, bDuplicated, bPMNewer, isPrivate, bFoundByUid;
            LawMatters      lawmatters = new LawMatters();
            LawNames        lawnames = new LawNames();
            Parameters      parameters = new Parameters();
            string          caseNum;
            string          eventId, userfield1, userfield2, userfield3;
            string          abWhere = "";
            string          cmpNote, eventNote;
            string          suppRecords = "";
            string          extraFilter = "";
            string          logPrefix = "";
            string          msg = "";
            string          note;

            do
            {
                // Logs only whether a sync state exists, not its value.
                if (Debug) LogLine("GetTaskUpdates: client=" + exchangeClient.GetType().Name + ", syncState=" + (string.IsNullOrEmpty(syncStatus.TasksSyncState) ? "empty" : "set"));
                // Each call returns one batch of changes since the stored TasksSyncState; an empty
                // state asks for changes from the beginning.
                AbChangeCollection        taskUpdates = exchangeClient.GetTaskUpdates(syncStatus.TasksSyncState);
                if (taskUpdates == null)
                {
                    LogError("GetTaskUpdates returned null.");
                    // In a do-while, continue jumps to the while test, so clearing the flag here
                    // ends the loop instead of re-requesting the same batch.
                    moreChangesAvailable = false;  // prevent infinite loop
                    continue;
                }

                //for each task carried over, find a matching task inside the database
                foreach (AbItemChange change in taskUpdates) {
                    // Outcome flags are reset per change; together they pick exactly one branch of
                    // the outcome dispatch further down.
                    bExists = bAdded = bFound = bMatched = bDeletedInPM = bDuplicated = bPMNewer = isPrivate = false;
                    uniqueID = "";
                    logPrefix = msg = "";

                    // Deletions in Exchange are only logged; the matching law2 row is left as it
                    // is.
                    if (change.ChangeType == AbChangeType.Delete)
                    {
                        AbTask deletedTask = change.Item as AbTask;
                        LogLine("Deleted in Exchange, ignoring: " + (deletedTask != null ? deletedTask.Subject : "(unknown)"));
                    }
                    else if (change.ChangeType == AbChangeType.Create || change.ChangeType == AbChangeType.Update)
                    {
                        // Non-task items are skipped without being counted or logged.
                        if (change.Item == null || !(change.Item is AbTask))
                        {
                            continue;
                        }
                        nTaskCount++;
                        taskItem = change.Item as AbTask;
                        // Graph tasks are never treated as private here; for the other client, any
                        // Sensitivity above zero counts as private.
                        if (IsGraph)
                        {
                            isPrivate=false;
                        }
                        else
                        {
                            isPrivate = taskItem.Sensitivity > 0;
                        }

                        // A plain string compare works because both sides are fixed-width
                        // yyyyMMddHHmmss. For example, "20240301101500" > "20240301090000" means
                        // the task was modified after the checkpoint.
                        if (!checkPoint || string.Compare(taskItem.LastModifiedTime.ToString("yyyyMMddHHmmss"), TSStart) > 0)
                        {
                            string suuid = string.Empty;
                            // For Graph clients, the U_ID and stamp come from ads.GetUIDByExchID,
                            // keyed by the task Id, and are copied onto the item. Later steps then
                            // read BillingInformation and Mileage the same way for both client
                            // kinds.
                            if (IsGraph)
                            {
                                string outbillinginformation;
                                suuid = ads.GetUIDByExchID(pm, "law2", taskItem.Id, out outbillinginformation);
                                taskItem.BillingInformation = suuid;
                                taskItem.Mileage = outbillinginformation;
                            }
                            else
                            {
                                suuid = taskItem.BillingInformation;
                            }
                            // Only U_IDs of up to 7 characters are accepted; a longer value cannot
                            // be looked up in law2, so the task is counted as ignored.
                            if (!string.IsNullOrWhiteSpace(suuid) && suuid.Length > 7)
                            {
                                nO2ATODOsIgnored++;
                                logPrefix = "TODO has a non-conforming U_ID " + suuid;
                                msg = "Task cannot be synchronized.";
                                LogLine("  " + (logPrefix + ": ").PadRight(50) + msg);
                                continue;
                            }

                            // Tasks that already carry a U_ID, or when no cEventWho is configured,
                            // decode with cCalWho; new tasks decode with cEventWho.
                            string userName = !string.IsNullOrWhiteSpace(suuid) || cfg.cEventWho.Length <= 0 ? cfg.cCalWho : cfg.cEventWho;

                            _EnhancedDecodeSubject(suuid,
                                                   ConvertUtfToAds(taskItem.Subject),
                                                   ConvertUtfToAds(taskItem.Body),
                                                   out who,
                                                   out what,
                                                   out lastFirst,
                                                   out caseNum,
                                                   out tmpnote,
                                                   out isBillable,
                                                   userName,
                                                   cfg.cToDoWhat,
                                                   out explicitWho);

                            //without a U_ID, fall back to the default who.
                            if (string.IsNullOrWhiteSpace(suuid) && who.Length == 0 && cfg.cEventWho.Length > 0) {
                                who = cfg.cEventWho.Trim();
                            }

                            // Without a U_ID, seven blanks hold the U_ID's place so that an
                            // inserted row can later swap in its new U_ID by position. Private
                            // tasks show only the U_ID, never the date, who or what.
                            logPrefix = (string.IsNullOrWhiteSpace(suuid) ? "       " : suuid) + " " + (isPrivate ? "" : (taskItem.DueDate == null ? "no date " : taskItem.DueDate.Value.ToString("yyyyMMdd")) + " " + (string.IsNullOrEmpty(who)?"":who + ": ") + (string.IsNullOrEmpty(what) ? "" : "(" + what + ")"));
                            msg = "";

                            // Only tasks with a subject and a due date are synced, and private
                            // ones only when cfg.lPrvtEvents allows it; the rest fall to the
                            // ignore branch at the end.
                            if ((cfg.lPrvtEvents || !isPrivate) && !string.IsNullOrWhiteSpace(taskItem.Subject) && taskItem.DueDate != null)
                            {
                                //A short first line of the body is kept as the 'where' and stripped from the note.
                                bodyText = ConvertUtfToAds(taskItem.Body?.ToString() ?? "").Trim();
                                nStart = bodyText.IndexOf("\r\n");
                                if (nStart == -1)
                                {
                                    abWhere = bodyText.Trim();
                                }
                                else
                                {
                                    abWhere = bodyText.Substring(0, nStart).Trim();
                                }
                                // The first line becomes the where value only if it is 1 to 8
                                // characters with no space. Example: body "RM12\r\nCall client"
                                // gives abWhere "RM12" and body "Call client". The Substring from
                                // nStart+1 leaves a leading "\n", which the Trim removes.
                                if (abWhere.Length > 0 && abWhere.Length <= 8 && abWhere.IndexOf(" ") == -1)
                                {
                                    //Strip that first line out as we will save it as the abwhere
                                    if (nStart == -1 && !(bodyText.Length < abWhere.Length))
                                    {
                                        bodyText = bodyText.Substring(abWhere.Length).Trim();
                                    }
                                    else if (nStart > -1 && !(bodyText.Length < nStart + 1))
                                    {
                                        bodyText = bodyText.Substring(nStart + 1).Trim();
                                    }
                                    else
                                    {
                                        bodyText = "";
                                    }
                                }
                                else
                                {
                                    abWhere = "";
                                }
                                // The remaining body is normalised the same way as the decoded
                                // note, so the Contains test below compares like with like.
                                bodyText = RemoveBlanks(bodyText, true, true);

                                //Removes non significant blanks and properly blanks paragraphs
                                tmpnote = RemoveBlanks(tmpnote, true, true);
                                // The body is added only when the decoded note does not already
                                // contain it, so re-syncing the same task does not duplicate text.
                                if (bodyText.Length > 0 && !tmpnote.Contains(bodyText))
                                {
                                    tmpnote += !(!bodyText.StartsWith("\r\n") && !tmpnote.EndsWith(" ")) ? "" : " " + bodyText;
                                }
                                bodyText = "";
                                parameters = new Parameters();
                                // Matter names are matched uppercased and cut to 75 characters;
                                // Math.Min keeps Substring valid for shorter strings.
                                parameters.parameter.Add(new Parameters.Parameter() { parameterName = "matter", parameterValue = caseNum.Substring(0, Math.Min(75, caseNum.Length)).ToUpper() });

                                lawmatters = postgresDML.Query<LawMatters>("Select * from law3 where trim(upper(matter)) = trim(upper(@matter)) " +ewFilterClause+ ";", parameters).FirstOrDefault();

                                // A case number that matches no law3 matter is kept by prefixing
                                // it to the note, so the text is not lost when the link field
                                // stays empty.
                                if (caseNum.Length > 0 && lawmatters == null && !tmpnote.Contains(caseNum)) {
                                    tmpnote = caseNum + (tmpnote.Length == 0 ? "" : " ") + tmpnote;
                                }
                                // Names are matched first by last (cut to 40) and first (cut to
                                // 30). Failing that, the whole lastFirst is tried as a last name
                                // with an empty first, which covers single-field names.
                                pm.SplitLastFirst(lastFirst, out lastName, out firstName, true);
                                parameters = new Parameters();
                                parameters.parameter.Add(new Parameters.Parameter() { parameterName = "last",parameterValue=lastName.Substring(0,Math.Min(40,lastName.Length)).ToUpper()});
                                parameters.parameter.Add(new Parameters.Parameter() { parameterName = "first",parameterValue=firstName.Substring(0,Math.Min(30,firstName.Length)).ToUpper()});
                                lawnames = postgresDML.Query<LawNames>("Select * from law1 where trim(upper(last)) = trim(upper(@last)) and trim(upper(first)) = trim(upper(@first));", parameters).FirstOrDefault();
                                if (lawnames == null) {
                                    parameters = new Parameters();
                                    parameters.parameter.Add(new Parameters.Parameter() { parameterName = "last",parameterValue=lastFirst.Substring(0,Math.Min(40,lastFirst.Length)).ToUpper()});
                                    lawnames = postgresDML.Query<LawNames>("Select * from law1 where trim(upper(last)) = trim(upper(@last)) and trim(upper(first)) = '';", parameters).FirstOrDefault();
                                }

                                // Like the matter above, an unmatched name is preserved at the
                                // front of the note.
                                if (lastFirst.Length > 0 && lawnames == null && !tmpnote.Contains(lastFirst)) {
                                    tmpnote = lastFirst + (tmpnote.Length == 0 ? "" : " ") + tmpnote;
                                }

                                // Sets bFoundByUid from a direct U_ID lookup. The U_ID branch
                                // below queries law2 again and replaces lawevent.
                                if (!string.IsNullOrWhiteSpace(suuid)) {
                                    parameters = new Parameters();
                                    parameters.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = suuid });
                                    lawevent = postgresDML.Query<LawEvents>("Select * from law2 where trim(u_id) = trim(@u_id);", parameters).FirstOrDefault();
                                    if (bFoundByUid = lawevent != null) {
                                        suppRecords = pm.EncodeSubject(out codes, lawevent.Who, lawevent.What, lastFirst, caseNum, "", out note, cfg.cCalWho, "", true);
                                    }
                                    suppRecords = note = "";
                                }

                                if (string.IsNullOrWhiteSpace(suuid))
                                {  //No U_ID: look for a matching TODO on the same due date.

                                    string dueDay = taskItem.DueDate.Value.ToString("yyyyMMdd");
                                    string todoTime = "TODO";
                                    // A 7-character Mileage is taken as a U_ID already linked to
                                    // this task, which skips the database search below.
                                    if (taskItem.Mileage?.Length == 7)
                                    {
                                        bFound = true;
                                        uniqueID = taskItem.Mileage;
                                    }
                                    List<LawEvents> lawEventList = null;
                                    string cmd = "select * from law2";
                                    string filter = "";
                                    if (dueDay.Length > 0 && !bFound)
                                    {
                                        if (what.Length > 0)
                                        {
                                            // The what condition is added only when what is set.
                                            // If ews.lEnabled, its expression is ANDed in first.
                                            filter = (ews.lEnabled ? ews.cEWExpression + " and " : "") + "(what = @what)" + (extraFilter.Length == 0 ? "" : " and (" + extraFilter + ")");
                                        }

                                        //We use a 'grey' compare: maybe Outlook adds some characters.
                                        cmpNote = tmpnote.Replace("\r\n", " ").Replace('\t',' ').Trim().ToUpper();
                                        if ((nStart = cmpNote.IndexOf("***")) > -1)
                                        {
                                            cmpNote = cmpNote.Substring(0, nStart);
                                        }
                                        DateTime beginTime = taskItem.DueDate.Value;
                                        parameters = new Parameters();
                                        parameters.parameter.Add(new Parameters.Parameter() { parameterName ="abwhen", parameterValue = beginTime.Date});
                                        parameters.parameter.Add(new Parameters.Parameter() { parameterName ="time", parameterValue = todoTime});
                                        if (what.Length > 0)
                                        {
                                            parameters.parameter.Add(new Parameters.Parameter() { parameterName ="what", parameterValue = what});
                                        }
                                        cmd += " where abwhen = @abwhen and time = @time";
                                        cmd += ( string.IsNullOrWhiteSpace(filter) ? "" : " and (" + filter + ")");
                                        lawEventList = postgresDML.Query<LawEvents>(cmd + ";", parameters);
                                        if (lawEventList != null) {
                                            //only the first matching TODO on that day and time is taken.
                                            foreach (LawEvents le in lawEventList) {
                                                eventNote = pm.PartialNotes(le, true).Replace("\r\n", " ").Replace('\t',' ').Trim().ToUpper();
                                                // A row matches when its who equals either the
                                                // explicit or the decoded who, and one note is a
                                                // prefix of the other. For example, task note "CALL
                                                // SMITH" matches stored note "CALL SMITH RE DEPO".
                                                // An empty side never matches on its own.
                                                if ((explicitWho.Trim().ToUpper() == le.Who.Trim().ToUpper() || who.Trim().ToUpper() == le.Who.Trim().ToUpper()) && ((cmpNote.Length > 0 && eventNote.StartsWith(cmpNote)) || (eventNote.Length > 0 && cmpNote.StartsWith(eventNote)))) {
                                                    bFound = true;
                                                    // A matched row with a blank U_ID still sets bFound
                                                    // but leaves uniqueID empty, so neither the insert
                                                    // nor the linking branch below runs for it.
                                                    if (le.U_Id.Trim().Length > 0) {
                                                        uniqueID = le.U_Id;
                                                        who = le.Who.Trim();
                                                        lawevent = le;
                                                    }
                                                }
                                                if (bFound) {
                                                    break;
                                                }
                                            }
                                        }
                                        if (what.Length > 0)
                                        {
                                            if (ews.lEnabled)
                                            {
                                                filter = ews.cEWExpression + (extraFilter.Length == 0?"":" and (" + extraFilter + ")");
                                            }
                                            else
                                            {
                                                filter = (extraFilter.Length == 0?null:extraFilter);
                                            }
                                        }
                                        // The row is inserted first only to obtain its U_ID. Its
                                        // fields are written by the Update at the end of the
                                        // method, because bAdded selects that branch.
                                        if (!bFound) { //no match found: add the task
                                            lawevent = new LawEvents();
                                            lawevent.Operator = pm.mOperator;
                                            lawevent.Entry = DateTime.Now.Date;
                                            // Status is padded to eight characters. Its first
                                            // character is the state letter that completion later
                                            // replaces.
                                            lawevent.Status = "N       ";  //New record
                                            lawevent.Time_Stamp = pm.Time4Stamps(postgresDML);
                                            string newUId = LawEventsManager.Insert(postgresDML, postgresDML_Schema, ref lawevent);
                                            lawevent.U_Id = newUId;
                                            // Replaces the seven-blank placeholder built for tasks
                                            // without a U_ID with the new U_ID.
                                            logPrefix = lawevent.U_Id + logPrefix.Substring(7);
                                            // An empty U_ID from Insert leaves bAdded and bExists
                                            // false, which leads to the "Could not add record"
                                            // outcome.
                                            bAdded = bExists = !string.IsNullOrWhiteSpace(newUId);

                                            // The task subject is rebuilt from the decoded parts,
                                            // so Exchange shows the same encoding that future
                                            // syncs decode.
                                            taskItem.Subject = pm.EncodeSubject(out codes, who, what, lastFirst, caseNum, tmpnote, out note, cfg.cCalWho, "", true);
                                            //remove invalid characters.
                                            taskItem.Body = (string.IsNullOrWhiteSpace(note) ? null : RemoveNonPrintableAsciiExceptLinebreaks(note));

                                            if (IsGraph)
                                            {
                                                // Graph clients keep the task-to-row link in the ads
                                                // mapping, since the U_ID is read back from there on
                                                // the next sync.
                                                ads.SaveExchID(pm, "todo", lawevent.U_Id, taskItem.Id.ToString(), lawevent.Time_Stamp);
                                            }


                                            suuid = lawevent.U_Id;
                                            taskItem.BillingInformation = lawevent.U_Id;
                                            // Mileage carries the row's stamp, and the U_ID branch
                                            // later compares against it to see which side changed
                                            // last.
                                            taskItem.Mileage = lawevent.Time_Stamp;

                                            //update bill information in exchange server, otherwise duplicate tasks will be created.
                                            if (!IsGraph || ((taskItem as AbTaskGraph).Changed))
                                            {
                                                exchangeClient.TaskSaveOrUpdate(taskItem, AbConflictResolutionMode.AlwaysOverwrite, false, false);
                                            }
                                        }
                                        else if (bFound && uniqueID.Trim().Length > 0 && string.IsNullOrWhiteSpace(taskItem.BillingInformation))
                                        {
                                            if (!IsGraph)
                                            {
                                                AbFindItemsResults result = FindTaskUIDInBillingInformation(exchangeClient, uniqueID, true);
                                                // A null result counts as duplicated, the same as
                                                // finding another task with this U_ID.
                                                if (result != null && result.Count() == 0)
                                                {
                                                    taskItem.Mileage = uniqueID;
                                                    exchangeClient.TaskSaveOrUpdate(taskItem, AbConflictResolutionMode.AlwaysOverwrite, false, true);
                                                    bMatched = true;
                                                }
                                                else
                                                {
                                                    bDuplicated = true;
                                                }
                                            }
                                            else
                                            {
                                                string outexchid=string.Empty;
                                                // For Graph, an empty stamp from GetExchIDByUID
                                                // means no Exchange task is mapped to this U_ID yet,
                                                // so the mapping can be created.
                                                string exchstamp = ads.GetExchIDByUID(pm, "law2",uniqueID  , out outexchid);
                                                if (string.IsNullOrEmpty(exchstamp))
                                                {
                                                    ads.SaveExchID(pm, "todo", uniqueID, taskItem.Id.ToString(), uniqueID);
                                                    taskItem.Mileage = uniqueID;
                                                    if (!IsGraph || ((taskItem as AbTaskGraph).Changed))
                                                    {
                                                        exchangeClient.TaskSaveOrUpdate(taskItem, AbConflictResolutionMode.AlwaysOverwrite, false, true);
                                                    }
                                                    bMatched = true;
                                                }
                                                else
                                                {
                                                    bDuplicated = true;
                                                }
                                            }

                                        }
                                    }
                                }
                                else
                                {
                                    // U_ID branch: the row is looked up by the task's
                                    // BillingInformation. For Graph that value was set from the
                                    // ads mapping earlier.
                                    parameters = new Parameters();
                                    parameters.parameter.Add(new Parameters.Parameter() { parameterName = "u_id",parameterValue = taskItem.BillingInformation});
                                    lawevent = postgresDML.Query<LawEvents>("Select * from law2 where trim(u_id) = trim(@u_id);", parameters).FirstOrDefault();
                                    // A U_ID with no row means the record was removed in the
                                    // database, and the task is deleted from Exchange below.
                                    if (!(bExists = lawevent != null)) {
                                        bExists = false;
                                        bDeletedInPM = true;
                                    }
                                    // Conflict check. It applies only with a checkpoint and a
                                    // 14-character stamp in Mileage. If the row's stamp is at or
                                    // after both the checkpoint and the task's stamp, the database
                                    // copy wins and the task is skipped.
                                    if (bExists && TSStart.Length > 0 && taskItem.Mileage?.Length == 14 && string.Compare(lawevent.Time_Stamp, TSStart) >= 0 && string.Compare(lawevent.Time_Stamp, taskItem.Mileage.Substring(0, 14)) >= 0) {
                                        //both modified since the checkpoint, the PM copy being the most recent
                                        bExists = false;
                                        bPMNewer = true;
                                    }
                                }

                                // A row that exists with a blank who keeps it blank instead of
                                // taking the decoded or default who.
                                if (!bAdded && bExists && lawevent.Who.Trim().Length == 0 && who.Length > 0) {
                                    who = "";
                                }

                                // Rows that are absent, deleted, newer in the database or
                                // duplicated end here with exactly one log message and one counter
                                // increment. The order of the tests decides which message wins
                                // when several flags are set.
                                if (!bExists || lawevent == null)
                                {
                                    if (lawevent == null && !bMatched && !bDeletedInPM && !bPMNewer && !bDuplicated && !bFound)
                                    {
                                        // Reached when a task carries a U_ID whose lookup found
                                        // nothing and no other flag explains it.
                                        msg = "Skipping; Are you synchronizing against the wrong Abacus Database or has the PM record been deleted?  BillingInformation "+taskItem.BillingInformation?.ToString() + " for "+ taskItem.Subject?.ToString() + " not found in PM.";
                                        nO2ATODOsIgnored++;
                                    }
                                    else if (bMatched)
                                    {
                                        msg = msg + "Task matched to Event with U_ID " + uniqueID + "; taskItem synced";
                                        nO2ATODOsSynced++;
                                    }
                                    else if (bDeletedInPM)
                                    {
                                        //the PM record is gone: remove the task from Exchange
                                        uniqueID = lawevent==null ? taskItem.BillingInformation : lawevent.U_Id;
                                        msg = msg + "TODO with U_ID " + uniqueID + " was deleted in Abacus; Deleting taskItem";
                                        if (!IsGraph)
                                        {
                                            // The two client kinds delete differently: the EWS
                                            // item deletes itself, while Graph goes through the
                                            // client.
                                            taskItem.DeleteMove();
                                        }
                                        else
                                        {
                                            exchangeClient.DeleteItem(taskItem, true);
                                        }

                                        nO2ATODOsDeleted++;
                                    }
                                    else if (bPMNewer)
                                    {
                                        msg += "Skipping; TODO was modified in Exchange and Abacus, Abacus being the most recent";
                                        nO2ATODOsIgnored++;
                                    }
                                    else
                                    {
                                        // Marks the whole run as having a critical error; the
                                        // cases below all involve a row that could not be linked
                                        // or added.
                                        bCriticalSyncError = true;
                                        if (bDuplicated)
                                        {
                                            msg = msg + "Duplicated with another task in Exchange with U_ID " + uniqueID +
                                                  "; Ignoring taskItem";
                                        }
                                        else if (bFound) {
                                            msg = msg + "Duplicated TODO with U_ID " + uniqueID + "; Ignoring taskItem";
                                        }
                                        else if (string.IsNullOrWhiteSpace(taskItem.BillingInformation)) {
                                            msg = msg + "Could not add record; Ignoring taskItem";
                                        }
                                        else
                                        {
                                            msg += "U_ID not found; Ignoring taskItem";
                                        }
                                        msg = "(!) " + msg;
                                        nO2ATODOsIgnored++;
                                    }
                                }
                                else if (bAdded || (checkPoint ? TaskChanged(taskItem, lawevent, TSStart, who, what, lastFirst, caseNum, tmpnote, isBillable) : String.Compare(taskItem.Mileage?.Substring(0, Math.Min(14,taskItem.Mileage.Length)), lawevent.Time_Stamp) > 0))
                                {
                                    suppRecords = "";
                                    if (bAdded) {
                                        msg = "Adding; Exchange taskItem not in Abacus";
                                        eventId = userfield1 = userfield2 = userfield3 = "";
                                    } else {
                                        msg = "Copying over (Syncing); Exchange taskItem is newer";
                                        eventId = lawevent.Id;
                                        userfield1 = lawevent.U_Id1;
                                        userfield2 = lawevent.CaseNum;
                                        userfield3 = lawevent.U_Id3;
                                        // Text from " ***" onward in the stored note is carried
                                        // over after the new note, so supplementary records
                                        // survive an update from Exchange.
                                        if (lawevent.Note != null && (nStart = lawevent.Note.IndexOf(" ***")) > -1) {     //Supp Records
                                            suppRecords = (tmpnote.EndsWith("\r\n\r\n") ? "" : "\r\n") + lawevent.Note.Substring(nStart).Trim();
                                        }
                                    }
                                    bool bNullCode1=false;
                                    bool bNullCode3=false;
                                    // Name and matter links are resolved again from the decoded
                                    // values. When no match is found and the row had no link
                                    // before, the fields are blanked instead of keeping stale
                                    // values.
                                    if (bAdded || bExists) {
                                        bNullCode1 = bNullCode3 = false;
                                        if (lastFirst.Length > 0) {
                                            lawnames = new LawNames();
                                            parameters = new Parameters();
                                            pm.SplitLastFirst(lastFirst, out lastName, out firstName, true);
                                            parameters.parameter.Add(new Parameters.Parameter() { parameterName = "last",parameterValue=lastName.Substring(0,Math.Min(40,lastName.Length)).ToUpper()});
                                            parameters.parameter.Add(new Parameters.Parameter() { parameterName = "first",parameterValue=firstName.Substring(0,Math.Min(30,firstName.Length)).ToUpper()});
                                            lawnames = postgresDML.Query<LawNames>("Select * from law1 where trim(upper(last)) = trim(upper(@last)) and trim(upper(first)) = trim(upper(@first));", parameters).FirstOrDefault();
                                            if (lawnames == null) {
                                                parameters = new Parameters();
                                                parameters.parameter.Add(new Parameters.Parameter() { parameterName = "last",parameterValue=lastFirst.Substring(0,Math.Min(40,lastFirst.Length)).ToUpper()});
                                                lawnames = postgresDML.Query<LawNames>("Select * from law1 where trim(upper(last)) = trim(upper(@last)) and trim(upper(first)) = '';", parameters).FirstOrDefault();
                                            }
                                            if (lawnames != null) {
                                                userfield1 = lawnames.U_Id;
                                                eventId = lawnames.Id;
                                            } else {
                                                // No name match: the existing link is kept unless
                                                // the row had none, in which case both name fields
                                                // are cleared.
                                                bNullCode1 = lawevent.U_Id1.Trim().Length == 0;
                                            }
                                        } else if (!bAdded) {
                                            bNullCode1 = lawevent.U_Id1.Trim().Length == 0;
                                        }
                                        if (bNullCode1) {
                                            eventId = userfield1 = "";
                                        }
                                        if (caseNum.Length > 0) {   //File Description
                                            lawmatters = new LawMatters();
                                            parameters = new Parameters();
                                            parameters.parameter.Add(new Parameters.Parameter() { parameterName = "matter",parameterValue=caseNum.Substring(0,Math.Min(75,caseNum.Length)).ToUpper()});
                                            // Same matter lookup as above, but only the listed
                                            // columns are read. U_Id and CaseNum feed the link
                                            // fields.
                                            lawmatters = postgresDML.Query<LawMatters>("Select pk, matter, casenum, attorney, casecode, court, opened, closed, entry, operator, axs, u_id, prvtaxs, bill_rec, crtcasenum, time_stamp, ewaxs, cpshare from law3 where trim(upper(matter)) = trim(upper(@matter)) " +ewFilterClause+ ";", parameters).FirstOrDefault();
                                            if (lawmatters != null) {
                                                userfield3 = lawmatters.U_Id;
                                                userfield2 = lawmatters.CaseNum;
                                            } else if (!bAdded) {
                                                bNullCode3 = lawevent.U_Id3.Trim().Length == 0;
                                            }
                                        } else if (!bAdded) {
                                            bNullCode3 = lawevent.U_Id3.Trim().Length == 0;
                                        }
                                        if (bNullCode3) {
                                            userfield2 = userfield3 = "";
                                        }
                                    }
                                    lawevent.Who = who;
                                    lawevent.What = what;
                                    lawevent.U_Id1 = userfield1;
                                    lawevent.Id = eventId;
                                    lawevent.U_Id3 = userfield3;
                                    lawevent.CaseNum = userfield2;
                                    // The date comes from the task's due date, and the where value
                                    // is set only on insert, so later syncs never overwrite it.
                                    lawevent.AbWhen = taskItem.DueDate.Value;
                                    if (bAdded) {
                                        lawevent.AbWhere = abWhere;
                                    }
                                    // The bill status is set to "P" only when bill events are
                                    // enabled, the decoded subject is billable and no status
                                    // exists yet; an existing status is never changed.
                                    if (cfg.lBillEvents && isBillable && lawevent.BillStatus.Trim().Length == 0) {
                                        lawevent.BillStatus = "P";
                                    }
                                    lawevent.Time = "TODO";
                                    lawevent.Duration = 0;
                                    lawevent.Note = tmpnote + suppRecords;
                                    // Only High importance sets priority "1"; any other importance
                                    // leaves the stored priority as it is.
                                    if (taskItem.Importance == AbImportance.High)
                                    {
                                        lawevent.Priority = "1";
                                    }
                                    // Private tasks become private rows owned by the current
                                    // operator, but only when first added.
                                    if (bAdded && isPrivate) {
                                        lawevent.Axs = pm.mOperator;
                                        lawevent.PrvtAxs = true;
                                    }
                                    if (taskItem.IsComplete) {
                                        // Completion replaces only the first status character, for
                                        // example "N       " becomes "D       ". Reopening a task
                                        // in Exchange does not reverse it.
                                        lawevent.Status = "D" + lawevent.Status.Substring(1);
                                    }

                                    // The task's stamp is reused when it has at least 14
                                    // characters and the row's stamp is blank or not newer. This
                                    // keeps both sides equal so the next run sees no change;
                                    // otherwise a fresh stamp is taken.
                                    lawevent.Time_Stamp = (!string.IsNullOrEmpty(taskItem.Mileage) && taskItem.Mileage.Length >= 14 && (lawevent.Time_Stamp.Trim().Length <= 0 || String.Compare(lawevent.Time_Stamp,taskItem.Mileage) <= 0) ? taskItem.Mileage : pm.Time4Stamps(postgresDML));

                                    LawEventsManager.Update(postgresDML,postgresDML_Schema, ref lawevent);

                                    if (bAdded)
                                    {
                                        nO2ATODOsAdded++;
                                    }
                                    else
                                    {
                                        nO2ATODOsSynced++;
                                    }
                                }
                            } else {
                                // Subject or due date is missing, or the task is private while
                                // private events are disabled; both cases are counted as ignored.
                                if ((cfg.lPrvtEvents || !isPrivate) && (string.IsNullOrEmpty(taskItem.Subject) || taskItem.DueDate == null))
                                {
                                    msg = "No Subject and/or Due Date provided; Ignoring taskItem";
                                }
                                else
                                {
                                    msg = "Private record; Ignoring taskItem";
                                }
                                nO2ATODOsIgnored++;
                            }
                            // The prefix is padded to 50 characters so messages line up. Notes are
                            // added only when LogNotes is set and the task is not private.
                            if (msg.Length > 0)
                            {
                                LogLine("  " + (logPrefix + ": ").PadRight(50) + msg +
                                        (!LogNotes || isPrivate ? "" : " - " + tmpnote.Replace("\r\n", " ").Replace("\t", " ")));
                            }
                        }
                    }
                    else
                    {
                        // Any change type other than create, update or delete is logged and
                        // skipped.
                        AbTask unknownTask = change.Item as AbTask;
                        LogLine("Unexpected ChangeType from Exchange, ignoring: " + change.ChangeType + " - " + (unknownTask != null ? unknownTask.Subject : "(unknown)"));
                    }

                    taskItem = null;
                }

                // The state is saved after each batch, so a failure or cancellation in a later
                // batch does not repeat the batches already done.
                syncStatus.TasksSyncState = taskUpdates.SyncState;
                ads.SaveSyncStatus(pm.mOperator, syncStatus);

                // The loop asks for further batches until the client reports none remain.
                moreChangesAvailable = taskUpdates.MoreChangesAvailable;
                // Check for cancellation before looping around
                cancelToken?.ThrowIfCancellationRequested();
            } while (moreChangesAvailable == true);

            return nTaskCount;
        }

        private bool TaskChanged(AbTask TaskItem, LawEvents lawevent,string TSStart, string Who,string What,string LastFirst,string Matter,string Note,bool BillPending) {
            bool            bRetVal = false;
            string          nameId = "";
            string          nameUId = "";
            string          matterCaseNum = "";
            string          matterUId = "";
            string          first = "";
            string          last = "";
            LawNames        lawnames = null;
            Parameters      parameters = new Parameters();
            LawMatters      lawmatters = new LawMatters();

            // An empty LastFirst skips the lookup, so the row must then have a blank name U_ID and
            // Id to count as unchanged.
            if (LastFirst.Length > 0) {
                pm.SplitLastFirst(LastFirst, out last, out first, true);
                parameters.parameter.Add(new Parameters.Parameter() { parameterName = "last",parameterValue=last.Substring(0,Math.Min(40,last.Length)).ToUpper()});
                parameters.parameter.Add(new Parameters.Parameter() { parameterName ="first",parameterValue=first.Substring(0,Math.Min(30,first.Length)).ToUpper()});
                lawnames = postgresDML.Query<LawNames>("Select * from law1 where trim(upper(last)) = trim(upper(@last)) and trim(upper(first)) = trim(upper(@first));", parameters).FirstOrDefault();
                if (lawnames == null) {
                    parameters = new Parameters();
                    parameters.parameter.Add(new Parameters.Parameter() { parameterName = "last",parameterValue=LastFirst.Substring(0,Math.Min(40,LastFirst.Length)).ToUpper()});
                    lawnames = postgresDML.Query<LawNames>("Select * from law1 where trim(upper(last)) = trim(upper(@last)) and trim(upper(first)) = '';", parameters).FirstOrDefault();
                }
            }
            if (lawnames != null) {
                nameUId = lawnames.U_Id;
                nameId = lawnames.Id;
            }

            if (Matter.Length > 0) {    //File Description
                lawmatters = new LawMatters();
                parameters = new Parameters();
                parameters.parameter.Add(new Parameters.Parameter() { parameterName = "matter",parameterValue=Matter.Substring(0,Math.Min(75,Matter.Length)).ToUpper()});
                lawmatters = postgresDML.Query<LawMatters>("Select * from law3 where trim(upper(matter)) = trim(upper(@matter)) " +ewFilterClause+ ";", parameters).FirstOrDefault();
            }
            if (Matter.Length > 0 && lawmatters != null) {
                matterUId = lawmatters.U_Id;
                matterCaseNum = lawmatters.CaseNum;
            }

            // The due date counts only when the task is due at or after the current moment. A
            // missing due date maps to MinValue and is never compared. Notes are compared with
            // line breaks removed. Completion counts only one way: a complete task whose row lacks
            // "D" is a change, but an open task never is.
            bRetVal = lawevent.Who.Trim() != Who.Trim()
                   || lawevent.What.Trim() != What.Trim()
                   || lawevent.U_Id1.Trim() != nameUId.Trim()
                   || lawevent.Id.Trim() != nameId.Trim()
                   || lawevent.U_Id3.Trim() != matterUId.Trim()
                   || lawevent.CaseNum.Trim() != matterCaseNum.Trim()
                   || (DateTime.Compare(TaskItem.DueDate ?? DateTime.MinValue, DateTime.Now) >= 0 && Convert.ToDateTime(lawevent.AbWhen).ToString("yyyyMMdd") != TaskItem.DueDate?.ToString("yyyyMMdd"))
                   || (cfg.lBillEvents && BillPending && lawevent.BillStatus.Trim().Length == 0)
                   || pm.ap2EveTime(lawevent.Time) != "TODO"
                   || lawevent.Duration != 0
                   || pm.PartialNotes(lawevent, true).Replace("\r\n", "").Trim() != Note.Replace("\r\n", "").Trim()
                   || (TaskItem.Importance == AbImportance.High && lawevent.Priority.Trim() != "1") || (TaskItem.Importance != AbImportance.High && lawevent.Priority.Trim() == "1")
                   || (TaskItem.IsComplete && lawevent.Status.Substring(0,1) != "D");
            return bRetVal;
        }

        /// <summary>
        /// Returns at most the first 100 tasks whose BillingInformation equals uid; a null Mileage
        /// criterion leaves that field unfiltered.
        /// </summary>
        private AbFindItemsResults FindTaskUIDInBillingInformation(ExchangeClientBase exchangeClient, string uid, bool loadProperties=true)
        {
            int offset = 0;
            int chunk = 100;

            var resultset = exchangeClient.FindTasksByBillingInfoOrMileage(uid, null, offset, chunk, loadProperties);

            return resultset;
        }

        /// <summary>
        /// Same search as FindTaskUIDInBillingInformation, but on Mileage, and always with
        /// properties loaded.
        /// </summary>
        private AbFindItemsResults FindTaskUIDInMileage(ExchangeClientBase exchangeClient, string uid)
        {
            int offset = 0;
            int chunk = 100;

            AbFindItemsResults resultset = exchangeClient.FindTasksByBillingInfoOrMileage(null, uid, offset, chunk, loadProperties: true);

            return resultset;
        }

        /// <summary>
        /// Passes the Exchange item id straight to the client's lookup.
        /// </summary>
        private AbTask FindTaskByExID(ExchangeClientBase exchangeClient, string id)
        {
            return exchangeClient.FindTasksByExID(id);
        }
    }
}
