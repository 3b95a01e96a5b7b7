/*
 * Describes one client record. Identifiers, firm name, accounting access, APX setup and the
 * surcharge flag are fixed at construction. Contact and provider details are filled in later
 * through setters. Address, phone, billing email and provider start null and must be assigned
 * before anything reads them.
 */
namespace LorraTia.AMFunctions
{
    public class AbacusClient
    {
        string companyId;
        string machineId;
        bool hasAccessToAccounting;
        bool isSetupForAPX;
        string apxMerchantId;
        string apxProvider;
        string addr1, addr2, city, state, zip, phone, billingEmailAddress;
        bool transferSurcharge;
        /// <summary>
        /// The empty-string initializer is always overwritten by the constructor, which is the
        /// class's only one, so passing a null name leaves FirmName null rather than empty.
        /// </summary>
        string firmName = "";

        /// <summary>
        /// Arguments are stored as given with no checks. With four string and three bool parameters
        /// in a fixed order, swapping two of the same type compiles and silently mixes up ids or
        /// flags.
        /// </summary>
        public AbacusClient(string firmId, string name, string hardwareId, bool AccountingAccess, bool SeupForAPX, string MerchantId, bool TransferSurcharge)
        {
            companyId = firmId;
            firmName = name;
            machineId = hardwareId;
            hasAccessToAccounting = AccountingAccess;
            isSetupForAPX = SeupForAPX;
            apxMerchantId = MerchantId;
            transferSurcharge = TransferSurcharge;
        }

        public string CompanyId
        {
            get { return companyId; }
        }

        public string FirmName
        {
            get { return firmName; }
        }

        public string MachineId
        {
            get { return machineId; }
        }

        public bool HasAccessToAccounting
        {
            get { return hasAccessToAccounting; }
        }

        public bool IsSetupForAPX
        {
            get { return isSetupForAPX; }
        }

        /// <summary>
        /// Unlike the other constructor values, the merchant id can be replaced after construction.
        /// </summary>
        public string ApxMerchantId
        {
            get { return apxMerchantId; }
            set { apxMerchantId = value; }
        }

        public string Addr1
        {
            get { return addr1; }
            set { addr1 = value; }
        }

        public string Addr2
        {
            get { return addr2; }
            set { addr2 = value; }
        }

        public string City
        {
            get { return city; }
            set { city = value; }
        }

        public string State
        {
            get { return state; }
            set { state = value; }
        }

        public string Zip
        {
            get { return zip; }
            set { zip = value; }
        }

        public string Phone
        {
            get { return phone; }
            set { phone = value; }
        }

        public string BillingEmailAddress
        {
            get { return billingEmailAddress; }
            set { billingEmailAddress = value; }
        }

        public string APXProvider
        {
            get { return apxProvider; }
            set { apxProvider = value; }
        }

        public bool TransferSurcharge
        {
            get
            {
                return transferSurcharge;
            }
        }
    }
}
