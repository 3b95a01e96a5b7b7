/*
 * Links a charge to a card by client number and card id, the same names and types as the CCInfo
 * fields, and keeps the amount as an unparsed string.
 */
namespace LorraTia.AMFunctions
{
    public class CCPayment
    {
        private string clientNumber;
        private int cardId;
        private string amount;

        public string ClientNumber
        {
            get { return clientNumber; }
            set { clientNumber = value; }
        }

        public int CardId
        {
            get { return cardId; }
            set { cardId = value; }
        }

        public string Amount
        {
            get { return amount; }
            set { amount = value; }
        }
    }
}
