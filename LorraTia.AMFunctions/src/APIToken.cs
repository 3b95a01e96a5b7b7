/*
 * Holds an access token, an integer expiry value and a token type.
 */
namespace LorraTia.AMFunctions
{
    public class APIToken
    {
        public string accessToken { get; set; }

        public int expiresIn { get; set; }

        public string tokenType { get; set; }

    }
}
