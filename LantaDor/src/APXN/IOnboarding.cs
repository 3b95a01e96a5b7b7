/*
 * Declares the onboarding calls, which COM clients can reach through the vtable or late-bound by
 * DispId, since the interface is dual. Every member takes apxUrl and a token first, returns a bool
 * and passes text back through responseOut. Firm and contact details arrive as single strings, not
 * typed models.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor.APXN
{
    [ComVisible(true)]
    [Guid("3cf3013c-8589-4451-a0c5-2a5dedf97d5d"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IOnboarding
    {
        /// <summary>
        /// Late-bound callers bind to DispId values 1 to 8, so renumbering them breaks existing
        /// callers even though the build still succeeds.
        /// </summary>
        [DispId(1)]
        bool Apply(string apxUrl, string token, string applicationId, string firmInfo, string contactInfo, ref string responseOut);
        [DispId(2)]
        bool AddTrustAccount(string apxUrl, string token, string merchantId, ref string responseOut);
        [DispId(3)]
        bool GetRegistrationUrl(string apxUrl, string token, string applicationId, string customerId, ref string responseOut);
        [DispId(4)]
        bool GetRegistrationStatus(string apxUrl, string token, string customerId, ref string responseOut);
        [DispId(5)]
        bool GetTrustAccountUrl(string apxUrl, string token, string merchantId, ref string responseOut);
        [DispId(6)]
        bool SaveRegistration(string apxUrl, string token, string applicationId, string firmInfo, string contactInfo, ref string responseOut);
        [DispId(7)]
        bool GetNotificationsUrl(string apxUrl, string token, string merchantId, ref string responseOut);
        [DispId(8)]
        bool EmailNotifications(string apxUrl, string token, string merchantId, ref string responseOut);
    }
}
