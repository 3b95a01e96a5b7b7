namespace LorraTia.ExternalAPIRepo
{
    /// <summary>
    /// Repository Settings
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Stores the RESTful API URL.
        /// </summary>
        public string RestApiUrl { get; set; }
        /// <summary>
        /// Stores the Token URL.
        /// </summary>
        public string TokenUrl { get; set; }

        /// <summary>
        /// Stores the Token.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Stores the Body message (if there is one)
        /// </summary>
        internal string Body { get; set; }
    }
}
