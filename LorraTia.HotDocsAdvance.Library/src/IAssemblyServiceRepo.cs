/*
 * Declares asynchronous operations on a work item's assembly session: beginning one, completing
 * the active one, listing its documents, and fetching a document either to disk or into memory.
 * Each call receives the token, an IRepositoryCRUD and Settings from the caller, and logging is
 * optional.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace LorraTia.HotDocsAdvance.Library
{
    public interface IAssemblyServiceRepo
    {
        Task<AssemblySession> BeginAssemblySession(Guid workItemId, Guid assemblySessionId, string token, IRepositoryCRUD repositoryCRUD, Settings settings, ILog log = null);
        Task CompleteActiveAssemblySession(Guid workItemId, string token, IRepositoryCRUD repositoryCRUD, Settings settings, ILog log = null);
        Task<ICollection<Document>> GetDocumentList(Guid workItemId, string token, IRepositoryCRUD repositoryCRUD, Settings settings, ILog log = null);
        /// <summary>
        /// Takes a target file path and name and returns a string, while the byte-array variant
        /// below returns the content in memory.
        /// </summary>
        Task<string> DownloadDocumentToDisk(Guid documentId, string filename, Guid workItemId, string filepath, string token, IRepositoryCRUD repositoryCRUD, Settings settings, ILog log = null);
        Task<Byte[]> DownloadDocumentToByteArray(Guid documentId, Guid workItemId, string token, IRepositoryCRUD repositoryCRUD, Settings settings, ILog log = null);
    }
}
