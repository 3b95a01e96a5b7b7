namespace LantaDor.APXN.Models.Onboarding
{
    /// <summary>
    /// Routing and account numbers are ints, so values beyond int range or with leading zeros
    /// cannot be held as given.
    /// </summary>
    public class TrustAccountResponse
    {
        public string Token { get; set; }

        public int RoutingNumber { get; set; }

        public int AccountNumber { get; set; }
    }
}
