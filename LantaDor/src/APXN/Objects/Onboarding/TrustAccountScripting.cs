/*
 * COM-visible object that a web page reaches through WebViewForm. The page calls TrustAccount, the
 * values are stored in TrustAccountObj, and RequestClose lets the host close the form.
 */
using LantaDor.APXN.Interfaces;
using LantaDor.APXN.Models.Onboarding;
using System;
using System.Runtime.InteropServices;

namespace LantaDor.APXN.Objects.Onboarding
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TrustAccountScripting : IScriptingObject
    {
        public TrustAccountResponse TrustAccountObj { get; set; }
        /// <summary>
        /// Routing and account are strings, so long numbers and leading zeros pass as given.
        /// </summary>
        public void TrustAccount(String token, String routing, String account)
        {
            TrustAccountObj = new TrustAccountResponse() {
                Token = token,
                RoutingNumber = routing,
                AccountNumber = account
            };
            // The result is stored before RequestClose is raised, so the closing form already has
            // TrustAccountObj; with no subscriber, the null check skips the call.
            RequestClose?.Invoke();
        }

        public Action RequestClose { get; set; }
    }
}
