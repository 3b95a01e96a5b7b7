/*
 * Bundles what one matter-based invoice needs: the client, the user's contact info, the APX
 * settings, and the card and matter lists. All five are set once in the constructor and exposed
 * through getters only.
 */
using System.Collections.Generic;

namespace LorraTia.AMFunctions
{
    public class InvoiceByMatter
    {
        private AbacusClient abacusClient;
        private UserClientInfo myInfo;
        private APXInfo aPXInfo;
        private List<CreditCard> creditCards;
        private List<MatterWithBalance> matters;

        /// <summary>
        /// Arguments are kept by reference, not copied. The getters return the same list objects,
        /// so later changes made by the caller, or through CreditCards and Matters, show up in both
        /// places.
        /// </summary>
        public InvoiceByMatter(AbacusClient abClient, UserClientInfo ucInfo, APXInfo apxInfo, List<CreditCard> ccList, List<MatterWithBalance> mattersList)
        {
            abacusClient = abClient;
            myInfo = ucInfo;
            aPXInfo = apxInfo;
            creditCards = ccList;
            matters = mattersList;
        }

        public AbacusClient AbacusClient
        {
            get
            {
                return abacusClient;
            }
        }
       
        public UserClientInfo MyInfo
        {
            get
            {
                return myInfo;
            }
        }
      
        public APXInfo APXInfo
        {
            get
            {
                return aPXInfo;
            }
        }
       
        public List<CreditCard> CreditCards
        {
            get
            {
                return creditCards;
            }
        }
       
        public List<MatterWithBalance> Matters
        {
            get
            {
                return matters;
            }
        }
    }
}
