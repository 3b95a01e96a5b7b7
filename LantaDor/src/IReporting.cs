/*
 * Reporting COM interface whose three report calls have identical parameter lists and differ only
 * in the report requested. Each takes firm and merchant-account details, a date range as strings,
 * an int sort and a reportOutput string, and passes text back through responseOut.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor
{
    [ComVisible(true)]
    [Guid("a1d17038-b160-4c30-b83f-c0f5b676e830"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IReporting
    {
        /// <summary>
        /// Nearly every argument is a string in a fixed order, so swapping two, such as the id and
        /// name of a merchant account pair, still compiles. Callers must match this order exactly.
        /// Two merchant account id and name pairs are accepted.
        /// </summary>
        [DispId(1)]
        bool GetApxDetailReport(string aPXURL, string token,
                                string affiliateId, string customerId, string firmName, string merchantAccountId1, string accountName1, string merchantAccountId2, string accountName2, string firmAddress1,
                                string firmAddress2, string firmCity, string firmState, string firmZip, string startDate, string endDate, int sort, string reportOutput,
                                ref string responseOut);

        [DispId(2)]
        bool GetApxSummaryReport(string aPXURL, string token,
                                 string affiliateId, string customerId, string firmName, string merchantAccountId1, string accountName1, string merchantAccountId2, string accountName2, string firmAddress1,
                                 string firmAddress2, string firmCity, string firmState, string firmZip, string startDate, string endDate, int sort, string reportOutput,
                                 ref string responseOut);

        [DispId(3)]
        bool GetApxChargebackReport(string aPXURL, string token,
                                 string affiliateId, string customerId, string firmName, string merchantAccountId1, string accountName1, string merchantAccountId2, string accountName2, string firmAddress1,
                                 string firmAddress2, string firmCity, string firmState, string firmZip, string startDate, string endDate, int sort, string reportOutput,
                                 ref string responseOut);
    }
}
