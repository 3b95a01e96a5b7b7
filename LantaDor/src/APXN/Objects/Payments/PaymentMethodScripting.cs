/*
 * Receives a chosen payment method from page script, stores it in PaymentMethod, then raises
 * RequestClose so WebViewForm closes.
 */
using LantaDor.APXN.Interfaces;
using LantaDor.APXN.Models.Payments;
using System;
using System.Runtime.InteropServices;

namespace LantaDor.APXN.Objects.Payments
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class PaymentMethodScripting : IScriptingObject
    {
        public PaymentMethod PaymentMethod { get; set; }
        public void PaymentResponse(string tokenId, string accountNumber, string expDate, string type, string name, bool isCreditCard)
        {
            PaymentMethod = new PaymentMethod() {
                TokenId = tokenId,
                AccountNumber = accountNumber,
                ExpDate = expDate,
                Type = isCreditCard ? type[0].ToString() : type.Split(' ')[1].Substring(0, 1),
                Name = name,
                IsCreditCard = isCreditCard
            };
            RequestClose?.Invoke();
        }

        public Action RequestClose { get; set; }
    }
}
