/*
 * Holds the connection settings for APX calls, which Initialize copies out of a SystemSetup
 * record. The properties stay unset until Initialize runs, and Authenticate and ProcessPayNow read
 * Url and Token from this object. ApplicationId is stored encrypted and is decrypted with a key
 * read from the registry.
 */
using APX_Service.Core.Models;
using APX_Service.Interfaces;
using APX_Service.Utils;
using System;
using TelbeFen.Common;

namespace APX_Service.Objects.APX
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
            MerchantId = systemSetup.ApxMerchantId;
            CustomerId = systemSetup.CustomerId;
            FirmName = systemSetup.FirmName;
            // A missing saved token becomes an empty string, so later calls get "" instead of
            // null.
            Token = systemSetup.ApxToken == null ? "" : systemSetup.ApxToken;
            MachineId = systemSetup.HardwareId;
            try
            {
                // Any failure in reading the key or decrypting throws a generic exception, and the
                // original exception is not attached to it. Url is not set when that happens.
                ApplicationId = CryptAES.Decrypt(systemSetup.ApplicationId, GetKeyFromRegistry());
            }
            catch
            {
                throw new Exception("Failed to read ApplicationId.");
            }
            Url = systemSetup.ApxUrl;
        }

        /// <summary>
        /// Virtual, so a subclass can supply the key without touching the registry.
        /// </summary>
        protected virtual string GetKeyFromRegistry()
        {
            return RegistryUtils.ReadRegistrySetting(RegistryUtils.RegistrySetting.Key);
        }
    }
}
