/*
 * COM contract that starts a history view from a URL, token, merchant profile and schedule id, and
 * reports success as a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor
{
    [Guid("c32d726b-02cb-420d-8ef9-ebe5691ffcfa")]
    [ComVisible(true)]
    public interface IRecurringPaymentHistory
    {
        [DispId(1)]
        bool Initialiaze(string aPXURL, string token, int merchantProfileId, string scheduleId);
    }
}
