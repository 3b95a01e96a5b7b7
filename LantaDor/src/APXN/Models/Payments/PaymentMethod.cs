/*
 * Holds a payment method's token id, account number, expiry, name, one-letter type and credit-card
 * flag; PaymentMethodScripting fills it.
 */
using System;

namespace LantaDor.APXN.Models.Payments
{
    public class PaymentMethod
    {
        public string TokenId { get; set; }
        public string AccountNumber { get; set; }
        public string ExpDate { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsCreditCard { get; set; }
    }
}
