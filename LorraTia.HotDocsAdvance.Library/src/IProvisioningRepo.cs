/*
 * Declares provisioning operations in two groups. The first group is addressed through
 * ProvisioningMetaData and Settings. The second group, prefixed Az2HD, takes a token and
 * SettingsProvisioning instead. Every call receives the repository that carries out requests from
 * the caller, and the logger defaults to null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace LorraTia.HotDocsAdvance.Library
{
    public interface IProvisioningRepo
    {
        /// <summary>
        /// Returns the provisioning service's create response type, whereas Az2HD_CreateProvision
        /// in the second group returns ProvisioningCreateResponse.
        /// </summary>
        Task<ProvisioningCreateResponseFromProvService> AddAsync(ProvisioningCreate entity, ProvisioningMetaData meta, IRepositoryCRUD repository, Settings settings, ILog log = null);
        Task<ICollection<Provisioning>> GetAllAsync(ProvisioningMetaData meta, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null);
        Task<ICollection<Provisioning>> GetAsync(ProvisioningMetaData meta, IRepositoryCRUD repository, Settings settings, ILog log = null);
        Task<System.Net.HttpStatusCode> DeleteAsync(string id, string token, bool isActive, IRepositoryCRUD repository, Settings settings, ILog log = null);

        Task<ProvisioningCreateResponse> Az2HD_CreateProvision(ProvisioningCreate entity, string token, IRepositoryCRUD repository, SettingsProvisioning settingsProvisioning, ILog log = null);
        Task<ICollection<Provisioning>> Az2HD_GetAsync(string id, string token, IRepositoryCRUD repository, SettingsProvisioning settingsProvisioning, ILog log = null);
        Task<ICollection<Provisioning>> Az2HD_GetAllAsync(string token, IRepositoryCRUD repository, SettingsProvisioning settingsProvisioning, PagingFilter pagingFilter = null, ILog log = null);

    }
}
