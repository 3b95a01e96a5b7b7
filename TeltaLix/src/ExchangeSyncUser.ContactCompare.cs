/*
 * Decides whether a contact held on the mail server still matches the stored names record, and
 * works out which of the record's four label fields hold the company and the address lines.
 * ParseLabelFields reads either a LawNames object or the current row of a RecordSetReader, and
 * returns column positions in a LineFields value. ContactChanged turns those positions into column
 * names with names_rdr.GetName, then reads the matching LawNames property by reflection. It
 * compares fields one at a time and stops at the first difference. Two small helpers look a
 * contact up by an id through the mail client, passing the id once as the first search argument
 * and once as the second.
 */
using TeltaLix;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection.Emit;
using System.Security.Principal;
using System.Xml.Serialization;
using Topshelf.Logging;
using static TeltaLix.ExchangeSyncUser;
using static System.Net.Mime.MediaTypeNames;

namespace TeltaLix
{
    public partial class ExchangeSyncUser
    {
        /// <summary>
        /// These are column positions in names_rdr for the label fields chosen as company and
        /// address lines. A value of -1 means no field was chosen. ContactChanged turns each
        /// position back into a column name.
        /// </summary>
        /// <summary>
        /// Returns true as soon as one field differs from the mail server's copy, so the checks
        /// stop at the first change found. Each test assigns Changed inside its condition and
        /// returns it only when it is true.
        /// </summary>
        private bool ContactChanged(AbContact ContactItem, LawNames lawname, string TSStart, Hashtable Phones, Hashtable SVFields, bool FL, bool EP, bool PI, LineFields FldPos, string AddrLine1, string AddrLine2, string AddrLine3)
        {
            bool Changed=false;
            // Email is checked first, through the local FindAttribChanged, which can rule a
            // differing address out when a key field marks the record private. For example, with a
            // prefix length of 7 and AKey0 "Private client", the first seven characters
            // upper-cased are "PRIVATE", so a differing address is not counted as a change.
            if (Changed = FindAttribChanged("Email", AbEmailAddressKey.EmailAddress1))
                return Changed;
            // The work address is compared only when SVFields maps EmailWork to a position above
            // -1. This cast needs the EmailWork key to be present, while FindAttribChanged itself
            // treats a missing key as 0 and so as mapped.
            if (Changed = (int)SVFields["EmailWork"] > -1 && FindAttribChanged("EmailWork", AbEmailAddressKey.EmailAddress2))
                return Changed;
            // The stored first name is matched against the server's given name plus the middle
            // name, joined by one space. Given "Ann" and middle "B." produce "Ann B.", so a stored
            // First of "Ann B." is unchanged, while a stored "Ann" alone counts as a change.
            if (Changed = lawname.First.Trim() != (ContactItem.GivenName ?? "").Trim() + (string.IsNullOrWhiteSpace(ContactItem.MiddleName) ? "" : " " + ContactItem.MiddleName.Trim()))
                return Changed;
            if (Changed = lawname.Last.Trim() != (ContactItem.Surname ?? "").Trim())
                return Changed;

            // GetPMCategory maps the contact's category through ClassList. tmpZStr is then reused
            // below as scratch space for column names.
            string tmpZStr = ContactItem.GetPMCategory(ClassList);
            // A contact with Sensitivity above 0 is expected to carry the class "PRIVATE";
            // otherwise it is expected to carry its mapped category, and both sides are
            // upper-cased before comparing. A contact with more than one category is reported as
            // changed whatever its class, because the || binds after the != test.
            if (Changed = lawname.Class.Trim().ToUpper() != ((int)ContactItem.Sensitivity > 0 ? "PRIVATE" : tmpZStr.ToUpper()) || ContactItem.CategoriesCount > 1)
                return Changed;
            // Company is compared only when ParseLabelFields found a company column. The column
            // name at that position must also be a public LawNames property, matched ignoring
            // case, because the stored value is read through that property. A company missing on
            // the server counts as empty.
            if (FldPos.COMPANY_POS > -1 && (Changed = lawname.GetType().GetProperty(tmpZStr = names_rdr.GetName(FldPos.COMPANY_POS), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname).ToString().Trim() != (ContactItem.CompanyName?.Trim() ?? "")))
                return Changed;

            // Addresses are compared only for the configured kind, 1 for home and 2 for business,
            // and only when the contact has that address. Any other setting, or a missing address,
            // skips straight to the phones.
            if (cfg.nAddressType == 1 && (ContactItem.PhysicalAddresses.Contains(AbPhysicalAddressKey.Home)))
            {
                // The street is split on '\n' and each piece has '\r' removed, so "12 Main
                // St\r\nSuite 4" yields "12 Main St" and "Suite 4". Split returns at least one
                // piece. A stored line is compared only when the server street has that many
                // lines, so a stored third line against a two-line street is not a change.
                string[] CTok = (ContactItem.PhysicalAddresses[AbPhysicalAddressKey.Home].Street ?? "").Split('\n');
                if (FldPos.ADDRLINE1_POS > -1 && CTok.Length > 0 && (Changed = lawname.GetType().GetProperty(tmpZStr = names_rdr.GetName(FldPos.ADDRLINE1_POS), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname).ToString().Trim() != CTok[0].Replace("\r", "").Trim()))
                    return Changed;
                if (FldPos.ADDRLINE2_POS > -1 && CTok.Length > 1 && (Changed = lawname.GetType().GetProperty(tmpZStr = names_rdr.GetName(FldPos.ADDRLINE2_POS), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname).ToString().Trim() != CTok[1].Replace("\r", "").Trim()))
                    return Changed;
                if (FldPos.ADDRLINE3_POS > -1 && CTok.Length > 2 && (Changed = lawname.GetType().GetProperty(tmpZStr = names_rdr.GetName(FldPos.ADDRLINE3_POS), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname).ToString().Trim() != CTok[2].Replace("\r", "").Trim()))
                    return Changed;
                // City, postal code and state are compared for the chosen address even when
                // ParseLabelFields found no address lines.
                if (Changed = lawname.City.Trim() != (ContactItem.PhysicalAddresses[AbPhysicalAddressKey.Home].City ?? "").Trim())
                    return Changed;
                if (Changed = lawname.Zip.Trim() != (ContactItem.PhysicalAddresses[AbPhysicalAddressKey.Home].PostalCode ?? "").Trim())
                    return Changed;
                if (Changed = lawname.State.Trim() != (ContactItem.PhysicalAddresses[AbPhysicalAddressKey.Home].State ?? "").Trim())
                    return Changed;
            }
            else if (cfg.nAddressType == 2 && (ContactItem.PhysicalAddresses.Contains(AbPhysicalAddressKey.Business)))
            {
                // Same checks as the home branch, made against the business address.
                string[] CTok = (ContactItem.PhysicalAddresses[AbPhysicalAddressKey.Business].Street ?? "").Split('\n');
                if (FldPos.ADDRLINE1_POS > -1 && CTok.Length > 0 && (Changed = lawname.GetType().GetProperty(tmpZStr = names_rdr.GetName(FldPos.ADDRLINE1_POS), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname).ToString().Trim() != CTok[0].Replace("\r", "").Trim()))
                    return Changed;
                if (FldPos.ADDRLINE2_POS > -1 && CTok.Length > 1 && (Changed = lawname.GetType().GetProperty(tmpZStr = names_rdr.GetName(FldPos.ADDRLINE2_POS), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname).ToString().Trim() != CTok[1].Replace("\r", "").Trim()))
                    return Changed;
                if (FldPos.ADDRLINE3_POS > -1 && CTok.Length > 2 && (Changed = lawname.GetType().GetProperty(tmpZStr = names_rdr.GetName(FldPos.ADDRLINE3_POS), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname).ToString().Trim() != CTok[2].Replace("\r", "").Trim()))
                    return Changed;
                if (Changed = lawname.City.Trim() != (ContactItem.PhysicalAddresses[AbPhysicalAddressKey.Business].City ?? "").Trim())
                    return Changed;
                if (Changed = lawname.Zip.Trim() != (ContactItem.PhysicalAddresses[AbPhysicalAddressKey.Business].PostalCode ?? "").Trim())
                    return Changed;
                if (Changed = lawname.State.Trim() != (ContactItem.PhysicalAddresses[AbPhysicalAddressKey.Business].State ?? "").Trim())
                    return Changed;
            }

            // Each phone is compared only when its Phones position is above -1 and the server
            // holds that number, so a number stored locally but missing on the server is not a
            // change. Both sides go through pm.format_phone with lawdict, so only the formatted
            // results are compared. DayPhone pairs with the business phone, EvePhone with home,
            // Phone3 with business fax and Phone4 with mobile. Each Phones key must be present for
            // the int cast.
            if (Changed = (int)Phones["DayPhone"] > -1 && ContactItem.PhoneNumbers.Contains(AbPhoneNumberKey.BusinessPhone) && pm.format_phone(lawdict, lawname.DayPhone, null) != pm.format_phone(lawdict, ContactItem.PhoneNumbers[AbPhoneNumberKey.BusinessPhone], null))
                return Changed;
            if (Changed = (int)Phones["EvePhone"] > -1 && ContactItem.PhoneNumbers.Contains(AbPhoneNumberKey.HomePhone) && pm.format_phone(lawdict, lawname.EvePhone, null) != pm.format_phone(lawdict, ContactItem.PhoneNumbers[AbPhoneNumberKey.HomePhone], null))
                return Changed;
            if (Changed = (int)Phones["Phone3"] > -1 && ContactItem.PhoneNumbers.Contains(AbPhoneNumberKey.BusinessFax) && pm.format_phone(lawdict, lawname.Phone3, null) != pm.format_phone(lawdict, ContactItem.PhoneNumbers[AbPhoneNumberKey.BusinessFax], null))
                return Changed;
            if (Changed = (int)Phones["Phone4"] > -1 && ContactItem.PhoneNumbers.Contains(AbPhoneNumberKey.MobilePhone) && pm.format_phone(lawdict, lawname.Phone4, null) != pm.format_phone(lawdict, ContactItem.PhoneNumbers[AbPhoneNumberKey.MobilePhone], null))
                return Changed;

            // The two extra phones use server keys named in config, and a blank name skips the
            // check. Enum.Parse matches the name against AbPhoneNumberKey members case-sensitively
            // and throws ArgumentException for any other text, so the configured name must match a
            // member exactly.
            if (cfg.cOtherPhoneName1.Length > 0 && (int)Phones["OtherPhone1"] > -1)
            {
                AbPhoneNumberKey key = (AbPhoneNumberKey)Enum.Parse(typeof(AbPhoneNumberKey), cfg.cOtherPhoneName1);
                if (Changed = ContactItem.PhoneNumbers.Contains(key) && pm.format_phone(lawdict, lawname.OtherPhone1, null) != pm.format_phone(lawdict, ContactItem.PhoneNumbers[key], null))
                    return Changed;
            }
            if (cfg.cOtherPhoneName2.Length > 0 && (int)Phones["OtherPhone2"] > -1)
            {
                AbPhoneNumberKey key2 = (AbPhoneNumberKey)Enum.Parse(typeof(AbPhoneNumberKey), cfg.cOtherPhoneName2);
                if (Changed = ContactItem.PhoneNumbers.Contains(key2) && pm.format_phone(lawdict, lawname.OtherPhone2, null) != pm.format_phone(lawdict, ContactItem.PhoneNumbers[key2], null))
                    return Changed;
            }

            // Notes are checked last, so this query runs only when no earlier check reported a
            // change. The record counts as changed when the server contact has any body text and
            // the query for this u_id returns null. The note text itself is never compared.
            Parameters Parms = new Parameters();
            Parms.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = lawname.U_Id });
            List<LawNotes> Qresult = postgresDML.Query<LawNotes>("Select * from lawnotes where u_id = @u_id;", Parms);
            Changed = ContactItem.Body.ToString().Length > 0 && Qresult == null;
            return Changed;

