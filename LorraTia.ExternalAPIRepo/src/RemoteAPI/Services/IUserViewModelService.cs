/*
 * Contract for updating a user view model for a company id and login through a supplied CRUD
 * repository.
 */
using LorraTia.ExternalAPIRepo.RemoteAPI.Models;
using System.Threading.Tasks;

namespace LorraTia.ExternalAPIRepo.RemoteAPI.Services
{
    public interface IUserViewModelService
    {
        Task<JSResponse<string>> UpdateUserViewModel(Settings settings, string companyId, string login, IRepositoryCRUD repository, ILog log = null);
    }
}
