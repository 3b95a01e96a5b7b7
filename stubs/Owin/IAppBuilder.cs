// Stand-in for Owin.IAppBuilder (Owin.dll, not served). Written from this project's callers:
// each Startup.Configuration receives one, and the Use* extensions (UseWebApi,
// UseIdentityServer, UseIdentityServerBearerTokenAuthentication) add their stage to it.
// A stage is a System.Net.Http.DelegatingHandler; stages run in the order they were added,
// each passing to the next what it does not answer itself.
namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Adds a stage: a DelegatingHandler instance.</summary>
        IAppBuilder Use(object middleware, params object[] args);
    }
}
