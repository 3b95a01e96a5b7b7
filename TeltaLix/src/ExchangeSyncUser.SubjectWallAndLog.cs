/*
 * Decodes a mail item's subject and body into who, what, name, matter, note and bill fields, and
 * builds the ethical-wall SQL condition used when looking up matters. When the item's UID already
 * has a law2 row, the stored row is re-encoded with pm.EncodeSubject and each decoded field is
 * checked against it; otherwise the subject and body are joined and decoded by pm.DecodeSubject
 * alone. LoadUserEW fills the shared ews object, and isEWOK later splices ews.cEWExpression into
 * its law3 query, so LoadUserEW must run first. The rest are text-cleanup helpers and logging that
 * forwards to the optional log delegate and logger.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Drives;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Net.Http.Headers;
using static LorraTia.Common.HBCrypt;
using Newtonsoft.Json;
using System.Collections;

namespace TeltaLix
{
    public partial class ExchangeSyncUser
    {

        /// <summary>
        /// Has two paths. If cUID matches a law2 row, each field keeps the stored value when the
        /// subject still carries it and takes the decoded value when it does not; name and matter
        /// always keep the stored value. Otherwise the body is added to the subject and the result
        /// is decoded directly. All out parameters are set to empty or false first, so they are
        /// defined even when no row is found.
        /// </summary>
        private string[] _EnhancedDecodeSubject(string cUID, string cSubject, string cBody, out string cWho, out string cWhat, out string cLastFirst, out string cMatter, out string cNote, out bool bBill, string cDefWho, string cDefWhat, out string cExplicitWho)
        {

            string[] aRet = new string[6];

            string cSubject2 = "";
            string cEventWho = "";
            string cEventWhat = "";
            string cEventLastFirst = "";
            string cEventMatter = "";
            string cEventNote = "";
            string cExplicitWho2 = "";
            bool lBill, lWho, lWhat, lLastFirst, lMatter, lNote, lDefWhat;
            string cWho2, cWhat2, cLastFirst2, cMatter2, cNote2;
            // Start offsets in the re-encoded subject, in this order: who, what, last/first name,
            // matter, note; -1 means that field is absent.
            int[] n = new int[5] { -1, -1, -1, -1, -1 };
            string cSearch = (cSubject ?? "").Trim();
            int pos = -1;
            string cSubject3 = (cSubject ?? "").Trim();
            int nChop = 0;

            cWho = "";
            cWhat = "";
            cLastFirst = "";
            cMatter = "";
            cNote = "";
            bBill = false;
            cExplicitWho = "";

            if (string.IsNullOrEmpty(cSubject))
                cSubject = "";
            if (string.IsNullOrEmpty(cBody))
                cBody = "";

            cBody = cBody.Trim();

            // Does e-mail message UID match law2?
            Parameters p = new Parameters();
            p.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = cUID });
            // Only the first row is used, and both sides are trimmed, so padded UIDs still match.
            LawEvents stru = postgresDML.Query<LawEvents>("Select * from law2 where trim(u_id) = trim(@u_id);", p).FirstOrDefault();

            if (!String.IsNullOrWhiteSpace(cUID) && stru != null)
            {
                var nm = (LawNames)null;
                var mt = (LawMatters)null;

                if (!string.IsNullOrWhiteSpace(stru.U_Id1))
                {
                    p = new Parameters();
                    p.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = stru.U_Id1 });
                    nm = postgresDML.Query<LawNames>("Select * from law1 where u_id = @u_id;", p).FirstOrDefault();
                }

                if (!string.IsNullOrWhiteSpace(stru.U_Id3))
                {
                    p = new Parameters();
                    p.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = stru.U_Id3 });
                    mt = postgresDML.Query<LawMatters>("Select * from law3 where u_id = @u_id;", p).FirstOrDefault();
                }

                // Get Name
                if (nm != null && stru.U_Id1.ToString().Length > 0)
                {
                    // Runs only when a law1 row was found, so the nm == null argument is always
                    // false here.
                    cEventLastFirst = pm.LastFirst(nm.First, nm.Last, null, nm == null).Trim();
                }

                // Get Matter
                if (mt != null && stru.U_Id3.ToString().Length > 0)
                {
                    cEventMatter = mt.Matter.Trim();
                }

                // Load who / what from law2
                cEventWho = stru.Who?.Trim();
                cEventWhat = stru.What?.Trim();
                cEventNote = pm.PartialNotes(stru, true);

                // Rebuilds the subject that the stored row would produce and writes each field's
                // start offset into n. These offsets are later used to cut the same fields out of
                // the actual subject.
                cSubject2 = pm.EncodeSubject(out n, cEventWho, cEventWhat, cEventLastFirst, cEventMatter, cEventNote, out string cMyUID, cDefWho, cDefWhat, true);

                lDefWhat = false;
                // Decodes once without the default what. lDefWhat is true when the subject has no
                // explicit what, which means any what that is found comes only from the default.
                if (cDefWhat.Length > 0)
                {
                    pm.DecodeSubject(cSubject, out cWho2, out cWhat2, out cLastFirst2, out cMatter2, out cNote2, out lBill, cDefWho, "", out cExplicitWho2);
                    lDefWhat = cWhat2.Length == 0;
                }

                // This second decode, which uses both defaults, provides every value compared and
                // returned below.
                pm.DecodeSubject(cSubject, out cWho2, out cWhat2, out cLastFirst2, out cMatter2, out cNote2, out lBill, cDefWho, cDefWhat, out cExplicitWho2);

                // The stored row has a who but the subject does not, so all later offsets are
                // shifted left by the distance from who to the next present field. For example, n
                // = {0, 6, 12, -1, 25} with lDefWhat false gives nChop = 6, and n becomes {-1, 0,
                // 6, -1, 19}.
                if (n[0] > -1 && cWho2.Length == 0)
                {
                    if (n[1] > -1 && !lDefWhat)
                        nChop = n[1] - n[0];
                    else if (n[2] > -1)
                        nChop = n[2] - n[0];
                    else if (n[3] > -1)
                        nChop = n[3] - n[0];
                    else if (n[4] > -1)
                        nChop = n[4] - n[0];

                    n[0] = -1;

                    if (n[1] > -1 && !lDefWhat)
                        n[1] -= nChop;
                    if (n[2] > -1)
                        n[2] -= nChop;
                    if (n[3] > -1)
                        n[3] -= nChop;
                    if (n[4] > -1)
                        n[4] -= nChop;
                }

                // prepended Note?
                if (n[4] > -1 && cSubject.Length >= n[4] && cSubject2.Substring(0, n[4]) != cSubject.Substring(0, n[4]) && ((!string.IsNullOrEmpty(cWhat2) && !string.IsNullOrWhiteSpace(cDefWhat)) || (!string.IsNullOrEmpty(cWho2) && !string.IsNullOrWhiteSpace(cDefWho))))
                {

                    // Adds the re-encoded prefix to the subject when the two differ before the
                    // note offset and a who or what was found while its default was set. The note
                    // offset then lines up with the subject again.
                    cSubject = cSubject2.Substring(0, n[4]) + cSubject;
                }

                if (n[0] == -1)
                {
                    // With no who offset, the decoded who is compared with the stored who
                    // directly.
                    lWho = cEventWho == cWho2;
                }
                else
                {
                    // Reads as many characters as the stored who has, starting at its offset. The
                    // Min and Max clamps keep Substring within range on short subjects.
                    cSearch = cSubject.Substring(Math.Min(cSubject.Length, n[0]), Math.Max(0, Math.Min(cEventWho.Length, cSubject.Length - n[0]))).Trim();
                    lWho = cEventWho == cSearch;
                    if (!lWho)
                    {
                        // Falls back to accepting a subject that begins with the stored who
                        // followed by a colon.
                        lWho = cSubject.Substring(0, Math.Max(0, Math.Min(cEventWho.Length + 1, cSubject.Length))) == cEventWho + ":";
                    }
                }

                cSubject3 = string.IsNullOrEmpty(cWho2) ? cSubject3 : cSubject3.Replace(cWho2 + ":", "").Trim();

                if (n[1] == -1)
                {
                    lWhat = cEventWhat == cWhat2;
                }
                else
                {
                    // Starts one character past the offset to skip the opening bracket; a
                    // bracketed "(what)" anywhere in the subject also counts as a match.
                    cSearch = cSubject.Substring(Math.Min(cSubject.Length, n[1] + 1), Math.Max(0, Math.Min(cEventWhat.Length, cSubject.Length - (n[1] + 1)))).Trim();
                    lWhat = cEventWhat == cSearch;
                    if (!lWhat)
                    {
                        lWhat = cSubject.Contains("(" + cEventWhat + ")");
                    }
                }

                cSubject3 = string.IsNullOrEmpty(cWhat2) ? cSubject3 : cSubject3.Replace("(" + cWhat2 + ")", "").Trim();

                if (n[2] == -1)
                {
                    lLastFirst = cEventLastFirst == cLastFirst2;
                }
                else
                {
                    cSearch = cSubject.Substring(Math.Min(cSubject.Length, n[2]), Math.Max(0, Math.Min(cLastFirst.Length, cSubject.Length - n[2]))).Trim();
                    lLastFirst = cEventLastFirst == cSearch;
                    if (!lLastFirst)
                    {
                        // Adding a trailing space lets a name at the very end of the subject match
                        // as a whole word.
                        lLastFirst = (cSubject + " ").Contains(cEventLastFirst + " ");
                    }
                }

                cSubject3 = string.IsNullOrEmpty(cLastFirst2) ? cSubject3 : cSubject3.Replace(cLastFirst2, "").Trim();
                // Whatever the comparison gave, the returned name is the stored one.
                cLastFirst2 = cEventLastFirst;
                lLastFirst = true;

                if (n[3] == -1)
                {
                    lMatter = cEventMatter == cMatter2;
                }
                else
                {
                    cSearch = cSubject.Substring(Math.Min(cSubject.Length, n[3] + 1), Math.Max(0, Math.Min(cEventMatter.Length, cSubject.Length - (n[3] + 1)))).Trim();

                    lMatter = cEventMatter == cSearch;
                    if (!lMatter)
                    {
                        lMatter = cSubject.Contains("(" + cEventMatter + ")");
                    }
                }

                cSubject3 = string.IsNullOrEmpty(cMatter2) ? cSubject3 : cSubject3.Replace("(" + cMatter2 + ")", "").Trim();
                // As with the name, the returned matter is always the stored one.
                cMatter2 = cEventMatter;
                lMatter = true;

                if (n[4] == -1)
                {
                    // With no note in the stored layout and none decoded, the body becomes the
                    // note.
                    if (cNote2.Length == 0 && cBody.Length > 0)
                    {
                        cNote2 = cBody.Trim();
                    }
                    lNote = cEventNote == cNote2;
                }
                else
                {
                    // A line break after the note offset moves the offset back two characters, the
                    // width of "\r\n", as long as it stays positive.
                    if ((pos = cSubject.IndexOf("\r\n")) > -1 && pos > n[4] && n[4] > 1)
                        n[4] -= 2;

                    cSearch = cSubject.Substring(Math.Min(cSubject.Length, Math.Max(0, n[4] + (cSearch.StartsWith("- ") ? 3 : 0)))).Trim();
                    if (cBody.Length > 0)
                    {
                        // Trim has already removed trailing spaces from cSearch, so in practice
                        // "\r\n" is inserted only when the body does not already start with one.
                        cSearch = cSearch + (!(!cBody.StartsWith("\r\n") && !cSearch.EndsWith(" ")) ? "" : "\r\n") + cBody;
                        cSearch = cSearch.Trim();
                    }

                    lNote = cEventNote == cSearch;
                    if (!lNote)
                    {
                        // When the combined subject text and body differ from the stored note,
                        // they are returned as the new note.
                        cNote2 = cSearch;
                    }
                }

                // Each field returns the stored value if it matched; otherwise it returns the
                // decoded one.
                cWho = (lWho ? cEventWho : cWho2);
                cWhat = (lWhat ? cEventWhat : cWhat2);
                cLastFirst = (lLastFirst ? cEventLastFirst : cLastFirst2);
                cMatter = (lMatter ? cEventMatter : cMatter2);
                cNote = (lNote ? cEventNote : cNote2);
                bBill = lBill;
                cExplicitWho = cExplicitWho2;

                aRet[0] = cWho;
                aRet[1] = cWhat;
                aRet[2] = cLastFirst;
                aRet[3] = cMatter;
                aRet[4] = cNote;
                // Bill is stored as the text "True" or "False".
                aRet[5] = bBill.ToString();
            }
            else
            {
                // There is no stored row, so the subject and body are decoded on their own.
                cSubject = cSubject.Trim();

                if (cBody.Length > 0)
                {
                    cBody = RemoveBlanks(cBody);

                    // A line break is added only when the subject is shorter than 254 characters.
                    if (cSubject.Length < 254)
                        cSubject += "\r\n";

                    // This decode only serves to learn whether the subject already holds a matter,
                    // which the separator rule below needs.
                    pm.DecodeSubject(cSubject, out cWho, out cWhat, out cLastFirst, out cMatter, out cNote, out bBill, cDefWho, cDefWhat, out cExplicitWho);

                    // Adds " - " between subject and body unless a matter was found, the body's
                    // first four characters (line breaks read as spaces) contain "-", or the
                    // subject's tail contains "-".
                    cSubject += (!(cMatter.Length != 0 || cBody.Replace("\r\n", " ").Trim().PadRight(4).Substring(0, 4).Contains("-") || cSubject.Substring(Math.Max(0, cSubject.Length - 7), Math.Min(6, cSubject.Length)).Contains("-")) ? " - " : "") + cBody;
                }

                // The returned array comes from this decode. The adjustments below change only the
                // out parameters, because strings are immutable and aRet is not reassigned.
                aRet = pm.DecodeSubject(cSubject, out cWho, out cWhat, out cLastFirst, out cMatter, out cNote, out bBill, cDefWho, cDefWhat, out cExplicitWho);

                // A name that ends in a line break is treated as the start of the note.
                if (!string.IsNullOrEmpty(cLastFirst) && cLastFirst.EndsWith("\r\n"))
                {
                    cNote = cLastFirst + cNote;
                    cLastFirst = "";
                }

                // Removes a " -" that starts a new line. For example, "Call\r\n - back" becomes
                // "Call\r\nback".
                if (string.IsNullOrEmpty(cLastFirst) && (pos = cNote.IndexOf("\r\n -")) > -1)
                    cNote = cNote.Substring(0, pos + 2) + cNote.Substring(pos + 4).Trim();

                if (cNote.StartsWith("\r\n"))
                    cNote = cNote.Substring(2);

                // Fix note
                if (!cNote.EndsWith("\r\n"))
                {
                    // The final Trim removes this added break again, so the net effect is a note
                    // trimmed on both ends.
                    cNote += "\r\n";
                }

                cNote = cNote.Trim();
            }

            return aRet;
        }

        /// <summary>
        /// Removes only whole "\r\n" pairs: "\r\n\r\nHi\r\n" becomes "Hi", but a lone "\n" stays.
        /// </summary>
        private string RemoveBlanks(string cStr, bool lTop = true, bool lBottom = true)
        {
            while (lTop && cStr.StartsWith("\r\n"))
                cStr = cStr.Substring(2);

            while (lBottom && cStr.EndsWith("\r\n"))
                cStr = cStr.Substring(0, cStr.Length - 2);

            return cStr;
        }
  
        /// <summary>
        /// Resets ews from lawews for the given user and builds the SQL condition on the ewaxs
        /// column that restricts which law3 rows the user may see.
        /// </summary>
        public void LoadUserEW(int userPK)
        {
            string cCodeType;

            string cEWExpression;
            string cOperator;

            string cConfig = null;
            if (!string.IsNullOrWhiteSpace(lawews.Config))
                cConfig = HB_DecryptHex(lawews.Config, Properties.Settings.Default.ConfigDecryptionKey);

            cOperator = pm.mOperator.PadRight(8);
            cEWExpression = "";

            // If the config is empty or could not be decrypted, an empty attorneys and case-codes
            // config is used instead.
            if (string.IsNullOrWhiteSpace(cConfig))
                cConfig = "{\"Attorneys\":{},\"CaseCodes\":{}}";

            var js = new EthicalWallConfig(cConfig);

            ews = js;
            ews.lEnabled = lawews.Enabled.Value;
            ews.nMode = lawews.Mode.Value;
            ews.hConfig = new Hashtable();
            ews.hGroups = new Hashtable();
            ews.cUserPK = "U" + userPK.ToString().Trim();
            ews.cEWExpression = cEWExpression;

            if (ews.lEnabled)
            {
                // The padding has no effect on matching, because the queries trim both sides.
                cCodeType = "WHO".PadRight(10);
                try
                {
                    Parameters p = new Parameters();
                    p.parameter.Add(new Parameters.Parameter() { parameterName = "codetype", parameterValue = cCodeType });
                    List<LawCodes> codecs = postgresDML.Query<LawCodes>("Select * from lawcodes where trim(upper(codetype)) = trim(upper(@codetype));", p);


                    // Find group for this user
                    Parameters p1 = new Parameters();
                    p1.parameter.Add(new Parameters.Parameter() { parameterName = "who", parameterValue = cOperator });
                    List<LawGroup> groups = postgresDML.Query<LawGroup>("Select * from lawgroup where trim(upper(who)) = trim(upper(@who));", p1);

                    // Loop thru group rows for user
                    foreach (var item in groups)
                    {
                        // Matches the group row's AbGroup to a WHO code, ignoring case and spaces.
                        LawCodes codec = codecs.Where(x => x.CodeType.ToUpper().Trim() == cCodeType.ToUpper().Trim() && x.Code.ToUpper().Trim() == item.AbGroup.ToUpper().Trim()).FirstOrDefault();

                        // Each group row adds its own clause, joined to the earlier ones with OR.
                        cEWExpression += (cEWExpression.Length > 0 ? " OR" : "") + " (";

                        if (codec != null)
                        {
                            // hGroups is keyed by the code's U_Id, so a group token is added only
                            // the first time that code appears. Later rows for the same code keep
                            // only the user and "<>" tests.
                            if (!ews.hGroups.ContainsKey(codec.U_Id))
                            {
                                ews.hGroups.Add(codec.U_Id, cOperator.Trim());
                                cEWExpression += "POSITION( ' G" + item.U_Id.Trim() + " ' IN CONCAT(' ' , ewaxs , ' ') ) > 0  OR ";
                            }
                        }

                        // Padding ewaxs and the token with spaces forces whole-token matches. For
                        // example, ' U4 ' does not match inside ' U42 '.
                        cEWExpression += " POSITION( ' " + ews.cUserPK + " ' IN CONCAT(' ' , ewaxs , ' ') ) > 0 OR ";

                        cEWExpression += " POSITION( ' <> ' IN CONCAT(' ' , ewaxs , ' ') ) > 0  ";

                        cEWExpression += ") ";
                    }

                    // Bracketed whole, so an "and" the callers put on either side binds to every group.
                    ews.cEWExpression = cEWExpression.Length > 0 ? " (" + cEWExpression + ") " : cEWExpression;
                }
                catch (Exception e)
                {
                    // If this fails, ews.cEWExpression is still empty, because it is assigned only
                    // after the loop finishes.
                    LogLine("Error loading Ethical Wall group settings: " + pm.ErrorMsg(e));
                }
                finally
                {
                    // With no groups or after an error, the condition falls back to the user token
                    // or "<>". When the wall is enabled, the expression is therefore never empty.
                    if (string.IsNullOrWhiteSpace(ews.cEWExpression))
                    {
                        cEWExpression = " (";

                        cEWExpression += " POSITION( ' " + ews.cUserPK + " ' IN CONCAT(' ' , ewaxs , ' ') ) > 0 OR ";

                        cEWExpression += " POSITION( ' <> ' IN CONCAT(' ' , ewaxs , ' ') ) > 0  ";

                        cEWExpression += ") ";

                        ews.cEWExpression = cEWExpression;
                    }
                } 
            }
        }

        /// <summary>
        /// With the wall enabled, a blank matter id passes. Any other id passes only when the law3
        /// row exists and matches the user's wall expression.
        /// </summary>
        private bool isEWOK(string U_Id3)
        {
            // Ethical wall?
            bool lRet = true;
            if (ews.lEnabled)
            {
                Parameters p = new Parameters();
                p.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = U_Id3 });
                // The wall condition is inserted into the query as raw SQL text, so ews must have
                // been filled by LoadUserEW beforehand.
                LawMatters stru3 = postgresDML.Query<LawMatters>("Select * from law3 where u_id = @u_id and " + ews.cEWExpression + ";", p).FirstOrDefault();

                // A blank id passes even though the query still runs.
                lRet = String.IsNullOrWhiteSpace(U_Id3) || stru3 != null;

            }
            return lRet;
        }

        private string RemoveNonPrintableAsciiExceptLinebreaks(string input)
        {
            string ret = input;
            // BEL is replaced first, so it becomes '*' instead of the space the regex would give
            // it.
            ret = ret.Replace((char)7, '*');
            // Tab, line feed, form feed and carriage return are outside these ranges and are kept.
            ret = Regex.Replace(ret, @"[\x00-\x08\x0B\x0E-\x1F]", " ");
            return ret;
        }

        /// <summary>
        /// Null stays null and empty stays empty; any other text is converted to Windows-1252.
        /// </summary>
        private string ConvertUtfToAds(String text)
        {
            String s = null;
            if (text != null)
            {
                if (text.Length == 0)
                {
                    s = "";
                }
                else
                {
                    Encoding utf8 = Encoding.UTF8;
                    Encoding win1252 = Encoding.GetEncoding(1252);
                    string input = text;
                    // Characters that code page 1252 cannot represent are replaced by the
                    // encoding's fallback during the conversion.
                    s = win1252.GetString(Encoding.Convert(utf8, win1252, utf8.GetBytes(input)));
                    // Pairs are listed first so that "\r\n" and "\n\r" each become one break:
                    // "a\nb\rc" turns into "a\r\nb\r\nc".
                    s = Regex.Replace(s, @"\r\n|\n\r|\n|\r", "\r\n");
                }
            }
            return s;
        }

        private void LogError(string l)
        {
            Log(l, "ERROR");
        }

        private void Log(string l, string v)
        {
            // Only ERROR and INFO messages reach the log delegate; any other level is dropped.
            switch (v)
            {
                case "ERROR":
                case "INFO":
                    log?.Invoke(l);
                    break;
            }
        }

        private void LogLine(string l)
        {
            // Sends each line to both sinks, and skips either one that is null.
            logger?.LogDebug(l, LogName);

            if (log != null)
            {
                log(l);
            }
        }

        // write errormessge to te file
        private void WriteTextFile(AbacusPM pm, string pathLocation, string ESlogfile, string errorMsg)
        {
            // pathLocation only decides whether anything is written; the target file is ESlogfile.
            if (!string.IsNullOrEmpty(pathLocation))
            {
                string currenterrormessage = "";

                if (File.Exists(ESlogfile))
                {
                    // The whole file is read and rewritten for each entry, so its size grows with
                    // every call.
                    currenterrormessage = File.ReadAllText(ESlogfile);
                }

                currenterrormessage = currenterrormessage + "\r\n" + DateTime.Now.ToString() + "\r\n" + "====================" + "\r\n" + errorMsg + "\r\n";
                try
                { // text can come from multiple threads so potential for concurrency issues with file being accessed
                    File.WriteAllText(ESlogfile, currenterrormessage);
                }
                catch (Exception se)
                {
                    // Only the write is caught here; a failure while reading the file propagates
                    // to the caller.
                    LogLine("Unable to create " + ESlogfile + " " + pm.ErrorMsg(se));
                }
            }
        }
    }
}
