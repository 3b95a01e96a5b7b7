/*
 * Holds the APXN connection settings and fills them from a SystemSetup row. Initialize reads the
 * decryption key from the registry, copies the plain fields, then decrypts ApplicationId and,
 * unless the Url is a dev or stage one, the Url.
 */
using System;
using APX_Service.Core.Models;
using APX_Service.Interfaces;
using APX_Service.Utils;
using TelbeFen.Common;

namespace APX_Service.Objects.APXN
{
    public class Authentication : IAuthentication
    {
        public string MerchantId { get; set; }
        public string CustomerId { get; set; }
        public string FirmName { get; set; }
        public string Token { get; set; }
        public string MachineId { get; set; }
        public string ApplicationId { get; set; }
        public string Url { get; set; }
        public DateTime TokenDate { get; set; }

        public void Initialize(SystemSetup systemSetup)
        {
            var key = GetKeyFromRegistry();
            
            MerchantId = systemSetup.ApxnMerchantId;
            CustomerId = systemSetup.CustomerId;
            FirmName = systemSetup.FirmName;
            // A null token becomes an empty string, so Token is not null after Initialize.
            Token = systemSetup.ApxnToken == null ? "" : systemSetup.ApxnToken;
            MachineId = systemSetup.HardwareId;
            
            try
            {
                ApplicationId = CryptAES.Decrypt(systemSetup.ApplicationId, key);
            }
            catch 
            {
                throw new Exception("Failed to read ApplicationId.");
            }

            try
            {
                // A Url containing "dev" or "stage" is used as plain text and any other Url is
                // decrypted. A null ApxnUrl throws inside this try and is reported as a Url
                // failure.
                Url = systemSetup.ApxnUrl.Contains("dev") || systemSetup.ApxnUrl.Contains("stage")
                    ? systemSetup.ApxnUrl
                    : CryptAES.Decrypt(systemSetup.ApxnUrl, key);
            }
            catch
            {
                throw new Exception("Failed to read Url.");
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply the key without reading the registry.
        /// </summary>
        protected virtual string GetKeyFromRegistry()
        {
            return RegistryUtils.ReadRegistrySetting(RegistryUtils.RegistrySetting.Key);
        }
    }
}
