/*
 * Reports COM interface. Every call takes apxUrl, a token and merchantId, and passes text back
 * through responseOut.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor.APXN
{
    [ComVisible(true)]
    [Guid("9de81463-3272-445a-9dee-2ffb0d2bbea2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IReports
    {
        /// <summary>
        /// The date range and reportPath are plain strings, and the interface sets no format for
        /// them.
        /// </summary>
        [DispId(1)]
        bool GetTransactionReport(string apxUrl, string token, string merchantId, string fromDate, string toDate, string reportPath, ref string responseOut);
        [DispId(2)]
        bool GetChargebackReport(string apxUrl, string token, string merchantId, string fromDate, string toDate, string reportPath, ref string responseOut);
        [DispId(3)]
        bool GetReportsUrl(string apxUrl, string token, string merchantId, ref string responseOut);

    }
}
