/*
 * Declares create, read, update, delete and paged listing operations on work items through a
 * caller-supplied IRepositoryCRUD.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Schema;

namespace LorraTia.HotDocsAdvance.Library
{
    public interface IWorkItemRepo
    {
        /// <summary>
        /// The caller supplies the new work item's id along with the WorkItemCreate body, and
        /// nothing is returned.
        /// </summary>
        Task AddAsync(Guid workItemId, WorkItemCreate entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
        Task<System.Net.HttpStatusCode> DeleteAsync(Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
        Task EditAsync(WorkItemEdit entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
        Task<ICollection<WorkItem>> GetAllAsync(string token, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null);
        /// <summary>
        /// Returns WorkItemDetail, a different type from the WorkItem entries that GetAllAsync
        /// lists.
        /// </summary>
        Task<WorkItemDetail> GetAsync(Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
    }
}
