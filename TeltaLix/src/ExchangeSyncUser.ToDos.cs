using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static TeltaLix.Parameters;

namespace TeltaLix
{
    public partial class ExchangeSyncUser
    {
        private void SyncUserToDos(string TSEnd, string ToDoQryID, string ToDoQryExpr, ExchangeClientBase exchangeClient)
        {
            // bTasksStartFresh picks a full or an incremental run; it also decides below whether
            // the done and audit deletion passes run at all.
            bool bTasksStartFresh, bPurge = false;
            AbTask curExchTaskItem;
            NpgsqlCommand chkItemCommand;
            NpgsqlParameter npgsqlParam;
            string cLogEntry = "";
            string cResult = "";
            string cNoteLine = "";
            string cTSStart, cPKStart;
            bool abPriv = false;
            string cName, cMatter, clientBody, clientSubject;
            // Filled through the out parameter of pm.EncodeSubject for each record.
            int[] riTags = new int[5];
            bool lCreateTaskItem = false;
            // Counts the tasks removed in each deletion pass; it is reset before the done pass and
            // again before the audit pass.
            int ixDone = 0;
            bool bLogTaskNotes;
            // Comes from OrphanLookBackDays; a value of zero or less skips the audit-trail
            // deletion pass entirely.
            int nLookBackDays;

            cLogEntry = "Synchronizing TODOS:";
            if (!cfg.lEventSync || !cfg.lSyncToDos)
            {
                cResult = "Disabled";
                LogLine("\r\n" + cLogEntry.PadRight(50) + cResult);
            }
            else
            {
                try
                {
                    // Exchange to Abacus direction
                    LogLine("\r\n" + cLogEntry + "\r\nExchange to Abacus" + (cfg.nEventSync == OLSync_OneWay ? ": Setting is 1-way" : ""));

                    // An empty watermark means a full run: the query gets no lower bound, and both
                    // deletion passes after the main loop are skipped.
                    bTasksStartFresh = string.IsNullOrWhiteSpace(syncStatus.TasksLastTSProcessed);
                    if (bTasksStartFresh)
                    {
                        LogLine("Full Sync" + (bPurge ? " with Purge" : ""));
                    }
                    else
                    {
                        LogLine("Incremental Sync");
                    }

                    // The watermark is a pair: the time_stamp string plus the pk, which orders
                    // records that share one time_stamp.
                    cTSStart = syncStatus.TasksLastTSProcessed;
                    cPKStart = syncStatus.TasksLastPKProcessed.ToString();

                    string cTargetFileName = "law2";
                    string cQuery;


                    // Get tasks from the Law2 file

                    var law2Reader = new RecordSetReader(postgresDML, cTargetFileName, "", "", null);

                    // ewFilterClause is a class-level field that is appended to the law3 matter
                    // lookup below, so a matter rejected by the ews expression gives an empty
                    // matter; it is empty when ews is disabled.
                    ewFilterClause = ews.lEnabled ? " and " + ews.cEWExpression : "";
                    // With LogTODONotes set to "1", each non-private record's note text is
                    // appended to its log line.
                    bLogTaskNotes = ads.GetSysIniValue("OLSync", "LogTODONotes", "0") == "1";
                    nLookBackDays = ads.GetSysIniValue("OLSync", "OrphanLookBackDays", 30);

                    // Only two-way mode runs the Exchange-to-Abacus pass; its nO2A counters are
                    // logged right after it, and one-way mode goes straight to the
                    // Abacus-to-Exchange pass.
                    if (cfg.nEventSync == OLSync_TwoWay)
                    {
                        TODODeDupe(exchangeClient, cTSStart, bLogTaskNotes);

                        LogLine($"Synced {nO2ATODOsSynced}  Ignored {nO2ATODOsIgnored}  Added {nO2ATODOsAdded}  Deleted {nO2ATODOsDeleted}");

                        // Cancellation is checked between the two directions.
                        cancelToken?.ThrowIfCancellationRequested();
                    }

                    LogLine("\r\nAbacus to Exchange");

                    // This command is used only later, for the audit-trail query in the deletion
                    // pass.
                    chkItemCommand = ads.dbCon.CreateCommand();
                    chkItemCommand.CommandType = System.Data.CommandType.Text;

                    cQuery = "(" +
                                (ews.lEnabled ? ews.cEWExpression + " and " : "") +
                                (bTasksStartFresh ? "" : "((time_stamp > :TSStart) or (time_stamp = :TSStart and pk > :PKStart)) and ") +
                                "time_stamp <= :TSEnd and upper(time) = 'TODO')" +
                                (ToDoQryExpr == "" ? "" : " and (" + ToDoQryExpr + ")");

                    // Parameters are bound by name; TSStart and PKStart are added only when the
                    // incremental clause references them.
                    List<NpgsqlParameter> parameterCollection = new List<NpgsqlParameter>();

                    if (!bTasksStartFresh)
                    {
                        npgsqlParam = new NpgsqlParameter();
                        npgsqlParam.ParameterName = "TSStart";
                        npgsqlParam.Value = cTSStart;
                        parameterCollection.Add(npgsqlParam);
                        npgsqlParam = new NpgsqlParameter();
                        npgsqlParam.ParameterName = "PKStart";
                        // PKStart is bound from the integer field; the string cPKStart is used
                        // only for the logged copy of the query.
                        npgsqlParam.Value = syncStatus.TasksLastPKProcessed;
                        parameterCollection.Add(npgsqlParam);
                    }

                    npgsqlParam = new NpgsqlParameter();
                    npgsqlParam.ParameterName = "TSEnd";
                    npgsqlParam.Value = TSEnd;
                    parameterCollection.Add(npgsqlParam);


                    string cLockedQry;
                    //Substituting in parameter values for logging, but also setting parameters in RecordSetReader due to possibility of single quotes in strings
                    cLockedQry = cQuery.Replace(":TSStart", "'" + cTSStart + "'").Replace(":TSEnd", "'" + TSEnd + "'").Replace(":PKStart", cPKStart).Replace("select * from law2 where ", "").Replace(" order by time_stamp", "");

                    LogLine("QueryID [" + ToDoQryID + "]  Filter [" + cLockedQry + "]");
                    // Logs the Who settings that WhoFilter applies to each record in the loop
                    // below.
                    LogLine("Who settings [" + (cfg.cCalWho.Length == 0 ? "All People" : cfg.cCalWho.Trim()) + "]  Additional Who List [" + (cfg.cWhoViewList.Length == 0 ? "" : cfg.cWhoViewList.Trim()) + "]  Include blanks [" + (cfg.lViewBlanks ? "Yes" : "No") + "]  Include groups [" + (cfg.lCalViewGroups ? "Yes" : "No") + "]");
                    // Runs the configured Who list itself through WhoFilter; if that fails, the
                    // per-record filter will probably reject records the user expects to sync, so
                    // a warning is logged.
                    if (cfg.cCalWho.Length > 0 && !pm.WhoFilter(cfg, null, 1, cfg.cCalWho.Trim(), false))
                        LogLine("WARNING: Please check " + pm.mOperator.Trim() + "'s WHO settings as they're likely to exclude ToDos that would be expected to sync.");

                    law2Reader.Close();

                    // Rows come back ordered by time_stamp, so SetLastTaskProcessed moves the
                    // watermark forward as the loop proceeds.
                    law2Reader = new RecordSetReader(postgresDML, cTargetFileName, cQuery, "time_stamp", parameterCollection);

                    while (law2Reader.Read(1))
                    {
                        // Each record has its own try, so a failed record is logged and saved as
                        // the last sync error and the loop goes on to the next row, including
                        // after the exception thrown for a non-property save failure.
                        try
                        {
                            abPriv = law2Reader.FieldGet<bool>("PrvtAXS");

                            // Rows with no U_ID are skipped without moving the watermark.
                            if (string.IsNullOrWhiteSpace(law2Reader.FieldGet<string>("U_ID")))
                            {
                                continue;
                            }
                            // A record is skipped when WhoFilter rejects its Who, when isEWOK
                            // rejects its matter U_ID3, or when it is private and private events
                            // are not synced; none of these moves the watermark.
                            if (!pm.WhoFilter(cfg, null, 1, law2Reader.FieldGet<string>("Who"), false) || !isEWOK(law2Reader.FieldGet<string>("U_ID3")) ||
                                (!cfg.lPrvtEvents && abPriv))
                            {
                                continue;
                            }
                            //get associated name & matter data
                            Parameters parameters = new Parameters();
                            // Looks up the name in law1 by U_ID1 with a bound parameter;
                            // FirstOrDefault gives null when no row matches.
                            parameters.parameter.Add(new Parameter() { parameterName = $"u_id", parameterValue = law2Reader.FieldGet<string>("U_ID1") });
                            LawNames lawnames = postgresDML.Query<LawNames>($"Select * from law1 where u_id = @u_id;", parameters).FirstOrDefault();

                            parameters = new Parameters();
                            parameters.parameter.Add(new Parameter() { parameterName = $"u_id", parameterValue = law2Reader.FieldGet<string>("U_ID3") });
                            // The matter lookup in law3 carries ewFilterClause, so a matter
                            // excluded by the ews expression comes back null.
                            LawMatters lawmatters = postgresDML.Query<LawMatters>($"Select * from law3 where u_id = @u_id {ewFilterClause};", parameters).FirstOrDefault();

                            // The name is used only when U_ID1 is set and its law1 row was found;
                            // otherwise it stays empty, and the matter below follows the same
                            // rule.
                            if (!string.IsNullOrWhiteSpace(law2Reader.FieldGet<string>("U_ID1")) && lawnames != null)
                            {
                                cName = pm.LastFirst(lawnames.First, lawnames.Last, null, lawnames == null);
                            }
                            else
                            {
                                cName = "";
                            }
                            if (!string.IsNullOrWhiteSpace(law2Reader.FieldGet<string>("U_ID3")) && lawmatters != null)
                            {
                                cMatter = lawmatters.Matter;
                            }
                            else
                            {
                                cMatter = "";
                            }
                            // Build clientbody and clientsubject
                            clientBody = "";
                            // EncodeSubject builds the task subject from who, what, name, matter
                            // and a partial note, and returns the body through clientBody and the
                            // tags through riTags.
                            clientSubject = pm.EncodeSubject(out riTags, law2Reader.FieldGet<string>("Who"), law2Reader.FieldGet<string>("What"), cName, cMatter, pm.PartialNotes(law2Reader.FieldGet<string>("Note"),true), out clientBody, cfg.cCalWho, "", true);

                            // The log label is the U_ID, followed for non-private rows by the due
                            // date as yyyyMMdd, then "Who: " and "(What)", each left out when
                            // blank; private rows log only the U_ID.
                            cLogEntry = law2Reader.FieldGet<string>("U_ID") + (abPriv ? "" : " " + law2Reader.FieldGet<DateTime>("abwhen").ToString("yyyyMMdd") + " " + (law2Reader.FieldGet<string>("Who").Trim().Length == 0 ? "" : law2Reader.FieldGet<string>("Who").Trim() + ": ") + (law2Reader.FieldGet<string>("What").Trim().Length == 0 ? "" : "(" + law2Reader.FieldGet<string>("What").Trim() + ")"));
                            // Line breaks and tabs in the note become spaces so each record stays
                            // on one log line.
                            cNoteLine = (bLogTaskNotes && !abPriv ? " - " + law2Reader.FieldGet<string>("Note").Replace("\r\n", " ").Replace("\t", " ") : "");

                            lCreateTaskItem = false;

                            AbTask newTask;
                            bool syncError;

                            // Without Graph, a null search result means the search failed; break
                            // then ends the whole Abacus-to-Exchange loop with the watermark left
                            // at the last processed record.
                            if (!IsGraph)
                            {
                                AbFindItemsResults foundTasks = FindTaskUIDInMileage(exchangeClient, law2Reader.FieldGet<string>("U_ID"));
                                if (foundTasks == null)
                                {
                                    LogLine("Error searching tasks via Mileage: " + law2Reader.FieldGet<string>("U_ID") + ".");
                                    break;
                                }
                                // If the Mileage search finds nothing, BillingInformation is
                                // searched as a fallback; the assignment in the if below sets
                                // lCreateTaskItem from whichever search ran last, so a task is
                                // created only when both come up empty, and otherwise the first
                                // match is updated.
                                lCreateTaskItem = foundTasks.Count() == 0;
                                //First-time-use of an ex/O2A sync with an existing Outlook ToDo will have the Mileage field empty; Search Billing Information field instead so there are no duplicates.
                                if (lCreateTaskItem)
                                {
                                    lCreateTaskItem = false;
                                    foundTasks = FindTaskUIDInBillingInformation(exchangeClient, law2Reader.FieldGet<string>("U_ID"), true);
                                    if (foundTasks == null)
                                    {
                                        LogLine("Error searching tasks via BillingInformation: " + law2Reader.FieldGet<string>("U_ID") + ".");
                                        break;
                                    }
                                }
                                if (lCreateTaskItem = foundTasks.Count() == 0)
                                {
                                    newTask = exchangeClient.NewTask();
                                }
                                else
                                {
                                    newTask = (AbTask)foundTasks[0];
                                }
                            }
                            else
                            {
                                // With Graph, GetExchIDByUID returns the stored Exchange ID for
                                // the U_ID, and through timestamp the time_stamp saved with it.
                                string timestamp = string.Empty;
                                string exchID = ads.GetExchIDByUID(pm, "law2", law2Reader.FieldGet<string>("U_ID"), out timestamp);
                                if (string.IsNullOrEmpty(exchID))
                                {
                                    newTask = null;
                                }
                                else
                                {
                                    newTask = exchangeClient.FindTasksByExID(exchID);
                                }

                                // A found task gets the stored timestamp as its Mileage, so the
                                // newer-than check below compares the record against the
                                // time_stamp saved at its last successful sync. A missing mapping
                                // or task leads to creation with a blank Mileage.
                                if (newTask != null)
                                {
                                    lCreateTaskItem = false;
                                    newTask.BillingInformation = law2Reader.FieldGet<string>("U_ID");
                                    newTask.Mileage = timestamp;
                                }
                                else
                                {
                                    lCreateTaskItem = true;
                                    newTask = exchangeClient.NewTask();
                                    newTask.Mileage = "";
                                }
                            }

                            //Exchange targets can't sync tasks back as private.

                            if (!lCreateTaskItem && !cfg.lPrvtEvents && !IsGraph && (int)newTask.Sensitivity > 0)
                            {
                                nA2OTODOsIgnored += 1;
                                cResult = "Skipping; Exchange private taskItem";                                     
                                LogLine("  " + (cLogEntry + ":").PadRight(50) + cResult + cNoteLine);
                                syncStatus.SetLastTaskProcessed(law2Reader.FieldGet<string>("Time_Stamp"),law2Reader.FieldGet<int>("pk"));
                                continue;
                            }

                            // Skips an existing task whose Mileage holds a 14-character timestamp
                            // at least as recent as the record's Time_Stamp. A Mileage that equals
                            // the U_ID is not read as a timestamp. For equal-length digit strings
                            // the comparison follows numeric order, so a Mileage ending 0200
                            // against a record ending 0150 counts as newer, and equal values count
                            // as identical.
                            if (!lCreateTaskItem && newTask.Id.Length > 0 && !string.IsNullOrWhiteSpace(newTask.Mileage) && !newTask.Mileage.Equals(law2Reader.FieldGet<string>("U_ID")) && (newTask.Mileage?.Length == 14 && string.Compare(newTask.Mileage.Substring(0, 14), law2Reader.FieldGet<string>("Time_Stamp")) >= 0))
                            {
                                nA2OTODOsIgnored += 1;
                                if (string.Compare(newTask.Mileage.Substring(0, 14), law2Reader.FieldGet<string>("Time_Stamp")) > 0)
                                    cResult = "Skipping; Exchange taskItem is newer than Abacus TODO record";
                                else
                                    cResult = "Skipping; Exchange taskItem timestamp is identical";
                                LogLine("  " + (cLogEntry + ":").PadRight(50) + cResult + cNoteLine);
                                syncStatus.SetLastTaskProcessed(law2Reader.FieldGet<string>("Time_Stamp"), law2Reader.FieldGet<int>("pk"));
                                continue;
                            }
                            // BillingInformation is set to the U_ID, which the fallback search and
                            // both deletion passes look up later.
                            newTask.BillingInformation = law2Reader.FieldGet<string>("U_ID");
                            newTask.Subject = clientSubject;
                            newTask.DueDate = law2Reader.FieldGet<DateTime>("abwhen");

                            // A blank body is sent as null; otherwise non-printable ASCII except
                            // line breaks is stripped.
                            newTask.Body = string.IsNullOrWhiteSpace(clientBody) ? null : RemoveNonPrintableAsciiExceptLinebreaks(clientBody);
                            // Priority "1" gives High importance; every other value, including
                            // blank, gives Normal.
                            newTask.Importance = (law2Reader.FieldGet<string>("Priority").Trim() == "1" ? AbImportance.High : AbImportance.Normal);
                            if (!IsGraph)
                                newTask.Sensitivity = (abPriv ? AbSensitivity.Private : AbSensitivity.Normal);

                            // Stamping Mileage with the record's Time_Stamp is what the newer-than
                            // check compares against on later runs without Graph.
                            newTask.Mileage = law2Reader.FieldGet<string>("Time_Stamp");

                            // AlwaysOverwrite replaces the Exchange copy, lCreateTaskItem chooses
                            // creating or updating, and syncError reports a property error; a null
                            // result means the save failed.
                            AbTask resultTask = exchangeClient.TaskSaveOrUpdate(newTask, AbConflictResolutionMode.AlwaysOverwrite, lCreateTaskItem, true, out syncError);

                            if (resultTask != null)
                            {
                                if (IsGraph)
                                {
                                    // Records the Exchange ID with the record's Time_Stamp so the
                                    // next run's GetExchIDByUID finds this task and its
                                    // last-synced timestamp.
                                    ads.SaveExchID(pm, "todo", law2Reader.FieldGet<string>("U_ID"), resultTask.Id.ToString(), law2Reader.FieldGet<string>("Time_Stamp"));
                                }

                                // After a successful save the watermark moves past this record, so
                                // incremental runs don't resend it.
                                syncStatus.SetLastTaskProcessed(law2Reader.FieldGet<string>("Time_Stamp"),law2Reader.FieldGet<int>("pk"));
                                if (lCreateTaskItem)
                                {
                                    nA2OTODOsAdded += 1;
                                }
                                else
                                {
                                    nA2OTODOsSynced += 1;
                                }
                                cResult = (lCreateTaskItem ? "Added" : "Done");
                                LogLine("  " + (cLogEntry + ":").PadRight(50) + cResult + cNoteLine);
                            }
                            else
                            {
                                nA2OTODOsIgnored += 1;
                                bCriticalSyncError = true; //Only bubble up errors like network, access, credentials -- not missed conflicting task changes (a try next time thing).
                                cResult = "(!) " + (lCreateTaskItem ? "Error adding ToDo to Exchange." : "Error saving ToDo to Exchange.") + (syncError ? " Property error." : "");
                                LogLine("  " + (cLogEntry + ":").PadRight(50) + cResult + cNoteLine);
                                // A failure that is not a property error is thrown before the
                                // progress marker moves, and the marker is held there for the rest
                                // of this run. The record is then retried on the next incremental run.
                                if (!syncError) {
                                    syncStatus.IgnoreFurtherLastTaskProcessed = true;
                                    throw new Exception(cResult + " " + cLogEntry);
                                }
                                // After a property error the watermark still advances, so later
                                // incremental runs pass over this record unless it comes back into
                                // the time_stamp range.
                                syncStatus.SetLastTaskProcessed(law2Reader.FieldGet<string>("Time_Stamp"), law2Reader.FieldGet<int>("pk"));
                            }
                        }
                        catch (NpgsqlException e)
                        {
                            // A database error on one record is formatted by AdsErrorMsg, and the
                            // status is saved right away so the error is recorded even if the run
                            // stops later.
                            string cErrMsg = ads.AdsErrorMsg(e, "ExchangeSyncUser.SyncUserToDos()");
                            LogError(cErrMsg);
                            syncStatus.SetLastSyncError(cErrMsg);
                            ads.SaveSyncStatus(pm.mOperator, syncStatus);
                        }
                        catch (Exception e)
                        {
                            string cErrMsg = "ExchangeSyncUser.SyncUserToDos() error\r\n" + pm.ErrorMsg(e);
                            LogError(cErrMsg);
                            syncStatus.SetLastSyncError(cErrMsg);
                            ads.SaveSyncStatus(pm.mOperator, syncStatus);
                        }
                        curExchTaskItem = null;
                        // Cancellation is checked after each record that reaches the end of the
                        // loop body; rows left through continue skip this check.
                        cancelToken?.ThrowIfCancellationRequested();
                    }
                    
                    // Saves the watermark reached by the main pass before the deletion passes
                    // begin.
                    ads.SaveSyncStatus(pm.mOperator, syncStatus);

                    law2Reader.Close();
                    law2Reader = null;

                    // remove any completed ToDos if this isn't a fresh Sync
                    if (!bTasksStartFresh)
                    {
                        // The done pass keeps its own watermark, TasksDoneLastTSProcessed; when it
                        // is empty, the pass starts from cTSStart, the task watermark as it was
                        // before this run.
                        bool bDoDoneStartFresh = string.IsNullOrWhiteSpace(syncStatus.TasksDoneLastTSProcessed);
                        LogLine("Starting deletion of Done ToDos. ( " +
                            (bDoDoneStartFresh ? "full" : "since " + syncStatus.TasksDoneLastTSProcessed) + " )");

                        cQuery = "(time_stamp > :TSStart and (upper(status) = 'D'" +
                            (cfg.lPurgeOFFCal ? " or upper(status) = 'OFF'" : "") +
                            ") and time_stamp <= :TSEnd and upper(time) = 'TODO')";

                        parameterCollection = new List<NpgsqlParameter>();
                        npgsqlParam = new NpgsqlParameter();
                        npgsqlParam.ParameterName = "TSStart";
                        npgsqlParam.Value = bDoDoneStartFresh ? cTSStart : syncStatus.TasksDoneLastTSProcessed;
                        parameterCollection.Add(npgsqlParam);

                        npgsqlParam = new NpgsqlParameter();
                        npgsqlParam.ParameterName = "TSEnd";
                        npgsqlParam.Value = TSEnd;
                        parameterCollection.Add(npgsqlParam);

                        //Substituting in parameter values for logging, but also setting parameters in RecordSetReader due to possibility of single quotes in strings
                        cLockedQry = cQuery.Replace(":TSStart", "'" + cTSStart + "'").Replace(":TSEnd", "'" + TSEnd + "'").Replace(":PKStart", cPKStart).Replace("select * from law2 where ", "").Replace(" order by time_stamp", "");
                        LogLine("Query used for DONE purging [" + cLockedQry + "]");

                        law2Reader = new RecordSetReader(postgresDML, cTargetFileName, cQuery, "time_stamp", parameterCollection);
                        ixDone = 0;
                        int bSaveStatusEveryRec = 0;
                        while (law2Reader.Read(1))
                        {
                            bool bItemFound = false;
                            curExchTaskItem = null;
                            // Without Graph, the first BillingInformation match is deleted; with
                            // Graph, the stored Exchange ID is looked up and the item is deleted
                            // through exchangeClient.
                            if (!IsGraph)
                            {
                                AbFindItemsResults foundTasks = FindTaskUIDInBillingInformation(exchangeClient, law2Reader.FieldGet<string>("U_ID"), false);
                                if (foundTasks != null && foundTasks.Count() > 0)
                                {
                                    curExchTaskItem = (AbTask)foundTasks[0];
                                    curExchTaskItem.Delete();
                                    bItemFound = true;
                                }
                            }
                            else
                            {
                                string exchangeItemTimestamp = string.Empty;
                                string exchangeAppointmentId = ads.GetExchIDByUID(pm, "law2", law2Reader.FieldGet<string>("U_ID"), out exchangeItemTimestamp);
                                if (!string.IsNullOrEmpty(exchangeAppointmentId))
                                {
                                    curExchTaskItem = exchangeClient.FindTasksByExID(exchangeAppointmentId);
                                    if (curExchTaskItem != null)
                                    {
                                        exchangeClient.DeleteItem(curExchTaskItem, false);
                                        bItemFound = true;
                                    }
                                }
                            }
                            if (bItemFound)
                            {
                                // With Graph, each deleted task's mapping row is removed at once;
                                // a failure there is only logged and does not stop the pass.
                                if (IsGraph)
                                {
                                    List<string> graphIdsToDelete = new List<string>();
                                    graphIdsToDelete.Add(law2Reader.FieldGet<string>("U_ID"));
                                    try
                                    {
                                        ads.RemoveFromLawGraph("law2", pm.mOperator, pm.cEmailAddress, graphIdsToDelete.ToArray());
                                    }
                                    catch (Exception e)
                                    {
                                        LogLine("LawGraph for TODOS marked Done error\r\n" + pm.ErrorMsg(e));
                                    }
                                }

                                cLogEntry = law2Reader.FieldGet<string>("U_ID") + (abPriv ? "" : " " + law2Reader.FieldGet<DateTime>("abwhen").ToString("yyyyMMdd") + " " + (law2Reader.FieldGet<string>("Who").Trim().Length == 0 ? "" : law2Reader.FieldGet<string>("Who").Trim() + ": ") + (law2Reader.FieldGet<string>("What").Trim().Length == 0 ? "" : "(" + law2Reader.FieldGet<string>("What").Trim() + ")"));
                                cNoteLine = (bLogTaskNotes && !abPriv ? " - " + law2Reader.FieldGet<string>("Note").Replace("\r\n", " ").Replace("\t", " ") : "");

                                // The section heading is logged once, before the first deleted
                                // task.
                                if (ixDone == 0)
                                {
                                    LogLine("\r\nTODOS marked " + (cfg.lPurgeOFFCal ? "DONE or OFF" : "DONE") + " in Abacus removed from Exchange:");
                                }
                                LogLine("  " + (cLogEntry + ": ").PadRight(50) + "Done" + cNoteLine);
                                ixDone++;
                            }
                            curExchTaskItem = null;
                            // The done watermark advances for every row, whether or not a matching
                            // task existed.
                            syncStatus.SetLastTaskDoneProcessed(law2Reader.FieldGet<string>("Time_Stamp"), law2Reader.FieldGet<int>("pk"));
                            cancelToken?.ThrowIfCancellationRequested();
                            // Saves the status every 100 rows to limit rework after an
                            // interruption; for 250 rows it saves after rows 100 and 200. The save
                            // after the loop happens only when something was deleted, and the
                            // audit pass saves again at its end.
                            if (++bSaveStatusEveryRec >= 100)
                            {
                                bSaveStatusEveryRec = 0;
                                ads.SaveSyncStatus(pm.mOperator, syncStatus);
                            }
                        }

                        if (ixDone > 0)
                        {
                            ads.SaveSyncStatus(pm.mOperator, syncStatus);
                            nA2OTODOsDeleted += ixDone;
                            LogLine($"Deleted {ixDone}");
                        }
                        if (nLookBackDays > 0)
                        {
                            law2Reader.Close();
                            law2Reader = null;
                            DateTime dtLookBack = pm.TS2DT(TSEnd).AddDays(nLookBackDays * -1);
                            // With no audit watermark, the window starts 8 hours before TSEnd;
                            // otherwise it starts at the saved TasksLastAuditTSProcessed. TSEnd is
                            // always the bottom of the window.
                            DateTime dtAuditTop = (string.IsNullOrWhiteSpace(syncStatus.TasksLastAuditTSProcessed) ? pm.TS2DT(TSEnd).AddHours(-8) : pm.TS2DT(syncStatus.TasksLastAuditTSProcessed));
                            DateTime dtAuditBottom = (pm.TS2DT(TSEnd));
                            List<string> deletedIDs = new List<string>(); //For cloud mode

                            chkItemCommand.Parameters.Clear();

                            // Reads law2 deletions from lawaudittrail, oldest first; the window's
                            // start is exclusive and its end inclusive.
                            chkItemCommand.CommandText = "select u_id, data from lawaudittrail where lower(tablename)='law2' and action='D' and " +
                                (bTasksStartFresh ? "modifieddate > :LookBack" : "modifieddate > :TopScope and modifieddate <= :BottomScope") + " order by modifieddate asc";

                            if (bTasksStartFresh)
                            {
                                npgsqlParam = new NpgsqlParameter();
                                npgsqlParam.ParameterName = "LookBack";
                                npgsqlParam.Value = dtLookBack;
                                chkItemCommand.Parameters.Add(npgsqlParam);
                            }
                            else
                            {
                                npgsqlParam = new NpgsqlParameter();
                                npgsqlParam.ParameterName = "TopScope";
                                npgsqlParam.Value = dtAuditTop;
                                chkItemCommand.Parameters.Add(npgsqlParam);

                                npgsqlParam = new NpgsqlParameter();
                                npgsqlParam.ParameterName = "BottomScope";
                                npgsqlParam.Value = dtAuditBottom;
                                chkItemCommand.Parameters.Add(npgsqlParam);
                            }

                            // audittrail_rdr is a class-level field that is closed in the finally
                            // block, so it is released even when the pass throws.
                            audittrail_rdr = chkItemCommand.ExecuteReader();
                            chkItemCommand.Parameters.Clear();

                            ixDone = 0;
                            while (audittrail_rdr.Read())
                            {
                                bool bItemFound = false;
                                // The audit data is parsed into a Hashtable that is read below
                                // under upper-case keys such as WHO, WHEN and NOTE.
                                Hashtable FieldValues = pm.DataFromAuditTrail(audittrail_rdr.FieldGet<string>("data"));
                                curExchTaskItem = null;
                                if (!IsGraph)
                                {
                                    // Audit rows carry no time filter here, so every deleted law2
                                    // row is looked up in Exchange, and only the ones that match a
                                    // task are removed.
                                    AbFindItemsResults foundTasks = FindTaskUIDInBillingInformation(exchangeClient, audittrail_rdr.FieldGet<string>("U_ID"), false);
                                    if (foundTasks != null && foundTasks.Count() > 0)
                                    {
                                        curExchTaskItem = (AbTask)foundTasks[0];
                                        curExchTaskItem.Delete();
                                        bItemFound = true;
                                    }
                                }
                                else
                                {
                                    string exchangeItemTimestamp = string.Empty;
                                    string exchangeAppointmentId = ads.GetExchIDByUID(pm, "law2", audittrail_rdr.FieldGet<string>("U_ID"), out exchangeItemTimestamp);
                                    if (!string.IsNullOrEmpty(exchangeAppointmentId))
                                    {
                                        AbTask result = exchangeClient.FindTasksByExID(exchangeAppointmentId);
                                        if (result != null)
                                        {
                                            exchangeClient.DeleteItem(result, false);
                                            bItemFound = true;
                                        }
                                    }
                                }
                                if (bItemFound)
                                {
                                    // Graph IDs are collected so the mappings can be removed in
                                    // one batch after the loop.
                                    if (IsGraph)
                                        deletedIDs.Add(audittrail_rdr.FieldGet<string>("U_ID"));
                                    string cWho = FieldValues.ContainsKey("WHO") ? (string)FieldValues["WHO"] : "";
                                    // WHEN defaults to eight spaces and falls back to ABWHEN when
                                    // WHEN is missing; dashes are stripped below so the date
                                    // matches the yyyyMMdd form of the other log lines.
                                    string cWhen = FieldValues.ContainsKey("WHEN") ? (string)FieldValues["WHEN"] : "        ";
                                    if (!FieldValues.ContainsKey("WHEN") && FieldValues.ContainsKey("ABWHEN"))
                                    {
                                        cWhen = (string)FieldValues["ABWHEN"];
                                    }
                                    string cWhat = FieldValues.ContainsKey("WHAT") ? (string)FieldValues["WHAT"] : "";
                                    string cNote = FieldValues.ContainsKey("NOTE") ? (string)FieldValues["NOTE"] : "";
                                    // The row counts as private only when PRVTAXS is stored as the
                                    // exact string "true".
                                    abPriv = FieldValues.ContainsKey("PRVTAXS") && (string)FieldValues["PRVTAXS"] == "true";

                                    cLogEntry = audittrail_rdr.FieldGet<string>("U_ID") + (abPriv ? "" : " " + cWhen.Replace("-", "") + " " + cWho.Trim() + ": (" + cWhat.Trim() + ")");
                                    cNoteLine = (bLogTaskNotes && !abPriv ? " - " + cNote.Replace("\r\n", " ").Replace("\t", " ") : "");

                                    if (ixDone == 0)
                                    {
                                        LogLine("\r\nTODOs deleted in Abacus removed from Exchange:");
                                    }
                                    LogLine("  " + (cLogEntry + ": ").PadRight(50) + "Done" + cNoteLine);
                                    ixDone++;
                                }
                                curExchTaskItem = null;
                            }
                            if (ixDone > 0)
                            {
                                nA2OTODOsDeleted += ixDone;
                                LogLine($"Deleted {ixDone}");
                            }
                            // The audit watermark moves to TSEnd whether or not anything was
                            // deleted, so the next run's window starts here.
                            syncStatus.TasksLastAuditTSProcessed = TSEnd;
                            ads.SaveSyncStatus(pm.mOperator, syncStatus);

                            // One batch call removes all mappings for the deleted Graph tasks; a
                            // failure is only logged.
                            if (IsGraph && deletedIDs.Count > 0)
                            {
                                try
                                {
                                    ads.RemoveFromLawGraph("law2", pm.mOperator, pm.cEmailAddress, deletedIDs.ToArray());
                                }
                                catch (Exception e)
                                {
                                    LogLine("LawGraph for Tasks clean-up error\r\n" + pm.ErrorMsg(e) + "\r\n");
                                }
                            }
                        }
                    }
                    // Logs the class-level Abacus-to-Exchange counters accumulated by the passes
                    // above.
                    LogLine($"Synced {nA2OTODOsSynced}  Ignored {nA2OTODOsIgnored}  Added {nA2OTODOsAdded}  Deleted {nA2OTODOsDeleted}");
                    // The reader is already null when the audit pass ran; otherwise the done-pass
                    // reader is still open and is closed here.
                    law2Reader?.Close();
                }
                catch (NpgsqlException e)
                {
                    // A database error outside the per-record handling ends the remaining passes;
                    // the error is saved as the last sync error together with the current
                    // watermarks.
                    string cErrMsg = ads.AdsErrorMsg(e, "Synchronizing ToDos");
                    LogLine(cErrMsg);
                    syncStatus.SetLastSyncError(cErrMsg);
                    ads.SaveSyncStatus(pm.mOperator, syncStatus);
                }
                catch (Exception e)
                {
                    // On a requested cancellation the progress so far is saved and the exception
                    // is rethrown to the caller; any other exception is logged and saved but not
                    // rethrown.
                    if (e is System.OperationCanceledException && cancelToken?.IsCancellationRequested == true)
                    {
                        ads.SaveSyncStatus(pm.mOperator, syncStatus);
                        throw;
                    }
                    string cErrMsg = "Error synchronizing ToDos\r\n" + pm.ErrorMsg(e);
                    LogLine(cErrMsg);
                    syncStatus.SetLastSyncError(cErrMsg);
                    ads.SaveSyncStatus(pm.mOperator, syncStatus);
                }
                finally
                {
                    // The audit reader is closed on every path, including errors and cancellation.
                    audittrail_rdr?.Close();
                }
            }
        }
    }
}
