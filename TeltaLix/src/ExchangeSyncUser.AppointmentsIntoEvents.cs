/*
 * Pulls calendar changes from an Exchange client one page at a time and reconciles each
 * appointment with LawEvents rows in law2. For each created or updated appointment it decides what
 * to do: add a new row, update a matched row, delete the appointment because its row is gone, or
 * skip it. It finds the matching row through the billing-information id, the mileage field, a
 * lawlinks row keyed by the tail of the ICalUid, or a date, time and note match. Ids and time
 * stamps are written back to the appointment so that later runs match it directly. A deleted
 * appointment only loses its lawlinks row. The sync state is saved after each page, and the next
 * page request starts from it. The nO2AEvents counters and bCriticalSyncError record the outcome.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Topshelf;
using Task = System.Threading.Tasks.Task;

namespace TeltaLix
{
    public partial class ExchangeSyncUser
    {
        /// <summary>
        /// Returns how many Create or Update changes carried an appointment, over all pages. That
        /// count includes recurring occurrences that are skipped and items that are later ignored.
        /// TSStart is either blank or a 14-digit yyyyMMddHHmmss stamp. It is compared as a string,
        /// which matches time order only because both sides are fixed-width digits. LogNotes adds
        /// the decoded body to each log line for appointments that are not private.
        /// </summary>
        private int EventDeDupe(ExchangeClientBase exchangeClient, String TSStart, bool LogNotes)
        {
            AbChangeCollection ewCreations;
            AbAppointment ewAppointment;
            // This is incremented before any skip test, so it counts every appointment-bearing
            // Create or Update change seen.
            uint ewCreationCount = 0;
            // Drives the do-while loop. It is false after a null page, otherwise it takes the
            // page's MoreChangesAvailable.
            Boolean bMoreChangesAvailable = false;

            // Values of Events DB where record was added/updated
            string sId, sU_ID1, sU_ID3, sCaseNum;
            string sWho, sWhat, sLastName, sMatter, sDecodedWho;
            string sSplitLast = "", sSplitFirst = "";
            string sBody = "";
            string sApptAdj;
            string sEventWho, sLocation, sDate, sTime;
            string sTemp = "", sTemp2;
            string strBody;
            string sKey;
            // sAppDate is the left column of each log line and sNote the message. Both are reset
            // for every change.
            string sAppDate = "", sNote = "";
            // Stays empty in this method, so the poller clause is never added to a filter here.
            string sFilterPoller = "";
            string sICalUid = "";
            string sLinkedU_ID = "";
            Boolean bBillable;
            decimal dDuration;
            DateTime sEventDate;
            int nAt;
            // An all-day event keeps a 24-hour duration only when its stored Duration equals this
            // value.
            int AdDurationDay = 24;

            // Temporary variables
            int[] aAssigned = new int[5];
            bool bAUpdate, bAdded, bKeyFound, bMatched, bDeleted, bConflict, bExchangeWins, bPrivate;
            bool bIsNotMileStone, bIsCorrectMileStone, bGetEvent, bNotInPM;
            bool bClearNames, bClearMatter, bDone;
            // Declared outside the paging loop, so a u_id matched by two appointments is counted
            // as synced only once per call, even across pages.
            List<string> List_MeetingRequestsSeen = new List<string>();
            List<LawEvents> Law2;
            // Shared by every item in every page. Each lookup below reassigns it, and later steps
            // read whatever the last assignment left.
            LawEvents TEvent = new LawEvents();

            // With no stamp, every changed appointment is processed, and the update test falls
            // back to comparing mileage with Time_Stamp.
            bool HasTimestamp = TSStart.Trim().Length > 0;

            do
            {
                if (Debug) LogLine("GetAppointmentUpdates: client=" + exchangeClient.GetType().Name
                    + ", syncState=" + (string.IsNullOrEmpty(syncStatus.CalendarsSyncState) ? "empty" : "set"));
                // Asks the client for the next page of calendar changes after the stored sync
                // state. An empty state starts from the beginning.
                ewCreations = exchangeClient.GetAppointmentUpdates(syncStatus.CalendarsSyncState);
                // On a null page the sync state is not saved and the loop ends, so the same
                // changes are requested again on the next call.
                if (ewCreations == null)
                {
                    LogError("GetAppointmentUpdates returned null.");
                    bMoreChangesAvailable = false;
                }
                else
                {
                    // An empty page still reaches the sync-state save below, so its new state is
                    // kept.
                    if ((ewCreations.Count == 0))
                    {
                        LogLine("There are no Events to synchronize.");
                    }
                    else
                    {
                        foreach (var ewChange in ewCreations)
                        {
                            // Every per-item flag is cleared, so no outcome from the previous
                            // appointment leaks into this one.
                            bNotInPM = bPrivate = bExchangeWins = bConflict = bDeleted = bMatched = bKeyFound = bAdded = bAUpdate = false;
                            sKey = "";
                            sAppDate = sNote = "";

                            // A deletion in Exchange never touches law2. It only removes the
                            // lawlinks cross-reference that was made for a meeting invite.
                            if (ewChange.ChangeType == AbChangeType.Delete)
                            {
                                AbAppointment ewDeleted = ewChange.Item as AbAppointment;
                                LogLine("Deleted in Exchange, ignoring: " + (ewDeleted != null ? ewDeleted.Subject : "(unknown)"));

                                if ((ewChange.Item != null) && (ewChange.Item is AbAppointment ewUpdate))
                                {
                                    if (ewUpdate != null)
                                    {
                                        ewAppointment = ewUpdate;
                                        // The lawlinks key is the last 20 characters of the
                                        // ICalUid, or the whole value if it is shorter. A
                                        // 40-character uid keeps characters 21 to 40, and a
                                        // 12-character uid is used as is.
                                        sICalUid = ewUpdate.ICalUid.Substring(ewUpdate.ICalUid.Length - Math.Min(20, ewUpdate.ICalUid.Length));
                                        Parameters pw = new Parameters();
                                        pw.parameter.Add(new Parameters.Parameter() { parameterName = "app", parameterValue = "ES" });
                                        pw.parameter.Add(new Parameters.Parameter() { parameterName = "dbf_alias", parameterValue = "E" });
                                        pw.parameter.Add(new Parameters.Parameter() { parameterName = "rno", parameterValue = sICalUid });

                                        // The same app "ES", dbf_alias "E", rno triple is used
                                        // everywhere in this method to find or store the invite
                                        // link. Trim on both sides tolerates padded columns.
                                        List<LawLinks> appLinks = postgresDML.Query<LawLinks>("Select * from lawlinks where trim(app) = trim(@app) and trim(dbf_alias) = trim(@dbf_alias) and trim(rno) = trim(@rno);", pw);
                                        LawLinks appLink = null;
                                        if (appLinks != null) appLink = appLinks.FirstOrDefault();

                                        if (appLink != null)
                                        {
                                            // The concatenated string is never null, so sAppDate
                                            // always becomes the Start date in yyyyMMdd form for
                                            // the log column.
                                            sAppDate = (appLink.Id.Substring(0, 7) + " " + ewUpdate.Start.ToString()) == null ? "no date " : ewUpdate.Start.ToString("yyyyMMdd");
                                            // The link is removed by its primary key, and only the
                                            // first link row found is removed.
                                            LawLinksManager.Delete(postgresDML, appLink.Pk);
                                            sNote = "Removed deleted event cross-reference from LawLinks '" + sICalUid + "'";

                                            LogLine("  " + (sAppDate + ": ").PadRight(50) + sNote);
                                        }
                                    }
                                }
                            }
                            else if ((ewChange.ChangeType == AbChangeType.Create) || (ewChange.ChangeType == AbChangeType.Update))
                            {
                                // A Create or Update change whose item is not an appointment is
                                // skipped silently.
                                if ((ewChange.Item != null) && (ewChange.Item is AbAppointment))
                                {
                                    ewCreationCount++;
                                    ewAppointment = ewChange.Item as AbAppointment;

                                    // Any nonzero Sensitivity marks the item private. Private
                                    // items are synced only when cfg.lPrvtEvents is set, and they
                                    // are logged without date, who or body.
                                    bPrivate = ((int)ewAppointment.Sensitivity > 0);

                                    // if a recurring meeting that is part of a meeting occurence, we'll ignore it here
                                    if (IsGraph && ewAppointment.IsRecurringOccurrence)
                                    {
                                        if (Debug)
                                        {
                                            LogLine(string.Format("          Recurring event in a series ignored: {0:yyyyMMdd} {1}", ewAppointment.Start, ewAppointment.Subject));
                                        }
                                        // The continue runs after ewCreationCount was incremented,
                                        // so skipped occurrences are still counted but never
                                        // logged unless Debug is on.
                                        continue;
                                    }

                                    // Both sides are 14-digit strings, so string order equals time
                                    // order. An appointment modified exactly at TSStart counts as
                                    // unchanged and goes to the branch for unmodified items.
                                    if (!HasTimestamp ||
                                        (string.Compare(ewAppointment.LastModifiedTime.ToString("yyyyMMddHHmmss"), TSStart) > 0)
                                        )
                                    {
                                        string Event_stripped_subject;
                                        // A subject starting with "CANCELED: " in any letter case
                                        // loses those 10 characters, so "Canceled: Hearing"
                                        // becomes "Hearing". A null subject becomes empty.
                                        if (ewAppointment.Subject == null) Event_stripped_subject = ""; else if (ewAppointment.Subject.ToUpper().StartsWith("CANCELED: ")) Event_stripped_subject = ewAppointment.Subject.Substring(Math.Min(10, ewAppointment.Subject.Length)); else Event_stripped_subject = ewAppointment.Subject;
                                        // Without an ICalUid no lawlinks key can be built, so the
                                        // item is counted as ignored and logged.
                                        if (ewAppointment.ICalUid == null)
                                        {
                                            nO2AEventsIgnored++;
                                            sNote = "Event '" + Event_stripped_subject + "' has no ICalUid";
                                            sAppDate = "Appointment cannot be synchronized.";
                                            LogLine("  " + (sNote + ": ").PadRight(50) + sAppDate);
                                            continue;
                                        }
                                        else sICalUid = ewAppointment.ICalUid.Substring(ewAppointment.ICalUid.Length - Math.Min(20, ewAppointment.ICalUid.Length));

                                        // Billing ids are 7 characters at most. A longer value
                                        // cannot be a u_id, so the item is ignored rather than
                                        // matched or overwritten.
                                        if ((!String.IsNullOrEmpty(ewAppointment.GetBillingInformation())) && ewAppointment.GetBillingInformation().Length > 7)
                                        {
                                            nO2AEventsIgnored++;
                                            sNote = "Event '" + Event_stripped_subject + "' has a non-conforming U_ID " + ewAppointment.GetBillingInformation();
                                            sAppDate = "Appointment cannot be synchronized.";
                                            LogLine("  " + (sNote + ": ").PadRight(50) + sAppDate);
                                            continue;
                                        }


                                        // The event default who applies only to appointments that
                                        // have no billing id yet and only when one is configured.
                                        // Otherwise the calendar who is used.
                                        sEventWho = ewAppointment.GetBillingInformation().Length == 0 && cfg.cEventWho.Length > 0 ? cfg.cEventWho : cfg.cCalWho;

                                        sNote = "";
                                        // Reading the body can throw. The failure is confined to
                                        // this item, which is counted as ignored, and the loop
                                        // moves on.
                                        try
                                        {
                                            sNote = ewAppointment.Body;
                                        }
                                        catch (Exception ex)
                                        {
                                            nO2AEventsIgnored++;
                                            sNote = "Event '" + Event_stripped_subject + "': cannot read Body.";
                                            sAppDate = "Appointment cannot be synchronized. " + ex.Message;
                                            LogLine("  " + (sNote + ": ").PadRight(50) + sAppDate);
                                            continue;
                                        }

                                        // Splits the billing id, the cleaned subject and the
                                        // converted body into who, what, last name, matter, body
                                        // text and billable flag. sDecodedWho keeps the who as
                                        // decoded, before the overrides below.
                                        _EnhancedDecodeSubject(ewAppointment.GetBillingInformation(),
                                        ConvertUtfToAds(Event_stripped_subject), ConvertUtfToAds(sNote),
                                            out sWho, out sWhat, out sLastName, out sMatter, out sBody, out bBillable, sEventWho, cfg.cEventWhat,
                                            out sDecodedWho);
                                        // Location is stored trimmed and upper-cased, which is why
                                        // later checks lower-case it before comparing with "http"
                                        // or "location: ".
                                        sLocation = ewAppointment.Location == null ? "" : ConvertUtfToAds(ewAppointment.Location.Trim().ToUpper());

                                        // When nothing was decoded for who and the appointment has
                                        // no billing id, the configured event who is used.
                                        if (ewAppointment.GetBillingInformation().Length == 0 && sWho.Length == 0 && cfg.cEventWho.Length > 0)
                                        {
                                            sWho = cfg.cEventWho.Trim();
                                        }

                                        // Seven spaces stand in for a missing u_id so that the log
                                        // prefix keeps its column width. The new-event branch relies on this
                                        // when it splices a new id over the first 7 characters.
                                        string sU_ID = (string.IsNullOrEmpty(ewAppointment.GetBillingInformation()) ? "       " : ewAppointment.GetBillingInformation());
                                        // Single space between the u_id column and the date text
                                        // in the log prefix.
                                        sTemp = " ";
                                        string strAppointmentDate;
                                        // Private items log only the u_id, so their date, who and
                                        // what never reach the log.
                                        if (bPrivate) strAppointmentDate = ""; else
                                        {
                                            strAppointmentDate = ewAppointment.Start.ToString("yyyyMMdd") +
                                                " " + (string.IsNullOrEmpty(sWho) ? "" : sWho + ": ") +
                                                 (string.IsNullOrEmpty(sWhat) ? "" : "(" + sWhat + ")");
                                        }
                                        // For an appointment with no id on a date with who ABC and
                                        // what MTG, this builds seven spaces, a space, then
                                        // "yyyyMMdd ABC: (MTG)".
                                        sAppDate = sU_ID + sTemp + strAppointmentDate;
                                        // An item that fails the test below keeps this empty note,
                                        // so the final log step writes nothing for it.
                                        sNote = "";
                                        // An item is eligible when it is allowed as private or is
                                        // not private, and it is not in the Holiday category. It
                                        // must also be either not a meeting, an accepted invite
                                        // from someone else, or a meeting this mailbox organizes.
                                        // Finally it needs a non-blank subject and an End no
                                        // earlier than Start.
                                        if ((cfg.lPrvtEvents || !bPrivate) &&
                                            !ewAppointment.CategoriesContains("Holiday") &&
                                            (!ewAppointment.IsMeeting ||
                                                ((!ewAppointment.IsFromMe && (ewAppointment.MyResponseType == AbMeetingResponseType.Accept)) ||
                                                ((ewAppointment.IsMeeting && (ewAppointment.MyResponseType) == AbMeetingResponseType.Organizer))))
                                            && (!string.IsNullOrWhiteSpace(ewAppointment.Subject))
                                            && !(DateTime.Compare(ewAppointment.End, ewAppointment.Start) < 0)
                                            )
                                        {
                                            // True only for an appointment with no billing id that
                                            // is a meeting or an accepted invite. Such items get
                                            // the configured event who and what, and their parsed
                                            // name and matter move into the body.
                                            bIsNotMileStone = ewAppointment.GetBillingInformation() == "" && (ewAppointment.IsMeeting ||
                                                (!ewAppointment.IsFromMe && (ewAppointment.MyResponseType == AbMeetingResponseType.Accept)));
                                            // True for a plain appointment or a meeting this
                                            // mailbox organizes. Only these are written back to
                                            // Exchange. Other meetings are tracked through
                                            // lawlinks instead.
                                            bIsCorrectMileStone = !ewAppointment.IsMeeting || (ewAppointment.MyResponseType) == AbMeetingResponseType.Organizer;

                                            if (bIsNotMileStone)
                                            {
                                                // The decoded who and what are replaced by the
                                                // configured event values, so an invite's subject
                                                // cannot assign the event to a client code.
                                                sWho = sEventWho.Trim();
                                                sWhat = cfg.cEventWhat.Trim();

                                                // The last name is prepended first and the matter
                                                // after it, so a body "Agenda" with last name
                                                // LASTNAME and matter M1 becomes "M1", "LASTNAME",
                                                // "Agenda" on three lines.
                                                if (sLastName.Length > 0 && (!sBody.Contains(sLastName)))
                                                {
                                                    sBody = sLastName + (sBody.Length == 0 ? "" : "\r\n") + sBody;
                                                }

                                                if (sMatter.Length > 0 && (!sBody.Contains(sMatter)))
                                                {
                                                    sBody = sMatter + (sBody.Length == 0 ? "" : "\r\n") + sBody;
                                                }
                                                // These are cleared so the name and matter lookups
                                                // later never attach this invite to a law1 or law3
                                                // record.
                                                sLastName = "";
                                                sMatter = "";
                                            }

                                            // A holiday with no body text of its own keeps the
                                            // decoded last name as its note instead of as a name
                                            // link.
                                            if (sWhat == "HOLIDAY" && sBody.Length == 0 && ewAppointment.Body.ToString().Length == 0 && sLastName.Length > 0)
                                            {
                                                sBody = sLastName;
                                                sLastName = "";
                                            }


                                            // If a UID exists in Exchange, try to find the PM counterpart
                                            if (ewAppointment.GetBillingInformation().Length > 0)
                                            {
                                                // With a billing id, law2 is searched by that u_id.
                                                // bNotInPM records a miss, and that later stops the
                                                // id from being blanked in Exchange.
                                                Parameters pl = new Parameters();
                                                pl.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = ewAppointment.GetBillingInformation() });
                                                TEvent = postgresDML.Query<LawEvents>("Select * from law2 where trim(u_id) = trim(@u_id);", pl).FirstOrDefault();

                                                // The assignment inside the condition keeps
                                                // bGetEvent for the bNotInPM test below.
                                                if (bGetEvent = (TEvent != null))
                                                {
                                                    sTemp = pm.EncodeSubject(out aAssigned, TEvent.Who, TEvent.What, sLastName,
                                                        sMatter, "", out sApptAdj, cfg.cCalWho, "", true);
                                                }
                                                bNotInPM = !bGetEvent;
                                                // sTemp and sApptAdj are reset so later steps start
                                                // from empty strings.
                                                sTemp = sApptAdj = "";
                                            }

                                            // No UID in Exchange yet
                                            if (string.IsNullOrWhiteSpace(ewAppointment.GetBillingInformation()))
                                            {
                                                // sDate is always filled from Start here. The time
                                                // is passed to pm.ap2EveTime as "HH:mm", so 14:30
                                                // goes in as "14:30".
                                                sDate = ewAppointment.Start.ToString("yyyyMMdd");
                                                sTime = ewAppointment.Start.ToString("HHmm");
                                                sTime = pm.ap2EveTime(sTime.Substring(0, 2) + ":" + sTime.Substring(2, 2));

                                                // Holidays carry no who and a blank four-character
                                                // time, so the date/time search below looks for a
                                                // blank time.
                                                if (sWhat == "HOLIDAY")
                                                {
                                                    sWho = "";
                                                    sTime = "    ";
                                                }

                                                // Find via Exchange mileage
                                                if (ewAppointment.GetMileage().Length == 7)
                                                {
                                                    // A 7-character mileage holds a u_id stored on an
                                                    // earlier pass. The second branch further below
                                                    // commits it to the billing id.
                                                    bKeyFound = true;
                                                    sKey = ewAppointment.GetMileage();
                                                }

                                                // The lawlinks lookup below can supply the u_id of a
                                                // row created earlier for this same invite, which
                                                // avoids adding a duplicate event.
                                                sLinkedU_ID = "";
                                                string sNewEventClient = null;
                                                Parameters appLinkParams = new Parameters();
                                                appLinkParams.parameter.Add(new Parameters.Parameter() { parameterName = "app", parameterValue = "ES" });
                                                appLinkParams.parameter.Add(new Parameters.Parameter() { parameterName = "dbf_alias", parameterValue = "E" });
                                                appLinkParams.parameter.Add(new Parameters.Parameter() { parameterName = "rno", parameterValue = sICalUid });

                                                List<LawLinks> appLinks = postgresDML.Query<LawLinks>("Select * from lawlinks where trim(app) =trim(@app) and trim(dbf_alias) = trim(@dbf_alias) and trim(rno) = trim(@rno);", appLinkParams);
                                                LawLinks appLink = null;
                                                if (appLinks != null) appLink = appLinks.FirstOrDefault();

                                                if (appLink != null)
                                                {
                                                    // see if this event is there and use the original
                                                    string eventU_ID = appLink.Id.Substring(0, 7);
                                                    Parameters uidParams = new Parameters();
                                                    uidParams.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = eventU_ID });
                                                    var appsLaw2 = postgresDML.Query<LawEvents>("Select * from law2 where trim(u_id) = trim(@u_id);", uidParams);
                                                    LawEvents law2Event = appsLaw2.FirstOrDefault();
                                                    if (law2Event != null)
                                                    {
                                                        sLinkedU_ID = eventU_ID;
                                                        sNewEventClient = law2Event.Who.Trim();
                                                    }
                                                }

                                                // The search starts with no filter. It is narrowed
                                                // by date, time and optionally what below.
                                                Law2 = null;
                                                string sFilter = "select * from law2";
                                                string sWhatFilter = "";

                                                // This branch runs whenever mileage gave no key,
                                                // since sDate was just set.
                                                if (sDate.Length > 0 && !bKeyFound)
                                                {
                                                    if (!string.IsNullOrEmpty(sLinkedU_ID))
                                                    {
                                                        // A live invite link wins over any date/time match:
                                                        // its u_id becomes the key and its Who replaces the
                                                        // decoded who.
                                                        bKeyFound = true;
                                                        sKey = sLinkedU_ID;
                                                        sWho = sNewEventClient;
                                                    }

                                                    if (sWhat.Length > 0)
                                                    {
                                                        // When ews is enabled its expression is ANDed with
                                                        // the what test, and any poller filter is appended
                                                        // in parentheses.
                                                        sWhatFilter = (ews.lEnabled ? ews.cEWExpression + " and " : "") + "(what = @what)" + (sFilterPoller.Length == 0 ? "" : " and (" + sFilterPoller + ")");
                                                    }
                                                    // The body is flattened for comparison: line breaks
                                                    // and tabs become spaces, it is trimmed and
                                                    // upper-cased, and anything from the first "***" on
                                                    // is dropped. "Call client *** note" becomes "CALL
                                                    // CLIENT " with its trailing space kept.
                                                    strBody = sBody.Replace("\r\n", " ").Replace('\t', ' ').Trim().ToUpper();
                                                    if ((nAt = strBody.IndexOf("***")) > -1)
                                                    {
                                                        strBody = strBody.Substring(0, nAt);
                                                    }

                                                    // Look for PM events, first event only
                                                    sEventDate = ewAppointment.Start;
                                                    Parameters eventParams = new Parameters();
                                                    // Candidates share the appointment's date and
                                                    // converted start time. The what value is bound only
                                                    // when sWhat is not empty, matching when the filter
                                                    // references it.
                                                    eventParams.parameter.Add(new Parameters.Parameter() { parameterName = "abwhen", parameterValue = sEventDate.Date });
                                                    eventParams.parameter.Add(new Parameters.Parameter() { parameterName = "time", parameterValue = sTime });
                                                    if (sWhat.Length > 0) eventParams.parameter.Add(new Parameters.Parameter() { parameterName = "what", parameterValue = sWhat });
                                                    sFilter += " where abwhen = @abwhen and time = @time";
                                                    sFilter += (string.IsNullOrWhiteSpace(sWhatFilter) ? "" : " and " + sWhatFilter);

                                                    Law2 = postgresDML.Query<LawEvents>(sFilter + ";", eventParams);

                                                    // The scan is skipped when mileage or a link already
                                                    // supplied the key.
                                                    if (!bKeyFound && Law2 != null)
                                                    {
                                                        foreach (LawEvents eventLaw2 in Law2)
                                                        {
                                                            // A candidate matches when its flattened note and
                                                            // the appointment's flattened body start one with
                                                            // the other, so "CALL CLIENT" matches "CALL CLIENT
                                                            // RE DOCS". For non-invites, Who must also equal
                                                            // either the decoded or the current who, ignoring
                                                            // case and padding.
                                                            sTemp2 = pm.PartialNotes(eventLaw2, true).Replace("\r\n", " ").Replace('\t', ' ').Trim().ToUpper();
                                                            if ((bIsNotMileStone ||
                                                                     ((sDecodedWho.Trim().ToUpper() == eventLaw2.Who.Trim().ToUpper()) ||
                                                                     (sWho.Trim().ToUpper() == eventLaw2.Who.Trim().ToUpper()))) && ((strBody.Length > 0 && sTemp2.StartsWith(strBody)) || (sTemp2.Length > 0 && strBody.StartsWith(sTemp2))))
                                                            {
                                                                bKeyFound = true;
                                                                // A matching row with a blank u_id still sets
                                                                // bKeyFound but leaves sKey empty. Both later
                                                                // branches need a non-blank key, so such an item
                                                                // ends as a duplicate without being linked.
                                                                if (eventLaw2.U_Id.Trim().Length > 0)
                                                                {
                                                                    sKey = eventLaw2.U_Id;
                                                                    sWho = eventLaw2.Who.Trim();
                                                                    TEvent = eventLaw2;
                                                                }
                                                            }
                                                            // The first matching row ends the scan. For an
                                                            // invite, a match is treated as a conflict rather
                                                            // than a link.
                                                            if (bKeyFound)
                                                            {
                                                                bConflict = bIsNotMileStone;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    if (sWhat.Length > 0)
                                                    {
                                                        if (ews.lEnabled)
                                                        {
                                                            sWhatFilter = ews.cEWExpression + (sFilterPoller.Length == 0 ? "" : " and (" + sFilterPoller + ")");
                                                        }
                                                        else
                                                        {
                                                            sWhatFilter = (string.IsNullOrEmpty(sFilterPoller)) ? null : sFilterPoller;
                                                        }
                                                    }

                                                    // Didn't find via filter
                                                    if (!bKeyFound)
                                                    {
                                                        // Add a new event to PM
                                                        TEvent = new LawEvents();
                                                        // Only invites get this treatment. A location too
                                                        // long for the AbWhere column, or one containing a
                                                        // space, moves into the body as a "Location: " line
                                                        // unless already present. The field then keeps "URL"
                                                        // for web links and is empty otherwise.
                                                        if (bIsNotMileStone)
                                                        {
                                                            if (sLocation.Length > postgresDML_Schema.GetDBFieldDataLength(typeof(LawEvents), "AbWhere") || sLocation.Contains(" "))
                                                            {
                                                                if (!sBody.ToLower().Contains("location: " + sLocation.ToLower()))
                                                                {
                                                                    sBody = sBody + "\r\nLocation: " + sLocation;
                                                                }
                                                                sLocation = (sLocation.ToLower().StartsWith("http")) ? "URL" : "";
                                                                // The appointment's own Location is changed too. It
                                                                // reaches Exchange only if the appointment is saved
                                                                // below.
                                                                ewAppointment.Location = sLocation;
                                                            }
                                                        }

                                                        // New rows start with the current operator, today's
                                                        // date as entry, status "N" padded to eight
                                                        // characters and a fresh time stamp. The remaining
                                                        // fields are filled by the update near the end.
                                                        TEvent.Operator = pm.mOperator;
                                                        TEvent.Entry = DateTime.Now.Date;
                                                        TEvent.Status = "N       ";
                                                        TEvent.Time_Stamp = pm.Time4Stamps(postgresDML);

                                                        // Insert returns the new u_id. A blank result leaves
                                                        // bAdded false, so the item falls to the outcome
                                                        // reporting instead of the field copy.
                                                        string sSaveID = LawEventsManager.Insert(postgresDML, postgresDML_Schema, ref TEvent);

                                                        TEvent.U_Id = sSaveID;

                                                        if (IsGraph)
                                                        {
                                                            // Graph clients also record the Exchange item id
                                                            // against the new u_id and stamp.
                                                            ads.SaveExchID(pm, "event", TEvent.U_Id, ewAppointment.Id.ToString(), TEvent.Time_Stamp);
                                                        }


                                                        // This replaces the 7-character placeholder from
                                                        // the u_id above with the new u_id, for the log only.
                                                        sAppDate = TEvent.U_Id + sAppDate.Substring(7);
                                                        // bAUpdate follows bAdded so the new row goes
                                                        // through the field-copy branch below in this same
                                                        // pass.
                                                        bAdded = bAUpdate = !(string.IsNullOrWhiteSpace(sSaveID));

                                                        // Modify appointment
                                                        ewAppointment.Subject = pm.EncodeSubject(out aAssigned, sWho, sWhat, sLastName, sMatter, sBody, out sApptAdj, cfg.cCalWho, "", true);
                                                        // The body becomes the adjusted text returned by
                                                        // EncodeSubject, with non-printable characters
                                                        // removed. A blank result clears the body.
                                                        ewAppointment.Body = (string.IsNullOrWhiteSpace(sApptAdj) ? null : RemoveNonPrintableAsciiExceptLinebreaks(sApptAdj));
                                                        // Billing id and mileage now carry the u_id and its
                                                        // stamp, so the next run finds this appointment by
                                                        // id and compares stamps.
                                                        ewAppointment.SetBillingInformation(TEvent.U_Id);
                                                        ewAppointment.SetMileage(TEvent.Time_Stamp);

                                                        // Clients with bOAuth2 set need both start and end
                                                        // time zones. Other clients need only the start
                                                        // zone, and nothing changes if it is already set.
                                                        if (exchangeClient.bOAuth2 ? ewAppointment.StartTimeZone == null || ewAppointment.EndTimeZone == null : ewAppointment.StartTimeZone == null)
                                                        {
                                                            TimeZoneInfo tziAppt;
                                                            try
                                                            {
                                                                // The configured zone is reused when its display
                                                                // name matches the appointment's zone name.
                                                                // Otherwise the zone is looked up by name.
                                                                if (timeZoneInfo.DisplayName.Equals(ewAppointment.TimeZone, StringComparison.CurrentCultureIgnoreCase)) tziAppt = timeZoneInfo; else tziAppt = pm.GetTZFromName(ewAppointment.TimeZone);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                LogLine(pm.ErrorMsg(ex));
                                                                tziAppt = null;
                                                            }
                                                            // A failed or null lookup falls back to the
                                                            // configured timeZoneInfo, so a zone is always set
                                                            // before saving.
                                                            ewAppointment.StartTimeZone = tziAppt == null ? timeZoneInfo : tziAppt;
                                                            if (exchangeClient.bOAuth2) ewAppointment.EndTimeZone = tziAppt == null ? timeZoneInfo : tziAppt;
                                                        }


                                                        Parameters appsLinkParams = new Parameters();
                                                        appsLinkParams.parameter.Add(new Parameters.Parameter() { parameterName = "app", parameterValue = "ES" });
                                                        appsLinkParams.parameter.Add(new Parameters.Parameter() { parameterName = "dbf_alias", parameterValue = "E" });
                                                        appsLinkParams.parameter.Add(new Parameters.Parameter() { parameterName = "rno", parameterValue = sICalUid });

                                                        var appsLinks = postgresDML.Query<LawLinks>("Select * from lawlinks where trim(app) = trim(@app) and trim(dbf_alias) = trim(@dbf_alias) and trim(rno) = trim(@rno);", appsLinkParams);
                                                        LawLinks appsLink = null;
                                                        if (appsLinks != null) appsLink = appsLinks.FirstOrDefault();

                                                        // Plain appointments and organized meetings are
                                                        // overwritten in Exchange with the new subject, body
                                                        // and ids. For other invites the item is left alone.
                                                        // A lawlinks row ties the ICalUid tail to the new
                                                        // u_id instead, unless one already exists.
                                                        if (bIsCorrectMileStone)
                                                        {
                                                            exchangeClient.AppointmentSaveOrUpdate(ewAppointment, AbConflictResolutionMode.AlwaysOverwrite, false, false);
                                                        }
                                                        else if (appsLink == null)
                                                        {
                                                            LawLinks linkEventU_ID = new LawLinks();
                                                            linkEventU_ID.App = "ES";
                                                            linkEventU_ID.Dbf_Alias = "E";
                                                            linkEventU_ID.Rno = sICalUid;
                                                            linkEventU_ID.Id = TEvent.U_Id;
                                                            var appTemp = LawLinksManager.Insert(postgresDML, postgresDML_Schema, ref linkEventU_ID);
                                                            // A failed link insert is only logged, and the law2
                                                            // row stays. A later run then cannot find this
                                                            // invite through lawlinks.
                                                            if (appTemp == null)
                                                            {
                                                                sNote = "Unable to save new Meeting Invite info into LawLinks.";
                                                                LogLine("  " + (sAppDate + ": ").PadRight(50) + sNote);
                                                            }
                                                        }

                                                    }
                                                    else if (bKeyFound && sKey.Trim().Length > 0 && ewAppointment.GetBillingInformation() == "")
                                                    {
                                                        // Before a found key is attached, Exchange is
                                                        // searched for another item whose billing id already
                                                        // holds it. A null result or any hit marks a
                                                        // conflict instead.
                                                        AbFindItemsResults ewItems = FindApptUIDInBillingInformation(exchangeClient, sKey, true);
                                                        if (ewItems != null && ewItems.Count() == 0)
                                                        {
                                                            // The key goes into mileage first. The billing id is
                                                            // committed on a later pass through the branch that
                                                            // finds the key in mileage with no billing id.
                                                            ewAppointment.SetMileage(sKey);
                                                            // Plain appointments and organized meetings are
                                                            // saved with the key in mileage only. Other invites
                                                            // keep the appointment as is and record the key in
                                                            // lawlinks.
                                                            if (bIsCorrectMileStone)
                                                                exchangeClient.AppointmentSaveOrUpdate(ewAppointment, AbConflictResolutionMode.AlwaysOverwrite, false, true);
                                                            else
                                                            {
                                                                Parameters pi = new Parameters();
                                                                pi.parameter.Add(new Parameters.Parameter() { parameterName = "app", parameterValue = "ES" });
                                                                pi.parameter.Add(new Parameters.Parameter() { parameterName = "dbf_alias", parameterValue = "E" });
                                                                pi.parameter.Add(new Parameters.Parameter() { parameterName = "rno", parameterValue = sICalUid });
                                                                var appsLinks = postgresDML.Query<LawLinks>("Select * from lawlinks where trim(app) = trim(@app) and trim(dbf_alias) = trim(@dbf_alias) and trim(rno) = trim(@rno);", pi);
                                                                LawLinks appsLink = null;
                                                                if (appsLinks != null) appsLink = appsLinks.FirstOrDefault();
                                                                if (appsLink == null)
                                                                {
                                                                    LawLinks linkEventU_ID = new LawLinks();
                                                                    linkEventU_ID.App = "ES";
                                                                    linkEventU_ID.Dbf_Alias = "E";
                                                                    linkEventU_ID.Rno = sICalUid;
                                                                    linkEventU_ID.Id = sKey;
                                                                    var appTemp = LawLinksManager.Insert(postgresDML, postgresDML_Schema, ref linkEventU_ID);
                                                                    if (appTemp == null)
                                                                    {
                                                                        sNote = "Unable to save existing Meeting Invite info into LawLinks";
                                                                        LogLine("  " + (sAppDate + ": ").PadRight(50) + sNote);
                                                                    }
                                                                }

                                                                TEvent = null;

                                                                Parameters pe = new Parameters();
                                                                pe.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = ewAppointment.GetBillingInformation() });
                                                                Law2 = postgresDML.Query<LawEvents>("Select * from law2 where trim(u_id) = trim(@u_id);", pe);
                                                                if (Law2 != null) TEvent = Law2.FirstOrDefault();

                                                                // The row counts as an update only when the key came
                                                                // from an existing invite link and a law2 row was
                                                                // found.
                                                                bAUpdate = sLinkedU_ID == sKey && TEvent != null;
                                                            }
                                                            // bMatched sends the item to the matched report,
                                                            // which counts each key once per call.
                                                            bMatched = true;
                                                        }
                                                        else
                                                        {
                                                            // The key is already carried by another Exchange
                                                            // item, so this one is reported as a duplicate.
                                                            bConflict = true;
                                                        }
                                                    }
                                                }
                                                else if ((sDate.Length > 0) & bKeyFound && sKey.Trim().Length > 0 && sKey.Trim() == ewAppointment.GetMileage() && ewAppointment.GetBillingInformation() == "")
                                                {
                                                    // This second branch commits a key left in mileage:
                                                    // if no other item carries it as billing id, it
                                                    // becomes the billing id. Mileage then gets a fresh
                                                    // stamp, and the item is saved.
                                                    AbFindItemsResults ewItems = FindApptUIDInBillingInformation(exchangeClient, sKey, true);
                                                    if (ewItems != null && ewItems.Count() == 0)
                                                    {
                                                        ewAppointment.SetBillingInformation(sKey);
                                                        ewAppointment.SetMileage(pm.Time4Stamps(postgresDML));
                                                        exchangeClient.AppointmentSaveOrUpdate(ewAppointment, AbConflictResolutionMode.AlwaysOverwrite, false, true);
                                                    }

                                                }
                                            }
                                            else
                                            {
                                                // Finds events by id number
                                                Parameters pi = new Parameters();
                                                // An appointment with a billing id is tied to its
                                                // law2 row by u_id. A missing row means the event
                                                // was removed there, and the item is marked for
                                                // deletion.
                                                pi.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = ewAppointment.GetBillingInformation() });
                                                TEvent = postgresDML.Query<LawEvents>("Select * from law2 where trim(u_id) = trim(@u_id);", pi).FirstOrDefault();
                                                if ((bAUpdate = (TEvent != null)) == false)
                                                {
                                                    bAUpdate = false;
                                                    bDeleted = true;
                                                }

                                                // Check mileage
                                                if (bAUpdate && TSStart.Length > 0 && ewAppointment.GetMileage().Length == 14 && string.Compare(TEvent.Time_Stamp, TSStart) >= 0 &&
                                                    (string.Compare(TEvent.Time_Stamp, ewAppointment.GetMileage().Substring(0, 14)) >= 0))
                                                {
                                                    // The PM row wins when its stamp is at or after
                                                    // TSStart and at or after the 14-character mileage.
                                                    // The Exchange edit is then not copied, and the item
                                                    // is reported as skipped.
                                                    bAUpdate = false;
                                                    bExchangeWins = true;
                                                }
                                            }

                                            // When an existing row has a blank Who, the decoded
                                            // who is dropped so the update keeps Who blank.
                                            if (!bAdded & bAUpdate && TEvent.Who.Trim().Length == 0 && sWho.Length > 0)
                                            {
                                                sWho = "";
                                            }

                                            // Every item that is not being written to law2 is
                                            // reported here, by the first flag that applies.
                                            if (!bAUpdate || TEvent == null)
                                            {
                                                // This covers a billing id that was not found with
                                                // no other explanation. The id is blanked so the
                                                // next run relinks the item by match. Ids whose
                                                // law2 lookup already failed (bDeleted) are not
                                                // blanked.
                                                if (TEvent == null && !bMatched && !bDeleted && !bExchangeWins && !bConflict && !bKeyFound)
                                                {
                                                    sNote = "Skipping; Are you synchronizing against the wrong Abacus Database or has the PM record been deleted?  BillingInformation " + ewAppointment.GetBillingInformation() + " for " + ewAppointment.Subject + " not found in PM.";
                                                    nO2AEventsIgnored++;
                                                    // Only plain appointments and organized meetings
                                                    // whose id was not already found missing in law2 get
                                                    // the billing id reset to seven spaces. Other items
                                                    // are left untouched.
                                                    if (bIsCorrectMileStone && !bNotInPM)
                                                    {
                                                        ewAppointment.SetBillingInformation("       ");
                                                        exchangeClient.AppointmentSaveOrUpdate(ewAppointment, AbConflictResolutionMode.AlwaysOverwrite, false, true);
                                                    }
                                                }
                                                else if (bMatched)
                                                {
                                                    // A second appointment matched to the same key in
                                                    // this call writes a note only in Debug mode and
                                                    // adds nothing to the synced count.
                                                    if (List_MeetingRequestsSeen.Contains(sKey))
                                                    {
                                                        if (Debug) sNote = "Appointment matched to Event with U_ID " + sKey + "; appointmentItem ALREADY synced";
                                                    }
                                                    else
                                                    {
                                                        List_MeetingRequestsSeen.Add(sKey);
                                                        sNote = "Appointment matched to Event with U_ID " + sKey + "; appointmentItem synced";
                                                        nO2AEventsSynced++;
                                                    }
                                                }
                                                else if (bDeleted)
                                                {
                                                    // The u_id shown comes from the row when one is
                                                    // loaded, otherwise from the billing id.
                                                    string sDeletedU_ID = TEvent == null ? ewAppointment.GetBillingInformation() : TEvent.U_Id;
                                                    sNote = "Event with U_ID " + sDeletedU_ID + " was deleted in Abacus; Deleting appointmentItem";
                                                    // The Exchange item is deleted because its law2 row
                                                    // no longer exists. This is the only place this
                                                    // method deletes from Exchange.
                                                    exchangeClient.DeleteItem(ewAppointment, true);
                                                    nO2AEventsDeleted++;
                                                }
                                                else if (bExchangeWins)
                                                {
                                                    sNote = "Skipping; Event was modified in Exchange and Abacus, Abacus being the most recent";
                                                    nO2AEventsIgnored++;
                                                }
                                                else
                                                {
                                                    // Every remaining case is a critical sync error. The
                                                    // note is chosen in order: conflict, found key, no
                                                    // billing id, then id not found. It is prefixed with
                                                    // "(!) ".
                                                    bCriticalSyncError = true;
                                                    if (bConflict)
                                                    {
                                                        sNote = "Duplicated with another appointment in Exchange with U_ID " + sKey + "; Ignoring appointmentItem";
                                                    }
                                                    else if (bKeyFound)
                                                    {
                                                        sNote = "Duplicated Event with U_ID " + sKey + "; Ignoring appointmentItem";
                                                    }
                                                    else if (string.IsNullOrEmpty(ewAppointment.GetBillingInformation()))
                                                    {
                                                        sNote = "Could not add record; Ignoring appointmentItem";
                                                    }
                                                    else
                                                    {
                                                        sNote = "U_ID not found; Ignoring appointmentItem";
                                                    }
                                                    sNote = "(!) " + sNote;
                                                    nO2AEventsIgnored++;
                                                }
                                            }
                                            else if (bAdded || (HasTimestamp ? AppointmentChanged(ewAppointment, TEvent, TSStart, sWho, sWhat, sLastName, sMatter, sBody, bBillable) :
                                                ewAppointment.GetMileage().Length >= 14 && string.Compare(ewAppointment.GetMileage().Substring(0, Math.Min(14, ewAppointment.GetMileage().Length)), TEvent.Time_Stamp) > 0))
                                            {
                                                // sTemp will hold the protected tail of the existing
                                                // note, so it is cleared for new rows.
                                                sTemp = "";
                                                if (bAdded)
                                                {
                                                    sId = sU_ID1 = sCaseNum = sU_ID3 = "";
                                                    sNote = "Adding; Exchange appointmentItem not in Abacus";
                                                }
                                                else
                                                {
                                                    sNote = "Copying over (Syncing); Exchange appointmentItem is newer";
                                                    sId = TEvent.Id;
                                                    sU_ID1 = TEvent.U_Id1;
                                                    sCaseNum = TEvent.CaseNum;
                                                    sU_ID3 = TEvent.U_Id3;
                                                    // Text from " ***" onward in the stored note is
                                                    // preserved and appended after the new body, on a
                                                    // new line unless the body already ends with a blank
                                                    // line. A note "Old *** audit" gives a tail of "***
                                                    // audit" preceded by a line break.
                                                    if (TEvent.Note != null && (nAt = TEvent.Note.IndexOf(" ***")) > -1)
                                                    {
                                                        sTemp = (sBody.EndsWith("\r\n\r\n") ? "" : "\r\n") + TEvent.Note.Substring(nAt).Trim();
                                                    }
                                                }

                                                int nWhereLength;
                                                if (bAdded)
                                                {
                                                    // Event created from Exchange needs to be associated to the client and matter
                                                    bClearNames = bClearMatter = false;
                                                    // Only new rows are linked to a name. The last name
                                                    // is split and searched with its first name,
                                                    // truncated to 40 and 30 characters. If that fails,
                                                    // the whole last name is searched with a blank first
                                                    // name.
                                                    if (sLastName.Length > 0)
                                                    {
                                                        LawNames TLawName = new LawNames();
                                                        Parameters nameParams = new Parameters();

                                                        pm.SplitLastFirst(sLastName, out sSplitLast, out sSplitFirst, true);

                                                        nameParams.parameter.Add(new Parameters.Parameter() { parameterName = "last", parameterValue = sSplitLast.Substring(0, Math.Min(40, sSplitLast.Length)).ToUpper() });
                                                        nameParams.parameter.Add(new Parameters.Parameter() { parameterName = "first", parameterValue = sSplitFirst.Substring(0, Math.Min(30, sSplitFirst.Length)).ToUpper() });
                                                        TLawName = postgresDML.Query<LawNames>("Select * from law1 where trim(upper(last)) = trim(upper(@last)) and trim(upper(first)) = trim(upper(@first));", nameParams).FirstOrDefault();
                                                        if (TLawName == null)
                                                        {
                                                            nameParams = new Parameters();
                                                            nameParams.parameter.Add(new Parameters.Parameter() { parameterName = "last", parameterValue = sLastName.Substring(0, Math.Min(40, sLastName.Length)).ToUpper() });
                                                            TLawName = postgresDML.Query<LawNames>("Select * from law1 where trim(upper(last)) = trim(upper(@last)) and trim(upper(first)) = '';", nameParams).FirstOrDefault();
                                                        }

                                                        if (TLawName != null)
                                                        {
                                                            sU_ID1 = TLawName.U_Id;
                                                            sId = TLawName.Id;
                                                        }
                                                        else
                                                        {
                                                            // With no name found, the ids are cleared when the
                                                            // row just inserted has no U_Id1.
                                                            bClearNames = TEvent.U_Id1.Trim().Length == 0;
                                                        }
                                                    }
                                                    else if (!bAdded)
                                                    {
                                                        bClearNames = TEvent.U_Id1.Trim().Length == 0;
                                                    }
                                                    if (bClearNames)
                                                    {
                                                        sId = sU_ID1 = "";
                                                    }

                                                    if (sMatter.Length > 0)
                                                    {
                                                        LawMatters TLawMatters1 = new LawMatters();
                                                        Parameters matterParams = new Parameters();
                                                        // The matter name is truncated to 75 characters and
                                                        // matched without case or padding. ewFilterClause is
                                                        // appended to the query to restrict which matters
                                                        // qualify.
                                                        matterParams.parameter.Add(new Parameters.Parameter() { parameterName = "matter", parameterValue = sMatter.Substring(0, Math.Min(75, sMatter.Length)).ToUpper() });
                                                        TLawMatters1 = postgresDML.Query<LawMatters>("Select pk, matter, casenum, attorney, casecode, court, opened, closed, entry, operator, axs, u_id, prvtaxs, bill_rec, crtcasenum, time_stamp, ewaxs, cpshare from law3 where trim(upper(matter)) = trim(upper(@matter)) " + ewFilterClause + ";", matterParams).FirstOrDefault();
                                                        if (TLawMatters1 != null)
                                                        {
                                                            sU_ID3 = TLawMatters1.U_Id;
                                                            sCaseNum = TLawMatters1.CaseNum;
                                                        }
                                                        else if (!bAdded)
                                                        {
                                                            bClearMatter = TEvent.U_Id3.Trim().Length == 0;
                                                        }
                                                    }
                                                    else if (!bAdded)
                                                    {
                                                        bClearMatter = TEvent.U_Id3.Trim().Length == 0;
                                                    }
                                                    if (bClearMatter)
                                                    {
                                                        sCaseNum = sU_ID3 = "";
                                                    }
                                                }

                                                // Unmatched matter and name are kept in the note
                                                if (sMatter.Length > 0 && sU_ID3.Trim().Length == 0 && !sBody.Contains(sMatter))
                                                {
                                                    // A matter or name that did not resolve to an id is
                                                    // kept as the first lines of the note, with the name
                                                    // above the matter, so the text is not lost.
                                                    sBody = sMatter + (sBody.Trim().Length == 0 ? "" : "\r\n") + sBody;
                                                }
                                                if (sLastName.Length > 0 && sU_ID1.Trim().Length == 0 && !sBody.Contains(sLastName))
                                                {
                                                    sBody = sLastName + (sBody.Trim().Length == 0 ? "" : "\r\n") + sBody;
                                                }

                                                TEvent.Who = sWho;
                                                TEvent.What = sWhat;
                                                TEvent.U_Id1 = sU_ID1;
                                                TEvent.Id = sId;
                                                TEvent.U_Id3 = sU_ID3;
                                                TEvent.CaseNum = sCaseNum;
                                                TEvent.AbWhen = ewAppointment.Start;
                                                nWhereLength = postgresDML_Schema.GetDBFieldDataLength(typeof(LawEvents), "AbWhere");
                                                // Location is cut to the AbWhere column length from
                                                // the schema. A 30-character value with a column
                                                // length of 20 keeps its first 20 characters.
                                                TEvent.AbWhere = sLocation.Length > nWhereLength ? sLocation.Substring(0, nWhereLength) : sLocation;
                                                // A billable appointment marks the row with
                                                // BillStatus "P" only when billing of events is
                                                // enabled and the row has no bill status yet.
                                                if (cfg.lBillEvents & bBillable && TEvent.BillStatus.Trim().Length == 0)
                                                {
                                                    TEvent.BillStatus = "P";
                                                }

                                                // All-day items get a blank time. A new row gets 24
                                                // hours unless it is a HOLIDAY or REMINDER. An
                                                // existing row keeps 24 only if it already had
                                                // AdDurationDay, otherwise 0.
                                                if (ewAppointment.IsAllDayEvent)
                                                {
                                                    if (ewAppointment.CategoriesContains("HOLIDAY")) TEvent.What = "HOLIDAY";
                                                    TEvent.Time = "    ";
                                                    TEvent.Duration = (!bAdded && TEvent.Duration == 24) ? 24 : 0;
                                                    if (bAdded) TEvent.Duration = (sWhat == "HOLIDAY" || sWhat == "REMINDER") ? 0 : 24;
                                                    else TEvent.Duration = (TEvent.Duration.GetValueOrDefault() == AdDurationDay && TEvent.Duration.HasValue) ? 24 : 0;
                                                    // HOLIDAY and REMINDER all-day items get type "R",
                                                    // padded to the Type column length.
                                                    if (sWhat == "HOLIDAY" || sWhat == "REMINDER") TEvent.Type = "R".PadRight(postgresDML_Schema.GetDBFieldDataLength(typeof(LawEvents), "Type"));
                                                }
                                                else
                                                {
                                                    // Timed items take their start time as "HH:mm"
                                                    // through ap2EveTime. Duration in hours is capped at
                                                    // 23.99, so 90 minutes stores 1.5 and a 30-hour item
                                                    // stores 23.99.
                                                    sTime = ewAppointment.Start.ToString("HHmm");
                                                    dDuration = (decimal)ewAppointment.Duration.TotalHours;
                                                    TEvent.Time = pm.ap2EveTime(sTime.Substring(0, 2) + ":" + sTime.Substring(2, 2));
                                                    TEvent.Duration = (decimal)Math.Min((double)dDuration, 23.99);
                                                }

                                                TEvent.Note = sBody + sTemp;
                                                // Only high importance sets priority "1". Other
                                                // importance levels leave the existing priority
                                                // unchanged.
                                                if (ewAppointment.Importance == AbImportance.High)
                                                {
                                                    TEvent.Priority = "1";
                                                }
                                                // The reminder offset is copied only when alarm sync
                                                // is configured and a reminder is set. Otherwise the
                                                // alarm is cleared to 0.
                                                TEvent.AlarmMins = (cfg.lSyncAlarms && ewAppointment.IsReminderSet) ? ewAppointment.ReminderMinutesBeforeStart : 0;
                                                // A private appointment that creates a row restricts
                                                // access to the current operator.
                                                if (bAdded & bPrivate)
                                                {
                                                    TEvent.Axs = pm.mOperator;
                                                    TEvent.PrvtAxs = true;
                                                }
                                                if (bDone = ewAppointment.CategoriesContains("[DONE]"))
                                                {
                                                    // The first status character becomes "D" and the
                                                    // rest is kept, so "N       " turns into "D       ".
                                                    TEvent.Status = "D" + TEvent.Status.Substring(1);
                                                }
                                                // Mileage of at least 14 characters becomes the
                                                // stamp when the row's stamp is blank or not later
                                                // than it. Otherwise a fresh stamp is taken.
                                                TEvent.Time_Stamp = (ewAppointment.GetMileage().Length >= 14 && (TEvent.Time_Stamp.Trim().Length <= 0 || string.Compare(TEvent.Time_Stamp, ewAppointment.GetMileage()) <= 0)) ? ewAppointment.GetMileage() : pm.Time4Stamps(postgresDML);
                                                // For a new row this is the second write, after the
                                                // Insert above, and it fills every mapped field.
                                                LawEventsManager.Update(postgresDML, postgresDML_Schema, ref TEvent);
                                                if (IsGraph)
                                                {
                                                    // Graph clients record the Exchange id again with
                                                    // the final stamp.
                                                    ads.SaveExchID(pm, "event", TEvent.U_Id, ewAppointment.Id.ToString(), TEvent.Time_Stamp);
                                                }
                                                if (bAdded)
                                                {
                                                    nO2AEventsAdded++;
                                                }
                                                else
                                                {
                                                    nO2AEventsSynced++;
                                                }
                                            }
                                        }
                                    }
                                    else if (!ewAppointment.CategoriesContains("Holiday"))
                                    {
                                        // Reached only when TSStart is set and the appointment was
                                        // not modified after it. The note explains why an
                                        // unchanged item is left alone, and sAppDate starts empty
                                        // here.
                                        if (cfg.lPrvtEvents || !bPrivate)
                                        {
                                            if (ewAppointment.IsMeeting && !(ewAppointment.MyResponseType == AbMeetingResponseType.Accept))
                                            {
                                                sNote = "Invite not yet accepted; Ignoring appointmentItem";
                                            }
                                            else if (string.IsNullOrEmpty(ewAppointment.Subject))
                                            {
                                                sNote = "No Subject and/or Start Date provided; Ignoring appointmentItem";
                                            }
                                            else if (DateTime.Compare(ewAppointment.End, ewAppointment.Start) < 0)
                                            {
                                                sAppDate += " " + ewAppointment.End.ToString("yyyyMMdd") + " " + ewAppointment.Subject;
                                                sNote = "(!) End date occurs before the Start date; Ignoring appointmentItem";
                                                // Both this branch and the next set the critical
                                                // error flag, unlike the other reasons in this
                                                // block.
                                                bCriticalSyncError = true;
                                            }
                                            else
                                            {
                                                sAppDate += " " + ewAppointment.End.ToString("yyyyMMdd") + " " + ewAppointment.Subject;
                                                sNote = "(!) Undetermined status - unable to sync; Ignoring appointmentItem";
                                                bCriticalSyncError = true;
                                            }
                                        }
                                        else
                                        {
                                            sNote = "Private record; Ignoring appointmentItem";
                                        }
                                        // Every branch of this block counts the item as ignored,
                                        // including private ones.
                                        nO2AEventsIgnored++;
                                    }

                                    // One line per item is logged only when a note was set, with
                                    // the log prefix padded to 50 characters. The flattened body
                                    // is appended when LogNotes is on and the item is not private.
                                    if (sNote.Length > 0) LogLine("  " + (sAppDate + ": ").PadRight(50) + sNote + (LogNotes && !bPrivate ? " - " + sBody.Replace("\r\n", " ").Replace("\t", " ") : ""));
                                }
                            }
                            else
                            {
                                // Change types other than Create, Update and Delete are only
                                // logged.
                                AbAppointment ewUnexpected = ewChange.Item as AbAppointment;
                                LogLine("Unexpected ChangeType from Exchange, ignoring: " + ewChange.ChangeType.ToString() + " - " + (ewUnexpected != null ? ewUnexpected.Subject : "(unknown)"));
                            }
                            ewAppointment = null;
                        }
                    }
                    // The new state is stored and saved after the whole page is handled. The next
                    // request continues from it even if some items in the page were ignored.
                    syncStatus.CalendarsSyncState = ewCreations.SyncState;
                    ads.SaveSyncStatus(pm.mOperator, syncStatus);
                    bMoreChangesAvailable = ewCreations.MoreChangesAvailable;
                    // Cancellation is checked only between pages, after the state is saved, so a
                    // page is never left half-recorded.
                    cancelToken?.ThrowIfCancellationRequested();
                }
            }
            while (bMoreChangesAvailable);

            // The count includes skipped and ignored appointments, so it is not the number of rows
            // changed.
            return (Int32)ewCreationCount;
        }
    }
}
