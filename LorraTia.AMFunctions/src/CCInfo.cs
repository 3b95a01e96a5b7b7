/*
 * Holds one stored card's details: id, client number, account type and number, expiry month and
 * year, cardholder name, billing address and zip, primary or secondary marker, processor code, and
 * two APX identifiers. Every property is a plain get/set over its field, so no value is checked,
 * formatted or masked here.
 */
namespace LorraTia.AMFunctions
{
    public class CCInfo
    {
        /// <summary>
        /// It is set to 0 explicitly, the same as the int default, so a new instance reports CardId
        /// 0 until one is assigned.
        /// </summary>
        private int cardId = 0;
        private string clientNumber;
        private string accountType;
        private string accountNumber;
        private int expMonth;
        private int expYear;
        private string cardHolderName;
        private string address;
        private string zipCode;
        private string primaryOrSecondary;
        private int ccProcessor;
        private string apxAccountNumber;
        private string apxPayerId;

        public int CardId
        {
            get { return cardId; }
            set { cardId = value; }
        }

        public string ClientNumber
        {
            get { return clientNumber; }
            set { clientNumber = value; }
        }

        public string AccountType
        {
            get { return accountType; }
            set { accountType = value; }
        }

        public string AccountNumber
        {
            get { return accountNumber; }
            set { accountNumber = value; }
        }

        /// <summary>
        /// Month and year are separate ints with no range check, so values such as 13 or a
        /// two-digit year are stored as given.
        /// </summary>
        public int ExpMonth
        {
            get { return expMonth; }
            set { expMonth = value; }
        }

        public int ExpYear
        {
            get { return expYear; }
            set { expYear = value; }
        }

        public string CardHolderName
        {
            get { return cardHolderName; }
            set { cardHolderName = value; }
        }

        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        public string ZipCode
        {
            get { return zipCode; }
            set { zipCode = value; }
        }

        public string PrimaryOrSecondary
        {
            get { return primaryOrSecondary; }
            set { primaryOrSecondary = value; }
        }

        public int CCProcessor
        {
            get { return ccProcessor; }
            set { ccProcessor = value; }
        }

        public string ApxAccountNumber
        {
            get { return apxAccountNumber; }
            set { apxAccountNumber = value; }
        }

        public string ApxPayerId
        {
            get { return apxPayerId; }
            set { apxPayerId = value; }
        }
    }
}
