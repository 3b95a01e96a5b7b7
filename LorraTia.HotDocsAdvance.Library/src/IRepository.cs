/*
 * Declares the generic request layer that the repo interfaces in this library take as a parameter.
 * IRepository covers reads, and IRepositoryCRUD adds writes. Each member receives the request URI,
 * Settings and token on every call instead of holding them as state.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace LorraTia.HotDocsAdvance.Library
{
    public interface IRepository
    {
        Task<T[]> GetAllAsync<T>(string requestUri, Settings settings, string token, ILog log = null);
        Task<T> GetAsync<T>(string requestUri, Settings settings, string token, ILog log = null);
        Task<string> GetContentFilesAsync(Guid id, string requestUri, Settings settings, string filePath, string token, ILog log = null);
        /// <summary>
        /// Here the token is optional, unlike the other read methods, where it is required.
        /// </summary>
        Task<Byte[]> GetByteArrayAsync(string url, Settings settings, string token = null, ILog log = null);

    }
    public interface IRepositoryCRUD : IRepository
    {
        Task<string> AddAsync<T>(T entity, string requestUri, Settings settings, string token, ILog log = null);
        Task<System.Net.HttpStatusCode> DeleteAsync(string requestUri, Settings settings, string token, ILog log = null);
        Task EditAsync<T>(T entity, string requestUri, Settings settings, string token, ILog log = null);
        /// <summary>
        /// The two-type overloads let the request body type differ from the type read back from the
        /// response.
        /// </summary>
        Task<EntityOut> EditAsync<EntityIn, EntityOut>(EntityIn entity, string requestUri, Settings settings, string token, ILog log = null);

        Task<EntityOut> AddAsync<EntityIn, EntityOut>(EntityIn entity, string requestUri, Settings settings, string token, ILog log = null);
        Task PatchAsync<T>(T entity, string requestUri, Settings settings, string token, ILog log = null);
        Task<String> PostFilesAsync(Guid id, String url, byte[] xbyte, Settings settings, String token = null, ILog log = null);
    }
}
