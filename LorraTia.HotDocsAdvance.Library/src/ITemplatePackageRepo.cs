/*
 * Declares template package operations: paged listing, fetching one package or its versions, and
 * adding content as a byte array with a comment. Each call takes the token, repository and
 * Settings from the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace LorraTia.HotDocsAdvance.Library
{
    public interface ITemplatePackageRepo
    {

        Task<ICollection<TemplatePackage>> GetAllAsync(string token, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null);
        Task<TemplatePackage> GetAsync(Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
        Task<ICollection<TemplatePackageVersion>> GetAllVersionsAsync(Guid id, string token, IRepositoryCRUD repository, Settings settings, Paging paging = null, ILog log = null);

        #region add
        Task<string> AddAsync(Guid id, byte[] xbyte, string templateComment, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
        #endregion
        /// <summary>
        /// A second listing method with the same parameters and return type as GetAllAsync.
        /// </summary>
        Task<ICollection<TemplatePackage>> GetAllAsync_v2(string token, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null);
    }
}
