/*
 * Rewrites a filter expression that uses dotted operators such as .AND. and functions such as
 * DTOS, CTOD, EMPTY and the $ operator into SQL text that uses PostgreSQL forms such as DATE_PART,
 * intervals and LIKE. One working string passes through a fixed sequence of steps: an early
 * rejection check, plain Replace calls, then loops that find a pattern with IndexOf, splice in a
 * rewritten piece and search again until the pattern is gone. Later steps match text that earlier
 * ones produce, such as the DATE_PART forms and the spaced AND and OR, so the order of the steps
 * is part of the logic. An exception in any step comes back as an error string instead of
 * propagating.
 */
using System;
using System.Data.Common;

namespace LorraTia.Common
{
    /// <summary>
    /// Holds a single conversion method and no fields, so nothing is kept between calls.
    /// </summary>
    public static class xSQLUtilities
    {
        /// <summary>
        /// Returns the converted text, or a message starting with INVALID: when a user-defined
        /// function is named, or :INVALID: xSQLConv. plus the exception message when any step
        /// throws. A null argument also ends in the catch, because the first Replace call on it
        /// throws.
        /// </summary>
        public static string ConvertXsqlToSql(string strxSQl)
        {
            string res = strxSQl;
            try
            {
                // Scratch state shared by all the passes below: left and right (with right2 and
                // right3) hold match positions, the str variables hold the pieces being spliced
                // together, and parens and parens2 hold a nesting count and a scan position.
                int left = 0;
                int right = 0;
                int right2 = 0;
                int right3 = 0;
                int hour = 0;
                int minute = 0;
                char ch = ' ';
                string str1 = "";
                string str2 = "";
                string str3 = "";
                string str4 = "";
                string str5 = "";
                string str6 = "";
                string str7 = "";
                string str8 = "";
                int int1 = 0;
                int int2 = 0;
                // Set by the MAKEDATE pass when the month argument is today's month with no
                // offset; a month offset or a short day literal clears it, and when it is still
                // set at the end the whole call becomes CURRENT_DATE.
                bool bBool = false;
                // Set when a WSWITH call has a ! right before it, which turns the produced LIKE
                // into NOT LIKE.
                bool bSOND = false;
                int parens = 0;
                int parens2 = 0;

                // Every space is removed first, so a pattern below that contains a space can only
                // match spaces this method inserts itself, such as those around AND and OR; the
                // scans that stop at the next space therefore end at such an inserted connector or
                // at the end of the text.
                res = res.Replace(" ", "");

                // The search runs on an upper-cased copy, so case does not matter; a match at any
                // index above zero returns the INVALID message at once, with no further
                // conversion.
                if (res.ToUpper().IndexOf("FIXMAPPEDPATH(", 0) > 0 || res.ToUpper().IndexOf("FILE(", 0) > 0 || res.ToUpper().IndexOf("LISDIR(", 0) > 0)
                {
                    res = "INVALID: Queries with user defined functions cannot be translated";
                    return res;
                }

                // The dotted logical operators are matched in lower case. The WHEN rewrite then upper-cases
                // the whole text, so every later pattern must be written in upper case to match.
                res = res.Replace("->", ".");
                // The spaces inserted around AND and OR are the ones later loops search for as "
                // AND " and " OR ".
                res = res.ToLower().Replace(".and.", " AND ");
                res = res.ToLower().Replace(".or.", " OR ");
                // The logical constants become the TRUE/FALSE that the logical-field rules below write.
                res = res.Replace(".t.", "TRUE");
                res = res.Replace(".f.", "FALSE");
                // Turning != into <> here keeps the later ! pass from treating an inequality as a
                // logical negation.
                res = res.Replace("!=", "<>");
                // The escaped double quote is replaced before the plain one, and after both calls
                // every string literal is delimited by single quotes, which is what the later
                // literal scans search for.
                res = res.Replace("\\\"", "'");
                res = res.Replace("\"", "'");
                // From here on the text is upper case except for what the method inserts itself,
                // starting with the lower-case ab put in front of each WHEN.
                res = res.ToUpper().Replace("WHEN", "abWHEN");
                res = res.Replace("[WHEN]", "abWHEN");
                res = res.Replace("LEFT( DTOS(", "LEFT(DTOS(");
                // DTOS(DATE() must be replaced before DATE() alone; in the other order the inner
                // DATE() would become CURRENT_DATE first and this longer pattern could no longer
                // match.
                res = res.Replace("DTOS(DATE()", "CURRENT_DATE");
                res = res.Replace("DATE()", "CURRENT_DATE");
                res = res.Replace("ALLTRIM(", "TRIM(");
                res = res.Replace("LEN(", "LENGTH(");
                // Replaced before TODAY alone for the same reason as the DATE() pair above.
                res = res.Replace("DTOS(TODAY)", "CURRENT_DATE");
                res = res.Replace("TODAY", "CURRENT_DATE");
                res = res.Replace("UPPER(NAMES.CHILDNUM)", "NAMES.CHILDNUM");
                res = res.Replace("NAMES.CHILDNUM > '0'", "NAMES.CHILDNUM > 0");
                res = res.Replace("VAL(EVENTS.TIME) = 0", "EVENTS.TIME = '0'");
                res = res.Replace("VAL(EVENTS.TIME) > 0", "EVENTS.TIME > '0'");

                // fix substring to be substring(postgres)
                res = res.Replace("SUBS(", "SUBSTRING(");
                res = res.Replace("SUBS (", "SUBSTRING(");

                // Each " = '" comparison with a quoted value becomes a prefix match: the
                // characters between the quotes are copied, % is appended, and A = 'XY' becomes A
                // LIKE 'XY%'. The replaced comparison no longer contains " = '", so the next
                // search does not find it again.
                left = res.IndexOf(" = '", 0);
                while (left != -1)
                {

                    str2 = "";
                    // A value with no closing quote gives right = -1, and the Substring call for
                    // str3 then throws, which the catch turns into the error string.
                    right = res.IndexOf("'", left + 4);
                    for (int xx = left + 4; xx < right; xx++)
                    {
                        ch = System.Convert.ToChar(res.Substring(xx, 1));
                        str2 = str2 + ch;
                    }
                    str1 = res.Substring(0, left);
                    str2 = str2 + "%";
                    str3 = res.Substring(right, res.Length - right);
                    res = str1 + " LIKE '" + str2 + str3;
                    left = res.IndexOf(" = '", right);
                }

                // Collapsing == into = only after the LIKE loop leaves these comparisons as exact
                // equality.
                res = res.Replace("==", "=");

                // Cuts out each RECNO() together with everything up to and including the first run
                // of digits after it and keeps the text that follows; RECNO()>25 AND B becomes AND
                // B after trimming.
                left = res.IndexOf("RECNO()", 0);
                while (left != -1)
                {

                    str1 = res.Substring(0, left);
                    left = left + 7;
                    ch = System.Convert.ToChar(res.Substring(left, 1));
                    while (ch < '0' || ch > '9')
                    {
                        left++;
                        if (left < res.Length)
                            ch = System.Convert.ToChar(res.Substring(left, 1));
                    }
                    while (ch >= '0' && ch <= '9')
                    {
                        left++;
                        if (left < res.Length)
                            ch = System.Convert.ToChar(res.Substring(left, 1));
                        else
                            ch = 'X';
                    }
                    str2 = "";
                    if (left < res.Length)
                    {
                        str2 = res.Substring(left, res.Length - left);
                    }
                    res = str1 + str2;
                    res = res.Trim();
                    // A trimmed text longer than five characters that ends in WHERE loses that
                    // keyword.
                    if (res.Length > 5)
                    {
                        if (res.Substring(res.Length - 5, 5) == "WHERE")
                        {
                            res = res.Substring(0, res.Length - 5);
                        }
                    }
                    left = res.IndexOf("RECNO()", 0);
                }

                // Each AGE(x) becomes DATEDIFF('year',x,CURRENT_DATE), with x taken up to the
                // first closing parenthesis, so an argument that holds its own parentheses is cut
                // at its first ). AGE(NAMES.BIRTH)>30 gives
                // DATEDIFF('year',NAMES.BIRTH,CURRENT_DATE)>30, and the new text holds no AGE(, so
                // searching from the start again ends the loop.
                left = res.IndexOf("AGE(", 0);
                while (left != -1)
                {

                    str1 = res.Substring(0, left);
                    left = left + 4;
                    right = left;
                    ch = System.Convert.ToChar(res.Substring(right, 1));
                    while (ch != ')')
                    {
                        right++;
                        if (right < res.Length)
                            ch = System.Convert.ToChar(res.Substring(right, 1));
                    }
                    string sBirthDate = res.Substring(left, right - left);
                    str2 = "DATEDIFF('year'," + sBirthDate + ",CURRENT_DATE)";
                    str1 = str1 + str2;
                    str2 = "";
                    right++;
                    if (right < res.Length)
                        str2 = res.Substring(right, res.Length - right);
                    res = str1 + str2;
                    left = res.IndexOf("AGE(", 0);
                }

                // YEAR(, MONTH( and DAY( become DATE_PART calls.
                res = res.Replace("YEAR(", "DATE_PART('year',");
                // The exact texts these replacements produce, DATE_PART('month',CURRENT_DATE) with
                // 31 characters, DATE_PART('day',CURRENT_DATE) with 29 and
                // DATE_PART('year',CURRENT_DATE) with 30, are what the MAKEDATE, LEFT(DTOS( and IF
                // passes below compare against, so these replacements must run first.
                res = res.Replace("MONTH(", "DATE_PART('month',");
                // This cannot hit TODAY, which was already replaced by CURRENT_DATE above.
                res = res.Replace("DAY(", "DATE_PART('day',");

                // Each CTOD('x') is reduced to the bare literal 'x' by cutting out CTOD( and the )
                // that follows the closing quote; the value inside is left as written.
                left = res.IndexOf("CTOD('", 0);
                while (left != -1)
                {

                    str1 = res.Substring(0, left);
                    left = left + 6;
                    right = res.IndexOf("')", left);
                    str5 = res.Substring(left, right - left);
                    if (res.Length > right)
                    {
                        res = str1 + "'" + str5 + "'" + res.Substring(right + 2, res.Length - right - 2);
                    }
                    else
                    {
                        res = str1 + "'" + str5 + "'";
                    }
                    left = res.IndexOf("CTOD('", 0);
                }
                // Rewrites MAKEDATE(month,day,year). The arguments are read in turn from comma to
                // comma, and the year up to the next space; a short literal is taken as written
                // and padded to two digits, while a DATE_PART(...,CURRENT_DATE) argument takes
                // today's value and skips the comma inside that DATE_PART. Month and year offsets
                // written after those DATE_PARTs are added up as months in int1. The call becomes
                // CURRENT_DATE when bBool survives, a CURRENT_DATE plus or minus an INTERVAL when
                // int1 is not zero, and otherwise a quoted year-month-day literal.
                left = res.IndexOf("MAKEDATE(", 0);
                while (left > -1)
                {
                    string str5i = "";
                    str5 = "";
                    str2 = "";
                    str1 = "";
                    int1 = 0;
                    str7 = "";
                    str6 = "";
                    str1 = res.Substring(0, left);
                    left = left + 9;
                    right = res.IndexOf(",", left);
                    // A month argument of at most two characters is taken as a literal month
                    // number.
                    if (right - left <= 2)
                    {
                        str7 = res.Substring(left, right - left).Trim();
                    }
                    if (res.Substring(left, 31) == "DATE_PART('month',CURRENT_DATE)")
                    {
                        // The first comma found lies inside DATE_PART('month',CURRENT_DATE), so
                        // the search moves on to the next comma, which ends the whole argument.
                        right = res.IndexOf(",", right + 1);
                        str7 = System.Convert.ToString(DateTime.Today.Month);
                        bBool = true;
                    }
                    if (str7.Length == 1)
                    {
                        str7 = "0" + str7;
                    }
                    // Anything after the 31-character DATE_PART is a month offset: for
                    // DATE_PART('month',CURRENT_DATE)-1 the text -1 gives int1 = -1, which clears
                    // bBool.
                    if (right - left > 31)
                    {
                        // Convert.ToInt16 throws on text that is not a whole number within Int16
                        // range, and that ends in the catch.
                        int1 = System.Convert.ToInt16(res.Substring(left + 31, right - left - 31));
                        if (int1 != 0)
                        {
                            bBool = false;
                        }
                    }
                    left = right + 1;
                    right = res.IndexOf(",", left);
                    // A short day literal is taken as written and also rules out the plain
                    // CURRENT_DATE result.
                    if (right - left <= 2)
                    {
                        str8 = res.Substring(left, right - left).Trim();
                        bBool = false;
                    }
                    else if (res.Substring(left, 29) == "DATE_PART('day',CURRENT_DATE)")
                    {
                        if (bBool)
                            bBool = true;
                        str8 = System.Convert.ToString(DateTime.Today.Day);
                        // As with the month, the first comma found was the one inside the day
                        // DATE_PART, so the argument ends at the next one.
                        right = res.IndexOf(",", right + 1);
                    }
                    if (str8.Length == 1)
                    {
                        str8 = "0" + str8;
                    }
                    // Text after the 29-character day DATE_PART, such as +7, is kept in str2 and
                    // appended right after the produced date expression, giving for example
                    // CURRENT_DATE+7.
                    if (right - left > 29)
                    {
                        str2 = res.Substring(left + 29, right - left - 29);
                    }
                    left = right + 1;
                    // The year argument runs to the next space; exactly four characters are taken
                    // as a literal year.
                    right = res.IndexOf(" ", left);
                    if (right - left == 4)
                    {
                        str6 = res.Substring(left, right - left).Trim();
                    }
                    // After a year DATE_PART, right moves to the call's closing parenthesis. More
                    // than one character in between is a year offset, added to int1 at twelve
                    // months per year, so -1 adds -12; otherwise today's year is used.
                    if (res.Substring(left, 30) == "DATE_PART('year',CURRENT_DATE)")
                    {
                        left = left + 30;
                        right = res.IndexOf(")", left);
                        if (right - left > 1)
                        {
                            int2 = System.Convert.ToInt16(res.Substring(left, right - left));
                            int1 = int1 + (int2 * 12);
                        }
                        else
                            str6 = System.Convert.ToString(DateTime.Today.Year);
                    }
                    if (bBool)
                    {
                        // A closing parenthesis at right is skipped so the call's own ) is not
                        // left behind in the output.
                        if (res.Substring(right, 1) == ")")
                        {
                            right++;
                        }
                        if (res.Length > right)
                        {
                            res = str1 + "CURRENT_DATE" + str2 + res.Substring(right, res.Length - right);
                        }
                        else
                        {
                            res = str1 + "CURRENT_DATE" + str2;
                        }
                    }
                    else
                    {
                        // Worked case:
                        // MAKEDATE(DATE_PART('month',CURRENT_DATE)-1,1,DATE_PART('year',CURRENT_DATE))
                        // ends with int1 = -1 and becomes CURRENT_DATE - INTERVAL '1 month', and
                        // the day argument is not used; with int1 = 0 the year, month and day
                        // strings form a quoted literal joined by hyphens.
                        if (int1 == 0)
                            str5 = "'" + str6 + "-" + str7 + "-" + str8 + "'";
                        else
                        {
                            if (int1 > 0)
                                str5i = "CURRENT_DATE + INTERVAL '" + int1.ToString() + " month'";
                            else if (int1 < 0)
                                str5i = "CURRENT_DATE - INTERVAL '" + Math.Abs(int1).ToString() + " month'";
                            str5 = str5i;
                        }
                        // Spaces at right and then the whole run of closing parentheses there are
                        // skipped before the rest of the text is appended.
                        while (res.Substring(right, 1) == " " && right < res.Length)
                        {
                            right++;
                        }
                        while (right < res.Length && res.Substring(right, 1) == ")")
                        {
                            right++;
                        }
                        if (res.Length > right)
                        {
                            res = str1 + str5 + str2 + res.Substring(right, res.Length - right);
                        }
                        else
                        {
                            res = str1 + str5 + str2;
                        }
                    }
                    left = res.IndexOf("MAKEDATE(", 0);
                }

                left = res.ToLower().IndexOf("ap2evetime('", 0);
                while (left > -1)
                {

                    str1 = res.Substring(0, left);
                    left = left + 12;
                    right = res.IndexOf("')", left);
                    str2 = res.Substring(left, right - left);
                    if (str2 == "TO-DO" || str2 == "TODO" || str2 == "TO DO")
                    {
                        right = right + 2;
                        if (res.Length > right)
                        {
                            res = str1 + "'" + str2 + "'" + res.Substring(right, res.Length - right);
                        }
                        else
                        {
                            res = str1 + "'" + str2 + "'";
                        }
                    }
                    else
                    {
                        // With a colon, the hour is read before it, two minute digits after it and
                        // an AM or PM marker at index 5, which fits a two-digit hour: 02:30PM
                        // gives hour 14 and minute 30, and an AM value with hour 12 gives hour 0.
                        if (str2.IndexOf(":", 0) != -1)
                        {
                            right2 = str2.IndexOf(":", 0);
                            // Convert.ToUInt16 throws on a negative or non-numeric hour, and that
                            // ends in the catch.
                            hour = System.Convert.ToUInt16(str2.Substring(0, right2));
                            minute = System.Convert.ToUInt16(str2.Substring(right2 + 1, 2));
                            if (str2.Substring(5, 2) == "PM" & hour < 12)
                            {
                                hour = hour + 12;
                            }
                            else if (str2.Substring(5, 2) == "AM" & hour == 12)
                            {
                                hour = hour - 12;
                            }
                        }
                        else
                        {
                            // Without a colon the value is a whole hour, with T read as hour 0: 9
                            // gives 9 * 60 = 540 minutes.
                            minute = 0;
                            if (str2 == "T")
                            {
                                hour = 0;
                            }
                            else
                            {
                                hour = System.Convert.ToUInt16(str2);
                            }
                        }
                        // For 02:30PM this gives 30 + 14 * 60 = 870.
                        minute = minute + (hour * 60);
                        right = right + 2;
                        // When text follows the call, the field token before it that ends in TIME
                        // is wrapped in pgval(...) and the minutes are written unquoted:
                        // EVENTS.TIME>AP2EVETIME('02:30PM') AND X becomes pgval(EVENTS.TIME)>870
                        // AND X. A call at the very end of the text gets quoted minutes and no
                        // wrapper.
                        if (res.Length > right)
                        {
                            int str1pos = 0;
                            int str1pos2 = 0;
                            string str1time = "";

                            str1pos2 = str1.ToUpper().LastIndexOf("TIME", left - 12);

                            // The token starts after the last space before TIME, or at index 0
                            // when there is none, since -1 + 1 is 0.
                            str1pos = str1.LastIndexOf(" ", str1pos2);
                            str1pos2 = str1pos2 + 4;
                            str1pos = str1pos + 1;
                            str1time = str1.Substring(str1pos, str1pos2 - str1pos);
                            str1 = str1.Substring(0, str1pos) + "pgval(" + str1time + ")" + str1.Substring(str1pos2, str1.Length - str1pos2);
                            res = str1 + System.Convert.ToString(minute) + res.Substring(right, res.Length - right);
                        }
                        else
                        {
                            res = str1 + "'" + System.Convert.ToString(minute) + "'";
                        }
                    }
                    left = res.ToLower().IndexOf("ap2evetime('", 0);
                }

                // PADR(x,n) becomes x.
                left = res.ToLower().IndexOf("padr(", 0);
                while (left > -1)
                {

                    str1 = res.Substring(0, left);
                    left = left + 5;
                    // The kept argument runs to the first comma, and the call is closed at the
                    // first ) after PADR(, so the width and that parenthesis are dropped.
                    right = res.IndexOf(",", left);
                    str2 = res.Substring(left, right - left);
                    right = res.IndexOf(")", left);
                    right++;
                    if (res.Length > right)
                    {
                        res = str1 + str2 + res.Substring(right, res.Length - right);
                    }
                    else
                    {
                        res = str1 + str2;
                    }
                    left = res.ToLower().IndexOf("padr(", 0);
                }

                // LEFT(DTOS(
                left = res.IndexOf("LEFT(DTOS(");
                // Three forms compare the first six characters of DTOS(x) with a value for today:
                // two against the current month and one against the previous month, through an IF
                // that handles January by using the prior year and 12. Each becomes DATE_PART
                // equalities on month and year, and the previous-month form uses CURRENT_DATE +
                // '-1 month'::interval, which also rolls a January date back into the prior year.
                // The amounts added to right, 25, 31 and 170, are the lengths of the matched
                // tails.
                while (left > -1)
                {

                    str1 = res.Substring(0, left);
                    left = left + 10;
                    right = res.IndexOf("),6)=LEFT(CURRENT_DATE,6)", left);
                    if (right > -1)
                    {
                        str2 = res.Substring(left, right - left);
                        str2 = " DATE_PART('month'," + str2 + ") = DATE_PART('month',CURRENT_DATE) AND DATE_PART('year'," + str2 + ") = DATE_PART('year',CURRENT_DATE)";
                        right = right + 25;
                        str7 = "";
                        if (right < res.Length)
                            str7 = res.Substring(right, res.Length - right);
                        res = str1 + str2 + str7;
                    }
                    else
                    {
                        right = res.IndexOf("),6)=LEFT(DTOS(CURRENT_DATE),6)", left);
                        if (right > -1)
                        {
                            str2 = res.Substring(left, right - left);
                            str2 = " DATE_PART('month'," + str2 + ") = DATE_PART('month',CURRENT_DATE) AND DATE_PART('year'," + str2 + ") =  DATE_PART('year',CURRENT_DATE)";
                            right = right + 31;
                            str7 = "";
                            if (right < res.Length)
                                str7 = res.Substring(right, res.Length - right);
                            res = str1 + str2 + str7;
                        }
                        else
                        {
                            right = res.IndexOf("),6)=IF(DATE_PART('month',CURRENT_DATE)=1,STR(DATE_PART('year',CURRENT_DATE)-1,4)+'12',STR(DATE_PART('year',CURRENT_DATE),4)+STRZERO(DATE_PART('month',CURRENT_DATE)-1,2))", left);
                            if (right > -1)
                            {
                                str2 = res.Substring(left, right - left);
                                str7 = "DATE_PART('month'," + str2 + ") = DATE_PART('month', CURRENT_DATE + '-1 month'::interval) AND DATE_PART('year'," + str2 + ") = DATE_PART('year', CURRENT_DATE + '-1 month'::interval)";
                                str2 = str7;
                                right = right + 170;
                                str7 = "";
                                if (right < res.Length)
                                    str7 = res.Substring(right, res.Length - right);
                                res = str1 + str2 + str7;
                            }
                        }
                    }
                    // The search resumes from left, which is already past this LEFT(DTOS(, so an
                    // occurrence that fits none of the three forms is not found again and is left
                    // for the DTOS( pass below.
                    left = res.IndexOf("LEFT(DTOS(", left);
                }
                // Strips each DTOS( wrapper, keeping its argument and removing one closing
                // parenthesis. On the way, the first quoted literal after the call is split 4-2-2
                // with hyphens when it is exactly eight characters long, so '12345678' becomes
                // '1234-56-78'.
                left = res.IndexOf("DTOS(", 0);
                while (left > -1)
                {
                    str1 = res.Substring(0, left);
                    left = left + 5;
                    right = res.IndexOf("DTOS(", left);
                    right2 = res.IndexOf("'", left);
                    right2++;
                    right3 = res.IndexOf("'", right2);
                    if (right3 > right2)
                    {
                        str2 = res.Substring(right2, right3 - right2);
                        if (str2.Length == 8)
                        {
                            str2 = str2.Substring(0, 4) + "-" + str2.Substring(4, 2) + "-" + str2.Substring(6, 2);
                            res = res.Substring(0, right2) + str2 + res.Substring(right3, res.Length - right3);
                        }
                    }
                    // The ) to remove is chosen in one of three ways. When the index of the next
                    // DTOS( is below either connector index, with -1 standing for not found, the
                    // first ) after the argument is removed.
                    right2 = res.IndexOf(") AND", left);
                    right3 = res.IndexOf(") OR", left);
                    if (right < right2 || right < right3)
                    {
                        right = res.IndexOf(")", left);
                        str2 = res.Substring(left, right - left);
                        str3 = res.Substring(right + 1, res.Length - right - 1);
                        res = str1 + str2 + str3;
                        str1 = "";
                        str2 = "";
                        left = 0;
                    }
                    else
                    {
                        // Otherwise, when ") AND" or ") OR" follows, the ) in front of each
                        // connector found is removed.
                        if (res.IndexOf(") AND", left) > -1 || res.IndexOf(") OR", left) > -1)
                        {
                            right = res.IndexOf(") AND", left);
                            if (right != -1)
                            {
                                str2 = res.Substring(left, right - left);
                                right = right + 1;
                                if (res.Length > right)
                                {
                                    res = str1 + str2 + res.Substring(right, res.Length - right);
                                }
                                else
                                {
                                    res = str1 + str2;
                                }
                            }
                            right = res.IndexOf(") OR", left);
                            if (right != -1)
                            {
                                str2 = res.Substring(left, right - left);
                                right = right + 1;
                                if (res.Length > right)
                                {
                                    res = str1 + str2 + res.Substring(right, res.Length - right);
                                }
                                else
                                {
                                    res = str1 + str2;
                                }
                            }
                        }
                        else
                        {
                            // With no connector after the call, its closing ) is found by counting
                            // nesting from depth 1: DTOS(TRIM(A)) ends at the second ) and leaves
                            // TRIM(A).
                            parens2 = 0;
                            parens = 1;
                            parens2 = left;
                            ch = ' ';
                            while (parens > 0 && parens2 < res.Length)
                            {
                                ch = System.Convert.ToChar(res.Substring(parens2, 1));
                                if (ch == '(')
                                    parens++;
                                if (ch == ')')
                                    parens--;
                                parens2++;
                            }
                            if (parens == 0)
                            {
                                right = parens2 - 1;
                                str2 = res.Substring(left, right - left);
                                right = right + 1;
                                if (res.Length > right)
                                {
                                    res = str1 + str2 + res.Substring(right, res.Length - right);
                                }
                                else
                                    res = str1 + str2;
                            }
                            while (parens > 0) // shouldn't hit but make sure otherwhise we get 100% CPU loop
                            {
                                // Appending the missing ) lets the next pass find a matching close
                                // for this DTOS(, which is still in the text.
                                res = res + ")";
                                parens--;
                            }
                        }
                    }
                    // Restarting at index 0 ends the loop because each handled wrapper has lost
                    // its DTOS( text.
                    left = res.IndexOf("DTOS", 0);
                }
                // The 74-character IF that picks the previous month, with 12 in January, becomes
                // DATE_PART over CURRENT_DATE minus one month, which also gives 12 in January.
                left = res.IndexOf("IF(DATE_PART('month',CURRENT_DATE)=1,12,DATE_PART('month',CURRENT_DATE)-1)", 0);
                while (left > -1)
                {

                    str1 = res.Substring(0, left);
                    left = left + 74;
                    str3 = res.Substring(left, res.Length - left);
                    str2 = "DATE_PART('month', CURRENT_DATE + '-1 month'::interval) ";
                    res = str1 + str2 + str3;
                    left = res.IndexOf("IF(DATE_PART('month',CURRENT_DATE)=1,12,DATE_PART('month',CURRENT_DATE)-1)", 0);
                }
                // The 101-character IF that picks the year of the previous month is replaced the
                // same way, since subtracting one month from a January date lands in the prior
                // year.
                left = res.IndexOf("IF(DATE_PART('month',CURRENT_DATE)=1,DATE_PART('year',CURRENT_DATE)-1,DATE_PART('year',CURRENT_DATE))", 0);
                while (left > -1)
                {

                    str1 = res.Substring(0, left);
                    left = left + 101;
                    str3 = res.Substring(left, res.Length - left);
                    str2 = "DATE_PART('year', CURRENT_DATE + '-1 month'::interval) ";
                    res = str1 + str2 + str3;
                    left = res.IndexOf("IF(DATE_PART('month',CURRENT_DATE)=1,DATE_PART('year',CURRENT_DATE)-1,DATE_PART('year',CURRENT_DATE))", 0);
                }

                // !EMPTY(x) becomes x IS NOT NULL. This pass must run before the EMPTY( pass,
                // whose search also matches inside !EMPTY( and would leave the ! in front.
                left = res.ToLower().IndexOf("!empty(", 0);
                while (left != -1)
                {
                    str1 = res.Substring(0, left);
                    left = left + 7;
                    right = res.IndexOf(")", left);
                    // When a ( comes before the first ), x holds a call, so the end is pushed
                    // across the run of consecutive ) and then back by one: !EMPTY(TRIM(A.B))
                    // gives TRIM(A.B) IS NOT NULL.
                    right2 = res.IndexOf("(", left);
                    if (right2 != -1)
                    {
                        if (right2 < right)
                        {
                            ch = System.Convert.ToChar(res.Substring(right, 1));
                            while (ch == ')')
                            {
                                right++;
                                if (right < res.Length)
                                    ch = System.Convert.ToChar(res.Substring(right, 1));
                                else
                                    ch = 'X';
                            }
                            right--;
                        }
                    }
                    str2 = res.Substring(left, right - left);
                    right++;
                    if (res.Length > right)
                    {
                        res = str1 + str2 + " IS NOT NULL" + res.Substring(right, res.Length - right);
                    }
                    else
                    {
                        res = str1 + str2 + " IS NOT NULL";
                    }

                    left = res.ToLower().IndexOf("!empty(", 0);
                }
                // EMPTY(x) becomes x IS NULL, finding the end of x the same way as the pass above.
                left = res.ToLower().IndexOf("empty(", 0);
                while (left != -1)
                {
                    str1 = res.Substring(0, left);
                    left = left + 6;
                    right2 = res.IndexOf("(", left);
                    right = res.IndexOf(")", left);
                    if (right2 != -1)
                    {
                        if (right2 < right)
                        {
                            ch = System.Convert.ToChar(res.Substring(right, 1));
                            while (ch == ')')
                            {
                                right++;
                                if (right < res.Length)
                                    ch = System.Convert.ToChar(res.Substring(right, 1));
                                else
                                    ch = 'X';
                            }
                            right--;
                        }
                    }
                    str2 = res.Substring(left, right - left);
                    right++;
                    if (res.Length > right)
                    {
                        res = str1 + str2 + " IS NULL" + res.Substring(right, res.Length - right);
                    }
                    else
                    {
                        res = str1 + str2 + " IS NULL";
                    }
                    left = res.ToLower().IndexOf("empty(", 0);
                }
                // Each WSWITH('p',f) becomes f LIKE 'p%', or NOT LIKE when a ! stands right before
                // it, and that ! is dropped. The prefix is read from after an optional opening
                // quote up to the next quote, and f runs from after the following comma to the
                // next space or the end of the text, so it keeps the call's closing ). In the case
                // WSWITH('AB',NAMES.LAST) AND X this gives NAMES.LAST) LIKE 'AB%' AND X, which the
                // balancing pass at the end turns into NAMES.LAST LIKE 'AB%' AND X.
                left = res.IndexOf("WSWITH(", 0);
                while (left != -1)
                {
                    string ignore = "";
                    string extract;
                    // When the call sits at index 0, ignore stays empty and no ! can precede it.
                    if (left > 0)
                    {
                        ch = System.Convert.ToChar(res.Substring(left - 1, 1));
                        if (ch == '!')
                        {
                            bSOND = true;
                            ignore = res.Substring(0, left - 1);
                        }
                        else
                            ignore = res.Substring(0, left);
                    }
                    extract = "";
                    right = left + 7;
                    ch = System.Convert.ToChar(res.Substring(right, 1));
                    if (System.Convert.ToString(ch) == "'")
                        right = right + 1;
                    ch = System.Convert.ToChar(res.Substring(right, 1));
                    while (System.Convert.ToString(ch) != "'")
                    {
                        extract = extract + System.Convert.ToString(ch);
                        right = right + 1;
                        ch = System.Convert.ToChar(res.Substring(right, 1));
                    }
                    while (ch != ',')
                    {
                        right++;
                        ch = System.Convert.ToChar(res.Substring(right, 1));
                    }
                    str1 = "";
                    right++;
                    ch = System.Convert.ToChar(res.Substring(right, 1));
                    while (ch != ' ')
                    {
                        str1 = str1 + System.Convert.ToString(ch);
                        right = right + 1;
                        if (right < res.Length)
                            ch = System.Convert.ToChar(res.Substring(right, 1));
                        else
                            ch = ' ';
                    }
                    // When f ends in two closing parentheses, one of them is dropped.
                    if (str1.Substring(str1.Length - 2, 2) == "))")
                        str1 = str1.Substring(0, str1.Length - 1);
                    if (bSOND)
                        str1 = str1 + " NOT LIKE '" + extract + "%'";
                    else
                        str1 = str1 + " LIKE '" + extract + "%'";
                    if (right < res.Length)
                    {
                        str2 = res.Substring(right, res.Length - right);
                    }
                    else
                        str2 = "";

                    res = ignore + str1 + str2;
                    left = res.IndexOf("WSWITH(", 0);
                }
                // Walks back from the first $ to the nearest ) or quote, and the loop ends only
                // through the break. If a ) comes first, so the left operand is not a quoted
                // literal, the text is cut before its first AND, or failing that its first OR, and
                // ends with AND 1=2; with neither keyword it becomes just 1=2. A quote leaves the
                // text unchanged.
                left = res.IndexOf("$", 0);
                if (left != -1)
                {
                    right = left - 1;
                    ch = System.Convert.ToChar(res.Substring(right, 1));
                    while (System.Convert.ToString(ch) != ")" || System.Convert.ToString(ch) != "'")
                    {
                        if (System.Convert.ToString(ch) != ")" && System.Convert.ToString(ch) != "'")
                            ch = System.Convert.ToChar(res.Substring(right, 1));
                        else
                        {
                            if (System.Convert.ToString(ch) == ")")
                            {
                                // This IndexOf overload searches only the first right characters,
                                // and left - 1 also drops the space in front of the keyword.
                                left = res.IndexOf("AND", 0, right);
                                if (!(left == -1))
                                {
                                    res = res.Substring(0, left - 1) + " AND 1=2";
                                }
                                else
                                {
                                    left = res.IndexOf("OR", 0, right);
                                    if (!(left == -1))
                                    {
                                        res = res.Substring(0, left - 1) + " AND 1=2";
                                    }
                                    else
                                        res = "1=2";
                                }
                            }
                            break;
                        }
                        right--;
                    }
                }

                // Each 'p'$f becomes f LIKE '%p%', or NOT LIKE when a ! precedes the literal. The
                // literal is found by walking back from $ to its closing quote and collecting
                // characters back to the opening quote. f runs from after the $ to the nearest
                // following AND or OR, or through the first ) when neither follows. For example,
                // 'AB'$NAMES.LAST AND X becomes NAMES.LAST LIKE '%AB%' AND X.
                left = res.IndexOf("$", 0);
                while (left != -1)
                {
                    bool bNOT = false;
                    right = left - 1;
                    ch = System.Convert.ToChar(res.Substring(right, 1));
                    while (System.Convert.ToString(ch) != "'")
                    {
                        right = right - 1;
                        if (right == -1)
                        {
                            break;
                        }
                        ch = System.Convert.ToChar(res.Substring(right, 1));
                    }

                    if (right > 0)
                    {
                        right = right - 1;
                        ch = System.Convert.ToChar(res.Substring(right, 1));
                        str5 = "%'";
                        while (ch != '\'')
                        {
                            str5 = System.Convert.ToString(ch) + str5;
                            right = right - 1;
                            if (right == -1)
                            {
                                break;
                            }
                            ch = System.Convert.ToChar(res.Substring(right, 1));
                        }
                        str1 = res.Substring(0, right);
                    }
                    else
                    {
                        // When the quote before $ is at index 0 or missing, the literal is read
                        // forward from the first quote in the text instead, and left moves to its
                        // closing quote.
                        str1 = res.Substring(0, left - 1);
                        right = res.IndexOf("'", 0);
                        right = right + 1;
                        ch = System.Convert.ToChar(res.Substring(right, 1));
                        str5 = "";
                        while (ch != '\'')
                        {
                            str5 = str5 + System.Convert.ToString(ch);
                            right = right + 1;
                            ch = System.Convert.ToChar(res.Substring(right, 1));
                        }
                        left = right;
                        str5 = str5 + "%'";
                    }
                    str5 = "'%" + str5;

                    // Walking back over non-letters from the opening quote, a ! sets bNOT and
                    // removes every ! in str1; a letter or the start of the text ends the walk.
                    while ((ch < 'A' || ch > 'Z') && (ch < 'a' || ch > 'z'))
                    {
                        if (ch == '!')
                        {
                            bNOT = true;
                            str1 = str1.Replace("!", "");
                            break;
                        }
                        else
                        {
                            right = right - 1;
                            if (right == -1)
                            {
                                break;
                            }
                            ch = System.Convert.ToChar(res.Substring(right, 1));
                        }
                    }

                    right = res.IndexOf(" AND ", left);
                    right2 = res.IndexOf(" OR ", left);
                    // Whichever of AND and OR comes first ends f, and the connector stays in the
                    // text that follows.
                    if (right != -1 || right2 != -1)
                    {
                        if (right2 != -1)
                        {
                            if (right2 < right || right == -1)
                            {
                                right = right2;
                            }
                            if (right != -1 && right > left)
                                str2 = res.Substring(left + 1, right - left - 1);
                        }
                        else
                            str2 = res.Substring(left + 1, right - left - 1);
                        if (bNOT)
                            str1 = str1 + str2 + " NOT LIKE " + str5;
                        else
                            str1 = str1 + str2 + " LIKE " + str5;
                    }
                    else
                    {
                        // With no connector after it, f runs through the first ), which is kept as
                        // part of f.
                        right = res.IndexOf(")", left);
                        right = right + 1;
                        str2 = res.Substring(left + 1, right - left - 1);
                        if (bNOT)
                            str1 = str1 + str2 + " NOT LIKE " + str5;
                        else
                            str1 = str1 + str2 + " LIKE " + str5;
                    }
                    if (right != -1 && right < res.Length)
                    {
                        str2 = res.Substring(right, res.Length - right);
                    }
                    else if (right2 != -1 && right2 < res.Length)
                    {
                        str2 = res.Substring(right2, res.Length - right2);
                    }
                    else
                    {
                        str2 = "";
                    }
                    res = str1 + str2;
                    left = res.IndexOf("$", 0);
                }
                // Fix Case .AND.
                left = res.IndexOf("MATTERS.BILL_REC AND", 0);
                // A bare MATTERS.BILL_REC followed by AND, OR or ) becomes MATTERS.BILL_REC =
                // TRUE; 16 is the length of the field name, so the connector or ) is kept. The
                // rewritten text no longer matches the pattern, which ends each of these loops.
                while (left != -1)
                {
                    str1 = res.Substring(0, left);
                    right = left + 16;
                    str2 = str2 = res.Substring(right, res.Length - right);
                    res = str1 + "MATTERS.BILL_REC = TRUE" + str2;
                    left = res.IndexOf("MATTERS.BILL_REC AND", 0);
                }
                left = res.IndexOf("MATTERS.BILL_REC OR", 0);
                while (left != -1)
                {
                    str1 = res.Substring(0, left);
                    right = left + 16;
                    str2 = str2 = res.Substring(right, res.Length - right);
                    res = str1 + "MATTERS.BILL_REC = TRUE" + str2;
                    left = res.IndexOf("MATTERS.BILL_REC OR", 0);
                }
                left = res.IndexOf("MATTERS.BILL_REC)", 0);
                while (left != -1)
                {
                    str1 = res.Substring(0, left);
                    right = left + 16;
                    str2 = str2 = res.Substring(right, res.Length - right);
                    res = str1 + "MATTERS.BILL_REC = TRUE" + str2;
                    left = res.IndexOf("MATTERS.BILL_REC)", 0);
                }
                // Each remaining ! becomes a comparison with FALSE: = FALSE is appended to the
                // text from after the ! up to and including the space that starts the next AND, or
                // the next OR when no AND follows, so !A.B AND C gives A.B  = FALSE  AND C. With
                // no connector after it, the rest of the text is used. The EMPTY(, WSWITH( and $
                // passes above remove the ! they handle.
                left = res.IndexOf("!", 0);
                while (left != -1)
                {
                    right = res.IndexOf(" AND ", left);
                    if (right == -1)
                    {
                        right = res.IndexOf(" OR ", left);
                    }
                    if (right == -1)
                    {
                        str1 = res.Substring(0, left);
                        str2 = res.Substring(left + 1, res.Length - left - 1) + " = FALSE ";
                        res = str1 + str2;
                    }
                    else
                    {
                        if (left > 0)
                            str1 = res.Substring(0, left);
                        else
                            str1 = "";
                        str2 = res.Substring(left + 1, right - left) + " = FALSE ";
                        str3 = res.Substring(right, res.Length - right);
                        res = str1 + str2 + str3;
                    }
                    left = res.IndexOf("!", 0);
                }
                // Remove extra ) from between AND
                parens2 = 0;
                parens = 0;
                // One left-to-right scan keeps a nesting count and deletes any ) that would take
                // it below zero, then resets the count, so A) AND (B) becomes A AND (B). The count
                // left at the end is the number of unclosed (.
                while (parens2 < res.Length)
                {
                    ch = System.Convert.ToChar(res.Substring(parens2, 1));
                    if (ch == '(')
                        parens++;
                    else if (ch == ')')
                        parens--;
                    if (parens < 0)
                    {
                        str1 = res.Substring(0, parens2);
                        str2 = res.Substring(parens2 + 1, res.Length - parens2 - 1);
                        res = str1 + str2;
                        parens = 0;
                    }
                    parens2++;
                }
                // Fix Unbalanced AND - also uses up CPU and a long time to execute
                while (parens > 0) // shouldn't hit but make sure otherwhise we get 100% CPU loop
                {
                    // For ((A the count ends at 2 and the text becomes ((A)).
                    res = res + ")";
                    parens--;
                }
                return res;
            }
            catch (Exception ex)
            {
                // Any exception from the passes above, such as a Substring index outside the text
                // when the input does not fit a pattern, returns this prefix plus the exception
                // message. This prefix starts with a colon, unlike the INVALID message returned
                // for user-defined functions.
                res = ":INVALID: xSQLConv. " + ex.Message;
                return res;
            }
        }
    }
}
