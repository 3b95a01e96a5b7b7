/*
 * Recurring-payment COM interface in the APXN namespace. It shares its name with
 * LantaDor.IRecurringPayments but has its own Guid and members, so the two are separate COM types.
 * Each call takes apxUrl and a token and passes text back through responseOut.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor.APXN
{
    [ComVisible(true)]
    [Guid("9e74a639-3343-4fce-9060-873d0eaa0840"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRecurringPayments
    {
        /// <summary>
        /// Firm, matter and user details arrive as separate strings, along with the
        /// transferSurcharge flag.
        /// </summary>
        [DispId(1)]
        bool GetPaymentScheduleCreationUrl(string apxUrl, string token, string merchantId, string firmName, string clientNumber, string matterNumber, string matterName, string userId, string userName, string userEmail, string applicationId, bool transferSurcharge, ref string responseOut);
        [DispId(2)]
        bool GetAllPaymentSchedulesUrl(string apxUrl, string token, string merchantId, ref string responseOut);
        [DispId(3)]
        bool GetSuccessfulPayments(string apxUrl, string token, string merchantId, ref string responseOut);
        [DispId(4)]
        bool SetPaymentSyncedFlag(string apxUrl, string token, string merchantId, string transactionId, ref string responseOut);
        [DispId(5)]
        bool CheckExistingSchedule(string apxUrl, string token, string payerId, string merchantId, ref string responseOut);
    }
}
