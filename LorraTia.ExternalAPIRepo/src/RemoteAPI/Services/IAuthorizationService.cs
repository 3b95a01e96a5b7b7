/*
 * Contract for obtaining a JwtToken asynchronously from the given Settings, with optional logging.
 */
using System.Threading.Tasks;
using LorraTia.ExternalAPIRepo.RemoteAPI;
using LorraTia.ExternalAPIRepo.RemoteAPI.Models;

namespace LorraTia.ExternalAPIRepo.RemoteAPI.Services
{
    public interface IAuthorizationService
    {
        Task<JwtToken> GetToken(Settings settings, ILog log = null);
    }
}
