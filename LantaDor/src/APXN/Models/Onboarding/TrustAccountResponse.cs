namespace LantaDor.APXN.Models.Onboarding
{
    /// <summary>
    /// Routing and account numbers are strings, so long numbers and leading zeros are kept as given.
    /// </summary>
    public class TrustAccountResponse
    {
        public string Token { get; set; }

        public string RoutingNumber { get; set; }

        public string AccountNumber { get; set; }
    }
}
