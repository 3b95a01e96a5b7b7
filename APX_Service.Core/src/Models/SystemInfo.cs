/*
 * Holds the data directory, the APX version, whether PayNow and recurring payments are on, and the
 * operating and trust deposit accounts.
 */
using APX_Service.Core.Constants;

namespace APX_Service.Core.Models
{
    public class SystemInfo
    {
        public string DataDir { get; set; }
        public ApxVersion ApxVersion { get; set; }
        public bool PayNowEnabled { get; set; }
        public bool RecurringPaymentsEnabled { get; set; }
        public string OperatingDepositAccount { get; set; }
        public string TrustDepositAccount { get; set; }

    }
}
