/*
 * Wraps user operations on an IUserRepo. Each method fetches the general token from
 * AuthorizationService and passes it, together with a new RepositoryCRUD, to the repository.
 * Activation and deactivation both go through the repository's DeleteAsync and differ only in the
 * boolean flag they pass. Failures are rethrown as HotDocsServiceException with codes US01 to
 * US05.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;

namespace LorraTia.HotDocsAdvance.Library
{
    public static class UserService
    {
        // Get All

        public static async Task<ICollection<User>> GetAllAsync(IUserRepo UserRepo, Settings settings, PagingFilter pagingFilter = null, ILog log = null)
        {
            try
            {
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                // A null pagingFilter is forwarded to the repository as it is.
                return await UserRepo.GetAllAsync(token, new RepositoryCRUD(), settings, pagingFilter, log);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("User Service: Get All Error", ex) { ResourceReferenceProperty = "Method: GetAllAsync; Generic Catch Block", ErrorNumberReferenceProperty = "US01" }; }

        }

        // Get One

        public static async Task<User> GetAsync(Guid id, IUserRepo UserRepo, Settings settings, ILog log = null)
        {
            try
            {
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                return await UserRepo.GetAsync(id, token, new RepositoryCRUD(), settings, log);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("User Service: Get One Error", ex) { ResourceReferenceProperty = "Method: GetAsync; Generic Catch Block", ErrorNumberReferenceProperty = "US02" }; }


        }

        // Insert

        public static async Task<string> AddAsync(UserEdit entity, IUserRepo UserRepo, Settings settings, ILog log = null)
        {
            try
            {
                // An empty Id is replaced with a new Guid before the entity is sent, so the
                // repository never receives Guid.Empty from this method.
                if (entity.Id == Guid.Empty)
                {
                    entity.Id = System.Guid.NewGuid();
                }

                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                return await UserRepo.AddAsync(entity, token, new RepositoryCRUD(), settings, log);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("User Service: Insert Error", ex) { ResourceReferenceProperty = "Method: AddAsync; Generic Catch Block", ErrorNumberReferenceProperty = "US03" }; }

        }

        // Delete

        public static async Task<HttpStatusCode> ActivateAsync(Guid id, IUserRepo UserRepo, Settings settings, ILog log = null)
        {
            try
            {

                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                // The flag true selects activation in the repository's DeleteAsync call, and
                // DeactivateAsync passes false to the same call.
                await UserRepo.DeleteAsync(id, token, true, new RepositoryCRUD(), settings, log);

                // The result is always default(HttpStatusCode), which is numeric 0; success is
                // signalled only by the absence of an exception.
                return default(System.Net.HttpStatusCode);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("User Service: Delete Error", ex) { ResourceReferenceProperty = "Method: DeleteAsync; Generic Catch Block", ErrorNumberReferenceProperty = "US04" }; }


        }
        /// <summary>
        /// Mirror of ActivateAsync with the flag set to false, and it shares error code US04.
        /// </summary>
        public static async Task<HttpStatusCode> DeactivateAsync(Guid id, IUserRepo UserRepo, Settings settings, ILog log = null)
        {
            try
            {
 
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                await UserRepo.DeleteAsync(id, token, false, new RepositoryCRUD(), settings, log);
               
                return default(System.Net.HttpStatusCode);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("User Service: Delete Error", ex) { ResourceReferenceProperty = "Method: DeleteAsync; Generic Catch Block", ErrorNumberReferenceProperty = "US04" }; }


        }

        // Edit

        public static async Task EditAsync(UserEdit entity, IUserRepo UserRepo, Settings settings, ILog log = null)
        {
            try
            {

                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                // Nothing is returned, so a failed edit is reported only through the US05
                // exception.
                await UserRepo.EditAsync(entity, token, new RepositoryCRUD(), settings, log);
            }
            catch (Exception ex)
            { throw new HotDocsServiceException("User Service: Edit Error", ex) { ResourceReferenceProperty = "Method: EditAsync; Generic Catch Block", ErrorNumberReferenceProperty = "US05" }; }


        }

    }
}
