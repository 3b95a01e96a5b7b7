using System;
using System.Threading.Tasks;
using OTExchange.Common.ServiceModel.Authentication;
using OTExchange.Core.Client.Http;

namespace OTExchange.Core.Client.Authentication
{
    /// <summary>
    /// This is the interface for requesting Azure information from the OTExchange.Authenticate endpoint
    /// </summary>
    public interface IAuthClient : IDisposable
    {
        /// <summary>
        /// Must be false once any cached token has expired.
        /// </summary>
        bool IsAuthenticated { get; }
        Task<AzureResourceResponse> AuthenticateAsync();
        /// <summary>
        /// Must be called before AuthenticateAsync.
        /// </summary>
        void Initialize(IAuthRequest authRequest);
    }
}