            // Email is treated as changed only when all of these hold: the field is mapped (its
            // SVFields entry is above -1; Email has none and is always mapped), the server address
            // differs from the stored value after trimming, and no AKey0..AKey2 field fails the
            // test below. A key field fails the test when it is not blank and its first ix
            // characters, upper-cased, equal "PRIVATE". Its value is read by reflection on
            // lawname; names_rdr here only holds the column names, not the Name's row.
            bool FindAttribChanged(string AttribStr, AbEmailAddressKey EMailKey)
            {
                // A limit of 0 turns the email check off entirely. A negative limit takes its
                // prefix length from the flags: FL gives 7, EP gives 6 and PI gives 3, checked in
                // that order. If no flag is set, ix becomes 0 and no key field is tested.
                int ix = cfg.nPrivateEmailLimit;
                if (ix == 0)
                {
                    return false;
                }
                else if (ix < 0)
                {
                    if (FL)
                        ix = 7;
                    else if (EP)
                        ix = 6;
                    else if (PI)
                        ix = 3;
                    else
                        ix = 0;
                }
                // Underscores are removed from the attribute name before the SVFields lookup. For
                // example, "Email_Work" is looked up as "EmailWork".
                return (((int)(SVFields[AttribStr.Replace("_", "")] ?? 0) > -1) && (ContactItem.EmailAddresses[EMailKey]?.Address ?? "").Trim() != lawname.GetType().GetProperty(AttribStr, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname).ToString().Trim() && (ix == 0 || ((string.IsNullOrWhiteSpace(lawname.AKey0) || lawname.AKey0.PadRight(ix).Substring(0, ix).ToUpper() != "PRIVATE") && (string.IsNullOrWhiteSpace(lawname.AKey1) || lawname.AKey1.PadRight(ix).Substring(0, ix).ToUpper() != "PRIVATE") && (string.IsNullOrWhiteSpace(lawname.AKey2) || lawname.AKey2.PadRight(ix).Substring(0, ix).ToUpper() != "PRIVATE"))));
            }
        }

        /// <summary>
        /// Sorts Label1 to Label4 into a display name, up to three address lines and a company. The
        /// processed array stops any label from taking two roles; indexes 0 to 3 stand for Label1
        /// to Label4. The out strings receive the text, and the returned LineFields receives each
        /// chosen label's column position from names_rdr.FieldPos, or -1 when no label was chosen.
        /// The passes must run in this order, because each later pass only takes labels that the
        /// earlier passes left.
        /// </summary>
        private LineFields ParseLabelFields(LawNames lawname, out string Company, out string AddrLine1, out string AddrLine2, out string AddrLine3, int CompanyPos=0)
        {
            // Every position starts at -1, the value ContactChanged reads as "no field chosen".
            LineFields rv = new LineFields() { COMPANY_POS = -1, ADDRLINE1_POS = -1, ADDRLINE2_POS = -1, ADDRLINE3_POS = -1};
            AddrLine1 = AddrLine2 = AddrLine3 = Company = "";

            // With no record, every position stays -1 and every out string is empty.
            if(lawname is null)
                return rv;

            bool[] processed = new bool[5];
            // Name tokens are upper-cased, with periods turned into spaces and empty pieces
            // dropped, so "J. Smith" gives "J" and "SMITH".
            string[] FirstTok = lawname.First.Trim().ToUpper().Replace('.',' ').Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] LastTok = lawname.Last.Trim().ToUpper().Replace('.', ' ').Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string DisplayName = "";
            int ix;
            // A company column given by the caller is kept as the company position, and its text
            // is read from the Company property whatever the labels hold.
            if(CompanyPos > 0)
            {
                rv.COMPANY_POS = CompanyPos;
                Company = lawname.GetType().GetProperty("Company").GetValue(lawname)?.ToString().Trim() ?? "";
            }
            //Find Display Name
            for (ix = 0; ix < 4; ix++)
            {
                // A label is taken as the display-name label when any of its words, upper-cased,
                // equals a name token; "SMITH & CO" matches Last "Smith". When both names are
                // empty, Label1 cannot match, and Label2 is taken in that role even if it is
                // blank. The chosen label is marked used so it is not later read as an address or
                // a company.
                string PropertyName = string.Format("Label{0}", ix+1);
                string Value = lawname.GetType().GetProperty(PropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname)?.ToString().Trim() ?? "";
                if (processed[ix]) continue;
                if (ix == 1 && FirstTok.Length == 0 && LastTok.Length == 0)
                {
                    DisplayName = Value;
                    processed[ix] = true;
                    break;
                }
                else if (Value.Length > 0)
                {
                    bool found=false;
                    string[] LabelTok = Value.Trim().ToUpper().Split(' ');
                    foreach(string z in LabelTok)
                    {
                        if (FirstTok.Contains(z) || LastTok.Contains(z))
                        {
                            // First and Last are joined by one space, and the result is trimmed so
                            // an empty part leaves no stray space.
                            DisplayName = (lawname.First.Trim() + " " + lawname.Last.Trim()).Trim();
                            processed[ix] = true; found = true; break;
                        }
                    }
                    if(found)
                    break;
                }
            }

            //Find Addr Line #1
            for (ix = 0; ix < 4; ix++)
            {
                string PropertyName = string.Format("Label{0}", ix+1);
                string Value = lawname.GetType().GetProperty(PropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname)?.ToString().Trim() ?? "";
                if (!processed[ix] && Value.Length > 0)
                {
                    // Value is non-empty here, so index 0 exists.
                    if(char.IsDigit(Value,0))
                    {
                        AddrLine1 = Value.Trim();
                        processed[ix] = true;
                        rv.ADDRLINE1_POS = names_rdr.FieldPos(PropertyName);
                        break;
                    }
                    // Periods are dropped before splitting, so "St." is looked up as "ST".
                    string[] LabelTok = Value.Trim().ToUpper().Replace(".","").Split(' ');
                    foreach (string z in LabelTok)
                    {
                        if (AddressKeywords.Contains(z))
                        {
                            AddrLine1 = Value.Trim();
                            processed[ix] = true;
                            rv.ADDRLINE1_POS = names_rdr.FieldPos(PropertyName);
                            break;
                        }
                    } if (processed[ix])
                        break;
                }
            }

            for (ix = ix + 1; ix < 4; ix++)
            {
                string PropertyName = string.Format("Label{0}", ix + 1);
                string Value = lawname.GetType().GetProperty(PropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname)?.ToString() ?? "";
                if (!processed[ix] && Value.Length>0)
                {
                    AddrLine2 = Value.Trim();
                    processed[ix] = true;
                    rv.ADDRLINE2_POS = names_rdr.FieldPos(PropertyName);
                    // The guard keeps the extra step within Label4.
                    if (ix < 3)
                    {
                        ix = ix + 1;
                        PropertyName = string.Format("Label{0}", ix + 1);
                        Value = lawname.GetType().GetProperty(PropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname)?.ToString().Trim() ?? "";
                        if (!processed[ix] && Value.Length > 0)
                        {
                              AddrLine3 = Value.Trim();
                              processed[ix] = true;
                              rv.ADDRLINE3_POS = names_rdr.FieldPos(PropertyName);
                        }
                    }
                    break;
                }
            }

            // When the caller gave a company column, each address line still blank takes the first
            // unused label from Label2 to Label4, even an empty one; Label1 is never used here. An
            // empty label is stored as char 30, so the slot no longer tests as blank in the checks
            // that follow. That marker is turned back into an empty string before returning.
            if (CompanyPos > 0)
            {
                if(string.IsNullOrWhiteSpace(AddrLine1))
                {
                    for (ix = 1; ix < 4; ix++)
                    {
                        string PropertyName = string.Format("Label{0}", ix + 1);
                        string Value = lawname.GetType().GetProperty(PropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname)?.ToString().Trim() ?? "";
                        if (!processed[ix])
                        {
                            AddrLine1 = Value.Length == 0 ? Convert.ToChar(30).ToString() : Value;
                            processed[ix] = true;
                            rv.ADDRLINE1_POS = names_rdr.FieldPos(PropertyName);
                            break;
                        }
                    }
                }
                if (string.IsNullOrWhiteSpace(AddrLine2))
                {
                    for (ix = 1; ix < 4; ix++)
                    {
                        string PropertyName = string.Format("Label{0}", ix + 1);
                        string Value = lawname.GetType().GetProperty(PropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname)?.ToString().Trim() ?? "";
                        if (!processed[ix])
                        {
                            AddrLine2 = Value.Length == 0 ? Convert.ToChar(30).ToString() : Value;
                            processed[ix] = true;
                            rv.ADDRLINE2_POS = names_rdr.FieldPos(PropertyName);
                            break;
                        }
                    }
                }
                if (string.IsNullOrWhiteSpace(AddrLine3))
                {
                    for (ix = 1; ix < 4; ix++)
                    {
                        string PropertyName = string.Format("Label{0}", ix + 1);
                        string Value = lawname.GetType().GetProperty(PropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname)?.ToString().Trim() ?? "";
                        if (!processed[ix])
                        {
                            AddrLine3 = Value.Length == 0 ? Convert.ToChar(30).ToString() : Value;
                            processed[ix] = true;
                            rv.ADDRLINE3_POS = names_rdr.FieldPos(PropertyName);
                            break;
                        }
                    }
                }
            }
            if (string.IsNullOrWhiteSpace(AddrLine2) && !processed[3])
            {
                processed[3] = true;
                rv.ADDRLINE2_POS = names_rdr.FieldPos("LABEL4");
                AddrLine2 = lawname.Label4.Trim();

            }
            else
            {
                string Value = lawname.Label3.Trim();
                if (string.IsNullOrWhiteSpace(AddrLine2) && !processed[2] && Value.Length > 0)
                {
                    AddrLine2 = Value;
                    processed[2] = true;
                    rv.ADDRLINE2_POS = names_rdr.FieldPos("LABEL3");
                }
            }
            if (string.IsNullOrWhiteSpace(AddrLine1) && !processed[2])
            {
                processed[2] = true;
                AddrLine1 = lawname.Label3.Trim();
                rv.ADDRLINE1_POS = names_rdr.FieldPos("LABEL3");
            }

            // Clears the char 30 markers set while a company column was given.
            if (AddrLine1 == "\u001E") AddrLine1 = ""; 
            if (AddrLine2 == "\u001E") AddrLine2 = "";
            if (AddrLine3 == "\u001E") AddrLine3 = "";

            // The company comes from the first unused label, checking Label2 before Label1. Its
            // position is stored only when no company column was given (COMPANY_POS still -1).
            if (CompanyPos==0 || string.IsNullOrWhiteSpace(Company))
            {
                for (ix = 1; ix >= 0; ix--)
                {
                    string PropertyName = string.Format("Label{0}", ix+1);
                    string Value = lawname.GetType().GetProperty(PropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase).GetValue(lawname)?.ToString().Trim() ?? "";
                    if (!processed[ix])
                    {
                        // The company takes the label text even when it is empty, because only
                        // processed decides.
                        Company = Value;
                        processed[ix] = true;
                        if (rv.COMPANY_POS == -1)
                            rv.COMPANY_POS = names_rdr.FieldPos(PropertyName);
                        break;
                    }
                }
                if (rv.COMPANY_POS==-1 && !processed[1])
                {
                    Company = lawname.Label2.Trim();
                    processed[1] = true;
                    rv.COMPANY_POS = names_rdr.FieldPos("LABEL2");
                }
            }
            if (string.IsNullOrWhiteSpace(DisplayName))
            {
                DisplayName = (lawname.First.Trim() + " " + lawname.Last.Trim()).Trim();
            }
            return rv;
        }
        
        /// <summary>
        /// Runs the same passes as the LawNames overload, reading the reader's current row through
        /// FieldGet&lt;string&gt;. The parameter names_rdr hides the member of the same name, so
        /// every FieldPos call here is answered by the passed reader. Unlike the other overload,
        /// there is no early return for a missing record.
        /// </summary>
        private LineFields ParseLabelFields(RecordSetReader names_rdr, out string Company, out string AddrLine1, out string AddrLine2, out string AddrLine3, int CompanyPos = 0)
        {
            LineFields rv = new LineFields() { COMPANY_POS = -1, ADDRLINE1_POS = -1, ADDRLINE2_POS = -1, ADDRLINE3_POS = -1};
            AddrLine1 = AddrLine2 = AddrLine3 = Company = "";

            bool[] processed = new bool[5];
            string[] FirstTok = names_rdr.FieldGet<string>("First").Trim().ToUpper().Replace('.', ' ').Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] LastTok = names_rdr.FieldGet<string>("Last").Trim().ToUpper().Replace('.', ' ').Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string DisplayName = "";
            int ix;
            if (CompanyPos > 0)
            {
                rv.COMPANY_POS = CompanyPos;
                // The company text is read by the given column position, not through a Company
                // name.
                Company = names_rdr.FieldGet<string>(CompanyPos).Trim();
            }
            //Find Display Name
            for (ix = 0; ix < 4; ix++)
            {
                // Same display-name rule as the other overload: any label word equal to a name
                // token, or Label2 when both names are empty.
                string Value = names_rdr.FieldGet<string>(string.Format("Label{0}", ix + 1)).Trim();
                if (processed[ix]) continue;
                if (ix == 1 && FirstTok.Length == 0 && LastTok.Length == 0)
                {
                    DisplayName = Value;
                    processed[ix] = true;
                    break;
                }
                else if (Value.Length > 0)
                {
                    bool found = false;
                    string[] LabelTok = Value.Trim().ToUpper().Split(' ');
                    foreach (string z in LabelTok)
                    {
                        if (FirstTok.Contains(z) || LastTok.Contains(z))
                        {
                            DisplayName = (((string)names_rdr["First"]).Trim() + " " + ((string)names_rdr["Last"]).Trim()).Trim();
                            processed[ix] = true;
                            found = true;
                            break;
                        }
                    }
                    if (found) break;
                }
            }

            //Find Addr Line #1
            for (ix = 0; ix < 4; ix++)
            {
                string PropertyName = string.Format("Label{0}", ix + 1);
                string Value = names_rdr.FieldGet<string>(PropertyName).Trim();
                if (!processed[ix] && Value.Length > 0)
                {
                    if (char.IsDigit(Value, 0))
                    {
                        AddrLine1 = Value.Trim();
                        processed[ix] = true;
                        rv.ADDRLINE1_POS = names_rdr.FieldPos(PropertyName);
                        break;
                    }
                    string[] LabelTok = Value.Trim().ToUpper().Replace(".", "").Split(' ');
                    foreach (string z in LabelTok)
                    {
                        if (AddressKeywords.Contains(z))
                        {
                            AddrLine1 = Value.Trim();
                            processed[ix] = true;
                            rv.ADDRLINE1_POS = names_rdr.FieldPos(PropertyName);
                            break;
                        }
                    }
                    if (processed[ix])
                        break;
                }
            }
            for (ix = ix + 1; ix < 4; ix++)
            {
                string PropertyName = string.Format("Label{0}", ix + 1);
                string Value = names_rdr.FieldGet<string>(PropertyName).Trim();
                if (!processed[ix] && Value.Length > 0)
                {
                    AddrLine2 = Value.Trim();
                    processed[ix] = true;
                    rv.ADDRLINE2_POS = names_rdr.FieldPos(PropertyName);
                    if (ix < 3)
                    {
                        ix = ix + 1;
                        PropertyName = string.Format("Label{0}", ix + 1);
                        Value = names_rdr.FieldGet<string>(PropertyName).Trim();
                        if (!processed[ix] && Value.Length > 0)
                        {
                            AddrLine3 = Value.Trim();
                            processed[ix] = true;
                            rv.ADDRLINE3_POS = names_rdr.FieldPos(PropertyName);
                        }
                    }
                    break;
                }
            }
            // Same placeholder filling as the other overload when a company column was given,
            // taking labels from Label2 to Label4 and storing char 30 for empty ones.
            if (CompanyPos > 0)
            {
                if (string.IsNullOrWhiteSpace(AddrLine1))
                {
                    for (ix = 1; ix < 4; ix++)
                    {
                        string PropertyName = string.Format("Label{0}", ix + 1);
                        string Value = names_rdr.FieldGet<string>(PropertyName).Trim();
                        if (!processed[ix])
                        {
                            AddrLine1 = Value.Length == 0 ? Convert.ToChar(30).ToString() : Value;
                            processed[ix] = true;
                            rv.ADDRLINE1_POS = names_rdr.FieldPos(PropertyName);
                            break;
                        }
                    }
                }
                if (string.IsNullOrWhiteSpace(AddrLine2))
                {
                    for (ix = 1; ix < 4; ix++)
                    {
                        string PropertyName = string.Format("Label{0}", ix + 1);
                        string Value = names_rdr.FieldGet<string>(PropertyName).Trim();
                        if (!processed[ix])
                        {
                            AddrLine2 = Value.Length == 0 ? Convert.ToChar(30).ToString() : Value;
                            processed[ix] = true;
                            rv.ADDRLINE2_POS = names_rdr.FieldPos(PropertyName);
                            break;
                        }
                    }
                }
                if (string.IsNullOrWhiteSpace(AddrLine3))
                {
                    for (ix = 1; ix < 4; ix++)
                    {
                        string PropertyName = string.Format("Label{0}", ix + 1);
                        string Value = names_rdr.FieldGet<string>(PropertyName).Trim();
                        if (!processed[ix])
                        {
                            AddrLine3 = Value.Length == 0 ? Convert.ToChar(30).ToString() : Value;
                            processed[ix] = true;
                            rv.ADDRLINE3_POS = names_rdr.FieldPos(PropertyName);
                            break;
                        }
                    }
                }
            }
            if (string.IsNullOrWhiteSpace(AddrLine2) && !processed[3])
            {
                processed[3] = true;
                rv.ADDRLINE2_POS = names_rdr.FieldPos("LABEL4");
                AddrLine2 = names_rdr.FieldGet<string>("LABEL4").Trim();

            }
            else
            {
                string Value = names_rdr.FieldGet<string>("LABEL3").Trim();
                if (string.IsNullOrWhiteSpace(AddrLine2) && !processed[2] && Value.Length > 0)
                {
                    AddrLine2 = Value;
                    processed[2] = true;
                    rv.ADDRLINE2_POS = names_rdr.FieldPos("LABEL3");
                }
            }
            if (string.IsNullOrWhiteSpace(AddrLine1) && !processed[2])
            {
                processed[2] = true;
                AddrLine1 = names_rdr.FieldGet<string>("LABEL3").Trim();
                rv.ADDRLINE1_POS = names_rdr.FieldPos("LABEL3");
            }

            // Ensures each out string is non-null before the marker check.
            if (AddrLine1 == null)
            {
                AddrLine1 = "";
            }
            if (AddrLine2 == null)
            {
                AddrLine2 = "";
            }
            if (AddrLine3 == null)
            {
                AddrLine3 = "";
            }
            // Clears the char 30 markers.
            if (AddrLine1 == "\u001E") AddrLine1 = "";
            if (AddrLine2 == "\u001E") AddrLine2 = "";
            if (AddrLine3 == "\u001E") AddrLine3 = "";

            // The company comes from the first unused label of Label2 and Label1. A given company
            // column keeps its position even when its text is replaced here.
            if (CompanyPos == 0 || string.IsNullOrWhiteSpace(Company))
            {
                for (ix = 1; ix >= 0; ix--)
                {
                    string PropertyName = string.Format("Label{0}", ix + 1);
                    string Value = names_rdr.FieldGet<string>(PropertyName).Trim();
                    if (!processed[ix])
                    {
                        Company = Value;
                        processed[ix] = true;
                        if (rv.COMPANY_POS == -1)
                            rv.COMPANY_POS = names_rdr.FieldPos(PropertyName);
                        break;
                    }
                }
                if (rv.COMPANY_POS == -1 && !processed[1])
                {
                    Company = names_rdr.FieldGet<string>("LABEL2").Trim();
                    processed[1] = true;
                    rv.COMPANY_POS = names_rdr.FieldPos("LABEL2");
                }
            }
            if (string.IsNullOrWhiteSpace(DisplayName))
            {
                DisplayName = (names_rdr.FieldGet<string>("First").Trim() + " " + names_rdr.FieldGet<string>("Last").Trim()).Trim();
            }
            return rv;
        }

        /// <summary>
        /// Searches with uid as the first argument of FindContactsByCustIdOrMileage and null as the
        /// second, asking for the first page (offset 0) of at most 100 results. Matches beyond 100
        /// are not fetched by this call.
        /// </summary>
        private AbFindItemsResults FindContactUIDInBillingInformation(ExchangeClientBase exchangeClient, string uid)
        {
            int indexedPageItemView = 0;
            int pageSize = 100;
            return exchangeClient.FindContactsByCustIdOrMileage(uid, null, indexedPageItemView, pageSize);
        }
        
        /// <summary>
        /// Mirrors the search above, passing uid as the second argument and null as the first.
        /// </summary>
        private AbFindItemsResults FindContactUIDInMileage(ExchangeClientBase exchangeClient, string uid)
        {
            int indexedPageItemView = 0;
            int pageSize = 100;
            return exchangeClient.FindContactsByCustIdOrMileage(null, uid, indexedPageItemView, pageSize);
        }
    }
}
