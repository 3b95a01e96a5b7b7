/*
 * Helpers for event records: they convert between minute counts and clock text, build and parse
 * subject lines that pack who, what, name, matter and note, format phone numbers through a
 * data-dictionary picture, step serial IDs, and convert numbers to base-62 or letter codes. Most
 * methods stand alone. format_phone keeps its chosen picture in cFPPicture between calls, so a
 * call with both cStr and cField null is needed to reset it before another field is formatted.
 * EncodeSubject and DecodeSubject are paired: the first joins parts with separators that the
 * second searches for. Errors in PathFromConnStr go to the optional log delegate given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TeltaLix
{
    public class AbacusPM
    {
        /// <summary>
        /// Optional sink for diagnostic text. It stays null unless the constructor receives one,
        /// and LogLine then drops messages.
        /// </summary>
        public Action<String> log;
        /// <summary>
        /// Highest index at which DecodeSubject accepts the ':' that ends a leading WHO list.
        /// </summary>
        private const int WHO_LEN = 17;
        /// <summary>
        /// Mode values for WhoFilter: VIEW checks cfg.cWhoViewList and CHECK checks
        /// cfg.cWhoCheckList. Any other value makes WhoFilter return false.
        /// </summary>
        public const int WHO_VIEW_LIST = 1;
        public const int WHO_CHECK_LIST = 2;
        /// <summary>
        /// Numbered 0 to 4 like the aOffsets slots that EncodeSubject fills: who, what, last-first,
        /// matter, note.
        /// </summary>
        private const int ES_WHO = 0;
        private const int ES_WHAT = 1;
        private const int ES_LASTFIRST = 2;
        private const int ES_MATTER = 3;
        private const int ES_NOTE = 4;
        // Below we are specifying that operators can be up to 3 characters long.
        // Up to 3 is handled as fixed length.  More than 3 would be the workareas for multiple concurrent users.
        public string mOperator = "   ";
        public string cEmailAddress = "";
        public string cFPPicture = "";
        /// <summary>
        /// System time-zone list, read once when the instance is built and searched by
        /// GetTZIdFromName and GetTZFromName.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<TimeZoneInfo> timeZones = TimeZoneInfo.GetSystemTimeZones();

        public AbacusPM(Action<String> log = null)
        {
            if (log != null)
                this.log = log;
        }

        /// <summary>
        /// Returns the note text, cut just before the first "***" when bPartial is set and the
        /// marker exists; null gives "". Example: "Call back***internal" with bPartial gives "Call
        /// back", and without bPartial the whole string is returned.
        /// </summary>
        public string PartialNotes(string notes, bool bPartial = false)
        {
            String comment = "";

            if (notes != null)
            {
                comment = notes;
                var loc = comment.IndexOf("***");
                comment = (bPartial && loc > -1) ? comment.Substring(0, loc) : comment;
            }
            return comment;
        }
        /// <summary>
        /// Same cut as the string overload, applied to the ToString of the note's Note value; a
        /// null note or Note gives "".
        /// </summary>
        public string PartialNotes(LawNotes lawnote, bool bPartial = false)
        {
            String comment = "";

            if (lawnote != null && lawnote.Note != null)
            {
                comment = lawnote.Note.ToString();
                var loc = comment.IndexOf("***");
                comment = (bPartial && loc > -1) ? comment.Substring(0, loc) : comment;
            }
            return comment;
        }

        /// <summary>
        /// Same rule for an event, reading lawevent.Note.
        /// </summary>
        public string PartialNotes(LawEvents lawevent, bool bPartial = false)
        {
            String comment = "";

            if (lawevent != null && lawevent.Note != null)
            {
                comment = lawevent.Note.ToString();
                var loc = comment.IndexOf("***");
                comment = (bPartial && loc > -1) ? comment.Substring(0, loc) : comment;
            }
            return comment;
        }

        /// <summary>
        /// Turns a minute-of-day count into clock text. "810" is 13 hours 30 minutes, giving
        /// "1:30p", or "13:30:00" with b24. cM sets the suffix style: if cM contains "M" the suffix
        /// becomes "PM", and a leading space in cM puts a space before it, as in "1:30 PM".
        /// </summary>
        public string EveTime2ap(string cEveTime, bool b24 = false, string cM = null)
        {

            int nHours, nMin;
            string cTime = "";
            if (cEveTime.StartsWith("T") && !b24)
            {
                return "TODO";
            }
            else if (cEveTime.Trim().Length == 0 || cEveTime.StartsWith("T") || (nMin = Int32.Parse(cEveTime)) == 0)
            {
                // Blank input, zero, or "T"-prefixed input in 24-hour mode gives six blanks or
                // "00:00:00". The nMin assigned inside the condition supplies the minutes below,
                // and Int32.Parse throws on other non-numeric text.
                return b24 ? "00:00:00" : "      ";
            }

            // nMin keeps the full count, so only nMin % 60 gives the minute part.
            nHours = nMin / 60;
            if (b24)
            {
                cTime = nHours.ToString().PadLeft(2, '0') + ":" + (nMin % 60).ToString().PadLeft(2, '0') + ":00";
            }
            else
            {
                cTime = nHours < 12 ? "a" : "p";
                if (cM != null)
                {
                    cTime = (cM.StartsWith(" ") ? " " : "") +
                    (cM.Contains("M") ? cTime.ToUpper() + "M" : cTime + "m");
                }

                // Midnight and noon both print as 12; other hours use nHours % 12. Minutes are
                // zero-padded to two digits and the a/p suffix is appended.
                cTime = (nHours == 12 || nHours == 0 ? "12" : (nHours % 12).ToString()) + ":" + (nMin % 60).ToString().PadLeft(2, '0') + cTime;
            }
            return cTime;
        }
        /// <summary>
        /// Inverse of EveTime2ap: "1:30 PM" gives 13*60+30 = 810, returned left-padded to four
        /// characters as " 810"; "12:15AM" gives 0*60+15, "  15". Text without a colon gives "
        /// 0".
        /// </summary>
        public string ap2EveTime(string cTime)
        {
            int nFind = cTime.IndexOf(":");
            int nHour = 0;
            int nMinute = 0;
            string retval = "";

            cTime = cTime.ToUpper();
            if (cTime.StartsWith("T"))
            {
                retval = ("TODO");
            }
            else if (nFind == -1)
            {
                retval = "   0";
            }
            else
            {
                nHour = Int32.Parse(cTime.Substring(0, nFind));
                // Exactly two characters after the colon are read as minutes, so the minutes must
                // be written with two digits.
                nMinute = Int32.Parse(cTime.Substring(nFind + 1, 2));
                // "P" adds 12 hours except at 12, and 12 with "A" becomes hour 0; any other hour
                // is taken as is.
                retval = ((nHour + (cTime.Contains("P") && nHour != 12 ? 12 : (nHour == 12 && cTime.Contains("A") ? -12 : 0))) * 60 + nMinute).ToString().PadLeft(4);
            }
            return retval;
        }

        /// <summary>
        /// Builds "Last, First" from the reader's Last and First fields, padded to nWidth. Example:
        /// "Smith" and "John" give "Smith, John" plus spaces up to 55 characters. A blank first
        /// name drops the comma. A reader with no rows gives nWidth spaces, while a null reader
        /// gives "".
        /// </summary>
        public string LastFirst(RecordSetReader rdr, int nWidth = 55)
        {
            string retval = "";
            var isNull = rdr == null || !rdr.HasRows;
            if (rdr != null)
            {
                if (isNull)
                    retval = retval.PadRight(nWidth);
                else
                {
                    string cLast = rdr.FieldGet<string>("Last").Trim();
                    string cFirst = rdr.FieldGet<string>("First").Trim();
                    retval = ((cLast) + (cFirst.Length == 0 ? "" : ", " + cFirst)).PadRight(nWidth);
                }
            }
            return retval;
        }
        /// <summary>
        /// Same format from plain strings. rdrIsNull forces an all-blank result of nWidth
        /// characters, and a null nWidth converts to 0, so no padding is added.
        /// </summary>
        public string LastFirst(String first, String last, int? nWidth = 55, bool rdrIsNull = false)
        {
            string retval = "";
            int nLen = Convert.ToInt32(nWidth);
            if (rdrIsNull)
                retval = retval.PadRight(nLen);
            else
            {
                string cLast = last.Trim();
                string cFirst = first.Trim();
                retval = ((cLast) + (cFirst.Length == 0 ? "" : ", " + cFirst)).PadRight(nLen);
            }
            return retval;
        }

        /// <summary>
        /// Formats a phone number with the picture stored for the field in the data dictionary. The
        /// first call looks up the NAMES entry for cField (DAYPHONE when null) and caches the
        /// picture in cFPPicture. Later calls reuse that picture whatever field they name, until a
        /// call with cStr and cField both null clears it.
        /// </summary>
        public string format_phone(System.Collections.Generic.List<LawDict> lawdict, string cStr = null, string cField = null)
        {
            string cRetVal = "";
            string cSeekTable = "";
            string cSeekField = "";

            if (cStr == null && cField == null)
            {
                cFPPicture = "";
                return cRetVal;
            }

            cStr = (cStr ?? "").Trim(); // S could be null

            // If cFPPicture is @K, we have already determined no match;  just return the original data
            if (cFPPicture == "@K")
                return cStr;

            if (cFPPicture.Length == 0)
            {
                cSeekTable = "NAMES     ";
                // Dbf_Alias and Field_Name are matched as space-padded ten-character values, so
                // the field name is padded the same way.
                cSeekField = cField == null ? "DAYPHONE  " : cField.PadRight(10);
                //Get the picture for this phone number so we can make it look nicer
                LawDict obj1 = lawdict
                .Where(x => x.Dbf_Alias == cSeekTable && x.Field_Name == cSeekField)
                .FirstOrDefault();
                if (lawdict != null && obj1 != null && obj1.Picture.Trim().Length > 0)
                {
                    cFPPicture = obj1.Picture.Trim();
                    if (!cFPPicture.Contains("@R"))
                    {
                        // A picture starting with "@" has that "@" replaced by "@R"; any other
                        // picture gets "@R " in front, so "999-9999" becomes "@R 999-9999".
                        cFPPicture = (cFPPicture.StartsWith("@") ? "@R" + cFPPicture.Substring(1) : "@R " + cFPPicture);
                    }
                }
                else
                {
                    cFPPicture = "@K"; // no match
                }
            }

            if ((cFPPicture.Length == 0) || cFPPicture == "@K")
            {
                cRetVal = cStr;
            }
            else
            {
                // Strips dots, parentheses, dashes, slashes, backslashes and spaces, so only the
                // remaining characters go through the picture.
                for (int i = 0; i < cStr.Length; i++)
                {
                    cRetVal += ".()-/\\ ".Contains(cStr.Substring(i, 1)) ? "" : cStr.Substring(i, 1);
                }
                // If it has an area code and the cured text is either 11 or 8 digits long, remove the first character
                if (cRetVal.Length > 0 && cRetVal.Substring(0, 1) == @"1" && (cRetVal.Length == 8 || cRetVal.Length == 11))
                {
                    // Example: "1 (555) 123-4567" strips to "15551234567", eleven characters
                    // starting with 1, so the leading 1 is dropped to give "5551234567".
                    cRetVal = cRetVal.Substring(1);
                }
                // If there is no area code, add three blanks to the front...
                if (cRetVal.Length <= 7 || !"0123456789".Contains(cRetVal.Substring(7, 1)))
                {
                    // Seven-digit numbers such as "5551234" become "   5551234", so the blanks
                    // fill the area-code positions of the picture.
                    cRetVal = @"   " + cRetVal;
                }
                // Now tranform the remaining string through the picture...
                cRetVal = Harbour.RTL.Harbour.Transform(cRetVal, cFPPicture);

            }
            return cRetVal;
        }

        /// <summary>
        /// Increments the trailing digit run of an ID, keeping the prefix and zero padding.
        /// "ABC009" gives "ABC010", and "A99" gives "A100" because the run widens by one when the
        /// carry needs it. An all-digit value is parsed and incremented, so "123" gives "124". A
        /// value not ending in a digit comes back trimmed and unchanged. Results are padded on the
        /// right to the untrimmed input length.
        /// </summary>
        public string AutoID(string cValue)
        {
            string cTemp = cValue.Trim();
            int i = cTemp.Length;
            string cRetVal;

            // Walks back from the end while characters are 0 to 9, leaving i at the start of the
            // digit run.
            while (i > 0)
            {
                if ((string.Compare(cTemp.Substring(i - 1, 1), "0") >= 0) && (string.Compare(cTemp.Substring(i - 1, 1), "9") <= 0))
                {
                    i--;
                }
                else
                {
                    break;
                }
            }
            if (i == cTemp.Length)
            {
                cRetVal = cTemp.PadRight(cTemp.Length);
            }
            else if (i == 0)
            {
                // long.Parse limits an all-digit ID to the long range; a longer run throws
                // OverflowException.
                cRetVal = ((long.Parse(cTemp) + 1).ToString()).Trim().PadRight(cValue.Length);
            }
            else
            {
                var new_serial = long.Parse(cTemp.Substring(i));
                var base25 = cTemp.Length - i;
                new_serial = new_serial + 1;

                // base25 is the width of the old digit run. The new number is zero-padded to that
                // width, plus one place when its digits outnumber the run.
                cRetVal = (cTemp.Substring(0, i) + new_serial.ToString().PadLeft(cTemp.Length - i + (base25 < new_serial.ToString().Trim().Length ? 1 : 0), '0')).PadRight(cValue.Length);
            }
            return cRetVal;
        }

        /// <summary>
        /// Reads the database server's current time through "select now();", converts it to local
        /// time and returns it as a 14-character yyyyMMddHHmmss stamp, the form that TS2DT reads
        /// back.
        /// </summary>
        public string Time4Stamps(PostgresDML postgresDML)
        {
            string retval = "".PadRight(14);
            // If we get this from SQL Server or Postgres db, we always need to know the zone because it's never relative.
            DateTime dtNow = (DateTime)
                postgresDML.ExecuteScalar("select now();", null);
            retval = dtNow.ToLocalTime().ToString("yyyyMMddHHmmss");

            return retval;
        }

        /// <summary>
        /// Parses a yyyyMMddHHmmss stamp. Any failure, such as a short, null or non-numeric string
        /// or an impossible date, gives default(DateTime) instead of an exception.
        /// </summary>
        public DateTime TS2DT(string cTS)
        {
            DateTime retval;
            try
            {
                retval = new DateTime(
                    Convert.ToInt32(cTS.Substring(0, 4)),
                    Convert.ToInt32(cTS.Substring(4, 2)),
                    Convert.ToInt32(cTS.Substring(6, 2)),
                    Convert.ToInt32(cTS.Substring(8, 2)),
                    Convert.ToInt32(cTS.Substring(10, 2)),
                    Convert.ToInt32(cTS.Substring(12, 2))
                );
            }
            catch (Exception)
            {
                retval = new DateTime();
            }
            return retval;
        }

        /// <summary>
        /// Writes n as nMax base-62 digits using 0-9, A-Z, a-z. Example: 100 with nMax 2 gives
        /// 100/62 = 1, written "1", and remainder 38, written "c", so the result is "1c". The int
        /// cast drops any fraction of n.
        /// </summary>
        public string rsN2ADS(decimal n, int nMax = 2)
        {
            string retVal = "";
            decimal nRem = n;
            int nShift;
            string cBase = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

            while (nMax > 0)
            {
                nMax--;
                nShift = (int)nRem / (int)Math.Pow(62, nMax);
                retVal += cBase.Substring(nShift, 1);
                if (nShift > 0)
                {
                    nRem = nRem - (nShift * (int)Math.Pow(62, nMax));
                }
            }
            return retVal;
        }
        /// <summary>
        /// Reverses rsN2ADS by summing each character's alphabet index times 62 to the power of its
        /// place, so "1c" gives 1*62 + 38 = 100.
        /// </summary>
        public int rsADS2N(string cStr)
        {
            string cBase = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            int i, nLen;
            int retVal = 0;

            nLen = cStr.Length;
            for (i = 0; i < nLen; i++)
            {
                retVal = retVal + (cBase.IndexOf(cStr.Substring(i, 1)) * (int)Math.Pow(62, nLen - (i + 1)));
            }
            return retVal;
        }

        /// <summary>
        /// Same scheme in base 26 with A as 0: 27 with nMax 2 gives "BB" (1*26 + 1), and 0 gives
        /// "AA".
        /// </summary>
        public string rsN2Alpha(decimal n, int nMax = 2)
        {
            string retVal = "";
            decimal nRem = n;
            int nShift;
            string cBase = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            while (nMax > 0)
            {
                nMax--;
                nShift = (int)nRem / (int)Math.Pow(26, nMax);
                retVal += cBase.Substring(nShift, 1);
                if (nShift > 0)
                {
                    nRem = nRem - (nShift * (int)Math.Pow(26, nMax));
                }
            }
            return retVal;
        }
        /// <summary>
        /// Inverse of rsN2Alpha: "BB" gives 1*26 + 1 = 27.
        /// </summary>
        public int rsAlpha2N(string cStr)
        {
            string cBase = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            int i, nLen;
            int retVal = 0;

            nLen = cStr.Length;
            for (i = 0; i < nLen; i++)
            {
                retVal = retVal + (cBase.IndexOf(cStr.Substring(i, 1)) * (int)Math.Pow(26, nLen - (i + 1)));
            }
            return retVal;
        }

        // this filters events that are relevant to this user.
        // there are three ways to filter:
        // WHO ="" and no lBlanks = no events
        // WHO="" and lBlanks = all events
        // WHO filled in = each event checked for who has access
        public bool WhoFilter(SyncExch365Cfg cfg, Npgsql.NpgsqlDataReader events_rdr, int nMode, string cWho, bool bNoDone = false)
        {
            int howManyW = 0;
            cWho = cWho.Trim();
            howManyW = cWho.Count(c => (c == ',')) + 1;
            // Splits the event's WHO text on commas. Each part is trimmed, upper-cased and
            // searched for as ",PART," in the configured list, so a code matches only when commas
            // surround it there. Example: "jd, kb" checks ",JD," and ",KB,".
            string[] parts = cWho.Split(',');

            if (nMode == WHO_VIEW_LIST)         // VIEW LIST
            {
                // which events are mine to view and sync?
                if (cfg.cWhoViewList.Length == 0)
                    return true; // anyone can view
                // Reached only with a non-empty view list. A blank WHO passes here when
                // lViewBlanks is set; otherwise it goes on to the list search below.
                if (cWho.Length == 0 && cfg.lViewBlanks)
                    return true; // The blank WHO ones are always viewable
                for (int i = 0; i < parts.Length; i++)
                {
                    if (cfg.cWhoViewList.Contains("," + parts[i].Trim().ToUpper() + ","))
                        return true;
                }
            }
            else if (nMode == WHO_CHECK_LIST)   // CHECK LIST
            {
                // Does this event require checking for me?  Any events I am not on, don't sync them.
                if (cWho.Length == 0 || cfg.cWhoCheckList.Length == 0)
                    return true; // anyone can view
                // In check mode with bNoDone set, an event whose Status begins with "D " is
                // rejected even if a WHO would match. This is the only place events_rdr is read.
                if (bNoDone && AbacusAdsExt.FieldGet<String>(events_rdr, "Status").StartsWith("D "))
                    return false;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (cfg.cWhoCheckList.Contains("," + parts[i].Trim().ToUpper() + ","))
                        return true;
                }
            }
            else
            {
                // ERROR...invalid mode!
            }
            // Reached when no part matched or when nMode was neither list constant.
            return false;
        }

        /// <summary>
        /// Joins the parts into one subject line in the form "WHO: (what) Last, First (matter)
        /// note", skipping blank parts. aOffsets records where each part starts, or -1 when a part
        /// is left out. Example: "jd", "mtg", "Smith, John", no matter and note "Call" give "JD:
        /// (mtg) Smith, John - Call", with offsets 0, 4, 10, -1, 24.
        /// </summary>
        public string EncodeSubject(out int[] aOffsets, string cWho, string cWhat, string cLastFirst, string cMatter, string cNote, out string cOverflow, string cDefWho = "", string cDefWhat = "", bool lUseCRLF = false)
        {
            string cRetVal = "";
            int nLen, nMax, i;
            i = -1;

            aOffsets = new int[5];
            for (int n = 0; n < aOffsets.Length; n++)
            {
                aOffsets[n] = -1;
            }
            cOverflow = "";

            if (cWho.Trim().Length > 0)
            {
                // WHO is written unless it matches a single default. It is left out only when
                // cDefWho is one code without commas and cWho, also comma-free, equals it. The
                // comparison is case-sensitive, though the written WHO is upper-cased.
                if (cDefWho.Trim().Length == 0 || cWho.Trim().Contains(",") || cDefWho.Trim().Contains(",") ||
                    !("," + cDefWho.Trim() + ",").Contains("," + cWho.Trim() + ","))
                {
                    cRetVal += (cWho.Trim().ToUpper() + ":");
                    aOffsets[0] = cRetVal.Length - (cWho.Trim().ToUpper() + ":").Length;
                }
            }
            if (cWhat.Trim().Length > 0)
            {
                cRetVal += ((cRetVal.Length == 0 ? "" : " ") + "(" + cWhat.Trim() + ")");
                aOffsets[1] = cRetVal.Length - ("(" + cWhat.Trim() + ")").Length;
            }
            if (cLastFirst.Trim().Length > 0)
            {
                cRetVal += ((cRetVal.Length == 0 ? "" : " ") + cLastFirst.Trim());
                aOffsets[2] = cRetVal.Length - cLastFirst.Trim().Length;
            }
            if (cMatter.Trim().Length > 0)
            {
                cRetVal += ((cRetVal.Length == 0 ? "" : " ") + "(" + cMatter.Trim() + ")");
                aOffsets[3] = cRetVal.Length - ("(" + cMatter.Trim() + ")").Length;
            }
            if (cNote.Trim().Length > 0)
            {
                cNote = cNote.Trim();
                nLen = cNote.Length;
                if (lUseCRLF)
                {
                    i = cNote.IndexOf("\r\n"); // "^M^J"
                }

                // The note is set off by " - " when no matter precedes it, which is the marker
                // DecodeSubject looks for; after a matter a single space is used. aOffsets[4]
                // records where the note starts.
                cRetVal += ((cRetVal.Length == 0 ? "" : (cMatter.Trim().Length == 0 ? " - " : " ")));
                nMax = cRetVal.Length;
                aOffsets[4] = nMax;
                // The subject is limited to 254 characters. With lUseCRLF, the note's first line
                // goes in the subject if it fits, and the text after the first CRLF becomes
                // cOverflow. Otherwise the note is cut at 254 total characters and the rest is
                // returned in cOverflow.
                if (i > -1 && nMax + cNote.Substring(0, i).Length < 254)
                {
                    cRetVal += (cNote.Substring(0, i));
                    cOverflow = (cNote.Substring(i + 2));
                }
                else
                {
                    cRetVal += (((nMax + nLen) > 254 ? cNote.Substring(0, Math.Max(0, 254 - nMax)) : cNote));
                    cOverflow = (((nMax + nLen) > 254 ? cNote.Substring(Math.Max(0, 254 - nMax)) : ""));
                }

            }
            return cRetVal;
        }

        /// <summary>
        /// Splits a subject line into who, what, last-first, matter and note, reversing
        /// EncodeSubject, and also returns them in vals with a "true"/"false" bill flag last.
        /// Example: "JD: (mtg) Smith, John - Call" gives who "JD", what "MTG", last-first "Smith,
        /// John", matter "" and note "Call". Blank who and what fall back to cDefWho and cDefWhat,
        /// while cExplWho holds only a who found in the text.
        /// </summary>
        public string[] DecodeSubject(string cSubject, out string cWho, out string cWhat, out string cLastFirst, out string cMatter, out string cNote, out bool bBill, string cDefWho, string cDefWhat, out string cExplWho)
        {
            string[] vals = new string[6];
            string cWork = "";
            int nAt, nMatter, nName, nParen, nDash, nInner, nComma, nSpace;
            bool bPlain, bNoName;
            cExplWho = cNote = cMatter = cLastFirst = cWhat = cWho = cWork = "";
            bBill = false;
            bPlain = bNoName = false;

            cWork = cSubject.Trim();
            // A leading "." sets bBill and is removed before parsing.
            if (bBill = cWork.StartsWith("."))
            {
                cWork = cWork.Substring(1).Trim();
            }
            nParen = cWork.IndexOf("(");
            nDash = cWork.IndexOf("-");
            nAt = cWork.IndexOf(":");
            nSpace = cWork.IndexOf(" ");
            // A space before the colon means the colon belongs to ordinary text, as in "Call John:
            // ...", so no WHO is taken.
            if (nAt > -1  &&  nAt <= WHO_LEN  &&  nSpace > -1  &&  nSpace < nAt)
            {
                nAt = -1;   // fake it since we don't have a WHO:
            }

            // they need a WHO list, the field length must be less than 17 and
            // if they also have a matter, the ":" comes before the "("
            if (nAt > -1 && nAt <= WHO_LEN && (nParen == -1 || (nAt < nParen && nParen < 24)) && (nDash == -1 || nAt < nDash)
                        && (cWork.Length < 5 || cWork.Substring(Math.Max(0, nAt - 4), 5).ToUpper() != "NAME:") &&
                        (cWork.Length < 7 || cWork.Substring(Math.Max(0, nAt - 6), 7).ToUpper() != "MATTER:"))
            {
                // Taken as WHO only when the colon is within WHO_LEN, comes before any "-" and
                // before any "(" (which must itself lie before position 24), and does not end
                // "NAME:" or "MATTER:".
                cWho = cWork.Substring(0, nAt).ToUpper();
                cWork = cWork.Substring(nAt + 1).Trim();
                cExplWho = cWho; // this is the explicit person, if any;  later if nothing else is there, we use cDefWho if applicable...
            }

            // WHAT code detection...
            if (cWork.StartsWith("(") && cWork.IndexOf(")") > -1)
            {
                nAt = cWork.IndexOf(")");
                // A leading parenthesized word becomes the WHAT code, upper-cased, and is removed
                // from the text.
                cWhat = cWork.Substring(1, nAt - 1).ToUpper();
                cWork = cWork.Substring(Math.Max(1, nAt + 1)).Trim();
            }

            // OK, at this point we have the Name (LastFirst) and Note to decode
            if (bPlain = (cWho.Length == 0 && cWhat.Length == 0 && (cWork.IndexOf("\r\n") > -1 || cWork.IndexOf(" - ") == -1)))  // nothing specified as who... official Google calendar style... just take the first 254...
            {
                // Plain mode: with no WHO or WHAT, text that contains a CRLF or lacks " - " is all
                // note, and a leading dash is dropped.
                cWork = cWork.Trim();
                if (cWork.StartsWith("-"))
                {
                    cWork = cWork.Substring(1).Trim();
                }
            }
            else // look for the matter and person to be seeked as parameters, and our note will already come out as one of those the the remainder is the note
            {
                // A leading dash or parenthesis means no last-first name comes before the matter
                // or note.
                bNoName = cWork.StartsWith("-") || cWork.StartsWith("("); // this means no lastfirst nor matter

                // look for a matter
                nMatter = cWork.IndexOf("(");
                nDash = cWork.IndexOf(" - ");
                nComma = cWork.IndexOf(",");
                // A "(" after the " - " belongs to the note, so in "Smith - see (attached)" no
                // matter is taken. The matter search is also dropped whenever the " - " follows a
                // comma.
                if ((nDash > -1 && nMatter > -1 && nMatter > nDash) || (nDash > -1 && nComma > -1 && nDash > nComma))
                {
                    nMatter = -1; // if the matter marker falls after the note dash, then ignore it because it's part of the note. Sometimes people put ("anything") in notes.
                }
                else if (!bNoName && nComma > -1 && nMatter > -1 && nComma > nMatter)
                {
                    // When the first "(" comes before the comma, the matter search restarts after
                    // the comma, so a parenthesis in the last-name part stays in the name.
                    nMatter = cWork.Substring(nComma + 1).IndexOf("(");
                    if (nMatter > -1)
                    {
                        nMatter = nMatter + nComma + 1;
                    }
                }

                // now look for a lastfirst
                nName = cWork.StartsWith("-") ? 0 : cWork.IndexOf(" - ");
                // nName is the index of " - ", or 0 when the text starts with a dash. A bare " -"
                // is tried only when neither a matter nor " - " was found.
                if (nMatter == -1 && nName == -1)
                {
                    nName = cWork.IndexOf(" -");
                }
                if (nMatter == -1 && nName == -1) // neither matter nor last, first must be begin with DASH in this case
                {
                    // With no separator at all, the whole remainder is the name, unless bNoName is
                    // set, in which case it is the note.
                    cLastFirst = bNoName ? "" : cWork.Trim();
                    cWork = bNoName ? cWork.Trim() : "";

                }
                else
                {
                    if (nMatter > -1) // matter was found...
                    {
                        cLastFirst = bNoName ? "" : cWork.Substring(0, nMatter).Trim();
                        cWork = cWork.Substring(nMatter + 1);
                        nAt = cWork.IndexOf(")");
                        // Handles nested parentheses in a matter. Each "(" before the current ")"
                        // is masked with \x10 and that ")" with \x11, then the next ")" is sought,
                        // and the masks are restored afterwards. Example: after "Smith (", the
                        // text "Case (2)) note" yields matter "Case (2)" and note "note".
                        while (!(nAt == -1) && (nInner = cWork.Substring(0, nAt).IndexOf("(")) > -1)
                        {
                            cWork = cWork.Substring(0, nInner) + "\x10" + cWork.Substring(nInner + 1);
                            cWork = cWork.Substring(0, nAt) + "\x11" + cWork.Substring(nAt + 1);
                            nAt = cWork.IndexOf(")");
                        }
                        cWork = cWork.Replace('\x10', '(').Replace('\x11', ')');
                        cMatter = cWork.Substring(0, Math.Max(0, nAt));
                        cWork = cWork.Substring(nAt + 1).Trim();
                    }
                    else if (nName > -1) // no matter, just name and note (python format, mainly)
                    {
                        cLastFirst = bNoName ? "" : cWork.Substring(0, nName).Trim();
                        cMatter = "";
                        // Skips the space and dash of " - ", and the trim removes the space after
                        // them; Math.Min keeps the start within the string.
                        cWork = cWork.Substring(Math.Min(cWork.Length, nName + 2)).Trim();
                    }
                }


            }
            cNote = cWork;
            // A default WHO holding several comma-separated codes is not applied.
            if (cWho.Length == 0 && cDefWho.Length > 0 && !cDefWho.Contains(","))
            {
                cWho = cDefWho.Trim();
            }
            if (cWhat.Length == 0 && cDefWhat.Length > 0)
            {
                cWhat = cDefWhat.Trim();
            }
            vals[0] = cWho;
            vals[1] = cWhat;
            vals[2] = cLastFirst;
            vals[3] = cMatter;
            vals[4] = cNote;
            vals[5] = bBill.ToString().ToLower();
            return vals;
        }

        /// <summary>
        /// Splits "Last, First" at the first ", ", skipping one that starts ", Inc.", so "Acme,
        /// Inc., Bob" gives "Acme, Inc." and "Bob". bLimit caps the parts at 40 and 30 characters.
        /// Without a comma, the first 40 characters are the last name and up to 30 after them are
        /// the first name. Returns whether a comma was found.
        /// </summary>
        public bool SplitLastFirst(string cLastFirst, out string cLast, out string cFirst, bool bLimit = false)
        {
            int nAt = 0;
            int nTemp = -1;
            cLast = "";
            cFirst = "";

            if ((nAt = cLastFirst.ToUpper().IndexOf(", ")) > -1)
            {
                nTemp = cLastFirst.ToUpper().IndexOf(", INC.");
                if (nTemp == nAt)
                {
                    if ((nTemp = cLastFirst.ToUpper().IndexOf(", ", nAt + 1)) > -1)
                    {
                        nAt = nTemp;
                    }
                }
                cLast = cLastFirst.Substring(0, nAt);
                cFirst = cLastFirst.Substring(nAt + 2);
                if (bLimit)
                {
                    cLast = cLast.Substring(0, Math.Min(40, cLast.Length));
                    cFirst = cFirst.Substring(0, Math.Min(30, cFirst.Length));
                }
            }
            else
            {
                cLast = cLastFirst.Substring(0, Math.Min(40, cLastFirst.Length));
                cFirst = (cLastFirst.Length > 40) ? cLastFirst.Substring(40, Math.Min(30, cLastFirst.Length - 40)) : "";
            }
            return nAt > -1;
        }

        public string ErrorMsg(Exception error)
        {
            string retVal = "";
            if (error != null)
            {
                string s = Newtonsoft.Json.JsonConvert.SerializeObject(error.InnerException);

                retVal = string.Format("{0}\r\nTarget: {1}\r\nSource: {2}\r\nStack: {3}\r\nInnerException: {4}\r\n",
                    error.Message, error.TargetSite, error.Source, error.StackTrace, s == "null" ? "<none>" : s);
            }
            return retVal;
        }


        /// <summary>
        /// Below nThreshhold seconds, the value is shown with three significant digits, so 1.234
        /// gives "1.23 seconds". Otherwise whole hours, minutes and seconds are listed, omitting
        /// hours below an hour and minutes below a minute. 3725 gives "1 hour 2 minutes 5 seconds",
        /// or "1h 2m 5s" with bAbbrev. Fractions are truncated.
        /// </summary>
        public string ElapsedToText(double nSeconds, int nThreshhold = 0, bool bAbbrev = false)
        {
            string cEl = "";
            int nHrs = 0;
            int nMin = 0;
            int nSec = 0;

            if (nSeconds < nThreshhold)
            {
                cEl = nSeconds.ToString("G3").Trim() + (bAbbrev ? "s" : " seconds");
            }
            else
            {
                nHrs = (int)nSeconds / 3600;
                nMin = (int)(nSeconds - (nHrs * 3600)) / 60;
                nSec = (int)nSeconds - (nHrs * 3600) - (nMin * 60);
                if (nSeconds >= 3600)
                {
                    cEl = cEl + nHrs.ToString().Trim() + (bAbbrev ? "h" : " " + ((nHrs != 1) ? "hours" : "hour"));
                }
                if (nSeconds >= 60)
                {
                    cEl = cEl + ((cEl.Length == 0) ? "" : " ") + nMin.ToString().Trim() + (bAbbrev ? "m" : " " + ((nMin != 1) ? "minutes" : "minute"));
                }
                cEl = cEl + (cEl.Length == 0 ? "" : " ") + nSec.ToString().Trim() + (bAbbrev ? "s" : " " + ((nSec != 1) ? "seconds" : "second"));
            }
            return cEl;
        }


        //----------------------------------------------------------------------------//

        public string decode(string inString, int diff = 64, bool bJustShift = false)
        {
            int i;
            string retval;

            // Reverses encode's arithmetic: each byte has its 1-based position and diff
            // subtracted, or only diff when bJustShift is set. An empty or all-blank string is
            // returned as is.
            if (inString == "".PadRight(inString.Length))
            {
                retval = inString;
            }
            else
            {
                byte[] theBytes = Encoding.Default.GetBytes(inString);
                i = 1;
                retval = "";
                while (i <= inString.Length)
                {
                    retval = retval + ((char)(theBytes[i - 1] - (bJustShift ? 0 : i) - diff)).ToString();
                    i++;
                }
            }
            return retval;
        }

        //----------------------------------------------------------------------------//
        public string encode(string inString, int diff = 64, bool bJustShift = false)
        {
            int i;
            string retval;
            // Shifts each byte up by diff plus its 1-based position, or by diff alone with
            // bJustShift. With the default 64, "A" (65) in first place becomes char 130. Empty and
            // all-blank input is returned unchanged.
            if (inString == "".PadRight(inString.Length))
            {
                retval = inString;
            }
            else
            {
                byte[] theBytes = Encoding.Default.GetBytes(inString);
                i = 1;
                retval = "";
                while (i <= inString.Length)
                {
                    char theChar = Convert.ToChar(inString.Substring(i - 1, 1));
                    retval = retval + ((char)(theBytes[i - 1] + (bJustShift ? 0 : i) + diff)).ToString();
                    i++;
                }
            }
            return retval;
        }

        //----------------------------------------------------------------------------//
        public System.Collections.Hashtable DataFromAuditTrail(string cRaw)
        {
            // Splits audit-trail text on '|' and maps each segment to a key and a value. The key
            // runs from the third character up to the first colon, and the value is everything
            // after it, so "xxkey:val" gives key "key" and value "val". Segments whose colon is
            // missing or within the first two characters are skipped, and a repeated key makes
            // Hashtable.Add throw.
            string[] arr = cRaw.Split('|');
            System.Collections.Hashtable components = new System.Collections.Hashtable();
            //arr(x):	attrib:value/count:value...

            for (int i = 0; i < arr.Length; i++)
            {
                var c = arr[i].IndexOf(":");
                if (c > 1)
                {
                    // source constructs the string as: zEvent="~m at:" + Alltrim(xEvent.AutoID) + "|at:" + Alltrim(-- agent1 ---)

                    components.Add(arr[i].Substring(2, c - 2), arr[i].Substring(c + 1));
                }
            }

            return components;
        }

        public string PathFromConnStr(String cIn)
        {
            string retVal;
            try
            {
                // Takes the value of the first ';'-separated setting and removes double quotes.
                // When a ':' is followed later by a backslash, the text from the colon up to that
                // backslash is deleted, so srv:6262\data becomes srv\data. Any exception, such as
                // a setting without '=', gives "" and is logged.
                string part = cIn.Split(';')[0];
                string[] parts = part.Split('=');
                retVal = parts[1].Replace("\"", "");
                var aslug = retVal.IndexOf(":");
                var s2 = retVal.IndexOf("\\", aslug + 1);
                if (aslug > -1 && s2 > -1)
                {
                    retVal = retVal.Substring(0, aslug) + retVal.Substring(s2);
                }
            }catch(Exception e)
            {
                retVal = "";
                LogLine("Error in PathFromConnStr\r\n" + ErrorMsg(e));
            }
            return retVal;
        }

        public string GetTZIdFromName(string sDisplayName)
        {
            // Exact, case-sensitive match on DisplayName against the list read at construction.
            // Returns the first match's Id, or "" when none matches.
            string retVal = "";
            foreach (TimeZoneInfo tzi in timeZones)
            {
                //look for the right one from display name
                if (tzi.DisplayName == sDisplayName)
                {
                    retVal = tzi.Id;
                    break;
                }
            }
            return retVal;
        }

        public TimeZoneInfo GetTZFromName(string sDisplayName)
        {
            // Same search, returning the TimeZoneInfo itself, or null when none matches.
            TimeZoneInfo retVal = null;
            foreach (TimeZoneInfo tzi in timeZones)
            {
                //look for the right one from display name
                if (tzi.DisplayName == sDisplayName)
                {
                    retVal = tzi;
                    break;
                }
            }
            return retVal;
        }

        //----------------------------------------------------------------------------//
        private void LogLine(String line)
        {
            // Messages are dropped when no log delegate was supplied.
            if (this.log != null)
                this.log(line);
        }
    }

}
