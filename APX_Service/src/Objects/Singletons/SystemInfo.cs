/*
 * Carries settings as plain properties. RecurringPaymentRepository reads the two deposit account
 * strings to choose which account a booking is posted to.
 */
namespace APX_Service.Objects.Singletons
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
