/*
 * Holds one card's id, type, number and sort order, which the constructor sets once and
 * getter-only properties expose, since no member changes them afterwards.
 */
namespace LorraTia.AMFunctions
{
    public class CreditCard
    {
        private int cardId;
        private string cardType;
        private string cardNumber;
        private int sortOrder;

        public int CardId
        {
            get
            {
                return cardId;
            }
        }

        /// <summary>
        /// Each argument is stored as given, with no checks, so null strings or any sort order
        /// value pass straight through to the properties.
        /// </summary>
        public CreditCard(int CCId, string CardType, string CardNumber, int SortOrder)
        {
            cardId = CCId;
            cardType = CardType;
            cardNumber = CardNumber;
            sortOrder = SortOrder;
        }

        public string CardType
        {
            get
            {
                return cardType;
            }
        }

        public string CardNumber
        {
            get
            {
                return cardNumber;
            }
        }

        public int SortOrder
        {
            get
            {
                return sortOrder;
            }
        }
    }
}
