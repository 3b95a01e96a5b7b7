/*
 * COM-visible contracts for recurring-payment history and preview components; each is set up
 * through Initialiaze with a URL, token and schedule id, and the preview can also be hidden.
 */
namespace SyvoLio
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("10e2f78b-cbcc-47ff-be82-8a57b5b0fbd8")]
    [ComVisible(true)]
    public interface IRecurringPaymentHistory
    {
        [DispId(1)]
        bool Initialiaze(string aPXURL, string token, int merchantProfileId, string scheduleId);
    }

    [Guid("9043992d-c8de-4679-9c98-ea0b456dab5e")]
    [ComVisible(true)]
    public interface IRecurringPaymentPreview
    {
        [DispId(1)]
        bool Initialiaze(string aPXURL, string token, string paymentMethod, string description, string scheduleId);

        [DispId(2)]
        void HidePreview();
    }
}
