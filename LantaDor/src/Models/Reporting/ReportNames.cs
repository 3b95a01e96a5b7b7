/*
 * Exposes three fixed report identifier strings as static readonly fields, assigned once when the
 * type initializes.
 */
namespace LantaDor.Models.Reporting
{
    public static class ReportNames
    {
        public static readonly string CreditCard_ACH_BillingStatmement_Detail = "AbacusBSD";

        public static readonly string CreditCard_ACH_BillingStatmement_Summary = "AbacusBSS";

        public static readonly string ChargeBack = "AbacusCB";
    }
}
