/*
 * Holds the values for one payment request: amount, payment method, payer, merchant profile and
 * operating account number. Each is readable and writable with no validation.
 */
namespace LorraTia.AMFunctions
{
    public class ApxPayment
    {
        /// <summary>
        /// A double stores amounts such as 10.10 as the nearest binary fraction, so round to cents
        /// before comparing or formatting.
        /// </summary>
        private double amount;
        private string paymentMethodId;
        private string payerId;
        private string merchantProfileId;
        private int operatingAccountNumber;

        public double Amount
        {
            get { return amount; }
            set { amount = value; }
        }

        public string PaymentMethodId
        {
            get { return paymentMethodId; }
            set { paymentMethodId = value; }
        }

        public string PayerId
        {
            get { return payerId; }
            set { payerId = value; }
        }

        public string MerchantProfileId
        {
            get { return merchantProfileId; }
            set { merchantProfileId = value; }
        }

        public int OperatingAccountNumber
        {
            get { return operatingAccountNumber; }
            set { operatingAccountNumber = value; }
        }
    }
}
