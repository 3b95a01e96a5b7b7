/*
 * Declares create, read, update and delete operations on users, each carried out through the
 * IRepositoryCRUD passed in.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Schema;

namespace LorraTia.HotDocsAdvance.Library
{
    /// <summary>
    /// Interface class for the User API repository
    /// </summary>
    public interface IUserRepo
    {
        /// <summary>
        /// Adding and editing both take UserEdit; AddAsync returns a string, while EditAsync
        /// returns nothing.
        /// </summary>
        Task<string> AddAsync(UserEdit entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
        /// <summary>
        /// Takes an isActive flag alongside the id and reports the outcome as an HTTP status code.
        /// </summary>
        Task<System.Net.HttpStatusCode> DeleteAsync(Guid id, string token, bool isActive, IRepositoryCRUD repository, Settings settings, ILog log = null);
        Task EditAsync(UserEdit entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
        Task<ICollection<User>> GetAllAsync(string token, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null);
        Task<User> GetAsync(Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null);
    }
}
