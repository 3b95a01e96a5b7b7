/*
 * Target for the token endpoint's JSON reply; Json.NET fills these properties by their snake_case
 * field names.
 */
using System.Net.Http;

namespace LorraTia.ExternalAPIRepo.RemoteAPI.Models
{
    public class JwtToken
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string token_type { get; set; }
    }
}
