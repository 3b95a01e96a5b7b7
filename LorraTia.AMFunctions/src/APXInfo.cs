/*
 * Groups the settings for one merchant setup: status, merchant id, URL, token, last token date,
 * application id, operating account number and country code. Status, merchant id and URL are set
 * by the constructor and are read-only after that. The token, its date, the application id, the
 * account number and the country code can still be changed.
 */
using System;

namespace LorraTia.AMFunctions
{
    public class APXInfo
    {
        int apxStatus;
        string apxMerchantId;
        string apxURL;
        string apxToken;
        DateTime lastAPXTokenDate;
        string apxApplicationId;

        /// <summary>
        /// The constructor does not set it, so it stays null until assigned.
        /// </summary>
        public string countryCode { get; set; }

        public DateTime LastAPXTokenDate
        {
            get { return lastAPXTokenDate; }
            set { lastAPXTokenDate = value; }
        }

        public int OperatingAccountNumber { get; set; }

        public APXInfo(int APxStatus, string MerchantId, string APXURL, string APXToken, DateTime LastTokenDate, string ApxApplicationId, int OperatingAccountNumber)
        {
            apxStatus = APxStatus;
            apxMerchantId = MerchantId;
            apxURL = APXURL;
            apxToken = APXToken;
            lastAPXTokenDate = LastTokenDate;
            apxApplicationId = ApxApplicationId;
            // The this. prefix is needed because the parameter has the property's name; without it
            // the parameter is assigned to itself and the property stays 0.
            this.OperatingAccountNumber = OperatingAccountNumber;
        }

        public int APXStatus
        {
            get
            {
                return apxStatus;
            }
        }

        public string APXMerchantId
        {
            get
            {
              return apxMerchantId;
            }
        }

        public string APXURL
        {
            get
            {
                return apxURL;
            }
        }

        public string APXToken
        {
            get
            {
                return apxToken;
            }
            set
            {
                apxToken = value;
            }
        }

        public string APXApplicationId
        {
            get { return apxApplicationId; }
            set { apxApplicationId = value; }
        }
    }
}
