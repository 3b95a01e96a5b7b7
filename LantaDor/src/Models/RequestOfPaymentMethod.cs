/*
 * Declares three field-only data classes: a billing address, firm details for an email, and a
 * payment-method request with merchant ids, invoice, amount and expiry date.
 */
namespace LantaDor.Models
{
    public class BillingInformation
    {
        public string Address1;
        public string Address2;
        public string Address3;
        public string City;
        public string Country;
        public string Email;
        public string State;
        /// <summary>
        /// Stored as a long, so a leading zero, plus sign or extension in the phone number cannot
        /// be kept.
        /// </summary>
        public long TelephoneNumber;
        public string ZipCode;
    }
    public class EmailData
    {
        public string FirmName;
        public string FirmAddress1;
        public string FirmAddress2;
        public string City;
        public string State;
        public string Zip;
        public string Phone;
        public string Email;
        public string Matternames;
    }
    public class RequestOfPaymentMethod
    {
        public string MerchantID;
        public string MerchantProfileId;
        public string InvoiceId;
        public string NotificationURL;
        public string AdminEmail;
        public string HeaderTitle;
        public double Amount;
        public string ExpiryDate;
    }
}
