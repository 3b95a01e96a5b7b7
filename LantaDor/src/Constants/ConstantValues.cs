/*
 * Static lookup tables that turn a country code, API feature or remote status string into the
 * values that requests and responses need. The country-keyed maps accept only "USA" and "CAN" with
 * exact casing, because the dictionaries use the default ordinal string comparer. RequestBase
 * indexes them directly, so any other code throws KeyNotFoundException.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using LocalStatus = LantaDor.Common.Enums.LocalStatus;
using LantaDor.Models.RecurringPayments;

namespace LantaDor.Constants
{
    /// <summary>
    /// Version segments for API routes; Version_Map picks one for each feature.
    /// </summary>
    public static class ApiVersion
    {
        public static readonly string v1 = @"v1";
        public static readonly string v6 = @"v6";
        public static readonly string v7 = @"v7";
        public static readonly string v8 = @"v8";
        public static readonly string v9 = @"v9";
	}

    public static class ConstantValues
    {       
        public const string Gateway_Name = @"ProPay";
        public const string Affiliate_Id_USA = @"<AFFILIATE_ID_USA>";
        public const string Affiliate_Id_CAN = @"<AFFILIATE_ID_CAN>";
        public const string TierName_USA = @"Tier1";
        public const string TierName_CAN = @"Tier1A";

        

        /// <summary>
        /// Maps a country code to its gateway affiliate id; GatewayProps reads it.
        /// </summary>
        public static readonly Dictionary<string, string> Affiliate_Map = new Dictionary<string, string>
        {
            { @"USA",Affiliate_Id_USA},
            { @"CAN",Affiliate_Id_CAN}
        };

        /// <summary>
        /// Maps a country code to its tier; RequestBase reads it, so "CAN" gives "Tier1A".
        /// </summary>
        public static readonly Dictionary<string, string> TierName_Map = new Dictionary<string, string>
        {
            { @"USA",TierName_USA},
            { @"CAN",TierName_CAN}
        };

        /// <summary>
        /// Maps a country code to the three-letter currency code for that country.
        /// </summary>
        public static readonly Dictionary<string, string> CurrencyCode_Map = new Dictionary<string, string>
        {
            { @"USA" ,@"USD"},
            { @"CAN",@"CAD"}
        };

        public static readonly Dictionary<ApxFeature, string> Version_Map = new Dictionary<ApxFeature, string>
        {
            { ApxFeature.Authentication,ApiVersion.v7 },
            { ApxFeature.Registration,ApiVersion.v6 },
            { ApxFeature.Payment,ApiVersion.v7 },
            { ApxFeature.Reporting,ApiVersion.v1 },
            { ApxFeature.PayNow,ApiVersion.v7 },
            { ApxFeature.RecurringPayment,ApiVersion.v8 },
        };

        /// <summary>
        /// Maps remote status text to LocalStatus. A lookup needs the exact text, including the
        /// trailing period of the max-attempts entry.
        /// </summary>
        public static readonly Dictionary<string, LocalStatus> PayNowStatus_Map = new Dictionary<string, LocalStatus>
        {
            { @"Active", LocalStatus.Active},
            { @"Deleted", LocalStatus.Deleted},
            { @"Expired", LocalStatus.Expired},
            { @"PaymentFailed", LocalStatus.PaymentFailed},
            { @"Deleted as maximum payment attempts exceeded.", LocalStatus.MaxPaymentAttempt},
            { @"PaymentFailed and Active", LocalStatus.PaymentFailedAndActive},
            { @"PaidSuccessfully", LocalStatus.PaidSuccessfully},
        };

        /// <summary>
        /// Readable labels that PaymentScheduleDto uses for monthly and quarterly schedules.
        /// </summary>
        public static readonly Dictionary<DayOfMonth, string> DayOfMonth_Map = new Dictionary<DayOfMonth, string>
        {
            { DayOfMonth.First, @"1st" },
            { DayOfMonth.Fifteenth, @"15th" },
            { DayOfMonth.Last, @"Last day of month" },
        };
	}

    
}
