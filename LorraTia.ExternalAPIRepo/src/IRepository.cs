/*
 * Read-only contract for fetching remote data: lists or single items of a caller-chosen type,
 * content files for an id, and raw bytes; each call takes Settings and an optional log.
 */
using LorraTia.ExternalAPIRepo.RemoteAPI.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorraTia.ExternalAPIRepo
{
    public interface IRepository
    {
        Task<IEnumerable<T>> GetAllAsync<T>(string requestUri, Settings settings, ILog log = null);
        Task<T> GetAsync<T>(string requestUri, Settings settings, ILog log = null);
        Task<string> GetContentFilesAsync(Guid id, string requestUri, Settings settings, string filePath, ILog log = null);
        Task<byte[]> GetByteArrayAsync(string url, Settings settings, ILog log = null);
    }
}
