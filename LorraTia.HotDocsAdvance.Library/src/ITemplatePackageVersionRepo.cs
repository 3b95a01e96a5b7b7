/*
 * Declares read operations on template package versions: paged listing, fetching one version,
 * saving its content files and reading its variable data.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace LorraTia.HotDocsAdvance.Library
{
    public interface ITemplatePackageVersionRepo
    {
        Task<ICollection<TemplatePackageVersion>> GetAllAsync(string token, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null);
        Task<TemplatePackageVersion> GetAsync(Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
        /// <summary>
        /// Takes a target folder and file name and returns a string, as
        /// IRepository.GetContentFilesAsync also does.
        /// </summary>
        Task<string> GetContentFilesAsync(Guid id, string token, IRepositoryCRUD repository, Settings settings, string filePath, string fileName, ILog log = null);
        Task<TemplatePackageVersionVariableData> GetVariableData(Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
    }
}
