/*
 * Bundles what is needed to create a payment schedule: amount, payment method, payer, merchant
 * identifiers, invoice and firm contact data. One constructor sets all of them except the two URL
 * properties.
 */
using System;

namespace LantaDor.Models.RecurringPayments
{
    public class RequestPaymentSchedule
    {
        /// <summary>
        /// The constructor overwrites this empty-string default with its externalId argument, so
        /// passing null leaves ExternalId null.
        /// </summary>
        public string ExternalId { get; set; } = string.Empty;
        public double PaymentAmount { get; set; }
        public string PaymentMethodId { get; set; }
        public string PayerId { get; set; }
        public int MerchantProfileId { get; set; }
        public int MerchantId { get; set; }
        public string MatterNames { get; set; }
        public string CurrencyCode { get; set; }
        public string InvoiceId { get; set; }
        public string EmailAddress { get; set; }
        public string FirmName { get; set; }
        public string FirmContactName { get; set; }
        public string ApplicationId { get; set; }
        /// <summary>
        /// PaymentNotificationUrl and AlertUrl are not constructor parameters. Both stay empty
        /// strings unless they are set after construction.
        /// </summary>
        public string PaymentNotificationUrl { get; set; } = string.Empty;
        public string AlertUrl { get; set; } = string.Empty;

        public RequestPaymentSchedule(string externalId, double paymentAmount, string paymentMethodId, string payerId,
            int merchantProfileId, int merchantId, string matterNames, string currencyCode, string invoiceId,
            string emailAddress, string firmName, string firmContactName, string applicationId)
        {
            ExternalId = externalId;
            PaymentAmount = paymentAmount;
            PaymentMethodId = paymentMethodId;
            PayerId = payerId;
            MerchantProfileId = merchantProfileId;
            MerchantId = merchantId;
            MatterNames = matterNames;
            CurrencyCode = currencyCode;
            InvoiceId = invoiceId;
            EmailAddress = emailAddress;
            FirmName = firmName;
            FirmContactName = firmContactName;
            ApplicationId = applicationId;
        }
    }
}
