/*
 * COM-visible contract for adding a payment method from an APX URL, token, merchant profile and
 * firm and matter details, returning a success flag plus text in responseOut.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalsaLix.APX.UI
{
    [Guid("6af876e9-8899-459e-84d9-28f3ef286c61")]

    [ComVisible(true)]
    public interface IPayment
    {
        bool AddPaymentMethod(string apxUrl, string token, int merchantProfileId, string firmName, string firmAddress1, string firmAddress2, string firmCity, string firmState, string firmZip, string phone, string email, string matterName, ref string responseOut);

    }
}
