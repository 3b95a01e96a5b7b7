using System;
using System.Windows.Forms;

using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace LantaDor.Old
{
    /// <summary>
    /// This interface contains the definition of every method to be exposed to scripting. 
    /// Each method requires a unique DispId in the range of 1 to N (there is no missing method).
    /// </summary>
    [ComVisible(true), Guid("283cc6cb-abea-4038-b985-6262e3bab4fc")]
    public interface IPayNow
    {
        /// <summary>
        /// The DispId values are the IDs that script callers bind to, so changing or reusing one
        /// breaks scripts already written against this interface. Script arrays reach the string[]
        /// parameters as SAFEARRAYs.
        /// </summary>
        [DispId(1)] string AddPaymentRequest(
            string token,
            string APXURL,
            string[] FirmInfo,
            bool DisableTFA,
            string[] TFAInfo,
            string[] BillingInfo,
            string[] EmailInfo
        );

        /// <summary>
        /// DispIds must stay unique; a new method takes the next free number.
        /// </summary>
        [DispId(2)] bool DeletePaymentRequest(
            string Token,
            string APXURL,
            string PayNowTokenID
        );
        [DispId(3)] string GetPayNowPaymentRequestStatus(
            string Token,
            string APXURL,
            string PayNowTokenID
        );
        [DispId(4)] string GetPayNowPaymentStatus(
            string Token,
            string APXURL,
            string PayNowTokenID
        );
    }
}
