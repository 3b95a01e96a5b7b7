/*
 * Copies name records from the law1 table into Exchange contacts, and removes contacts whose names
 * were deleted from law1. When two-way mode is on, NameDeDupe runs first for the
 * Exchange-to-Abacus direction. Then law1 rows changed since the saved time_stamp and pk, up to
 * TSEnd, are read one at a time. Each row is matched to a contact through Mileage, then
 * BillingInformation, filled in, saved, and recorded as progress in syncStatus. A pass over
 * lawaudittrail then deletes the contacts of removed names. InitSVHash and InitPhoneHash turn
 * column names into positions from the shared names_rdr, so that reader must be open when they are
 * called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading;

using Newtonsoft.Json.Linq;
using Npgsql;
using NpgsqlTypes;

namespace TeltaLix
{
    public partial class ExchangeSyncUser
    {
        /// <summary>
        /// Works in three stages: the optional two-way pass, the Abacus-to-Exchange pass, and the
        /// deletion pass. An error on one record is logged and the loop moves on to the next
        /// record. Cancellation is saved to syncStatus and rethrown. Other errors at this level are
        /// logged and stored as the last sync error, but not rethrown. NameQryID is only logged,
        /// and DateFormat formats note dates.
        /// </summary>
        private void SyncUserNames(string TSEnd, string NameQryID, string NameQryExpr,  // parameters from Multi record for the query mentioned
                                   string DateFormat, ExchangeClientBase exchangeClient)
        {
            bool bNameQryChg;
            bool bPrivate;
            bool bPurge = false;
            AbContact newitem;

            NpgsqlCommand cmd;
            NpgsqlParameter auparam;

            string cMsg = "";
            string cRes = "";
            string cPhone1 = "";
            string synclogPrvtNotes = "";

            int nNotes;

            string cFirst = "";
            string cLast = "";
            string c = "";     // company, aka our label1
            string p = "";     // MBX_PRIVATE, aka our label2
            string s = "";     // mbx_safe, aka our label3
            string t = "";     // mbx_trust, aka our label4
            bool bSV_PreNup;
            bool bSV_AgeSpouse;
            bool bSV_DriversLic;
            string cPhone;

            bool bUpdatedItem;
            bool bItemIDIsNew;

            // A value of zero or less skips the whole deletion pass. The default is 30.
            int nOrphanLookBackDays;
            int nWasDeletedInAbacus;

            cMsg = "Synchronizing Names:";
            // When sync is disabled, only one status line is logged and nothing else happens.
            if (!cfg.lNameSync || cfg.nNameSync == OLSync_None)
            {
                cRes = "Disabled";
                LogLine("\r\n" + cMsg.PadRight(50) + cRes);
            }
            else
            {
                try
                {
                    LogLine("\r\n" + cMsg + "\r\n" + "Exchange to Abacus" + (cfg.nNameSync == OLSync_OneWay ? ": Setting is 1-way" : ""));

                    // An empty saved timestamp means a full sync. The name query then has no lower
                    // bound, and the deletion pass searches a fixed look-back window instead of
                    // the audit range since the last run.
                    bNameQryChg = String.IsNullOrWhiteSpace(syncStatus.ContactsLastTSProcessed);

                    if (bNameQryChg) {
                        LogLine("Full Sync" + (bPurge ? " with Purge" : ""));
                    } else {
                        LogLine("Incremental Sync");
                    }
                    // Resume point: rows are skipped up to and including this time_stamp and pk
                    // pair.
                    string last_ts = syncStatus.ContactsLastTSProcessed;
                    int last_pk = syncStatus.ContactsLastPKProcessed;

                    // This reader has no filter or order. InitSVHash and InitPhoneHash read column
                    // positions from it, and it is closed before the real query is opened.
                    names_rdr = new RecordSetReader(postgresDML, "law1", "", "", null);
                    // When the LogNameNotes ini value is "1" and at least one note is configured,
                    // each log line shows the contact's notes on one line.
                    bool bNameNotes = LawSysIniManager.GetSysIniValue<String>(lawsysini, "OLSync", "LogNameNotes", "0") == "1" && (cfg.nNumNotes > 0);
                    nOrphanLookBackDays = LawSysIniManager.GetSysIniValue<int>(lawsysini, "OLSync", "OrphanLookBackDays", 30);

                    // Both tables hold column positions, with -1 marking a missing column.
                    // Positions found on this reader are reused on the filtered law1 reader below.
                    Hashtable irec = InitSVHash();
                    Hashtable ichr = InitPhoneHash();
                    // Each flag is true only when all three columns it needs exist in law1. The
                    // flags are passed to NameDeDupe.
                    bSV_PreNup = (int)irec["PreNup"] > -1 && (int)irec["WorkLabel2"] > -1 && (int)irec["WorkLabel3"] > -1;
                    bSV_AgeSpouse = (int)irec["AgeSpouse"] > -1 && (int)irec["WorkLabel3"] > -1 && (int)irec["WorkLabel4"] > -1;
                    bSV_DriversLic = (int)irec["DriversLic"] > -1 && (int)irec["WorkLabel2"] > -1 && (int)irec["WorkLabel3"] > -1;

                    // Only two-way mode runs the Exchange-to-Abacus pass, and its nO2A counters
                    // are logged once it finishes.
                    if (cfg.nNameSync == OLSync_TwoWay) {
                        // Remove Duplicate names already in the Contacts
                        NameDeDupe(exchangeClient, last_ts, ichr, irec, bSV_PreNup, bSV_AgeSpouse, bSV_DriversLic);

                        LogLine(string.Format("Synced {0}  Ignored {1}  Added {2}  Deleted {3}",
                                        nO2ANamesSynced, nO2ANamesIgnored, nO2ANamesAdded, nO2ANamesDeleted));

                        // Throws OperationCanceledException. The outer catch saves syncStatus and
                        // rethrows it.
                        ref CancellationToken? token = ref cancelToken;
                        if (token.HasValue) token.GetValueOrDefault().ThrowIfCancellationRequested();
                    }

                    LogLine("\r\nAbacus to Exchange");
                    // This command is used only later, for the lawaudittrail query. The name
                    // records come from RecordSetReader.
                    cmd = ads.dbCon.CreateCommand();
                    cmd.CommandType = CommandType.Text;

                    names_rdr.Close();
                    names_rdr = null;

                    // The filter is ANDed with the stored query expression. Records come back
                    // ordered by time_stamp, then pk, so progress saved per record only ever moves forward.
                    string name_qry = "(" + (bNameQryChg ? "" : "((time_stamp > :TSStart) or (time_stamp = :TSStart and pk > :PKStart)) and ") + "time_stamp <= :TSEnd)" + (NameQryExpr == "" ? "" : " and (" + NameQryExpr + ")");
                    List<NpgsqlParameter> names_data = new List<NpgsqlParameter>();

                    // TSStart and PKStart are added only for incremental sync, because the
                    // full-sync filter does not use them.
                    if (!bNameQryChg)
                    {
                        auparam = new NpgsqlParameter();
                        auparam.ParameterName = "TSStart";  // last time_stamp used for namesqry
                        auparam.Value = last_ts;
                        names_data.Add(auparam);

                        auparam = new NpgsqlParameter();
                        auparam.ParameterName = "PKStart";  // last pk processed at that time_stamp
                        auparam.Value = last_pk;
                        names_data.Add(auparam);
                    }

                    auparam = new NpgsqlParameter();
                    auparam.ParameterName = "TSEnd";  // this sync's 'last scanned' time stamp
                    auparam.Value = TSEnd;
                    names_data.Add(auparam);

                    // This text is built only for the log, with the values inlined. The reader
                    // receives name_qry and the parameter list.
                    string qry = name_qry.Replace(":TSStart", "'" + last_ts + "'")
                                         .Replace(":TSEnd", "'" + TSEnd + "'")
                                         .Replace(":PKStart", last_pk.ToString());
                    LogLine("QueryID [" + NameQryID + "]  Filter [" + qry + "]");

                    cmd.Parameters.Clear();
                    names_rdr = new RecordSetReader(postgresDML, "law1", name_qry, "time_stamp", names_data);
                    while (names_rdr.Read(1))
                    {
                        try
                        {
                            // Class is compared after trimming and upper-casing, so " private"
                            // also counts as private. A row with a blank U_ID is skipped without
                            // moving progress.
                            bPrivate = names_rdr.FieldGet<string>("class").Trim().ToUpper().Equals("PRIVATE");
                            if (names_rdr.FieldGet<string>("U_ID").Trim().Length == 0)
                                continue;

                            // Private names are handled only when lPrvtNames is on. Otherwise the
                            // row is passed over without a log line and without moving progress.
                            if (cfg.lPrvtNames || !bPrivate)
                            {
                                // The log label shows only the U_ID for private names, so their
                                // names stay out of the log.
                                cMsg = names_rdr.FieldGet<string>("U_ID") + " " + (bPrivate ? "" : pm.LastFirst(names_rdr, 55).Trim());
                                cRes = "";
                                bItemIDIsNew = false;
                                // find the Contact in Exchange which matches this Abacus Name Table Record
                                AbFindItemsResults contacts = FindContactUIDInMileage(exchangeClient, names_rdr.FieldGet<string>("U_ID"));
                                // A failed search (null, not an empty result) ends the whole loop.
                                // The status is still saved and the deletion pass still runs, and
                                // the remaining rows are read again on the next run.
                                if (contacts == null)
                                {
                                    LogLine("Error searching contacts via Mileage: " + names_rdr.FieldGet<string>("U_ID") + ".");
                                    break;
                                }

                                // When nothing in Mileage matches, the lookup falls back to
                                // BillingInformation. bItemIDIsNew is decided again afterwards
                                // from whichever result is in use.
                                if (bItemIDIsNew = (contacts.Count() == 0))
                                {
                                    bItemIDIsNew = false;
                                    contacts = FindContactUIDInBillingInformation(exchangeClient, names_rdr.FieldGet<string>("U_ID"));
                                    if (contacts == null)
                                    {
                                        LogLine("Error searching contacts via BillingInformation: " + names_rdr.FieldGet<string>("U_ID") + ".");
                                        break;
                                    }
                                }

                                // With no match a new contact is created. With several matches
                                // only the first one is updated.
                                if (bItemIDIsNew = (contacts.Count() == 0))
                                    newitem = exchangeClient.NewContact();
                                else
                                    newitem = contacts[0] as AbContact;

                                // Up to nNumNotes lawnotes rows are joined, newest-first only if
                                // the database happens to return them that way, since the query
                                // has no ORDER BY. With nNumNotes 3, the third note brings nNotes
                                // to 0 and the loop stops. With 0, one note is still taken,
                                // because the check runs after the decrement.
                                nNotes = cfg.nNumNotes;
                                synclogPrvtNotes = "";
                                Parameters param = new Parameters();
                                param.parameter.Add(new Parameters.Parameter { parameterName = "u_id", parameterValue = names_rdr.FieldGet<string>("U_ID") });
                                List<LawNotes> lawnote_recs = postgresDML.Query<LawNotes>("Select * from lawnotes where u_id1 = @u_id;", param);
                                if (lawnote_recs != null)
                                {
                                    foreach (LawNotes rec in lawnote_recs)
                                    {
                                        // A note with no date shows a blank date mask instead of a
                                        // formatted date.
                                        string cDate = rec.AbWhen == null ? "  /  /    " : Convert.ToDateTime(rec.AbWhen).ToString(DateFormat, CultureInfo.InvariantCulture);
                                        string cTime = pm.EveTime2ap(rec.Time, false);
                                        string cType = rec.Type.Trim();
                                        string cNotes = pm.PartialNotes(rec, true);

                                        if (synclogPrvtNotes.Length > 0)
                                        {
                                            synclogPrvtNotes += "\r\n";
                                        }
                                        synclogPrvtNotes += cDate + " " + cTime + " " + cType + ": " + cNotes;
                                        nNotes--;
                                        if (nNotes < 1)
                                            break;
                                    }
                                }

                                // cPhone1 serves here as the log suffix: the notes flattened onto
                                // one line, left out for private names.
                                cPhone1 = (bNameNotes && !bPrivate) ? " - " + synclogPrvtNotes.Replace("\r\n", " ").Replace("\t", " ") : "";

                                // An existing contact marked sensitive in Exchange is not
                                // overwritten while private sync is off. Progress still moves
                                // forward, so the row is not tried again.
                                if (!bItemIDIsNew && !cfg.lPrvtNames && newitem.Sensitivity > 0)
                                {
                                    nA2ONamesIgnored++;
                                    cRes = "Skipping; Exchange private contactItem";

                                    LogLine("  " + (cMsg + ":").PadRight(50) + cRes + cPhone1);
                                    syncStatus.SetLastContactProcessed(names_rdr.FieldGet<string>("Time_Stamp"), names_rdr.FieldGet<int>("pk"));
                                    continue;
                                }

                                // This check runs only for an existing contact whose Mileage holds
                                // something other than the U_ID. The save below writes the record's
                                // Time_Stamp into Mileage, so a 14 character Mileage is taken to
                                // be that stamp.
                                if (!bItemIDIsNew && newitem.Id.ToString().Length > 0 && newitem.Mileage != null && !newitem.Mileage.Equals(names_rdr.FieldGet<string>("U_ID")))
                                {
                                    // A Mileage value whose length is not 14 is not compared at
                                    // all, so the contact is overwritten. When it is 14 characters
                                    // and sorts equal to or after the row's stamp, the row is
                                    // skipped and progress moves forward.
                                    if (newitem.Mileage.Length == 14 &&
                                        (string.Compare(newitem.Mileage.Substring(0, 14), names_rdr.FieldGet<string>("Time_Stamp")) >= 0))
                                    {
                                        nA2ONamesIgnored++;
                                        if (string.Compare(newitem.Mileage.Substring(0, 14), names_rdr.FieldGet<string>("Time_Stamp")) > 0)
                                            cRes = "Skipping; Exchange contactItem is newer than Abacus Name record";
                                        else
                                            cRes = "Skipping; Exchange contactItem timestamp is identical";
                                        LogLine("  " + (cMsg + ":").PadRight(50) + cRes + cPhone1);
                                        syncStatus.SetLastContactProcessed(names_rdr.FieldGet<string>("Time_Stamp"), names_rdr.FieldGet<int>("pk"));
                                        continue;
                                    }
                                }

                                newitem.SetCustomerID(names_rdr.FieldGet<string>("U_ID"));

                                // The address is trimmed and lower-cased. A blank address clears
                                // the Exchange value.
                                if (names_rdr.FieldGet<string>("email").Trim().Length > 0)
                                    newitem.EmailAddresses[AbEmailAddressKey.EmailAddress1] = names_rdr.FieldGet<string>("email").Trim().ToLower();
                                else
                                    newitem.EmailAddresses[AbEmailAddressKey.EmailAddress1] = null;

                                cFirst = names_rdr.FieldGet<string>("First").Trim();
                                // Blank names are set to null, so the Exchange field is cleared
                                // rather than set to an empty string.
                                newitem.GivenName = cFirst == "" ? null : cFirst;

                                cLast = names_rdr.FieldGet<string>("Last").Trim();
                                newitem.Surname = cLast == "" ? null : cLast;

                                // cRes briefly holds the trimmed, upper-cased class for
                                // SetPMCategory. It is set again before anything is logged.
                                cRes = names_rdr.FieldGet<string>("class").Trim().ToUpper();
                                newitem.SetPMCategory(ClassList, cRes);

                                newitem.Sensitivity = bPrivate ? AbSensitivity.Private : AbSensitivity.Normal;

                                // The contact body is always replaced by the collected notes. With
                                // no notes it is cleared, so any other body text in Exchange is
                                // lost.
                                newitem.Body = (synclogPrvtNotes == "") ? null : RemoveNonPrintableAsciiExceptLinebreaks(synclogPrvtNotes);

                                // Gives the company plus three label lines. Company goes to
                                // CompanyName and the labels make up the street.
                                ParseLabelFields(names_rdr, out c, out p, out s, out t, (int)irec["Company"]);
                                newitem.CompanyName = c;

                                AbPhysicalAddressKey wherePhys = AbPhysicalAddressKey.Business;
                                bool bSkipPhysical = false;
                                // Address type 1 writes the Home address and 2 the Business
                                // address. Any other value leaves every physical address
                                // untouched.
                                if (cfg.nAddressType == 1)
                                {
                                    wherePhys = AbPhysicalAddressKey.Home;
                                }
                                else if (cfg.nAddressType == 2)
                                {
                                    wherePhys = AbPhysicalAddressKey.Business;
                                }
                                else
                                    bSkipPhysical = true;

                                if (!bSkipPhysical)
                                {
                                    AbPhysicalAddress newPhysical = newitem.PhysicalAddresses[wherePhys];
                                    // Labels "A ", "B" and "" give the street "A\r\nB": the first
                                    // label is trimmed, and later labels are added on new lines
                                    // only when non-empty.
                                    newPhysical.Street = p.Trim() + (s.Length > 0 ? "\r\n" + s : "") + (t.Length > 0 ? "\r\n" + t : "");
                                    newPhysical.City = names_rdr.FieldGet<string>("City").Trim();
                                    newPhysical.PostalCode = names_rdr.FieldGet<string>("Zip").Trim();
                                    newPhysical.State = names_rdr.FieldGet<string>("State").Trim();
                                }

                                newitem.FileAs = pm.LastFirst(names_rdr, 55).Trim();

                                // Maps keys from InitPhoneHash to Exchange phone slots. The two
                                // extra phones are added only when their configured names parse as
                                // AbPhoneNumberKey names, matched case-sensitively.
                                Dictionary<string, AbPhoneNumberKey> phones = new Dictionary<string, AbPhoneNumberKey> {
                                    { "DayPhone", AbPhoneNumberKey.BusinessPhone },
                                    { "EvePhone", AbPhoneNumberKey.HomePhone },
                                    { "Phone3", AbPhoneNumberKey.BusinessFax },
                                    { "Phone4", AbPhoneNumberKey.MobilePhone },
                                };
                                if (cfg.cOtherPhoneName1.Length > 0 && Enum.TryParse(cfg.cOtherPhoneName1, false, out AbPhoneNumberKey other1))
                                    phones["OtherPhone1"] = other1;
                                if (cfg.cOtherPhoneName2.Length > 0 && Enum.TryParse(cfg.cOtherPhoneName2, false, out AbPhoneNumberKey other2))
                                    phones["OtherPhone2"] = other2;
                                foreach (var phone in phones)
                                {
                                    // A position of -1 means the configured column is not in law1,
                                    // and that Exchange phone is left as it is.
                                    if ((int)ichr[phone.Key] > -1)
                                    {
                                        cPhone = names_rdr.FieldGet<string>((int)ichr[phone.Key]).Trim();
                                        // The empty input mask and a blank value both clear the
                                        // phone in Exchange.
                                        if (cPhone == "(   )   -" || cPhone == "")
                                        {
                                            newitem.PhoneNumbers[phone.Value] = null;
                                        }
                                        else
                                        {
                                            // A space is added after the area code:
                                            // "(555)123-4567" becomes "(555) 123-4567". A value
                                            // with no ")" or nothing after it is kept as is.
                                            int p1pos = cPhone.IndexOf(")");
                                            if (p1pos > -1 && cPhone.Length > p1pos + 1 && cPhone.Substring(p1pos + 1, 1) != " ") {
                                                cPhone = cPhone.Insert(p1pos + 1, " ");
                                            }
                                            newitem.PhoneNumbers[phone.Value] = cPhone;
                                        }
                                    }
                                }

                                // This stamp is what the Mileage check above compares against on later runs to
                                // tell whether the contact was changed since.
                                newitem.Mileage = names_rdr.FieldGet<string>("Time_Stamp");
                                // Overwrites any conflicting change on the Exchange side.
                                // bItemIDIsNew decides between create and update, and a null
                                // result means the save failed.
                                AbContact sItem = exchangeClient.ContactSaveOrUpdate(newitem, AbConflictResolutionMode.AlwaysOverwrite,
                                                bItemIDIsNew, true, out bUpdatedItem);

                                if (sItem != null)
                                {
                                    if (IsGraph)
                                    {
                                        // Only the Graph client keeps a stored map from U_ID to
                                        // contact id. The delete pass uses it again when a contact is
                                        // removed.
                                        ads.SaveExchID(pm, "contact", names_rdr.FieldGet<string>("U_ID"), sItem.Id.ToString(), names_rdr.FieldGet<string>("Time_Stamp"));
                                    }

                                    // Progress moves forward only once the save has succeeded.
                                    syncStatus.SetLastContactProcessed(names_rdr.FieldGet<string>("Time_Stamp"), names_rdr.FieldGet<int>("pk"));

                                    if (bItemIDIsNew)
                                    {
                                        nA2ONamesAdded++;
                                    } else {
                                        nA2ONamesSynced++;
                                    }
                                    cRes = bItemIDIsNew ? "Added" : "Done";
                                    LogLine("  " + (cMsg + ":").PadRight(50) + cRes + cPhone1);
                                }
                                else
                                {
                                    // bCriticalSyncError is set for every failed save, whether or
                                    // not the run goes on to advance progress.
                                    nA2ONamesIgnored++;
                                    bCriticalSyncError = true;
                                    cRes = "(!) " + (bItemIDIsNew ? "Error adding Contact to Exchange." : "Error saving Contact to Exchange.") +
                                           (bUpdatedItem ? " Property error." : "");
                                    LogLine("  " + (cMsg + ":").PadRight(50) + cRes + cPhone1);
                                    // With bUpdatedItem set, the failure was a property error. It
                                    // is logged and progress moves on. Any other save failure
                                    // throws to the per-record catch, which records the error but
                                    // does not advance progress for this record; progress is held
                                    // for the rest of this run, so the record is retried next run.
                                    if (!bUpdatedItem)
                                    {
                                        syncStatus.IgnoreFurtherLastContactProcessed = true;
                                        throw new Exception(cRes + " " + cMsg);
                                    }
                                    syncStatus.SetLastContactProcessed(names_rdr.FieldGet<string>("Time_Stamp"), names_rdr.FieldGet<int>("pk"));
                                }
                            }
                        }
                        catch (NpgsqlException ex)
                        {
                            // A database error on one record is logged. Progress is frozen for the
                            // rest of the run and the status is saved, then the loop goes on to
                            // the next record.
                            string sErr = ads.AdsErrorMsg(ex, "ExchangeSyncUser.SyncUserNames()");
                            LogError(sErr);
                            syncStatus.IgnoreFurtherLastContactProcessed = true;
                            syncStatus.SetLastSyncError(sErr);
                            ads.SaveSyncStatus(pm.mOperator, syncStatus);
                        }
                        catch (Exception ex)
                        {
                            // Same handling as the database case, with the name of the contact
                            // being processed added to the log.
                            string sErr = "ExchangeSyncUser.SyncUserNames() error\r\n" + pm.ErrorMsg(ex);
                            LogError(sErr);
                            syncStatus.IgnoreFurtherLastContactProcessed = true;
                            string nickname = cLast ?? " " + cFirst;
                            if (!String.IsNullOrWhiteSpace(nickname))
                            {
                                LogError("Error on contact: " + nickname);
                            }
                            syncStatus.SetLastSyncError(sErr);
                            ads.SaveSyncStatus(pm.mOperator, syncStatus);
                        }

                        // Records that left through continue skip these lines, so cancellation is
                        // checked only after records that got this far.
                        newitem = null;
                        ref CancellationToken? token2 = ref cancelToken;
                        if (token2.HasValue) token2.GetValueOrDefault().ThrowIfCancellationRequested();
                    }

                    // Saved after the loop whether it ran to the end or stopped on a failed
                    // search.
                    ads.SaveSyncStatus(pm.mOperator, syncStatus);

                    names_rdr.Close();
                    names_rdr = null;

                    if (nOrphanLookBackDays > 0)
                    {
                        LogLine("Starting removal of Deleted Names.");
                        // Used only on full sync: with the default of 30, deletions within the 30
                        // days before TSEnd are handled.
                        DateTime removeFrom = pm.TS2DT(TSEnd).AddDays(nOrphanLookBackDays * -1);

                        DateTime Earliest = (String.IsNullOrWhiteSpace(syncStatus.ContactsLastAuditTSProcessed))
                            ? pm.TS2DT(TSEnd).AddHours(-8)  // get about 8 hours back the first time so that we can catch any deleted
                                                            // items just before the Service started
                            : pm.TS2DT(syncStatus.ContactsLastAuditTSProcessed);    // normal situation: process deletes since last sync
                        DateTime Latest = pm.TS2DT(TSEnd);
                        List<string> luids = new List<string>();
                        cmd.Parameters.Clear();
                        // Only delete actions on law1 are read, oldest first. Incremental runs
                        // take the range after Earliest up to and including Latest.
                        cmd.CommandText = "select u_id, data from lawaudittrail where lower(tablename)='law1' and " +
                                          "action='D' and " + (bNameQryChg ? "modifieddate > :LookBack" : "modifieddate > :TopScope and modifieddate <= :BottomScope") +
                                          " order by modifieddate asc";
                        if (bNameQryChg)
                        {
                            auparam = new NpgsqlParameter();
                            auparam.ParameterName = "LookBack";
                            auparam.Value = removeFrom;
                            cmd.Parameters.Add(auparam);
                        }
                        else
                        {
                            auparam = new NpgsqlParameter();
                            auparam.ParameterName = "TopScope";
                            auparam.Value = Earliest;
                            cmd.Parameters.Add(auparam);
                            auparam = new NpgsqlParameter();
                            auparam.ParameterName = "BottomScope";
                            auparam.Value = Latest;
                            cmd.Parameters.Add(auparam);
                        }
                        // Stored in the field so the finally block can close it on any exit path.
                        audittrail_rdr = cmd.ExecuteReader(System.Data.CommandBehavior.Default);

                        cmd.Parameters.Clear();

                        nWasDeletedInAbacus = 0;
                        while (audittrail_rdr.Read())
                        {
                            // Holds the deleted row's column values. Only FIRST, LAST and CLASS
                            // are read, for the log line.
                            Hashtable data = pm.DataFromAuditTrail(audittrail_rdr.FieldGet<string>("data"));

                            // Deleted names are looked up only through BillingInformation, and
                            // only the first matching contact is deleted. A name with no contact
                            // is passed over without a log line.
                            AbFindItemsResults contacts = FindContactUIDInBillingInformation(exchangeClient,
                                                                    audittrail_rdr.FieldGet<string>("U_ID"));
                            if (contacts != null && contacts.Count() > 0)
                            {
                                // U_IDs are collected for the LawGraph clean-up only when running
                                // under Graph.
                                if (IsGraph)
                                    luids.Add(audittrail_rdr.FieldGet<string>("U_ID"));
                                AbContact item = contacts[0] as AbContact;
                                exchangeClient.DeleteItem(item, false);

                                // cPhone1 and c are reused as first and last name. Last "L" and
                                // first "F" give "U_ID L, F", a blank last name gives just "U_ID
                                // F", and a private class shows only the U_ID.
                                cPhone1 = (data.ContainsKey("FIRST")) ? (string)data["FIRST"] : "";
                                c = (data.ContainsKey("LAST")) ? (string)data["LAST"] : "";
                                bPrivate = data.ContainsKey("CLASS") && data["CLASS"].Equals("PRIVATE");
                                cMsg = audittrail_rdr.FieldGet<string>("U_ID") + " " + (bPrivate ? "" : c.Trim() + (cPhone1.Length == 0 ? "" : (c.Length == 0 ? "" : ", ") + cPhone1).Trim());
                                // The heading is printed once, before the first deletion.
                                if (nWasDeletedInAbacus == 0)
                                {
                                    LogLine("\r\nNames deleted in Abacus removed from Exchange:");
                                }
                                LogLine("  " + (cMsg + ": ").PadRight(50) + "Done");
                                nWasDeletedInAbacus++;
                            }
                            newitem = null;
                        }
                        if (nWasDeletedInAbacus > 0)
                        {
                            nA2ONamesDeleted += nWasDeletedInAbacus;
                            LogLine(string.Format("Deleted {0}", nWasDeletedInAbacus));
                        }
                        // Set to TSEnd and saved even when nothing was deleted, so the next
                        // incremental run looks for deletions only after this point.
                        syncStatus.ContactsLastAuditTSProcessed = TSEnd;
                        ads.SaveSyncStatus(pm.mOperator, syncStatus);
                        // A failed LawGraph clean-up is only logged, and the deleted U_IDs are not
                        // retried.
                        if (IsGraph && luids.Count > 0)
                        {
                            try
                            {
                                ads.RemoveFromLawGraph("law1", pm.mOperator, pm.cEmailAddress, luids.ToArray());
                            }
                            catch (Exception Ex)
                            {
                                // Files and Contacts that are orphaned in LawGraph are not going to cause errors
                                LogLine("LawGraph for Contacts clean-up error\r\n" + pm.ErrorMsg(Ex) + "\r\n");
                            }
                        }
                        LogLine(string.Format("Synced {0}  Ignored {1}  Added {2}  Deleted {3}",
                                        nA2ONamesSynced, nA2ONamesIgnored, nA2ONamesAdded, nA2ONamesDeleted));
                    }
                }
                catch (NpgsqlException ex)
                {
                    // A database error outside the per-record loop stops the sync for this run. It
                    // is stored as the last error and is not rethrown.
                    string sErr = ads.AdsErrorMsg(ex, "Synchronizing Contacts");
                    LogLine(sErr);
                    syncStatus.SetLastSyncError(sErr);
                    ads.SaveSyncStatus(pm.mOperator, syncStatus);
                }
                catch (Exception ex)
                {
                    // Only a cancellation that was actually requested is rethrown. Any other
                    // OperationCanceledException is handled as an ordinary error.
                    if (ex is OperationCanceledException && (bool?)cancelToken?.IsCancellationRequested == true)
                    {
                        ads.SaveSyncStatus(pm.mOperator, syncStatus);
                        throw; // throw it again so we can clean up exchange connection and write the closed in the log for service stop
                    }
                    string sErr = "Error synchronizing Contacts\r\n" + pm.ErrorMsg(ex);
                    LogLine(sErr);
                    syncStatus.SetLastSyncError(sErr);
                    ads.SaveSyncStatus(pm.mOperator, syncStatus);
                }
                finally
                {
                    // names_rdr is set to null after a normal close, so it is closed here only on
                    // an error exit. audittrail_rdr is closed here on every path.
                    if (audittrail_rdr != null)
                        audittrail_rdr.Close();
                    if (names_rdr != null)
                        names_rdr.Close();
                }
            }
        }

        /// <summary>
        /// Builds a lookup from column name to the column's position in names_rdr, and callers read
        /// -1 as "column missing". When names_rdr is null the table is empty, so a caller that
        /// casts an entry such as (int)irec["PreNup"] gets a NullReferenceException; names_rdr has
        /// to be open before this is called.
        /// </summary>
        public Hashtable InitSVHash()
        {
            // Abacus Data Table Reader doesn't seem to have a cachedict or other way to access a field other 
            // than enumerating the column list.  hence the Hash Table to speed a tad of retrieval
            Hashtable rc = new Hashtable();
            if (names_rdr == null)
                return rc;
            rc.Add("EmailWork", names_rdr.FieldPos("EmailWork"));
            rc.Add("AgeSpouse", names_rdr.FieldPos("AgeSpouse"));
            rc.Add("Company", names_rdr.FieldPos("Company"));
            rc.Add("DriversLic", names_rdr.FieldPos("DriversLic"));
            rc.Add("PreNup", names_rdr.FieldPos("PreNup"));
            rc.Add("WorkLabel1", names_rdr.FieldPos("WorkLabel1"));
            rc.Add("WorkLabel2", names_rdr.FieldPos("WorkLabel2"));
            rc.Add("WorkLabel3", names_rdr.FieldPos("WorkLabel3"));
            rc.Add("WorkLabel4", names_rdr.FieldPos("WorkLabel4"));
            rc.Add("WorkCity", names_rdr.FieldPos("WorkCity"));
            rc.Add("WorkZip", names_rdr.FieldPos("WorkZip"));
            rc.Add("WorkState", names_rdr.FieldPos("WorkState"));
            return rc;
        }

        /// <summary>
        /// Keys are the fixed phone roles that SyncUserNames uses, and values are the positions of
        /// the law1 columns named in config for those roles. A configured name not found in law1
        /// gives a position the caller treats as missing, and a null names_rdr gives an empty
        /// table.
        /// </summary>
        public Hashtable InitPhoneHash()
        {
            // Abacus Data Table Reader doesn't seem to have a cachedict or other way to access a field other 
            // than enumerating the column list.  hence the Hash Table to speed a tad of retrieval
            Hashtable rc = new Hashtable();
            if (names_rdr == null)
                return rc;
            rc.Add("DayPhone", names_rdr.FieldPos(cfg.cWorkPhone));
            rc.Add("EvePhone", names_rdr.FieldPos(cfg.cHomePhone));
            rc.Add("Phone3", names_rdr.FieldPos(cfg.cFaxPhone));
            rc.Add("Phone4", names_rdr.FieldPos(cfg.cCellPhone));
            rc.Add("OtherPhone1", names_rdr.FieldPos(cfg.cOtherPhone1));
            rc.Add("OtherPhone2", names_rdr.FieldPos(cfg.cOtherPhone2));
            return rc;
        }
    }
}
