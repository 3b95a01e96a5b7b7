/*
 * Holds credentials, merchant and account numbers, machine and application ids and the service URL
 * as settable properties with no logic, so callers supply and read each value directly.
 */
using System;

namespace APX_Service.Objects.Singletons
{
    public class ApxAuthentication
    {
        public string CustomerId { get; set; }
        public string FirmName { get; set; }
        public int MerchantId { get; set; }
        public int MerchantTrustId { get; set; }
        public int OperatingAccountNumber { get; set; }
        public int TrustAccountNumber { get; set; }
        public string Token { get; set; }

        public string MachineId { get; set; }
        public string ApplicationId { get; set; }

        public string ApxUrl { get; set; }

    }
}
