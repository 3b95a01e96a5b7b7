/*
 * Mirrors a payment record using lowercase property names and no JsonProperty attributes, so the
 * JSON keys must match these names.
 */
using System;

namespace LantaDor.APXN.Models.Payments
{
    public class PaymentResponse
    {
        public bool isMigrated { get; set; }
        public string confirmationNumber { get; set; }
        public int id { get; set; }
        public string transactionId { get; set; }
        public string payment { get; set; }
        public string created { get; set; }
        public string modified { get; set; }
        public string modifier { get; set; }
        /// <summary>
        /// amount is a string here, while ProcessPaymentResponse and RequestProcessPayment hold
        /// amounts as double.
        /// </summary>
        public string amount { get; set; }
        public string ipCreated { get; set; }
        public string paymentMethodId { get; set; }
        public string invoiceId { get; set; }
        public string status { get; set; }
        public string origin { get; set; }
        public bool isTrustTransaction { get; set; }
        public string merchantId { get; set; }
        /// <summary>
        /// createdAt and updatedAt are DateTime, unlike the string created and modified, so their
        /// JSON values must parse as dates or reading fails.
        /// </summary>
        public DateTime createdAt { get; set; }
        public DateTime updatedAt { get; set; }
    }
}
