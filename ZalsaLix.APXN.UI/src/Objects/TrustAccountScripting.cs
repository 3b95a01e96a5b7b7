using ZalsaLix.APXN.Interfaces;
using LantaDor.APXN.Models.Onboarding;
using System;
using System.Runtime.InteropServices;

namespace ZalsaLix.APXN.UI.Objects
{
    /// <summary>
    /// AutoDual exposes the public members to script in the hosted page, so renaming TrustAccount
    /// or its parameters changes what the page has to call.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TrustAccountScripting : IScriptingObject
    {
        public TrustAccountResponse TrustAccountObj { get; set; }
        public Action RequestClose { get; set; }

        /// <summary>
        /// Routing and account arrive as strings, so leading zeros are kept. Calling this again
        /// replaces the earlier result before the close is requested.
        /// </summary>
        public void TrustAccount(string token, string routing, string account)
        {
            TrustAccountObj = new TrustAccountResponse() { Token = token, RoutingNumber = routing, AccountNumber = account };

            if (RequestClose != null)
                RequestClose();
        }
    }
}
