/*
 * Wraps provisioning calls on an IProvisioningRepo. Most methods first obtain a token from
 * AuthorizationService and then pass the request to the repository together with a new
 * RepositoryCRUD, returning whatever the repository returns. The Az2HD_ methods take
 * SettingsProvisioning and use the provisioning token lookup. The others take Settings and use the
 * general token lookup. Every exception from the token lookup or the repository is rethrown as a
 * HotDocsServiceException with a PS code from PS01 to PS07, keeping the original as inner
 * exception, so callers only have to handle one exception type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;

namespace LorraTia.HotDocsAdvance.Library
{
    public static class ProvisioningService
    {
        // Create 
        public static async Task<ProvisioningCreateResponse> Az2HD_CreateProvision(ProvisioningCreate entity, IProvisioningRepo ProvisioningRepo, SettingsProvisioning settingsProvisioning, ILog log = null)
        {
            try
            {
                // The token comes from the provisioning-specific lookup, which is keyed on
                // SettingsProvisioning rather than on the general Settings that the non-Az2HD
                // methods use, and it is handed to the repository explicitly.
                string token = await AuthorizationService.GetProvisioningTokenIfNotFound(settingsProvisioning, log);
                // A new RepositoryCRUD instance is created for each call instead of being kept on
                // this static class.
                return await ProvisioningRepo.Az2HD_CreateProvision(entity, token, new RepositoryCRUD(), settingsProvisioning, log);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Provisioning Service: Insert Error", ex) { ResourceReferenceProperty = "Method: Az2HD_CreateProvision; Generic Catch Block", ErrorNumberReferenceProperty = "PS01" }; }

        }
        // Get
        public static async Task<ICollection<Provisioning>> Az2HD_GetAllAsync(IProvisioningRepo ProvisioningRepo, SettingsProvisioning settingsProvisioning, PagingFilter pagingFilter, ILog log = null)
        {
            try
            {
                string token = await AuthorizationService.GetProvisioningTokenIfNotFound(settingsProvisioning, log);
                return await ProvisioningRepo.Az2HD_GetAllAsync(token, new RepositoryCRUD(), settingsProvisioning, pagingFilter, log);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Provisioning Service: Insert Error", ex) { ResourceReferenceProperty = "Method: Az2HD_GetAllAsync; Generic Catch Block", ErrorNumberReferenceProperty = "PS02" }; }
        }

        /// <summary>
        /// Although it looks up a single id, this returns a collection; the string id is forwarded
        /// to the repository unchanged.
        /// </summary>
        public static async Task<ICollection<Provisioning>> Az2HD_GetAsync(String id, IProvisioningRepo ProvisioningRepo, SettingsProvisioning settingsProvisioning, ILog log = null)
        {
            try
            {
                string token = await AuthorizationService.GetProvisioningTokenIfNotFound(settingsProvisioning, log);
                return await ProvisioningRepo.Az2HD_GetAsync(id, token, new RepositoryCRUD(), settingsProvisioning, log);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Provisioning Service: Insert Error", ex) { ResourceReferenceProperty = "Method: Az2HD_GetAsync; Generic Catch Block", ErrorNumberReferenceProperty = "PS03" }; }
        }

        // Currently

        public static async Task<ProvisioningCreateResponse> AddAsync(ProvisioningCreate entity, ProvisioningMetaData meta, IProvisioningRepo ProvisioningRepo, Settings settings, ILog log = null)
        {
            try
            {
                // No token is fetched on this path; the repository receives only the entity, the
                // meta data, the settings and the log.
                ProvisioningCreateResponseFromProvService response 
                    = await ProvisioningRepo.AddAsync(entity, meta, new RepositoryCRUD(), settings, log);

                ProvisioningCreateResponse rx = new ProvisioningCreateResponse();
                // A null response produces an empty ProvisioningCreateResponse, with
                // ClientUniqueName and FirstAccessUrl left at their defaults, rather than an
                // exception. Only these two fields are copied from response.message.
                if (response != null)
                {
                    rx.ClientUniqueName = response.message.ClientUniqueName;
                    rx.FirstAccessUrl = response.message.FirstAccessUrl;
                }

                return rx;


            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Provisioning Service: Insert Error", ex) { ResourceReferenceProperty = "Method: AddAsync; Generic Catch Block", ErrorNumberReferenceProperty = "PS04" }; }

        }
        // Get
        public static async Task<ICollection<Provisioning>> GetAllAsync(ProvisioningMetaData meta, IProvisioningRepo ProvisioningRepo, 
            Settings settings, PagingFilter pagingFilter = null, ILog log = null)
        {
            try
            {
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                // The paging filter is optional, and a null PagingFilter is passed to the
                // repository as it is.
                return await ProvisioningRepo.GetAllAsync(meta, new RepositoryCRUD(), settings, pagingFilter, log);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Provisioning Service: Insert Error", ex) { ResourceReferenceProperty = "Method: GetAsync; Generic Catch Block", ErrorNumberReferenceProperty = "PS05" }; }
        }
        public static async Task<ICollection<Provisioning>> GetAsync(ProvisioningMetaData meta, IProvisioningRepo ProvisioningRepo, Settings settings, ILog log = null)
        {
            try
            {
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                return await ProvisioningRepo.GetAsync(meta, new RepositoryCRUD(), settings, log);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Provisioning Service: Insert Error", ex) { ResourceReferenceProperty = "Method: GetAsync; Generic Catch Block", ErrorNumberReferenceProperty = "PS06" }; }
        }


        // Delete

        public static async Task<HttpStatusCode> DeleteAsync(string moniker, IProvisioningRepo ProvisioningRepo, Settings settings, ILog log = null)
        {
            try
            {

                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                // The literal false fills the repository's boolean flag, and whatever the call
                // returns is discarded.
                await ProvisioningRepo.DeleteAsync(moniker, token, false, new RepositoryCRUD(), settings, log);

                // The status returned is always default(HttpStatusCode), which is numeric 0,
                // whatever the repository did. A failure shows up only as the
                // HotDocsServiceException thrown by the catch below.
                return default(System.Net.HttpStatusCode);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("Provisioning Service: Insert Error", ex) { ResourceReferenceProperty = "Method: DeleteAsync; Generic Catch Block", ErrorNumberReferenceProperty = "PS07" }; }
        }

   
   
    }
}
