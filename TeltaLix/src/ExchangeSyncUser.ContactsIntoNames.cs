/*
 * Pulls contact changes from an Exchange client batch by batch, starting from the saved contact
 * sync state, and mirrors created or updated contacts into the law1 name table through postgresDML
 * and LawNamesManager. A contact without a customer ID is matched against same-name law1 rows by
 * email or phone; it is then linked to the matching row, or a new name is inserted and its U_ID
 * written back to the contact. A contact with an ID is looked up by u_id, and the code checks
 * whether that row was deleted or holds a newer Abacus timestamp. Names that are added, or found
 * newer in Exchange, get their fields, address and phones copied and may get a note from the
 * contact body. After each batch the sync state, and any changed address type, are saved before
 * cancellation is checked.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using static TeltaLix.TeltaLixAds;

namespace TeltaLix
{
    public partial class ExchangeSyncUser
    {
        /// <summary>
        /// Store data for Exchange Contacts into Abacus Client/Matter Names.
        /// </summary>
        /// <param name="TSStart">The last date modified of Abacus Contact records to sync.</param>
        /// <returns>The number of Contacts processed.</returns>
        private int NameDeDupe(ExchangeClientBase exchangeClient, string TSStart, Hashtable Phones, Hashtable SVFields, bool FL, bool EP, bool PI)
        {
            // Counts every Create or Update change that carries an AbContact, including ones later
            // skipped by the timestamp filter, the U_ID length check or the private rule; this is
            // the value returned.
            int nSuccesses = 0;
            // Drives the do-while. It is set from each batch's MoreChangesAvailable, and left
            // false when a batch comes back null so the loop ends.
            bool bMoreChanges = false;

            // Reset to null at the start of each change, so this first instance is never read;
            // within a change it holds the matched, inserted or looked-up law1 row.
            LawNames l = new LawNames();
            // Holds the contact being handled; reassigned for each contact-bearing change and
            // cleared at the end of the change.
            AbContact item = null;

            // A blank or whitespace TSStart turns off the modified-time filter, and the update
            // decision then relies on Mileage instead of ContactChanged.
            bool bTSStart = TSStart.Trim().Length > 0;
            // Computed once before the loop, so it stays true for every batch of this call even
            // though the config is brought up to date after the first batch.
            bool bAddressTypeChanged = cfg.nAddressType != cfg.nOldAddressType;

            do // load the changes until all are loaded
            {
                // Logs only whether a sync state exists, never its value.
                if (Debug) LogLine("GetContactUpdates: client=" + exchangeClient.GetType().Name + ", syncState=" + (string.IsNullOrEmpty(syncStatus.ContactsSyncState) ? "empty" : "set"));
                // The stored state is passed in and the batch's new state is saved after the
                // batch, so each request continues from the last saved batch.
                AbChangeCollection OChanges = exchangeClient.GetContactUpdates(syncStatus.ContactsSyncState);
                if (OChanges == null)
                {
                    LogError("GetContactUpdates returned null.");
                    bMoreChanges = false;
                    // In a do-while, continue jumps to the loop condition; with bMoreChanges false
                    // the loop ends here, and neither the sync state nor the status is saved for
                    // this call.
                    continue;
                }

                if (OChanges.Count == 0)
                {
                    LogLine("There are no Contacts to synchronize.");
                }
                else
                {
                    foreach (AbItemChange change in OChanges)
                    {
                        // Per-change flags that pick the outcome message and counter. bCheck4Dups
                        // marks a contact that must not be added and bContactDup a same-name
                        // match. bNameDup marks a U_ID already held by another Exchange contact
                        // and bDeleted a U_ID missing from law1. bIgnoreEx marks an Abacus record
                        // newer than the contact, and bNameFound a law1 row to copy into.
                        bool PrivateItem = false, bNameAdded = false, bSyncContact = false, bContactSynced = false,
                            bCheck4Dups = false, bContactDup = false, bNameDup = false, bDeleted = false, bIgnoreEx = false, bNameFound = false;
                        // s1 is the log label and sOut the outcome text; both are written together
                        // at the end of the change.
                        string UID = "", sOut = "", s1 = "";
                        l = null;
                        // Deletions in Exchange are only logged; the matching law1 record is left
                        // in place.
                        if (change.ChangeType == AbChangeType.Delete)
                        {
                            AbContact deletedItem = change.Item as AbContact;
                            LogLine("Deleted in Exchange, ignoring: " + (deletedItem != null ? deletedItem.DisplayName : "(unknown)"));
                        }
                        else if (change.ChangeType == AbChangeType.Create || change.ChangeType == AbChangeType.Update) // add or update
                        {
                            //This is a new/updated Contact in Outlook; need to add it to Abacus PM Client/Matter Names.
                            if (change.Item != null && change.Item is AbContact)
                            {
                                nSuccesses++;
                                item = change.Item as AbContact;
                                // Any nonzero Sensitivity value counts as private.
                                PrivateItem = (int)item.Sensitivity > 0;
                                // The contact time is formatted as a 14-digit yyyyMMddHHmmss
                                // string, whose character order matches time order. A contact
                                // passes only when it was modified strictly after TSStart, so one
                                // with an equal time is skipped.
                                bool bSyncIt = !bTSStart || string.Compare(item.LastModifiedTime.ToString("yyyyMMddHHmmss"), TSStart) > 0;
                                // continue moves on to the next change, but this contact was
                                // already counted in nSuccesses.
                                if (!bSyncIt)
                                    continue;
                                // Empty when there is no address collection, no first address or
                                // no address text; it is then trimmed and lower-cased for matching
                                // and storage.
                                var email1 = item.EmailAddresses == null ? "" : item.EmailAddresses.Contains(AbEmailAddressKey.EmailAddress1) ? item.EmailAddresses[AbEmailAddressKey.EmailAddress1]?.Address ?? "" : "";
                                string email =  email1.ToString().Trim().ToLower();
                                string sLast = string.IsNullOrEmpty(item.Surname) ? "" : item.Surname.Trim();
                                // The middle name is appended only when a given name exists; with
                                // a blank given name the middle name is dropped and sFirst is
                                // empty.
                                string sFirst = string.IsNullOrEmpty(item.GivenName) ? "" : item.GivenName.Trim() + (string.IsNullOrEmpty(item.MiddleName) ? "" : " " + item.MiddleName.Trim());
                                // With both parts blank this is ", ", which the label step below
                                // recognises by trimming it to a comma.
                                string sName = sLast + ", " + sFirst;
                                // Customer IDs longer than seven characters are rejected before
                                // any database work, which also keeps the seven-character ID slot
                                // at the start of s1 intact.
                                if (!string.IsNullOrEmpty(item.GetCustomerID()) && item.GetCustomerID().Length > 7)
                                {
                                    nO2ANamesIgnored++;
                                    s1 = "Contact '" + sName + "' has a non-conforming U_ID " + item.GetCustomerID();
                                    sOut = "Contact cannot be synchronized.";
                                    LogLine("  " + (s1 + ": ").PadRight(50) + sOut);
                                    continue;
                                }
                                // The label starts with a fixed seven-character slot: the customer
                                // ID, or seven spaces when there is none. Private contacts show no
                                // name, and a contact with no name shows its email and FileAs in
                                // parentheses. Example: no ID and name "Smith, Ann" give seven
                                // spaces, a space, then "Smith, Ann".
                                s1 = (string.IsNullOrEmpty(item.GetCustomerID()) ? "       " : item.GetCustomerID()) + " " + (PrivateItem ? "" : (sName.Length == 0 || sName.Trim() == "," ? email + (string.IsNullOrEmpty(item.FileAs) ? "" : " (" + item.FileAs + ")") : sName));
                                sOut = "";
                                // Private contacts are processed only when cfg.lPrvtNames is set;
                                // otherwise they fall to the private-record message at the end.
                                if (cfg.lPrvtNames || !PrivateItem)
                                {
                                    string sID, sEvePhone, sExtPhone, sPageNo;
                                    // Contacts without a customer ID go through name-based
                                    // duplicate detection and may be inserted; contacts with one
                                    // are matched by u_id in the else branch.
                                    if (string.IsNullOrEmpty(item.GetCustomerID()))
                                    {
                                        // Setting both flags blocks the insert below. bContactDup
                                        // is cleared again afterwards, so the change ends with the
                                        // no-last-name message rather than as a duplicate.
                                        if (sLast.Length == 0 && !cfg.lSyncBlankLast) //Don't process if blank name/company name not allowed in Abacus.
                                            bCheck4Dups = bContactDup = true;

                                        // When there is an email but no given name, the contact is
                                        // also kept from being added if JobTitle plus Surname, and
                                        // CompleteName without spaces, both equal the email in
                                        // lower case.
                                        if (!string.IsNullOrWhiteSpace(email) && string.IsNullOrWhiteSpace(item.GivenName))
                                            //if they don't have a first name (just a last name or company name), get U_ID by Email address.
                                            if (!string.IsNullOrEmpty(item.JobTitle) && !string.IsNullOrEmpty(item.Surname) && item.CompleteName != null &&
                                                (item.JobTitle.Trim() + item.Surname.Trim()).ToLower() == email && item.CompleteName.ToLower().Replace(" ", "") == email)
                                                bCheck4Dups = bContactDup = true;

                                        // Each phone is read raw and reformatted only when its
                                        // Phones entry is zero or more; a negative entry means the
                                        // field is not in use, and the raw text is then compared
                                        // as it is.
                                        sID = item.PhoneNumbers.Contains(AbPhoneNumberKey.BusinessPhone) ? item.PhoneNumbers[AbPhoneNumberKey.BusinessPhone] ?? "" : "";
                                        if ((int)Phones["DayPhone"] > -1 && !string.IsNullOrWhiteSpace(sID))
                                            //Remove Parenthesis and such if Abacus PM is set to display/search without formatting the Phone Numbers.
                                            sID = pm.format_phone(lawdict, sID).Trim().ToUpper();
                                        sEvePhone = item.PhoneNumbers.Contains(AbPhoneNumberKey.HomePhone) ? item.PhoneNumbers[AbPhoneNumberKey.HomePhone] ?? "" : "";
                                        if ((int)Phones["EvePhone"] > -1 && !string.IsNullOrWhiteSpace(sEvePhone))
                                            //Remove Parenthesis and such if Abacus PM is set to display/search without formatting the Phone Numbers.
                                            sEvePhone = pm.format_phone(lawdict, sEvePhone).Trim().ToUpper();
                                        // Business fax is paired with Phone3 and mobile with
                                        // Phone4, in both the match step and the copy step.
                                        sExtPhone = item.PhoneNumbers.Contains(AbPhoneNumberKey.BusinessFax) ? item.PhoneNumbers[AbPhoneNumberKey.BusinessFax] ?? "" : "";
                                        if ((int)Phones["Phone3"] > -1 && !string.IsNullOrWhiteSpace(sExtPhone))
                                            //Remove Parenthesis and such if Abacus PM is set to display/search without formatting the Phone Numbers.
                                            sExtPhone = pm.format_phone(lawdict, sExtPhone).Trim().ToUpper();
                                        sPageNo = item.PhoneNumbers.Contains(AbPhoneNumberKey.MobilePhone) ? item.PhoneNumbers[AbPhoneNumberKey.MobilePhone] ?? "" : "";
                                        if ((int)Phones["Phone4"] > -1 && !string.IsNullOrWhiteSpace(sPageNo))
                                            //Remove Parenthesis and such if Abacus PM is set to display/search without formatting the Phone Numbers.
                                            sPageNo = pm.format_phone(lawdict, sPageNo).Trim().ToUpper();
                                        //Exchange->Abacus PM Contacts dup detection;
                                        //Look for dup contacts in Abacus based on email or default phone numbers and names.
                                        //Sync, add them to as a Name(s) to Abacus DB if they don't already exist there.
                                        Parameters parms = new Parameters();
                                        // Last and first names are cut to 40 and 30 characters and
                                        // upper-cased. The query also trims and upper-cases both
                                        // sides, so case and surrounding spaces do not block a
                                        // match.
                                        parms.parameter.Add(new Parameters.Parameter { parameterName = "last", parameterValue = sLast.Substring(0, Math.Min(40, sLast.Length)).ToUpper() });
                                        parms.parameter.Add(new Parameters.Parameter { parameterName = "first", parameterValue = sFirst.Substring(0, Math.Min(30, sFirst.Length)).ToUpper() });
                                        var NameMatches = postgresDML.Query<LawNames>("Select * from law1 where trim(upper(last)) = trim(upper(@last)) and trim(upper(first)) = trim(upper(@first));", parms);
                                        foreach (LawNames nm in NameMatches)
                                        {
                                            // A row matches when any non-blank email or phone on
                                            // the contact equals the stored value. It also matches
                                            // when the contact has no phone numbers at all, and
                                            // then any same-name row counts whatever its email.
                                            // Example: a blank email with a DayPhone equal to the
                                            // row's gives a match, and so does a differing email
                                            // on a contact with no phones.
                                            bool bMatched = !((string.IsNullOrWhiteSpace(email) || email != nm.Email.Trim().ToLower()) &&
                                               (string.IsNullOrWhiteSpace(sID) || sID != nm.DayPhone.Trim().ToUpper()) &&
                                               (string.IsNullOrWhiteSpace(sEvePhone) || sEvePhone != nm.EvePhone.Trim().ToUpper()) &&
                                               (string.IsNullOrWhiteSpace(sExtPhone) || sExtPhone != nm.Phone3.Trim().ToUpper()) &&
                                               (string.IsNullOrWhiteSpace(sPageNo) || sPageNo != nm.Phone4.Trim().ToUpper())) ||
                                               (string.IsNullOrWhiteSpace(sID) && string.IsNullOrWhiteSpace(sEvePhone) && string.IsNullOrWhiteSpace(sExtPhone) && string.IsNullOrWhiteSpace(sPageNo));
                                            if (bMatched)
                                            {
                                                bContactDup = true;
                                                // A match whose U_Id is blank still counts as a
                                                // duplicate, but supplies no UID or row to link to.
                                                if (nm.U_Id.Trim().Length > 0)
                                                {
                                                    UID = nm.U_Id;
                                                    l = nm;
                                                }
                                            }
                                            // The loop stops at the first match, or straight after
                                            // the first row when bContactDup was already set by
                                            // the no-add checks.
                                            if (bContactDup)
                                                break;
                                        }
                                        //No matching Name in Abacus; add one.
                                        if (!bContactDup)
                                        {
                                            // The next ID is derived from the id of the row with
                                            // the highest pk among rows with a non-blank id, and
                                            // that id is passed to pm.AutoID.
                                            int lastPK = (int)postgresDML.ExecuteScalar("Select max(pk) from law1 where Length(trim(id)) != 0", parms);
                                            Parameters parms2 = new Parameters();
                                            parms2.parameter.Add(new Parameters.Parameter { parameterName = "pk", parameterValue = lastPK });
                                            string abID = (string)postgresDML.ExecuteScalar("Select id from law1 where pk = @pk", parms2);
                                            sID = pm.AutoID(abID);
                                            Parameters parms3 = new Parameters();
                                            parms3.parameter.Add(new Parameters.Parameter { parameterName = "id", parameterValue = sID });
                                            // If the generated ID is already in use it is replaced
                                            // by blanks of the same length, which the blank check
                                            // below turns into a random ID.
                                            string checkID = (string)postgresDML.ExecuteScalar("Select id from law1 where id = @id", parms3);
                                            if (sID.Length > 0 && !string.IsNullOrWhiteSpace(checkID))
                                            {
                                                sID = "".PadRight(checkID.Length);
                                            }
                                            // Only operator, entry time, label, ID, attorney,
                                            // active flag and stamp are filled before the insert.
                                            // Names, addresses and phones are copied in the update
                                            // step further down, which a successful insert always
                                            // reaches through bNameAdded.
                                            l = new LawNames();
                                            l.Operator = pm.mOperator;
                                            l.Entry = DateTime.Now;
                                            l.Label1 = sFirst.Trim() + " " + sLast;
                                            if (sID.Trim().Length == 0)
                                            {
                                                // Fallback ID: up to four letters of the last name,
                                                // five random digits and the operator code,
                                                // upper-cased. Example: last name Smith and operator
                                                // AB give SMIT, then five digits, then AB. With a
                                                // blank last name only the digits and the operator
                                                // remain.
                                                sID = (sLast.Substring(0, Math.Min(4, sLast.Length)).Trim() + PostgresDML_Schema.RandomDigits(5) + pm.mOperator).ToUpper();
                                            }
                                            l.Id = sID;
                                            l.Attorney = cfg.cCalWho;
                                            l.Active = true;
                                            l.Time_Stamp = pm.Time4Stamps(postgresDML);
                                            // l is passed by ref, and its U_Id is read right after
                                            // this call as the new record's U_ID.
                                            string sRes = LawNamesManager.Insert(postgresDML, postgresDML_Schema, SVFields, Phones, ref l);
                                            // Replaces the ID slot of the label with the Insert
                                            // result and keeps the name part; this branch runs
                                            // only for contacts with no customer ID, so the slot
                                            // is exactly seven spaces.
                                            s1 = sRes + s1.Substring(7);
                                            item.SetCustomerID(l.U_Id);
                                            // This sets Surname to "*"; the
                                            // contact is saved right after this with that value.
                                            if (sLast.Length == 0) //If name only has a first name, Abacus is okay with that.
                                            {
                                                // sLast is changed too, so the Last value copied
                                                // into law1 later in this change is "*" as well.
                                                item.Surname = sLast = "*";
                                            }

                                            // Mileage carries the Abacus timestamp on the contact;
                                            // later runs compare it with law1.Time_Stamp to decide
                                            // which side is newer.
                                            item.Mileage = l.Time_Stamp;
                                            exchangeClient.ContactSaveOrUpdate(item, AbConflictResolutionMode.AlwaysOverwrite, false, false);
                                            if (IsGraph) {
                                                // The link between the U_ID and the Exchange item id
                                                // is recorded through ads only for Graph clients.
                                                ads.SaveExchID(pm, "contact", l.U_Id, item.Id.ToString(), l.Time_Stamp);
                                            }
                                            // A blank Insert result leaves bNameFound false, so
                                            // the change ends in the not-added messages instead of
                                            // the field copy.
                                            bNameAdded = bNameFound = !string.IsNullOrWhiteSpace(sRes);
                                        }
                                        else if (bCheck4Dups) //If there is no last name, then there is no lName for an sNAME.Object; duplicates cannot be checked for.
                                            bContactDup = false;
                                        else if (bContactDup && UID.Trim().Length > 0 && item.GetCustomerID() == "")
                                        {
                                            //In this case, the match was made based on customer name.
                                            AbFindItemsResults fdRes = FindContactUIDInBillingInformation(exchangeClient, UID);
                                            // A null result counts as a conflict just like a
                                            // non-empty one; only an empty result lets this
                                            // contact take the matched UID.
                                            if (fdRes != null && fdRes.Count() == 0) //Name Matched dup detection; Outlook-contact's U_ID not found in Outlook-Contact.BillingInformation
                                            {
                                                // The matched U_ID is stored as the contact's
                                                // customer ID and the contact saved.
                                                item.SetCustomerID(UID);
                                                exchangeClient.ContactSaveOrUpdate(item, AbConflictResolutionMode.AlwaysOverwrite, false, true);
                                                bContactSynced = true;
                                            }
                                            else
                                            {
                                                bNameDup = true; //Found a different contact (not item) in Outlook with this U_ID
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //Find and Match by UID dup detection;
                                        //UID was found in item.ConnectedAbacusID or item.BillingInformation
                                        Parameters parms = new Parameters();
                                        // The contact's customer ID is used as the law1 u_id.
                                        parms.parameter.Add(new Parameters.Parameter { parameterName = "u_id", parameterValue = item.GetCustomerID() });
                                        l = postgresDML.Query<LawNames>("Select * from law1 where u_id = @u_id;", parms).FirstOrDefault();
                                        // No row means the name is gone from law1, which leads to
                                        // deleting the Exchange contact below.
                                        if (!(bNameFound = l != null))
                                        {
                                            bNameFound = false;
                                            bDeleted = true; //If l == null it got deleted because LawNamesManager was not able to find it
                                        }
                                        // Abacus wins when a TSStart is given, Mileage is exactly
                                        // 14 characters, and law1.Time_Stamp is at or after both
                                        // TSStart and Mileage; the Exchange change is then
                                        // skipped. Example: a Mileage equal to Time_Stamp also
                                        // counts as Abacus being current.
                                        if (bNameFound && TSStart.Length > 0 && item.Mileage != null && item.Mileage.Length == 14 && string.Compare(l.Time_Stamp, TSStart) >= 0 && string.Compare(l.Time_Stamp, item.Mileage.Substring(0, 14)) >= 0) //If Names.Time_Stamp is not older than contactItem.Mileage, Abacus holds the most recent change

                                        {
                                            bNameFound = false;
                                            bIgnoreEx = true;
                                        }
                                    }
                                    string fld1, sFld2, sFld3, sFld4;
                                    // Company and address column positions come from the label
                                    // layout, with the SVFields company slot passed in; they index
                                    // names_rdr columns in the copy step.
                                    LineFields LabFlds = ParseLabelFields(l, out fld1, out sFld2, out sFld3, out sFld4, (int)SVFields["Company"]);
                                    // Without a law1 row to write to, the change only reports an
                                    // outcome. The flags are tested in a fixed order, so a synced
                                    // contact reports success even when other flags are set.
                                    if (!bNameFound || !names_rdr.HasRows)
                                    {
                                        //Skip making changes to address and letter-fields for Name records that already exist in Abacus.
                                        if (!names_rdr.HasRows && !bContactSynced && !bDeleted && !bIgnoreEx && !bNameDup && !bContactDup)
                                        {
                                            sOut = "Skipping; Are you synchronizing against the wrong Abacus Database or has the PM record been deleted?  CustomerID " + item.GetCustomerID().ToString() + " for " + sName + " not found in PM.";
                                            nO2ANamesIgnored++;
                                        }
                                        else if (bContactSynced)
                                        {
                                            sOut = "Contact matched to Name with U_ID " + UID + "; contactItem synced";
                                            nO2ANamesSynced++;
                                        }
                                        else if (bDeleted)
                                        {
                                            // l is null on this path, so the U_ID comes from the
                                            // contact.
                                            string U_ID = l == null ? item.GetCustomerID() : l.U_Id;
                                            sOut = "Name with U_ID " + U_ID + " was deleted in Abacus; Deleting contactItem";
                                            exchangeClient.DeleteItem(item, true);
                                            nO2ANamesDeleted++;
                                        }
                                        else if (bIgnoreEx)
                                        {
                                            sOut = "Skipping; Contact was modified in Exchange and Abacus, Abacus being the most recent";
                                            nO2ANamesIgnored++;
                                        }
                                        else
                                        {
                                            // The blank-last-name case is expected and is not
                                            // marked critical; every other unresolved case here
                                            // sets bCriticalSyncError.
                                            if (!bCheck4Dups)
                                            {
                                                bCriticalSyncError = true;
                                            }
                                            if (bNameDup)
                                            {
                                                sOut = "Duplicated with another contact in Exchange with U_ID " + UID + "; Ignoring contactItem";
                                            }
                                            else if (bContactDup)
                                            {
                                                sOut = "Duplicated Name with U_ID " + UID + "; Ignoring contactItem";
                                            }
                                            else if (string.IsNullOrEmpty(item.GetCustomerID()))
                                            {
                                                sOut = "Could not add record" + (bCheck4Dups ? " with no Last name" : "") + " Ignoring contactItem";
                                            }
                                            else
                                            {
                                                sOut = "U_ID not found; Ignoring contactItem";
                                            }
                                            nO2ANamesIgnored++;
                                        }
                                    }
                                    else
                                    {
                                        // Fields are copied when the name was just added. With a
                                        // TSStart they are also copied when ContactChanged reports
                                        // a difference. Without one, they are copied when the
                                        // address type changed or the first 14 characters of
                                        // Mileage sort after law1.Time_Stamp; a null Mileage
                                        // compares as less than any string, so it never triggers a
                                        // copy.
                                        if (bNameAdded ||
                                           (bTSStart ? ContactChanged(item, l, TSStart, Phones, SVFields, FL, EP, PI, LabFlds, sFld2, sFld3, sFld4) :
                                            bAddressTypeChanged || string.Compare(item.Mileage?.Substring(0, Math.Min(14, item.Mileage.Length)), l.Time_Stamp) > 0))
                                        {
                                            string sField = "";
                                            object oContactFldVal = null;
                                            if (bNameAdded)
                                            {
                                                sOut = "Adding; Exchange contactItem not in Abacus";
                                            }
                                            else
                                            {
                                                sOut = "Copying over (Syncing); Exchange contactItem is newer";
                                            }

                                            if (string.IsNullOrWhiteSpace(sFirst) && string.IsNullOrWhiteSpace(sLast))
                                                LogLine("WARNING: Contact with no last nor first name!");

                                            // Addresses beginning with /o are not SMTP addresses;
                                            // law1.Email then keeps its old value.
                                            if (email.StartsWith("/o", StringComparison.OrdinalIgnoreCase))
                                            {
                                                LogLine("Cannot convert email " + email + " to SMTP address");
                                            }
                                            else
                                            {
                                                l.Email = email;
                                            }
                                            // The second email is copied only when the EmailWork
                                            // slot is in use, and any exception in that copy is
                                            // swallowed.
                                            if ((int)SVFields["EmailWork"] > -1)
                                            {
                                                string email2b = item.EmailAddresses == null ? "" : item.EmailAddresses.Contains(AbEmailAddressKey.EmailAddress2) ? (item.EmailAddresses[AbEmailAddressKey.EmailAddress2]?.Address ?? "").ToString().Trim().ToLower() : "";

                                                try
                                                {
                                                    if (email2b.StartsWith("/o", StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        LogLine("Cannot convert work email " + email2b + " to SMTP address");
                                                    }
                                                    else
                                                    {
                                                        l.EmailWork = email2b;
                                                    }
                                                }
                                                catch (Exception) { }
                                            }
                                            l.First = sFirst; l.Last = sLast;
                                            // Private contacts are classed PRIVATE; others get a
                                            // category mapped through ClassList.
                                            l.Class = PrivateItem ? "PRIVATE" : item.GetPMCategory(ClassList);
                                            if (LabFlds.COMPANY_POS > -1)
                                            {
                                                // The target column is named by names_rdr at the
                                                // layout position and set on l by reflection,
                                                // ignoring case, so l needs a public property with
                                                // that column's name.
                                                sField = names_rdr.GetName(LabFlds.COMPANY_POS);
                                                oContactFldVal = string.IsNullOrEmpty(item.CompanyName) ? "" : item.CompanyName.Trim();
                                                l.GetType().GetProperty(sField, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).SetValue(l, oContactFldVal);
                                            }

                                            //----------------------ADDRESS TYPE homeAddresses/Home-------------------
                                            if (cfg.nAddressType == 1 && item.PhysicalAddresses.Contains(AbPhysicalAddressKey.Home))
                                            {
                                                // Street text is split into lines on newline with
                                                // carriage returns stripped; only the first three
                                                // lines go to the three address-line columns, and
                                                // any further lines are dropped.
                                                string[] sStreets = (item.PhysicalAddresses[AbPhysicalAddressKey.Home].Street ?? "").Split('\n');
                                                if (LabFlds.ADDRLINE1_POS > -1)
                                                {
                                                    sField = names_rdr.GetName(LabFlds.ADDRLINE1_POS);
                                                    oContactFldVal = sStreets.Length == 0 ? "" : sStreets[0].Replace("\r", "");
                                                    l.GetType().GetProperty(sField, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).SetValue(l, oContactFldVal);
                                                }
                                                if (LabFlds.ADDRLINE2_POS > -1)
                                                {
                                                    sField = names_rdr.GetName(LabFlds.ADDRLINE2_POS);
                                                    oContactFldVal = sStreets.Length > 1 ? sStreets[1].Replace("\r", "") : "";
                                                    l.GetType().GetProperty(sField, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).SetValue(l, oContactFldVal);
                                                }
                                                if (LabFlds.ADDRLINE3_POS > -1)
                                                {
                                                    sField = names_rdr.GetName(LabFlds.ADDRLINE3_POS);
                                                    oContactFldVal = sStreets.Length > 2 ? sStreets[2].Replace("\r", "") : "";
                                                    l.GetType().GetProperty(sField, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).SetValue(l, oContactFldVal);
                                                }
                                                // A missing city, postal code or state becomes an
                                                // empty string, clearing the old value.
                                                l.City = item.PhysicalAddresses[AbPhysicalAddressKey.Home].City ?? "";
                                                l.Zip = item.PhysicalAddresses[AbPhysicalAddressKey.Home].PostalCode ?? "";
                                                l.State = item.PhysicalAddresses[AbPhysicalAddressKey.Home].State ?? "";
                                            }

                                            //--------------------ADDRESS TYPE businessAddresses/Work-----------------
                                            else if (cfg.nAddressType == 2 && item.PhysicalAddresses.Contains(AbPhysicalAddressKey.Business)) //Outlook-Contact.Address is set to work Address
                                            {
                                                // Same mapping as the home branch, taken from the
                                                // business address.
                                                string[] sStreets = (item.PhysicalAddresses[AbPhysicalAddressKey.Business].Street ?? "").Split('\n');
                                                if (LabFlds.ADDRLINE1_POS > -1)
                                                {
                                                    sField = names_rdr.GetName(LabFlds.ADDRLINE1_POS);
                                                    oContactFldVal = sStreets.Length == 0 ? "" : sStreets[0].Replace("\r", "");
                                                    l.GetType().GetProperty(sField, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).SetValue(l, oContactFldVal);
                                                }
                                                if (LabFlds.ADDRLINE2_POS > -1)
                                                {
                                                    sField = names_rdr.GetName(LabFlds.ADDRLINE2_POS);
                                                    oContactFldVal = sStreets.Length > 1 ? sStreets[1].Replace("\r", "") : "";
                                                    l.GetType().GetProperty(sField, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).SetValue(l, oContactFldVal);
                                                }
                                                if (LabFlds.ADDRLINE3_POS > -1)
                                                {
                                                    sField = names_rdr.GetName(LabFlds.ADDRLINE3_POS);
                                                    oContactFldVal = sStreets.Length > 2 ? sStreets[2].Replace("\r", "") : "";
                                                    l.GetType().GetProperty(sField, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).SetValue(l, oContactFldVal);
                                                }
                                                l.City = item.PhysicalAddresses[AbPhysicalAddressKey.Business].City ?? "";
                                                l.Zip = item.PhysicalAddresses[AbPhysicalAddressKey.Business].PostalCode ?? "";
                                                l.State = item.PhysicalAddresses[AbPhysicalAddressKey.Business].State ?? "";
                                            }

                                            //-----PHONE-NUMBERS------------------------------
                                            if ((int)Phones["DayPhone"] > -1)
                                            {
                                                sID = item.PhoneNumbers.Contains(AbPhoneNumberKey.BusinessPhone) ? pm.format_phone(lawdict, item.PhoneNumbers[AbPhoneNumberKey.BusinessPhone]) : "";
                                                l.DayPhone = sID ?? "";
                                            }
                                            if ((int)Phones["EvePhone"] > -1)
                                            {
                                                sEvePhone = item.PhoneNumbers.Contains(AbPhoneNumberKey.HomePhone) ? pm.format_phone(lawdict, item.PhoneNumbers[AbPhoneNumberKey.HomePhone]) : "";
                                                l.EvePhone = sEvePhone ?? "";
                                            }
                                            if ((int)Phones["Phone3"] > -1)
                                            {
                                                sExtPhone = item.PhoneNumbers.Contains(AbPhoneNumberKey.BusinessFax) ? pm.format_phone(lawdict, item.PhoneNumbers[AbPhoneNumberKey.BusinessFax]) : "";
                                                l.Phone3 = sExtPhone ?? "";
                                            }
                                            if ((int)Phones["Phone4"] > -1)
                                            {
                                                sPageNo = item.PhoneNumbers.Contains(AbPhoneNumberKey.MobilePhone) ? pm.format_phone(lawdict, item.PhoneNumbers[AbPhoneNumberKey.MobilePhone]) : "";
                                                l.Phone4 = sPageNo ?? "";
                                            }
                                            if (cfg.cOtherPhoneName1.Length > 0 && (int)Phones["OtherPhone1"] > -1)
                                            {
                                                // The configured name must be an AbPhoneNumberKey
                                                // member name, otherwise Enum.Parse throws.
                                                AbPhoneNumberKey getPhoneEnumVal = (AbPhoneNumberKey)Enum.Parse(typeof(AbPhoneNumberKey), cfg.cOtherPhoneName1);
                                                sID = item.PhoneNumbers.Contains(getPhoneEnumVal) ? pm.format_phone(lawdict, item.PhoneNumbers[getPhoneEnumVal]) : "";
                                                l.OtherPhone1 = sID ?? "";
                                            }
                                            if (cfg.cOtherPhoneName2.Length > 0 && (int)Phones["OtherPhone2"] > -1)
                                            {
                                                AbPhoneNumberKey getPhoneEnumVal = (AbPhoneNumberKey)Enum.Parse(typeof(AbPhoneNumberKey), cfg.cOtherPhoneName2);
                                                sID = item.PhoneNumbers.Contains(getPhoneEnumVal) ? pm.format_phone(lawdict, item.PhoneNumbers[getPhoneEnumVal]) : "";
                                                l.OtherPhone2 = sID ?? "";
                                            }
                                            //--------------------------------------------

                                            if (!(item.Mileage != null && item.Mileage.Length >= 14 &&
                                                     (l.Time_Stamp.Trim().Length <= 0 || string.Compare(l.Time_Stamp, item.Mileage) <= 0)))
                                                l.Time_Stamp = pm.Time4Stamps(postgresDML);
                                            else
                                                l.Time_Stamp = item.Mileage; //Copy 'Time_Stamp' from Exchange-Contact.Mileage.
                                            // Just above, Time_Stamp is set to Mileage when
                                            // Mileage has at least 14 characters and law1's stamp
                                            // is blank or not after it; otherwise it gets a fresh
                                            // stamp. Example: for a name added in this change,
                                            // Time_Stamp and Mileage were set equal, so a Mileage
                                            // of at least 14 characters is copied back.
                                            LawNamesManager.Update(postgresDML, postgresDML_Schema, SVFields, Phones, ref l);
                                            if (IsGraph)
                                            {
                                                ads.SaveExchID(pm, "contact", l.U_Id, item.Id.ToString(), l.Time_Stamp);
                                            }
                                            // The contact body is converted before it is used as
                                            // note text, and a null result becomes empty.
                                            string sNotesN = ConvertUtfToAds(item.Body);
                                            sNotesN = sNotesN == null ? "" : sNotesN;
                                            // A new name gets a note whenever the body has text;
                                            // for an existing name the note also depends on the
                                            // lawnotes lookup below.
                                            if (bNameAdded)
                                            {
                                                bSyncContact = sNotesN.Trim().Length > 0;
                                                nO2ANamesAdded++;
                                            }
                                            else
                                            {
                                                Parameters parms = new Parameters();
                                                parms.parameter.Add(new Parameters.Parameter { parameterName = "u_id", parameterValue = l.U_Id });
                                                var NoteMatches = postgresDML.Query<LawNotes>("Select * from lawnotes where u_id = @u_id;", parms);
                                                bSyncContact = sNotesN.Trim().Length > 0 && NoteMatches == null;
                                                nO2ANamesSynced++;
                                            }
                                            if (bSyncContact)
                                            {
                                                LawNotes nt = new LawNotes();

                                                //Save Note text to Abacus PM as a Notes type note.
                                                nt.Note = sNotesN;
                                                nt.AbWhen = DateTime.Now;
                                                nt.Time = pm.ap2EveTime(DateTime.Now.ToString("HH:mm"));
                                                nt.Operator = pm.mOperator;
                                                nt.U_Id1 = l.U_Id;
                                                nt.Id = l.Id;
                                                nt.Type = cfg.cNoteType;
                                                nt.Time_Stamp = pm.Time4Stamps(postgresDML);
                                                // Only notes for newly added private contacts are
                                                // restricted to the current operator; & on two bools
                                                // gives the same result here as &&.
                                                if (bNameAdded & PrivateItem)
                                                {
                                                    nt.Axs = pm.mOperator;
                                                    nt.PrvtAxs = true;
                                                }
                                                string sNote = LawNotesManager.Insert(postgresDML, postgresDML_Schema, ref nt);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    sOut = "Private record; Ignoring contactItem";
                                    nO2ANamesIgnored++;
                                }
                                // Paths that set no outcome, such as an existing name with no
                                // newer change, write nothing to the log.
                                if (sOut.Length > 0)
                                {
                                    LogLine("  " + (s1 + ": ").PadRight(50) + sOut);
                                }
                            }
                        }
                        else
                        {
                            // Change types other than Create, Update and Delete are logged and
                            // skipped.
                            AbContact unexpectedItem = change.Item as AbContact;
                            LogLine("Unexpected ChangeType from Exchange, ignoring: " + change.ChangeType + " - " + (unexpectedItem != null ? unexpectedItem.DisplayName : "(unknown)"));
                        }
                        item = null;
                    }
                }

                // Saved after every batch, so the next GetContactUpdates call resumes after the
                // contacts just handled.
                syncStatus.ContactsSyncState = OChanges.SyncState;
                // Once a batch has been handled under a new address type, the config is rewritten
                // so later runs see no change; bAddressTypeChanged keeps its value for the rest of
                // this call.
                if (cfg.nAddressType != cfg.nOldAddressType)
                {
                    nPrevAddressType = cfg.nAddressType;
                    cfg.nOldAddressType = cfg.nAddressType;
                    // The whole config is serialised to indented JSON and saved for the current
                    // operator.
                    lawpersist_SYNCEXCH365.Json = JsonConvert.SerializeObject(cfg, Formatting.Indented);
                    ads.SaveSync(pm.mOperator, lawpersist_SYNCEXCH365);
                }
                ads.SaveSyncStatus(pm.mOperator, syncStatus);
                bMoreChanges = OChanges.MoreChangesAvailable;
                // Cancellation is checked only after the batch's state is saved, so a cancelled
                // run does not repeat that batch.
                cancelToken?.ThrowIfCancellationRequested();

            } while (bMoreChanges); // read loop

            // The count reflects contact changes seen, not names written to law1.
            return nSuccesses;
        }
    }
}
