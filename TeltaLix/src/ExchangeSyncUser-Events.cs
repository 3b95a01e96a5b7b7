/*
 * Pushes calendar events from the law2 table to Exchange for one user, after first running a
 * deduplication pass from Exchange back to Abacus when two-way sync is configured. Changed records
 * are read in (time_stamp, pk) order after the checkpoint kept in syncStatus. For each record the
 * code looks for an existing appointment by Mileage, then BillingInformation, then a stored
 * Exchange ID (Graph only), then lawlinks, then start/end time with a subject match. It then
 * skips, creates or updates the appointment and advances the checkpoint. Incremental runs go on to
 * delete Exchange appointments for records marked done (optionally OFF) and for rows the audit
 * trail shows as deleted. Counters, bCriticalSyncError and syncStatus are shared with the rest of
 * the class, and a cancellation saves status before rethrowing.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph.Models;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;


namespace TeltaLix
{
    public partial class ExchangeSyncUser
    {
        /// <summary>
        /// TSEnd is the upper time_stamp bound for this run and is also the audit-trail checkpoint
        /// written at the end. EventQryExpr, when not empty, is ANDed onto the event filter, and
        /// EventQryID is only logged. Per-record errors are logged and saved to syncStatus, and the
        /// loop continues. A cancellation is the only exception that leaves this method.
        /// </summary>
        private void SyncUserEvents(
            string TSEnd, string EventQryID, string EventQryExpr,
            ExchangeClientBase exchangeClient)
        {
            bool bEventsInitialRun;
            // Never set to true in this method, so the mode line only ever reads "Full Sync" or
            // "Incremental Sync".
            bool bEventsInitialRunWithPurge = false;
            AbAppointment beingSyncedAppointment;
            RecordSetReader rsApptLastRun;
            NpgsqlCommand cmdAuditTrail;
            NpgsqlParameter parmNext;

            string strApptProg = "";
            string strApptResult = "";
            string strApptNote = "";
            bool bEventIsPrivate = false;
            string strSubjectOrig = "";
            string strCLoc = "";
            string strCBody = "";
            string strKeyName = "";
            // Sized to five elements here, but EncodeSubject assigns it through an out parameter
            // for every record.
            int[] EventNum = new int[5] { 0, 0, 0, 0, 0 };
            int EveTime = 0;
            int nEveTime = 0;
            int nesstart = 0;
            bool bIsNew = false;
            int lFoundItem = 0;
            bool bNotesLogged = false;
            // The default of 30 is replaced by the OrphanLookBackDays setting read below. A value
            // of 0 or less turns off the audit-trail clean-up step.
            int lOrphanLookBackDays = 30;
            String strTSApptLastRun;
            Int32 lPKApptLastRun;
            String strFilter;

            strApptProg = "Synchronizing Events:";

            // Event sync is skipped when it is disabled by the flag or when the mode is
            // OLSync_None; only a "Disabled" line is logged.
            if (!cfg.lEventSync || cfg.nEventSync == OLSync_None)
            {
                strApptResult = "Disabled";
                LogLine("\r\n" + strApptProg.PadRight(50) + strApptResult);
            }
            else
            {
                try
                {
                    LogLine("\r\n" + strApptProg + "\r\nExchange to Abacus" + (cfg.nEventSync == OLSync_OneWay ? ": Setting is 1-way" : ""));

                    // With no stored timestamp checkpoint, the run has no lower bound on
                    // time_stamp and selects every record up to TSEnd. The done and audit-trail
                    // deletion steps are also skipped.
                    bEventsInitialRun = string.IsNullOrWhiteSpace(syncStatus.CalendarsLastTSProcessed);
                    LogLine(bEventsInitialRun ? "Full Sync" + (bEventsInitialRunWithPurge ? " with Purge" : "") : "Incremental Sync");

                    // Both checkpoint values are copied before the loop, because
                    // SetLastCalendarProcessed changes syncStatus while records are processed. The
                    // deletion step later uses this pre-run copy as its starting point.
                    strTSApptLastRun = syncStatus.CalendarsLastTSProcessed;
                    lPKApptLastRun = syncStatus.CalendarsLastPKProcessed;

                    rsApptLastRun = new RecordSetReader(postgresDML, "law2", "", "", null);

                    // The same extra expression is ANDed onto the law3 lookup for each record, and
                    // it is also added to the main event filter below.
                    ewFilterClause = ews.lEnabled ? " and " + ews.cEWExpression : "";
                    bNotesLogged = ads.GetSysIniValue("OLSync", "LogEventNotes", "0") == "1";
                    lOrphanLookBackDays = ads.GetSysIniValue("OLSync", "OrphanLookBackDays", 30);

                    // Only in two-way mode does the Exchange-to-Abacus pass run first. It fills
                    // the nO2A counters that are logged next.
                    if (cfg.nEventSync == OLSync_TwoWay)
                    {
                        EventDeDupe(exchangeClient, strTSApptLastRun, bNotesLogged);
                        LogLine(string.Format("Synced {0}  Ignored {1}  Added {2}  Deleted {3}",
                            nO2AEventsSynced, nO2AEventsIgnored, nO2AEventsAdded, nO2AEventsDeleted));
                        cancelToken?.ThrowIfCancellationRequested();
                    }

                    LogLine("\r\nAbacus to Exchange");
                    cmdAuditTrail = ads.dbCon.CreateCommand();
                    cmdAuditTrail.CommandType = CommandType.Text;
                    strFilter = "(" + (ews.lEnabled ? ews.cEWExpression + " and " : "") +
                            (bEventsInitialRun ? "" : "((time_stamp > :TSStart) or (time_stamp = :TSStart and pk > :PKStart)) and ") +
                            "time_stamp <= :TSEnd and upper(time) <> 'TODO')" +
                            (EventQryExpr == "" ? "" : " and (" + EventQryExpr + ")");

                    var paramsList = new List<NpgsqlParameter>();
                    // The TSStart and PKStart parameters are added only on incremental runs,
                    // matching the clause that the filter includes only then.
                    if (!bEventsInitialRun)
                    {
                        parmNext = new NpgsqlParameter();
                        parmNext.ParameterName = "TSStart";
                        parmNext.Value = strTSApptLastRun;
                        paramsList.Add(parmNext);
                        parmNext = new NpgsqlParameter();
                        parmNext.ParameterName = "PKStart";
                        parmNext.Value = lPKApptLastRun;
                        paramsList.Add(parmNext);
                    }
                    parmNext = new NpgsqlParameter();
                    parmNext.ParameterName = "TSEnd";
                    parmNext.Value = TSEnd;
                    paramsList.Add(parmNext);
                    // sSQL is a readable copy with the values pasted in, and it is used only for
                    // the log line. The query itself runs with strFilter and the bound parameters.
                    string sSQL = strFilter
                                .Replace(":TSStart", $"'{strTSApptLastRun}'")
                                .Replace(":TSEnd", $"'{TSEnd}'")
                                .Replace(":PKStart", lPKApptLastRun.ToString())
                                .Replace("select * from law2 where ", "")
                                .Replace(" order by time_stamp", "");
                    LogLine($"QueryID [{EventQryID}]  Filter [{sSQL}]");
                    LogLine($"Who settings [{(cfg.cCalWho.Length == 0 ? "All People" : cfg.cCalWho.Trim())}]  Additional Who List [{(cfg.cWhoViewList.Length == 0 ? "" : cfg.cWhoViewList.Trim())}]  Include blanks [{(cfg.lViewBlanks ? "Yes" : "No")}]  Include groups [{(cfg.lCalViewGroups ? "Yes" : "No")}]");
                    // Checks the configured Who value against the same WhoFilter call used for
                    // each record. If that fails, many events are likely to be filtered out, so a
                    // warning is logged.
                    if (cfg.cCalWho.Length > 0 && !pm.WhoFilter(cfg, null, 1, cfg.cCalWho.Trim(), false))
                        LogLine("WARNING: Please check " + pm.mOperator.Trim() + "'s WHO settings as they're likely to exclude Events that would be expected to sync.");
                    rsApptLastRun.Close();
                    // Records come back ordered by time_stamp, so the checkpoint set after each
                    // record moves forward through the run.
                    rsApptLastRun = new RecordSetReader(postgresDML, "law2", strFilter, "time_stamp", paramsList);

                    while (rsApptLastRun.Read(1))
                    {
                        try
                        {
                            bEventIsPrivate = rsApptLastRun.FieldGet<bool>("PrvtAXS");

                            lFoundItem = 0;
                            // Records with a blank U_ID are passed over without advancing the
                            // checkpoint.
                            if (string.IsNullOrWhiteSpace(rsApptLastRun.FieldGet<string>("U_ID")))
                            {
                                continue;
                            }

                            // A record is synced only if it passes the Who filter and the isEWOK
                            // check on its matter U_ID3, and, when it is private, only if private
                            // events are enabled. Records that fail fall to the end of the try
                            // block and do not advance the checkpoint either.
                            if (pm.WhoFilter(cfg, null, 1, rsApptLastRun.FieldGet<string>("Who"), false)
                                && isEWOK(rsApptLastRun.FieldGet<string>("U_ID3"))
                                && (cfg.lPrvtEvents || !bEventIsPrivate))
                            {
                                // Name
                                Parameters paramsName = new Parameters();
                                paramsName.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = rsApptLastRun.FieldGet<string>("U_ID1") });
                                // Loads the linked name row. A missing row yields null, which
                                // makes strKeyName empty below.
                                LawNames? lawNames = postgresDML.Query<LawNames>("Select * from law1 where u_id = @u_id;", paramsName).FirstOrDefault();

                                // Matter
                                Parameters paramsMatter = new Parameters();
                                paramsMatter.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = rsApptLastRun.FieldGet<string>("U_ID3") });
                                // The matter lookup carries the same ews expression, so a matter
                                // excluded by it gives a null result and an empty location.
                                LawMatters? lawMatters = postgresDML.Query<LawMatters>("Select * from law3 where u_id = @u_id " + ewFilterClause + ";", paramsMatter).FirstOrDefault();


                                strKeyName = (!string.IsNullOrWhiteSpace(rsApptLastRun.FieldGet<string>("U_ID1")) && lawNames != null)
                                    ? pm.LastFirst(lawNames.First, lawNames.Last, null, lawNames == null)
                                    : "";

                                strCLoc = (!string.IsNullOrWhiteSpace(rsApptLastRun.FieldGet<string>("U_ID3")) && lawMatters != null) ? lawMatters.Matter : "";
                                strCBody = "";
                                // Builds the Exchange subject from Who, What, name, matter and
                                // part of the note. The body text comes back through strCBody and
                                // is written to the appointment body further down.
                                strSubjectOrig = pm.EncodeSubject(out EventNum, rsApptLastRun.FieldGet<string>("Who"),
                                    rsApptLastRun.FieldGet<string>("What"), strKeyName, strCLoc,
                                    pm.PartialNotes(rsApptLastRun?.FieldGet<string>("Note"), true),
                                    out strCBody, cfg.cCalWho, "", true);

                                // Log label for this record. Private events show only the U_ID, so
                                // their date, Who and What never reach the log. Notes are appended
                                // only when LogEventNotes is "1" and the event is not private.
                                strApptProg = rsApptLastRun.FieldGet<string>("U_ID") +
                                    (bEventIsPrivate ? "" : " " + rsApptLastRun.FieldGet<DateTime>("abwhen").ToString("yyyyMMdd") +
                                        " " + (rsApptLastRun.FieldGet<string>("Who").Trim().Length == 0 ? "" : rsApptLastRun.FieldGet<string>("Who").Trim() + ": ") +
                                        (rsApptLastRun.FieldGet<string>("What").Trim().Length == 0 ? "" : "(" + rsApptLastRun.FieldGet<string>("What").Trim() + ")"));
                                strApptNote = (!bNotesLogged || bEventIsPrivate ? "" : " - " + rsApptLastRun.FieldGet<string>("Note").Replace("\r\n", " ").Replace("\t", " "));

                                // Search Exchange using Mileage
                                bIsNew = false;
                                // First lookup: an appointment whose Mileage holds this U_ID. A
                                // null result means the search failed, and break then ends the
                                // whole loop. The status is still saved after the loop.
                                AbFindItemsResults searchResults = FindApptUIDInMileage(exchangeClient, rsApptLastRun.FieldGet<string>("U_ID"));
                                if (searchResults == null) { LogLine("Error searching appointments via Mileage: " + rsApptLastRun.FieldGet<string>("U_ID") + "."); break; }
                                bool isEmptyItems = searchResults.Count() == 0;
                                bIsNew = isEmptyItems;

                                // Search Exchange item that contains the UID via BillingInformation
                                if (bIsNew)
                                {
                                    bIsNew = false;
                                    // Second lookup, by the U_ID written into BillingInformation
                                    // on earlier saves. It runs only when the Mileage search found
                                    // nothing.
                                    searchResults = FindApptUIDInBillingInformation(exchangeClient, rsApptLastRun.FieldGet<string>("U_ID"), true);
                                    if (searchResults == null) { LogLine("Error searching appointments via BillingInformation: " + rsApptLastRun.FieldGet<string>("U_ID") + "."); break; }
                                    // Graph-only fallback: use the Exchange ID stored by
                                    // SaveExchID on an earlier save. The found items replace the
                                    // results only if the lookup returns at least one.
                                    if (IsGraph && searchResults.Count() == 0)
                                    {
                                        string exchID = ads.GetExchIDByUID(pm, "law2", rsApptLastRun.FieldGet<string>("U_ID"), out _);
                                        if (!string.IsNullOrEmpty(exchID))
                                        {
                                            var foundByExId = exchangeClient.FindAppointmentByExId(exchID);
                                            if (foundByExId != null && foundByExId.Count() > 0)
                                                searchResults = foundByExId;
                                        }
                                    }
                                }

                                // Look for the Appt in LawLinks
                                bIsNew = searchResults.Count() == 0;
                                if (bIsNew)
                                {
                                    Parameters paramsLawLink = new Parameters();
                                    paramsLawLink.parameter.Add(new Parameters.Parameter() { parameterName = "app", parameterValue = "ES" });
                                    paramsLawLink.parameter.Add(new Parameters.Parameter() { parameterName = "dbf_alias", parameterValue = "E" });
                                    paramsLawLink.parameter.Add(new Parameters.Parameter() { parameterName = "id", parameterValue = rsApptLastRun.FieldGet<string>("U_ID") });
                                    // A lawlinks row with app ES and alias E for this U_ID marks
                                    // the event as a read-only meeting. The record is skipped, but
                                    // the checkpoint still advances so it is not selected again.
                                    List<LawLinks> lawLinks = postgresDML.Query<LawLinks>("Select * from lawlinks where trim(app) = trim(@app) and trim(dbf_alias) = trim(@dbf_alias) and trim(id) = trim(@id);", paramsLawLink);

                                    LawLinks search = null;
                                    if (lawLinks != null)
                                        search = lawLinks.FirstOrDefault();
                                    if (search != null)
                                    {
                                        strKeyName = search.Rno;
                                        nA2OEventsIgnored++;
                                        strApptResult = "Skipping; Exchange read-only meeting appointmentItem '" + strKeyName + "'";
                                        LogLine("  " + (strApptProg + ":").PadRight(50) +
                                            strApptResult + strApptNote);
                                        // Each skip branch advances the checkpoint before
                                        // continue, so skipped records are not reselected on the
                                        // next run.
                                        syncStatus.SetLastCalendarProcessed(rsApptLastRun.FieldGet<string>("Time_Stamp"), rsApptLastRun.FieldGet<Int32>("pk"));
                                        continue;
                                    }
                                }

                                // Look for the Appt by Start and End date
                                bIsNew = searchResults.Count() == 0 || lFoundItem == -1;
                                if (bIsNew)
                                {
                                    decimal dMinutes = rsApptLastRun.FieldGet<decimal>("Duration");
                                    string strTime = rsApptLastRun.FieldGet<string>("Time");
                                    // Time is parsed as an integer, and a blank or non-numeric
                                    // value becomes 0. Time 0 or a Duration of exactly 24 means an
                                    // all-day event, and then no date search is done, so the
                                    // appointment is created new.
                                    EveTime = (!string.IsNullOrWhiteSpace(strTime) && int.TryParse(strTime, out EveTime)) ? EveTime : 0;
                                    if (EveTime == 0 || dMinutes == 24)
                                    {
                                        // Do nothing. Timed Event/All day event or force create new event.
                                    }
                                    else
                                    {
                                        bIsNew = false;
                                        // Duration is in hours and is added to the start in
                                        // minutes. The formatting below splits nEveTime with /60
                                        // and %60, so it is handled as minutes since midnight. For
                                        // example, a start of 600 with a duration of 1.5 gives
                                        // 690, which is 11:30.
                                        nEveTime = EveTime + (int)(dMinutes * 60);
                                        // nesstart is positive only when the end passes midnight.
                                        // For example, a start of 1380 with 2 hours gives nEveTime
                                        // 1500, so nesstart is 61.
                                        nesstart = Math.Max(0, ((1 + nEveTime - 1440)));
                                        DateTime ApptStart = Convert.ToDateTime(rsApptLastRun.FieldGet<DateTime>("abwhen").ToString("yyyy-MM-dd") + " " + pm.EveTime2ap(strTime, true, null));
                                        DateTime ApptEnd;
                                        if (nesstart > 0)
                                        {
                                            // Truncate At Midnight
                                            nEveTime = Math.Min(1439, nesstart - 1);
                                            ApptEnd = Convert.ToDateTime(rsApptLastRun.FieldGet<DateTime>("abwhen").AddDays(1).ToString("yyyy-MM-dd") + " " + string.Format("{0:00}", (int)(nEveTime / 60)) + ":" + string.Format("{0:00}", (int)(nEveTime % 60)) + ":00");
                                        }
                                        else
                                        {
                                            ApptEnd = Convert.ToDateTime(rsApptLastRun.FieldGet<DateTime>("abwhen").ToString("yyyy-MM-dd") + " " + (string.Format("{0:00}", (int)(nEveTime / 60)) + ":" + string.Format("{0:00}", (int)(nEveTime % 60))) + ":00");
                                        }


                                        // Searches appointments within the computed start and end.
                                        // A null result is a failed search and ends the loop, like
                                        // the other lookups.
                                        searchResults = FindApptsByDate(exchangeClient, ApptStart, ApptEnd, true);
                                        if (searchResults == null) { LogLine(string.Format("Error searching appointments via Start and End dates: {0} {1}.", ApptStart, ApptEnd)); break; }

                                        // -1 means no match. Only the first result whose subject
                                        // is contained, ignoring case, in the encoded subject and
                                        // that is a meeting is taken. Otherwise a new appointment
                                        // is created.
                                        lFoundItem = -1;
                                        for (int i = 0; i < searchResults.TotalCount; i++)
                                        {
                                            var currentAppt = searchResults[i] as AbAppointment;
                                            if (strSubjectOrig.ToUpper().Contains(currentAppt.Subject.ToUpper()) && currentAppt.IsMeeting)
                                            {
                                                lFoundItem = i;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // Final decision: reuse the matched item at lFoundItem, or create
                                // a fresh appointment when nothing matched.
                                bIsNew = (searchResults.Count() == 0 || lFoundItem == -1);
                                if (bIsNew)
                                {
                                    beingSyncedAppointment = exchangeClient.NewAppointment();
                                }
                                else
                                {
                                    beingSyncedAppointment = searchResults[lFoundItem] as AbAppointment;
                                }

                                // When private events are not synced, an existing appointment with
                                // any sensitivity other than Normal is left alone.
                                if ((!bIsNew && !cfg.lPrvtEvents && beingSyncedAppointment.Sensitivity != AbSensitivity.Normal))
                                {
                                    nA2OEventsIgnored++;
                                    strApptResult = "Skipping; Exchange private appointmentItem";
                                    LogLine("  " + (strApptProg + ":").PadRight(50) +
                                        strApptResult + strApptNote);
                                    syncStatus.SetLastCalendarProcessed(rsApptLastRun.FieldGet<string>("Time_Stamp"), rsApptLastRun.FieldGet<Int32>("pk"));
                                    continue;
                                }

                                // Meetings the user does not organize are not overwritten. The log
                                // wording depends on whether the user's response is Accept.
                                if (!bIsNew && beingSyncedAppointment.IsMeeting && beingSyncedAppointment.MyResponseType != AbMeetingResponseType.Organizer)
                                {
                                    nA2OEventsIgnored++;
                                    strApptResult = beingSyncedAppointment.MyResponseType == AbMeetingResponseType.Accept ? "Skipping; Exchange appointmentItem where user isn't the Organizer" : "Skipping; Exchange appointmentItem not yet accepted in pre-validation";
                                    LogLine("  " + (strApptProg + ":").PadRight(50) +
                                        strApptResult + strApptNote);
                                    syncStatus.SetLastCalendarProcessed(rsApptLastRun.FieldGet<string>("Time_Stamp"), rsApptLastRun.FieldGet<Int32>("pk"));
                                    continue;
                                }

                                // Mileage normally holds the Time_Stamp written at save time. When
                                // the found item holds a 14-character stamp other than this U_ID,
                                // and that stamp is equal to or later than the record's
                                // Time_Stamp, the Exchange copy is left unchanged. The two values
                                // are compared as strings.
                                if (!bIsNew && beingSyncedAppointment.Id.ToString().Length > 0 && !beingSyncedAppointment.GetMileage().Equals(rsApptLastRun.FieldGet<string>("U_ID")) && beingSyncedAppointment.GetMileage().Length == 14 && (string.Compare(beingSyncedAppointment.GetMileage().Substring(0, 14), rsApptLastRun.FieldGet<string>("Time_Stamp")) >= 0))
                                {
                                    nA2OEventsIgnored++;
                                    strApptResult = string.Compare(beingSyncedAppointment.GetMileage().Substring(0, 14), rsApptLastRun.FieldGet<string>("Time_Stamp")) > 0 ? "Skipping; Exchange appointmentItem is newer than Abacus Event record" : "Skipping; Exchange appointmentItem timestamp is identical";
                                    LogLine("  " + (strApptProg + ":").PadRight(50) +
                                        strApptResult + strApptNote);
                                    syncStatus.SetLastCalendarProcessed(rsApptLastRun.FieldGet<string>("Time_Stamp"), rsApptLastRun.FieldGet<Int32>("pk"));
                                    continue;
                                }

                                // Continue with Synchronization
                                if (rsApptLastRun.FieldGet<decimal>("Duration") < 0)
                                {
                                    nA2OEventsIgnored++;
                                    bCriticalSyncError = true;
                                    strApptResult = "(!) Skipping; Abacus Event record has an invalid Duration value";
                                    LogLine("  " + (strApptProg + ":").PadRight(50) +
                                        strApptResult + strApptNote);
                                    syncStatus.SetLastCalendarProcessed(rsApptLastRun.FieldGet<string>("Time_Stamp"), rsApptLastRun.FieldGet<Int32>("pk"));
                                    continue;
                                }

                                // Writing the U_ID here is what lets the BillingInformation
                                // lookups, both in later runs and in the deletion steps, find this
                                // appointment again.
                                beingSyncedAppointment.SetBillingInformation(rsApptLastRun.FieldGet<string>("U_ID"));
                                beingSyncedAppointment.Subject = strSubjectOrig;
                                beingSyncedAppointment.Location = rsApptLastRun.FieldGet<string>("abwhere").Trim();
                                // Handle All day events
                                decimal dDuration = rsApptLastRun.FieldGet<decimal>("Duration");
                                string strEveTime = rsApptLastRun.FieldGet<string>("Time");
                                string strWhat = rsApptLastRun.FieldGet<string>("What").Trim().ToUpper();
                                EveTime = (!string.IsNullOrWhiteSpace(strEveTime) && int.TryParse(strEveTime, out EveTime)) ? EveTime : 0;
                                DateTime dtApptStart;
                                DateTime dtApptEnd;

                                // All-day is chosen for time 0, a duration of 24, or What equal to
                                // HOLIDAY or REMINDER. The appointment then spans the event date
                                // to the next day and is shown as Free.
                                if (EveTime == 0 || dDuration == 24 || strWhat == "HOLIDAY" || strWhat == "REMINDER")
                                {
                                    // A HOLIDAY category is added only once, so repeated syncs of
                                    // the same item do not duplicate it.
                                    if (strWhat.StartsWith("HOLIDAY") && !beingSyncedAppointment.CategoriesContains(strWhat))
                                    {
                                        beingSyncedAppointment.CategoriesAdd(strWhat);
                                    }

                                    dtApptStart = rsApptLastRun.FieldGet<DateTime>("abwhen");
                                    dtApptEnd = dtApptStart.AddDays(1);
                                    beingSyncedAppointment.Start = dtApptStart;
                                    beingSyncedAppointment.End = dtApptEnd;
                                    beingSyncedAppointment.IsAllDayEvent = true;
                                    beingSyncedAppointment.LegacyFreeBusyStatus = AbLegacyFreeBusyStatus.Free;
                                }
                                else
                                {
                                    beingSyncedAppointment.IsAllDayEvent = false;
                                    // Same end-time arithmetic as the date search above, here
                                    // applied to the appointment that is saved.
                                    nEveTime = EveTime + (int)(dDuration * 60);
                                    nesstart = Math.Max(0, ((1 + nEveTime - 1440)));
                                    dtApptStart = Convert.ToDateTime(rsApptLastRun.FieldGet<DateTime>("abwhen").ToString("yyyy-MM-dd") + " " + pm.EveTime2ap((string)rsApptLastRun["Time"], true, null));
                                    if (nesstart > 0)
                                    {
                                        // Truncate At Midnight
                                        nEveTime = Math.Min(1439, nesstart - 1);
                                        dtApptEnd = Convert.ToDateTime(rsApptLastRun.FieldGet<DateTime>("abwhen").AddDays(1).ToString("yyyy-MM-dd") + " " + string.Format("{0:00}", (int)(nEveTime / 60)) + ":" + string.Format("{0:00}", (int)(nEveTime % 60)) + ":00");
                                    }
                                    else
                                    {
                                        dtApptEnd = Convert.ToDateTime(rsApptLastRun.FieldGet<DateTime>("abwhen").ToString("yyyy-MM-dd") + " " + string.Format("{0:00}", (int)(nEveTime / 60)) + ":" + string.Format("{0:00}", (int)(nEveTime % 60)) + ":00");
                                    }

                                    beingSyncedAppointment.Start = dtApptStart;
                                    // The timestamps are compared as yyyyMMddHHmmss strings, which
                                    // sort in time order. An end that is not after the start is
                                    // replaced by the start.
                                    beingSyncedAppointment.End = (string.Compare(dtApptEnd.ToString("yyyyMMddHHmmss"), dtApptStart.ToString("yyyyMMddHHmmss")) > 0 ? dtApptEnd : dtApptStart);
                                }
                                beingSyncedAppointment.StartTimeZone = timeZoneInfo;
                                // The end time zone is set only on OAuth2 clients; otherwise only
                                // the start time zone is set.
                                if (exchangeClient.bOAuth2)
                                    beingSyncedAppointment.EndTimeZone = timeZoneInfo;
                                // An empty or blank body becomes null rather than an empty string.
                                // Otherwise non-printable characters are stripped, except line
                                // breaks.
                                beingSyncedAppointment.Body = string.IsNullOrWhiteSpace(strCBody) ? null : RemoveNonPrintableAsciiExceptLinebreaks(strCBody);
                                // Only a trimmed Priority of "1" maps to High; any other value
                                // gives Normal.
                                beingSyncedAppointment.Importance = rsApptLastRun.FieldGet<string>("Priority").Trim() == "1" ? AbImportance.High : AbImportance.Normal;
                                if (cfg.lSyncAlarms)
                                {
                                    // AlarmMins is truncated to whole minutes, and a value of 0
                                    // means no reminder. With alarm sync off, any existing
                                    // reminder is cleared.
                                    beingSyncedAppointment.ReminderMinutesBeforeStart = (int)rsApptLastRun.FieldGet<decimal>("AlarmMins");
                                    beingSyncedAppointment.IsReminderSet = rsApptLastRun.FieldGet<decimal>("AlarmMins") != 0;
                                }
                                else
                                {
                                    beingSyncedAppointment.ReminderMinutesBeforeStart = 0;
                                    beingSyncedAppointment.IsReminderSet = false;
                                }
                                beingSyncedAppointment.Sensitivity = bEventIsPrivate ? AbSensitivity.Private : AbSensitivity.Normal;
                                // The record's Time_Stamp stored in Mileage is the value the
                                // newer-or-identical check above reads on later runs.
                                beingSyncedAppointment.SetMileage(rsApptLastRun.FieldGet<string>("Time_Stamp"));

                                // AlwaysOverwrite replaces the Exchange copy. A null return means
                                // the save failed, and attachError tells whether the failure was a
                                // property error.
                                AbAppointment pSavedAppt = exchangeClient.AppointmentSaveOrUpdate(beingSyncedAppointment, AbConflictResolutionMode.AlwaysOverwrite, bIsNew, true, out bool attachError);
                                if (pSavedAppt != null)
                                {
                                    if (IsGraph)
                                    {
                                        // On Graph the new or updated item Id is stored against
                                        // the U_ID. This feeds the ExId fallback lookup on later
                                        // runs.
                                        ads.SaveExchID(pm, "event", rsApptLastRun.FieldGet<string>("U_ID"), pSavedAppt.Id.ToString(), rsApptLastRun.FieldGet<string>("Time_Stamp"));
                                    }

                                    // The checkpoint advances only after a successful save, so a
                                    // failed record stays before the checkpoint.
                                    syncStatus.SetLastCalendarProcessed(rsApptLastRun.FieldGet<string>("Time_Stamp"), rsApptLastRun.FieldGet<Int32>("pk"));
                                    if (bIsNew) { nA2OEventsAdded++; }
                                    else { nA2OEventsSynced++; }
                                    strApptResult = bIsNew ? "Added" : "Done";
                                    // This compares the computed end with the start, not the end
                                    // after the clamp. An end earlier than the start is still
                                    // saved (as the start) but is flagged as critical.
                                    if (string.Compare(dtApptEnd.ToString("yyyyMMddHHmmss"), dtApptStart.ToString("yyyyMMddHHmmss")) < 0)
                                    {
                                        bCriticalSyncError = true;
                                        strApptResult += "  (!) Warning: End date set to Start date; review Abacus Event record";
                                    }
                                    LogLine("  " + (strApptProg + ":").PadRight(50) +
                                        strApptResult + strApptNote);
                                }
                                else
                                {
                                    // A failed save counts as ignored and sets bCriticalSyncError,
                                    // whether or not it was a property error.
                                    nA2OEventsIgnored++;
                                    bCriticalSyncError = true;
                                    strApptResult = "(!) " + (bIsNew ? "Error adding Event to Exchange." : "Error saving Event to Exchange.") + (attachError ? " Property error." : "");
                                    LogLine("  " + (strApptProg + ":").PadRight(50) +
                                        strApptResult + strApptNote);

                                    if (!attachError)
                                    {
                                        // This throw is caught by the per-record handler below.
                                        // That handler logs it and saves the error, then the loop
                                        // moves on. The progress stamp is not set for this record
                                        // and is held for the rest of this run, so the record is
                                        // retried on the next run.
                                        syncStatus.IgnoreFurtherLastCalendarProcessed = true;
                                        throw new System.Exception(strApptResult + " " + strApptProg);
                                    }
                                    else
                                    {
                                        // A property error is treated as final: the checkpoint
                                        // advances, so the record is not retried.
                                        syncStatus.SetLastCalendarProcessed(rsApptLastRun.FieldGet<string>("Time_Stamp"), rsApptLastRun.FieldGet<Int32>("pk"));
                                    }
                                }
                            }
                        }
                        catch (NpgsqlException pgEx)
                        {
                            // Database errors on one record are logged and saved as the last sync
                            // error. The loop then goes on to the next record.
                            string strMsg = ads.AdsErrorMsg(pgEx, "ExchangeSyncUser.SyncUserEvents()");
                            LogError(strMsg);
                            syncStatus.SetLastSyncError(strMsg);
                            ads.SaveSyncStatus(pm.mOperator, syncStatus);
                        }
                        catch (System.Exception pEx)
                        {
                            string strMsg = "ExchangeSyncUser.SyncUserEvents() error\r\n" + pm.ErrorMsg(pEx);
                            LogError(strMsg);
                            syncStatus.SetLastSyncError(strMsg);
                            ads.SaveSyncStatus(pm.mOperator, syncStatus);
                        }

                        // Cleared so that no appointment from this record carries over into the
                        // next one.
                        beingSyncedAppointment = null;

                        // Checked after each record. The exception goes to the outer handler,
                        // which saves status and rethrows.
                        cancelToken?.ThrowIfCancellationRequested();
                    }
                    // Saves the checkpoints reached by the loop, including when the loop ended
                    // early on a failed search.
                    ads.SaveSyncStatus(pm.mOperator, syncStatus);
                    rsApptLastRun.Close();
                    rsApptLastRun = null;

                    // DELETE CANCELED APPOINTMENTS FROM EXCHANGE
                    // Do dates deleted in groups and save progress
                    if (!bEventsInitialRun)
                    {
                        // The done step keeps its own checkpoint. With none stored, it starts from
                        // the event checkpoint read before this run.
                        bool bDeletionFullRun = string.IsNullOrWhiteSpace(syncStatus.CalendarsDoneLastTSProcessed);
                        LogLine("Starting deletion of Done Appointments. ( " + (bDeletionFullRun ? "full" : "since " + syncStatus.CalendarsDoneLastTSProcessed) + " )");
                        // Selects records with status D, and OFF when the purge option is set,
                        // that changed after the start point and up to TSEnd.
                        strFilter = "(time_stamp > :TSStart and (upper(status) = 'D'" +
                                    (cfg.lPurgeOFFCal ? " or upper(status) = 'OFF'" : "") +
                                    ") and time_stamp <= :TSEnd and upper(time) <> 'TODO')";

                        paramsList = new List<NpgsqlParameter>();
                        parmNext = new NpgsqlParameter();
                        parmNext.ParameterName = "TSStart";
                        parmNext.Value = bDeletionFullRun ? strTSApptLastRun : syncStatus.CalendarsDoneLastTSProcessed;
                        paramsList.Add(parmNext);
                        parmNext = new NpgsqlParameter();
                        parmNext.ParameterName = "TSEnd";
                        parmNext.Value = TSEnd;
                        paramsList.Add(parmNext);
                        sSQL = strFilter
                                .Replace(":TSStart", $"'{strTSApptLastRun}'")
                                .Replace(":TSEnd", $"'{TSEnd}'")
                                .Replace(":PKStart", lPKApptLastRun.ToString())
                                .Replace("select * from law2 where ", "")
                                .Replace(" order by time_stamp", "");
                        LogLine("Query used for DONE purging [" + sSQL + "]");

                        if (Debug) { LogLine("Querying events marked as DONE..."); }

                        rsApptLastRun = new RecordSetReader(postgresDML, "law2", strFilter, "time_stamp", paramsList);
                        int nDel = 0;
                        if (Debug) { LogLine("Step 1"); }
                        int iSaveStatus = 0;
                        if (Debug) { LogLine("Step 2"); }
                        // Each done record is looked up by BillingInformation only. lFoundItem
                        // stays 0 here, so the first match is the one deleted.
                        while (rsApptLastRun.Read(1))
                        {
                            if (Debug) { LogLine(string.Format("Processing UID {0}, searching in Exchange.", rsApptLastRun.FieldGet<string>("U_ID"))); }
                            lFoundItem = 0;

                            AbFindItemsResults searchResults = FindApptUIDInBillingInformation(exchangeClient, rsApptLastRun.FieldGet<string>("U_ID"), false);
                            if (searchResults != null && searchResults.Count() > 0 && lFoundItem > -1)
                            {
                                beingSyncedAppointment = searchResults[lFoundItem] as AbAppointment;

                                if (Debug) { LogLine(string.Format("Processing record {0}, deleting event in Exchange.", nDel + 1)); }
                                exchangeClient.DeleteItem(beingSyncedAppointment, false);

                                // On Graph the U_ID is also removed from LawGraph. A failure there
                                // is logged and does not stop the deletion loop.
                                if (IsGraph)
                                {
                                    var delUIDs = new List<string>();
                                    delUIDs.Add(rsApptLastRun.FieldGet<string>("U_ID"));

                                    try
                                    {
                                        ads.RemoveFromLawGraph("law2", pm.mOperator, pm.cEmailAddress, delUIDs.ToArray());
                                    }
                                    catch (Exception ex)
                                    {
                                        LogLine("LawGraph for Events marked Done error\r\n" + pm.ErrorMsg(ex));
                                    }
                                }

                                bEventIsPrivate = rsApptLastRun.FieldGet<bool>("PrvtAXS");
                                strApptProg = rsApptLastRun.FieldGet<string>("U_ID") +
                                    (bEventIsPrivate ? "" : " " + rsApptLastRun.FieldGet<DateTime>("abwhen").ToString("yyyyMMdd") +
                                        " " + (rsApptLastRun.FieldGet<string>("Who").Trim().Length == 0 ? "" : rsApptLastRun.FieldGet<string>("Who").Trim() + ": ") +
                                        (rsApptLastRun.FieldGet<string>("What").Trim().Length == 0 ? "" : "(" + rsApptLastRun.FieldGet<string>("What").Trim() + ")"));
                                strApptNote = (!bNotesLogged || bEventIsPrivate ? "" : " - " + rsApptLastRun.FieldGet<string>("Note").Replace("\r\n", " ").Replace("\t", " "));
                                if (nDel == 0) { LogLine("\r\nAppointments marked " + (cfg.lPurgeOFFCal ? "DONE or OFF" : "DONE") + " in Abacus removed from Exchange:"); }
                                LogLine("  " + (strApptProg + ": ").PadRight(50) + "Done" + strApptNote);
                                nDel++;
                            }
                            beingSyncedAppointment = null;
                            // The done checkpoint advances for every record, whether or not an
                            // Exchange item was found.
                            syncStatus.SetLastCalendarDoneProcessed(rsApptLastRun.FieldGet<string>("Time_Stamp"), rsApptLastRun.FieldGet<Int32>("pk"));
                            cancelToken?.ThrowIfCancellationRequested();
                            // Status is saved every 100 records. For example, 250 records give
                            // saves after the 100th and 200th, which limits repeated work after an
                            // interruption.
                            if (++iSaveStatus >= 100)
                            {
                                iSaveStatus = 0;
                                ads.SaveSyncStatus(pm.mOperator, syncStatus);
                            }
                        }
                        rsApptLastRun.Close();
                        rsApptLastRun = null;
                        // A final save happens only when at least one appointment was deleted.
                        if (nDel > 0)
                        {
                            ads.SaveSyncStatus(pm.mOperator, syncStatus);
                            nA2OEventsDeleted += nDel;
                            LogLine(string.Format("Deleted {0}", nDel));
                        }

                        // Remove from Exchange the appointments deleted in Abacus, per the audit trail
                        if (lOrphanLookBackDays > 0)
                        {
                            // Start of the look-back window: TSEnd minus lOrphanLookBackDays, for
                            // example 30 days back.
                            DateTime dtAppointmentsLastRun = pm.TS2DT(TSEnd).AddDays(lOrphanLookBackDays * -1);
                            DateTime dtAuditTrailsCheckPastPeriod;
                            // The audit window starts at the last audit checkpoint, or at 8 hours
                            // before TSEnd when none is stored, and ends at TSEnd.
                            if (!string.IsNullOrWhiteSpace(syncStatus.CalendarsLastAuditTSProcessed))
                                dtAuditTrailsCheckPastPeriod = pm.TS2DT(syncStatus.CalendarsLastAuditTSProcessed);
                            else
                                dtAuditTrailsCheckPastPeriod = pm.TS2DT(TSEnd).AddHours(-8);
                            DateTime dtAuditTrailCheckUntil = pm.TS2DT(TSEnd);

                            List<string> delUIDs = new List<string>();
                            cmdAuditTrail.Parameters.Clear();

                            // Reads law2 delete actions from the audit trail, oldest first, so the
                            // matching Exchange items can be removed.
                            cmdAuditTrail.CommandText = "select u_id, data from lawaudittrail where lower(tablename)='law2' and action='D' and " +
                                (bEventsInitialRun ? "modifieddate > :LookBack" : "modifieddate > :TopScope and modifieddate <= :BottomScope") +
                                " order by modifieddate asc";
                            if (bEventsInitialRun)
                            {
                                parmNext = new NpgsqlParameter();
                                parmNext.ParameterName = "LookBack";
                                parmNext.Value = dtAppointmentsLastRun;
                                cmdAuditTrail.Parameters.Add(parmNext);
                            }
                            else
                            {
                                // The window is open at the start and closed at the end. This
                                // matches the checkpoint being set to TSEnd below, so no audit row
                                // is handled twice.
                                parmNext = new NpgsqlParameter();
                                parmNext.ParameterName = "TopScope";
                                parmNext.Value = dtAuditTrailsCheckPastPeriod;
                                cmdAuditTrail.Parameters.Add(parmNext);
                                parmNext = new NpgsqlParameter();
                                parmNext.ParameterName = "BottomScope";
                                parmNext.Value = dtAuditTrailCheckUntil;
                                cmdAuditTrail.Parameters.Add(parmNext);
                            }
                            // The reader is held in a field so that the finally block can close it
                            // if an exception occurs.
                            audittrail_rdr = cmdAuditTrail.ExecuteReader(CommandBehavior.Default);
                            cmdAuditTrail.Parameters.Clear();
                            nDel = 0;
                            while (audittrail_rdr.Read())
                            {
                                // The audit row's data is parsed into a table keyed by uppercase
                                // column names. The deleted record no longer exists in law2, so
                                // its log label is built from these values.
                                Hashtable dataValues = pm.DataFromAuditTrail(audittrail_rdr.FieldGet<string>("data"));
                                if (Debug) { LogLine(string.Format("Processing UID {0}, searching in Exchange.", audittrail_rdr.FieldGet<string>("U_ID"))); }
                                lFoundItem = 0;

                                // Each deleted U_ID is looked up by BillingInformation, and the
                                // first match is deleted. On Graph the U_ID is collected for one
                                // LawGraph removal after the loop.
                                AbFindItemsResults searchResults = FindApptUIDInBillingInformation(exchangeClient, audittrail_rdr.FieldGet<string>("U_ID"), false);
                                if (searchResults != null && searchResults.Count() > 0 && lFoundItem > -1)
                                {
                                    if (IsGraph) delUIDs.Add(audittrail_rdr.FieldGet<string>("U_ID"));

                                    beingSyncedAppointment = searchResults[lFoundItem] as AbAppointment;

                                    if (Debug) { LogLine(string.Format("Processing record {0}, removing event in Exchange that was deleted in Abacus.", nDel + 1)); }
                                    exchangeClient.DeleteItem(beingSyncedAppointment, false);

                                    strKeyName = dataValues.ContainsKey("WHO") ? (string)dataValues["WHO"] : "";
                                    // WHEN is used first, then ABWHEN, and when neither key is
                                    // present the date part of the label is eight spaces.
                                    string strAAbWhen = dataValues.ContainsKey("WHEN") ? (string)dataValues["WHEN"] : "        ";
                                    if (!dataValues.ContainsKey("WHEN") && dataValues.ContainsKey("ABWHEN")) { strAAbWhen = (string)dataValues["ABWHEN"]; }
                                    string strAWhat = dataValues.ContainsKey("WHAT") ? (string)dataValues["WHAT"] : "";
                                    string strAbNotes = dataValues.ContainsKey("NOTE") ? (string)dataValues["NOTE"] : "";
                                    // Privacy counts only when PRVTAXS is the string "true".
                                    // Private rows log just the U_ID.
                                    bEventIsPrivate = dataValues.ContainsKey("PRVTAXS") && (string)dataValues["PRVTAXS"] == "true";
                                    strApptProg = audittrail_rdr.FieldGet<string>("U_ID") + (bEventIsPrivate ? "" : " " + strAAbWhen.Replace("-", "") + " " + strKeyName.Trim() + ": (" + strAWhat.Trim() + ")");
                                    strApptNote = (!bNotesLogged || bEventIsPrivate ? "" : " - " + strAbNotes.Replace("\r\n", " ").Replace("\t", " "));
                                    if (nDel == 0) { LogLine("\r\nAppointments deleted in Abacus removed from Exchange:"); }
                                    LogLine("  " + (strApptProg + ": ").PadRight(50) + "Done" + strApptNote);
                                    nDel++;
                                }
                                beingSyncedAppointment = null;
                            }
                            if (nDel > 0)
                            {
                                nA2OEventsDeleted += nDel;
                                LogLine(string.Format("Deleted {0}", nDel));
                            }

                            // The audit checkpoint moves to TSEnd after the window has been read,
                            // even when nothing was deleted.
                            syncStatus.CalendarsLastAuditTSProcessed = TSEnd;
                            ads.SaveSyncStatus(pm.mOperator, syncStatus);

                            // Delete Graph deleted appts
                            if (IsGraph && delUIDs.Count > 0)
                            {
                                try
                                {
                                    ads.RemoveFromLawGraph("law2", pm.mOperator, pm.cEmailAddress, delUIDs.ToArray());
                                }
                                catch (Exception ex)
                                {
                                    LogLine("LawGraph for Appointments clean-up error\r\n" + pm.ErrorMsg(ex) + "\r\n");
                                }
                            }
                        }
                    }
                    // Summary of the Abacus-to-Exchange counters, including deletions from both
                    // clean-up steps.
                    LogLine(string.Format("Synced {0}  Ignored {1}  Added {2}  Deleted {3}",
                        nA2OEventsSynced, nA2OEventsIgnored, nA2OEventsAdded, nA2OEventsDeleted));
                    if (names_rdr != null) names_rdr.Close();
                }
                catch (NpgsqlException pgEx)
                {
                    string strMsg = ads.AdsErrorMsg(pgEx, "Synchronizing Events");
                    LogLine(strMsg);
                    syncStatus.SetLastSyncError(strMsg);
                    ads.SaveSyncStatus(pm.mOperator, syncStatus);
                }
                catch (System.Exception pEx)
                {
                    // A requested cancellation is the one case that leaves the method. Status is
                    // saved first so that the checkpoints reached so far are kept.
                    if (pEx is OperationCanceledException && cancelToken?.IsCancellationRequested == true)
                    {
                        ads.SaveSyncStatus(pm.mOperator, syncStatus);
                        throw;
                    }
                    // Any other error ends the event sync. It is logged and saved as the last sync
                    // error, and the exception goes no further.
                    string strMsg = "Error synchronizing Events\r\n" + pm.ErrorMsg(pEx);
                    LogLine(strMsg);
                    syncStatus.SetLastSyncError(strMsg);
                    ads.SaveSyncStatus(pm.mOperator, syncStatus);
                }
                finally
                {
                    // Closes the audit-trail reader if an exception left it open, whichever way
                    // the method exits.
                    if (audittrail_rdr != null && !audittrail_rdr.IsClosed) audittrail_rdr.Close();
                }
            }
        }
    }
}
