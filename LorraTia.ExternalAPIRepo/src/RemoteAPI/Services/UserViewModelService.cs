/*
 * Asks the API to reset a user's view model by sending an empty PUT to a URL built from the login
 * and the company id.
 */
using LorraTia.ExternalAPIRepo;
using LorraTia.ExternalAPIRepo.RemoteAPI.Models;

using System;
using System.Threading.Tasks;

namespace LorraTia.ExternalAPIRepo.RemoteAPI.Services
{
    public class UserViewModelService : IUserViewModelService
    {
        public UserViewModelService()
        {

        }

        public async Task<JSResponse<string>> UpdateUserViewModel(Settings settings, string companyId, string apiLogin, IRepositoryCRUD repository, ILog log = null)
        {
            // With RestApiUrl "base/", login "u1" and company "c9", this yields
            // "base/api/user/v2/resetuvm/username/u1/companyid/c9".
            var requestUri = UriUtil.CombineUri(settings.RestApiUrl, "api", "user", "v2", "resetuvm", "username", apiLogin, "companyid", companyId);

            // The empty-string entity is serialized as a quoted empty JSON string, and the reply
            // is parsed as a JSResponse<string>.
            return await repository.EditAsync<string, JSResponse<string>>("", requestUri, settings, log);
        }
    }
}
