namespace TeltaLix
{
    /// <summary>
    /// Server kinds and settings the mail clients share (cfg.nServerType: 1 Exchange Online with a
    /// password, 2 an on-premises Exchange server at cExchServer, 3 Microsoft 365 with OAuth2).
    /// </summary>
    public static class ExchangeClient
    {
        public enum ExchangeServerType
        {
            ExchangeOnline = 1,
            ExchangeServer = 2,
            Exchange365 = 3
        }

        public static class ExchangeClientServerTypeIndex
        {
            public const int IsOAuth2 = (int)ExchangeServerType.Exchange365;
        }

        /// <summary>US government cloud endpoints (office365.us) instead of the commercial ones.</summary>
        public static bool isGCC = Properties.Settings.Default.IsGCC;
    }
}
