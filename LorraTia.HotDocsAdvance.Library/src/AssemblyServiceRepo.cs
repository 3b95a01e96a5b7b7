/*
 * Wraps the REST calls for a work item's assembly sessions and documents. Each method builds an
 * address from settings.RestApiUrl, the work item id and fixed segments, then sends it through the
 * supplied IRepositoryCRUD with the caller's token, settings and optional log. Depending on the
 * method, the result is discarded, mapped from its DTO to a model type, saved to a file or
 * returned as raw bytes. The class keeps no state between calls, so each method receives its
 * dependencies as parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using LorraTia.HotDocsAdvance.Library.Util;

namespace LorraTia.HotDocsAdvance.Library
{
    /// <summary>
    /// Has no fields, so one instance can be used for any number of work items.
    /// </summary>
    public class AssemblyServiceRepo : IAssemblyServiceRepo
    {
        /// <summary>
        /// Sends an edit to WorkItems/{workItemId}/Versions/{assemblySessionId} with update set to
        /// true and empty data, then maps the returned AssemblySessionDto to an AssemblySession.
        /// </summary>
        public async Task<AssemblySession> BeginAssemblySession(Guid workItemId,
                                                                Guid assemblySessionId, 
                                                                string token, 
                                                                IRepositoryCRUD repositoryCRUD, 
                                                                Settings settings, 
                                                                ILog log = null)
        {
            var emptyDTO = new { update = true,
                                 data = string.Empty
                               }; //this is update with no variables other than the token

            var uri = UriUtil.CombineUri(
                                         settings.RestApiUrl,
                                         "WorkItems",
                                         workItemId.ToString(),
                                         "Versions",
                                         assemblySessionId.ToString());

            var response = await repositoryCRUD.EditAsync<object, AssemblySessionDto>(emptyDTO, uri, settings, token, log);

            return Mapper.MapDtoToModel<AssemblySessionDto, AssemblySession>(response, new CustomContractResolver(typeof(AssemblySessionDto)));
        }


        /// <summary>
        /// Addresses the version with the literal 'active' segment instead of a session id,
        /// followed by 'CompleteSession'. Any response body is discarded.
        /// </summary>
        public async Task CompleteActiveAssemblySession(Guid workItemId,
                                                        string token,
                                                        IRepositoryCRUD repositoryCRUD,
                                                        Settings settings,
                                                        ILog log = null)
        {
            var emptyDTO = new { complete = true
                               }; //this is update with no variables other than the token

            var uri = UriUtil.CombineUri(
                                         settings.RestApiUrl,
                                         "WorkItems",
                                         workItemId.ToString(), 
                                         "Versions", 
                                         "active",
                                         "CompleteSession");

            await repositoryCRUD.EditAsync(emptyDTO, uri, settings, token, log);
        }


        /// <summary>
        /// GetWorkItemDocuments
        /// </summary>
        /// <param name="workItemId"></param>
        /// <param name="repositoryCRUD"></param>        
        /// <returns></returns>
        public async Task<ICollection<Document>> GetDocumentList(Guid workItemId,
                                                                string token,
                                                                IRepositoryCRUD repositoryCRUD,
                                                                Settings settings,
                                                                ILog log = null)
        {
            // Reads WorkItems/{workItemId}/Documents; the DTO array is mapped to a List<Document>
            // and returned as an ICollection.
            var uri = UriUtil.CombineUri(
                                        settings.RestApiUrl,
                                        "WorkItems",
                                        workItemId.ToString(),
                                        "Documents"
                                        );

            var response = await repositoryCRUD.GetAllAsync<DocumentDto>(uri, settings, token, log);            

            return Mapper.MapDtoToModel<DocumentDto[], List<Document>>(response, new CustomContractResolver(typeof(DocumentDto)));
        }

        public async Task<string> DownloadDocumentToDisk(Guid documentId,
                                                         string filename,
                                                         Guid workItemId,  
                                                         string filepath,
                                                         string token, 
                                                         IRepositoryCRUD repositoryCRUD, 
                                                         Settings settings,
                                                         ILog log = null)
        {
            // log is optional, so each write is guarded by a null check.
            if (log != null)
            {
                log.Write("workspace filepath to find/create: " + filepath);
            }
            
            // Path.Combine with a single element returns it unchanged, so dirPath equals filepath.
            var dirPath = Path.Combine(new string[] { filepath });
            // Creates the folder and any missing parents, and leaves an existing folder as is.
            Directory.CreateDirectory(dirPath);

            var uri = UriUtil.CombineUri(
                                         settings.RestApiUrl,
                                         "WorkItems",
                                         workItemId.ToString(),
                                         "Documents",
                                         documentId.ToString(),
                                         "Content"
                                         );

            // Joins the folder with the caller's filename, e.g. folder 'out' and file 'a.docx'
            // give 'out\a.docx' on Windows. This full path is also the return value.
            var filePath = Path.Combine(dirPath, filename);

            if (log != null)
            {
                log.Write("workspace filepath and filename: " + filepath);
            }

            // The repository fetches the document's Content address and stores it at filePath. The
            // method returns only after that call completes.
            await repositoryCRUD.GetContentFilesAsync(documentId, uri, settings, filePath, token, log);

            return filePath;
        }

        /// <summary>
        /// The Document name is not retained when it is downloaded to a byte array.
        /// </summary>
        /// <param name="documentId"></param>
        /// <param name="workItemId"></param>
        /// <param name="token"></param>
        /// <param name="repositoryCRUD"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        public async Task<byte[]> DownloadDocumentToByteArray(Guid documentId,  
                                                              Guid workItemId,  
                                                              string token, 
                                                              IRepositoryCRUD repositoryCRUD,
                                                              Settings settings,
                                                              ILog log = null)
        {
            // Uses the same Content address as DownloadDocumentToDisk, but returns the bytes
            // instead of saving them.
            var uri = UriUtil.CombineUri(
                                         settings.RestApiUrl,
                                         "WorkItems",
                                         workItemId.ToString(),
                                         "Documents",
                                         documentId.ToString(),
                                         "Content"
                                         );

            // new Uri throws UriFormatException if the combined string is not an absolute URI, so
            // a malformed RestApiUrl fails here before any request is sent.
            var acceptableUri = new Uri(uri);

            return await repositoryCRUD.GetByteArrayAsync(uri, settings, token, log);
        }
    }
}
