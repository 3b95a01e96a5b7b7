/*
 * Workgroup operations for the REST API that wrap calls on an IWorkgroupRepo. Each method first
 * gets an auth token through AuthorizationService.GetTokenIfNotFound, then calls the repository
 * with that token, a new RepositoryCRUD, the settings and the log. Any exception is wrapped in a
 * HotDocsServiceException that carries a method reference and an error code.
 * GetAllTemplatePackagesAsync also queries the template package version repository so that each
 * package can be given the id of its live version.
 */
using LorraTia.HotDocsAdvance.Library.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LorraTia.HotDocsAdvance.Library
{
    /// <summary>
    /// Holds no state; the repositories passed in do the work, and these methods add the token and
    /// error wrapping.
    /// </summary>
    public static class WorkgroupService
    {
        /// <summary>
        /// Get All WorkGroups (non-Deleted) by passing in the repo and optional criteria
        /// </summary>
        /// <param name="WorkgroupRepo">The Repository whose data is being accessed.</param>
        /// <param name="pagingFilter">PagingFilter entity using Number and Size</param>
        /// <returns>ICollection<WorkGroup>.</returns>
        public static async Task<ICollection<Workgroup>> GetAllAsync(IWorkgroupRepo WorkgroupRepo, Settings settings, PagingFilter pagingFilter = null, ILog log = null)
        {
            try
            {
                string authToken = await AuthorizationService.GetTokenIfNotFound(settings, log);

                return await WorkgroupRepo.GetAllAsync(authToken, new RepositoryCRUD(), settings, pagingFilter, log);
            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Workgroup Service: Get All Error", ex)
                {
                    ResourceReferenceProperty = "Method: GetAllAsync; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WS01"
                };
            }
        }

        //---- Get by specific Id //
        public static async Task<Workgroup> GetAsync(Guid id, IWorkgroupRepo WorkgroupRepo, Settings settings, ILog log = null)
        {
            try
            {
                string authToken = await AuthorizationService.GetTokenIfNotFound(settings, log);

                return await WorkgroupRepo.GetAsync(id, authToken, new RepositoryCRUD(), settings, log);
            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Workgroup Service: Get One Error", ex)
                {
                    ResourceReferenceProperty = "Method: GetAsync; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WS02"
                };
            }
        }

        /// <summary>
        /// Add an Author Workgroup to the workgroup
        /// </summary>
        /// <param name="entity">AuthorWorkgroup Entity.</param>
        /// <param name="workgroupRepo">The Repository whose data is being accessed.</param>
        /// <returns></returns>
        public static async Task<string> AddAsync(WorkgroupEdit entity, IWorkgroupRepo workgroupRepo, Settings settings, ILog log = null)
        {
            try
            {
                // An empty Id is replaced with a new Guid before the call, so the id is set on the
                // client side and the caller's entity is changed in place.
                if (entity.Id == Guid.Empty)
                {
                    entity.Id = Guid.NewGuid();
                }
                string authToken = await AuthorizationService.GetTokenIfNotFound(settings, log);
                return await workgroupRepo.AddAsync(entity, authToken, new RepositoryCRUD(), settings, log);
            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Workgroup Service: Insert Error", ex)
                {
                    ResourceReferenceProperty = "Method: AddAsync; Generic Catch Block",
                    ErrorNumberReferenceProperty = "US03"
                };
            }
        }
        /// <summary>
        /// Update an Author Workgroup to the workgroup
        /// </summary>
        /// <param name="entity">AuthorWorkgroup Entity.</param>
        /// <param name="WorkgroupRepo">The Repository whose data is being accessed.</param>
        /// <returns></returns>
        public static async Task EditAsync(WorkgroupEdit entity, IWorkgroupRepo WorkgroupRepo, Settings settings, ILog log = null)
        {
            try
            {
                string authToken = await AuthorizationService.GetTokenIfNotFound(settings, log);

                await WorkgroupRepo.EditAsync(entity, authToken, new RepositoryCRUD(), settings, log);
            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Workgroup Service: Edit Error", ex)
                {
                    ResourceReferenceProperty = "Method: EditAsync; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WS03"
                };
            }

        }

        public static async Task<ICollection<TemplatePackage>> GetAllTemplatePackagesAsync(Guid id, IWorkgroupRepo WorkgroupRepo, ITemplatePackageVersionRepo TemplatePackageVersionRepo, Settings settings, Paging paging = null, ILog log = null)
        {
            try
            {
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                ICollection<TemplatePackage> model = await WorkgroupRepo.GetAllTemplatePackagesAsync(id, token, new RepositoryCRUD(), settings, paging, log);

                // since the template packages don't know actual template package version the api returns we need to add it
                PagingFilter filterForAllTPVersions = new PagingFilter() { Number = 1, Size = 1000000 };
                // A page size of one million is meant to bring back every version in one call,
                // because the match below only sees versions in this page.
                ICollection<TemplatePackageVersion> templatePackageVersions = await TemplatePackageVersionRepo.GetAllAsync(token, new RepositoryCRUD(), settings, filterForAllTPVersions, log);

                foreach (var item in model)
                {
                    // The live version is the one whose version number equals the package's live
                    // version number and whose package id matches. With no match, FirstOrDefault
                    // leaves the default value. For example, a package with live version number 3
                    // gets the Id of its version numbered 3.
                    item.liveTemplatePackageVersionId = templatePackageVersions
                        .Where(x => (item.liveVersionNumber == x.versionNumber) && (x.templatePackageId == item.Id))
                        .Select(tpv => tpv.Id)
                        .FirstOrDefault();

                }

                // return the list of template packages
                return model;
            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Workgroup Service: Error retrieving template packages", ex)
                {
                    ResourceReferenceProperty = "Method: GetAllTemplatePackagesAsync; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WS04"
                };
            }

        }

        /// <summary>
        /// The user group assignment goes through the repository's EditAsync with the
        /// WorkgroupUserGroupsEdit entity. The paging argument is not used by this call.
        /// </summary>
        public static async Task AssignUserGroupsToAWorkGroupAsync(WorkgroupUserGroupsEdit entity, IWorkgroupRepo WorkgroupRepo, Settings settings, Paging paging = null, ILog log = null)
        {
            try
            {
                string authToken = await AuthorizationService.GetTokenIfNotFound(settings, log);

                // The token fetched above is passed to the repository, the same token-then-call
                // order used by every method here.
                await WorkgroupRepo.EditAsync(entity, authToken, new RepositoryCRUD(), settings, log);
            }
            catch (Exception ex)
            {
                // Failures are reported with the same error code as template package retrieval,
                // WS04, so the message text tells the two apart.
                throw new HotDocsServiceException("Workgroup Service: Error Adding User Groups to Work Group", ex)
                {
                    ResourceReferenceProperty = "Method: AssignUserGroupsToAWorkGroupAsync; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WS04"
                };
            }
        }
    }
}
