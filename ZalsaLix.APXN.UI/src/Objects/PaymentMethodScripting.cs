/*
 * Receives a payment method chosen in the secure payment page, stores it for the caller, then
 * invokes the close action if one is set.
 */
using System;
using System.Runtime.InteropServices;

using ZalsaLix.APXN.Interfaces;

using PaymentModels = LantaDor.APXN.Models.Payments;

namespace ZalsaLix.APXN.UI.Objects
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PaymentMethodScripting : IScriptingObject
    {
        public PaymentModels.PaymentMethod PaymentMethod { get; set; }
        public Action RequestClose { get; set; }

        public void PaymentResponse(string tokenId, string accountNumber, string expDate, string type, string name, bool isCreditCard)
        {
            PaymentModels.PaymentMethod payment = new PaymentModels.PaymentMethod();
            payment.TokenId = tokenId;
            payment.AccountNumber = accountNumber;
            payment.ExpDate = expDate;
            // Cards keep the first character of type; other types keep the first letter of the
            // second space-separated word, so "Personal Savings" gives "S". A non-card type
            // therefore needs at least two words, and a card type at least one character.
            payment.Type = isCreditCard ? type[0].ToString() : type.Split(' ')[1].Substring(0, 1);
            payment.Name = name;
            payment.IsCreditCard = isCreditCard;

            PaymentMethod = payment;

            if (RequestClose != null)
                RequestClose();
        }
    }
}
