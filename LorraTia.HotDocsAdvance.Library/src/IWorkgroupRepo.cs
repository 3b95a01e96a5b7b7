/*
 * Declares workgroup operations: listing, fetching, adding, editing, and listing a workgroup's
 * template packages, all through a caller-supplied IRepositoryCRUD.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Schema;

namespace LorraTia.HotDocsAdvance.Library
{
    public interface IWorkgroupRepo
    {
        Task<ICollection<Workgroup>> GetAllAsync(string token, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null);
        Task<Workgroup> GetAsync(Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
        /// <summary>
        /// The body type selects the overload: WorkgroupEdit or WorkgroupUserGroupsEdit.
        /// </summary>
        Task EditAsync(WorkgroupEdit entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
        Task EditAsync(WorkgroupUserGroupsEdit entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
        /// <summary>
        /// Takes Paging rather than the PagingFilter that GetAllAsync uses.
        /// </summary>
        Task<ICollection<TemplatePackage>> GetAllTemplatePackagesAsync(Guid id, string token, IRepositoryCRUD repository, Settings settings, Paging paging = null, ILog log = null);
        Task<string> AddAsync(WorkgroupEdit entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
    }
}
