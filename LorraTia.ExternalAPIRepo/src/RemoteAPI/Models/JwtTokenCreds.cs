/*
 * Holds the seven values that AuthorizationService posts as form fields to the token endpoint.
 * Each property name is the exact form key used there.
 */
using System.Net.Http;

namespace LorraTia.ExternalAPIRepo.RemoteAPI.Models
{
    public class JwtTokenCreds
    {
        public string client_id { get; set; }
        public string client_secret { get; set; }
        public string grant_type { get; set; }
        public string scope { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string acr_values { get; set; }
    
        /// <summary>
        /// Copies every argument as given, without checks, so a null or empty value reaches the
        /// token request unchanged.
        /// </summary>
        public JwtTokenCreds(string client_id, string client_secret, string grant_type, string scope, string username, string password, string acr_values)
        {
            this.client_id = client_id;
            this.client_secret = client_secret;
            this.grant_type = grant_type;
            this.scope = scope;
            this.username = username;
            this.password = password;
            this.acr_values = acr_values;
        }
    }
}
