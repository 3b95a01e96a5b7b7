/*
 * COM contract for a recurring-payment preview. It is set up by a call that returns a bool, and
 * HidePreview dismisses it.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor
{
    [Guid("0dec8219-d058-40c4-ab8f-1b8fc0a570a9")]
    [ComVisible(true)]
    public interface IRecurringPaymentPreview
    {
        [DispId(1)]
        bool Initialiaze(string aPXURL, string token, string paymentMethod, string description, string scheduleId);

        [DispId(2)]
        void HidePreview();
    }
}
