/*
 * Builds the country-dependent part of a request body. Given a country code, the RequestBase
 * constructor fills the tier and a nested GatewayRequest whose GatewayProps holds the affiliate
 * id, all taken from ConstantValues maps. RequestResult is a separate holder for a value, a code
 * and a message.
 */
using Newtonsoft.Json.Linq;
using LantaDor.Constants;

namespace LantaDor.Models.Common
{
    public class RequestBase
    { 
        public string CountryCode { get;  set; }
        public string TierName { get; set; }
        public GatewayRequest GatewayRequest { get; }


        public RequestBase(string countryCode)
        {
            this.CountryCode = countryCode;
            // Throws KeyNotFoundException for any code other than "USA" or "CAN", before the
            // gateway part is built.
            this.TierName = ConstantValues.TierName_Map[countryCode];
            this.GatewayRequest = new GatewayRequest(CountryCode);
        }
    }

    public class GatewayRequest
    {
        public string GatewayName { get; } = ConstantValues.Gateway_Name;
        public GatewayProps GatewayProps { get; }

        public GatewayRequest(string countryCode)
        {
            this.GatewayProps  = new GatewayProps(countryCode);
        }
       
    }

    public class GatewayProps
    {
        public string AffiliateId { get; }

        public GatewayProps(string countryCode)
        {
            this.AffiliateId = ConstantValues.Affiliate_Map[countryCode];
        }
    }

    public class RequestResult 
    {
        public string ResultValue { get; set; }
        public string ResultCode { get; set; }
        public string ResultMessage { get; set; }
    }



}
