// Stand-in for the request context of Microsoft.Owin.dll (not served). Written from the
// callers: 015 reads Request.RemoteIpAddress / LocalIpAddress, 029 calls
// Authentication.Challenge. The HttpListener host (stubs/Microsoft.Owin.Hosting) fills it in
// for each request.
using System.Collections.Generic;
using Microsoft.Owin.Security;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IOwinRequest Request { get; }
        IAuthenticationManager Authentication { get; }
    }

    public interface IOwinRequest
    {
        string RemoteIpAddress { get; set; }
        string LocalIpAddress { get; set; }
        /// <summary>The path the host listens under ("" for the root), e.g. "/oauth".</summary>
        string PathBase { get; set; }
    }

    public class OwinRequest : IOwinRequest
    {
        public string RemoteIpAddress { get; set; }
        public string LocalIpAddress { get; set; }
        public string PathBase { get; set; } = "";
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext()
        {
            Request = new OwinRequest();
            Authentication = new AuthenticationManager();
        }

        public IOwinRequest Request { get; }
        public IAuthenticationManager Authentication { get; }
    }
}

namespace Microsoft.Owin.Security
{
    public interface IAuthenticationManager
    {
        /// <summary>Records a challenge; the host answers 401 with a WWW-Authenticate header for each type.</summary>
        void Challenge(params string[] authenticationTypes);

        /// <summary>The authentication types challenged during this request.</summary>
        IList<string> ChallengedTypes { get; }
    }

    public class AuthenticationManager : IAuthenticationManager
    {
        public IList<string> ChallengedTypes { get; } = new List<string>();

        public void Challenge(params string[] authenticationTypes)
        {
            foreach (string t in authenticationTypes ?? new string[0])
                ChallengedTypes.Add(t);
        }
    }
}
