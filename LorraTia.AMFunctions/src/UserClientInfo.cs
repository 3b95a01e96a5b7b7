/*
 * Holds a user's firm name, address, phone and email, fixed in the constructor. No property has a
 * setter, so a changed detail needs a new instance.
 */
namespace LorraTia.AMFunctions
{
    public class UserClientInfo
    {
        string machineId;
        string firmName;
        string firmAddr1;
        string firmAddr2;
        string city;
        string state;
        string zip;
        string phone;
        string email;

        /// <summary>
        /// Takes nine strings in a fixed order, so swapping two arguments compiles and silently
        /// stores values in the wrong properties. UCName feeds FirmName, UCAddr1 and UCAddr2 feed
        /// FirmAddr1 and FirmAddr2, and UCEMail feeds Email. No value is checked, so nulls are kept
        /// as given.
        /// </summary>
        public UserClientInfo(string HardwareId, string UCName, string UCAddr1, string UCAddr2, string UCCity, string UCState, string UCZip, string UCPhone, string UCEMail)
        {
            machineId = HardwareId;
            firmName = UCName;
            firmAddr1 = UCAddr1;
            firmAddr2 = UCAddr2;
            city = UCCity;
            state = UCState;
            zip = UCZip;
            phone = UCPhone;
            email = UCEMail;
        }

        public string FirmName
        {
            get
            {
                return firmName;
            }
        }
       
        public string FirmAddr1
        {
            get
            {
                return firmAddr1;
            }
        }

        public string FirmAddr2
        {
            get
            {
                return firmAddr2;
            }
        }
       
        public string City
        {
            get
            {
                return city;
            }
        }
       
        public string State
        {
            get
            {
                return state;
            }
        }
       
        public string Zip
        {
            get
            {
                return zip;
            }
        }

        public string Phone
        {
            get
            {
                return phone;
            }
        }
       
        public string Email
        {
            get
            {
                return email;
            }
        }
    }
}
