/*
 * Describes the setup that ModelBase.Validate checks, reporting every failure in one exception.
 * CCProvider chooses 5 or 6, and the conditional attributes then require the matching group's
 * status and fields while the other group's fields may stay empty.
 */
using APX_Service.Core.Attributes;
using APX_Service.Core.Constants;
using System;
using System.ComponentModel.DataAnnotations;

namespace APX_Service.Core.Models
{
    public class SystemSetup : ModelBase
    {
        public SystemSetup() : base("System Setup")
        {
        }

        /// <summary>
        /// With CCProvider 5 this must be 2, so 5 with status 1 fails, while 6 with status 1 passes
        /// this check.
        /// </summary>
        [MustEqualIf("CCProvider", 5, 2, ErrorMessage = "APX Status must be 2. Finish setting up APX before turning on the service.")]
        public int ApxStatus { get; set; }

        // Apx v1.0 Values
        [RequiredIf("CCProvider", 5, ErrorMessage = "APXUrl is required.")]
        public string ApxUrl { get; set; }
        /// <summary>
        /// ApxToken, ApxMerchantTrustId and ApxTrustAccountNumber carry no attributes and are never
        /// required.
        /// </summary>
        public string ApxToken { get; set; }
        /// <summary>
        /// Stored as a string here, while ApxAuthentication holds MerchantId as an int.
        /// </summary>
        [RequiredIf("CCProvider", 5, ErrorMessage = "APX Merchant Id is required.")]
        public string ApxMerchantId { get; set; }
        public string ApxMerchantTrustId { get; set; }
        [RequiredIf("CCProvider", 5, ErrorMessage = "APX Operating Account Number Id is required.")]
        public string ApxOperatingAccountNumber { get; set; }
        public string ApxTrustAccountNumber { get; set; }

        // Apxn 2.0 Values
        [MustEqualIf("CCProvider", 6, 2, ErrorMessage = "APXN Status must be 2. Finish setting up APX 2.0 before turning on the service.")]
        public int ApxnStatus { get; set; }

        /// <summary>
        /// RequiredIf casts the value to string, so it decorates only string properties like this
        /// one.
        /// </summary>
        [RequiredIf("CCProvider", 6, ErrorMessage="APXNUrl is required.")]
        public string ApxnUrl { get; set; }
        public string ApxnToken { get; set; }
        [RequiredIf("CCProvider", 6, ErrorMessage="APXN Merchant Id is required.")]
        public string ApxnMerchantId { get; set; }
        /// <summary>
        /// The APXN account ids and tokens carry no attributes and are never required.
        /// </summary>
        public string ApxnOperatingAccountId { get; set; }
        public string ApxnOperatingAccountToken { get; set; }
        public string ApxnTrustAccountId { get; set; }
        public string ApxnTrustAccountToken { get; set; }

        /// <summary>
        /// For a value such as 0, Range fails and every conditional check sees neither 5 nor 6 and
        /// passes, so only this error and any Required errors appear.
        /// </summary>
        [Range(5, 6, ErrorMessage = "CCProvider must be 5 (APX 1.0) or 6 (APX 2.0)")]
        public int CCProvider { get; set; }

        [Required(ErrorMessage = "Value is required for CPId1")]
        public string CustomerId { get; set; }

        public string HardwareId { get; set; }

        [Required(ErrorMessage = "Value is required for Apx Application Id")]
        public string ApplicationId { get; set; }

        [Required(ErrorMessage = "Value is required for Company Name")]
        public string FirmName { get; set; }

        [Required(ErrorMessage = "Value is required for OperatingDepositAccount")]
        public string OperatingDepositAccount { get; set; }

        [Required(ErrorMessage = "Value is required for TrustDepositAccount")]
        public string TrustDepositAccount { get; set; }
        /// <summary>
        /// Not validated, and it does not change which fields are required.
        /// </summary>
        public bool PayNowEnabled { get; set; }
    }
}
