/*
 * Extends the read contract with writes. Add returns a string or a typed result, delete returns
 * the HTTP status code, and the two-type overloads send one type and return another. Each call
 * takes a URI, Settings and an optional log.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace LorraTia.ExternalAPIRepo
{
    public interface IRepositoryCRUD : IRepository
    {
        Task<string> AddAsync<T>(T entity, string requestUri, Settings settings, ILog log = null);
        Task<HttpStatusCode> DeleteAsync(string requestUri, Settings settings, ILog log = null);
        Task EditAsync<T>(T entity, string requestUri, Settings settings, ILog log = null);
        Task<EntityOut> EditAsync<EntityIn, EntityOut>(EntityIn entity, string requestUri, Settings settings, ILog log = null);
        Task<EntityOut> AddAsync<EntityIn, EntityOut>(EntityIn entity, string requestUri, Settings settings, ILog log = null);
        Task PatchAsync<T>(T entity, string requestUri, Settings settings, ILog log = null);
        Task<string> PostFilesAsync(Guid id, string url, byte[] xbyte, Settings settings, ILog log = null);
    }    
}
