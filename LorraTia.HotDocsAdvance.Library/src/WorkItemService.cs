using LorraTia.HotDocsAdvance.Library.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace LorraTia.HotDocsAdvance.Library
{
    /// <summary>
    /// Wraps the work item and assembly calls. Most failures are rethrown as
    /// HotDocsServiceException with a WIS code.
    /// </summary>
    public static class WorkItemService
    {
        /// <summary>
        /// Starts and completes assembly, then saves each document to disk and also returns their
        /// bytes. The filename parameter is not used; the names come from the server.
        /// </summary>
        public static async Task<ICollection<byte[]>> CompleteAssemblyAndGetDocument(Guid assemblySessionId, Guid workItemId, string filename, string filepath,
                                                                       IAssemblyServiceRepo assemblyServiceRepo, Settings settings, ILog log = null)
        {
            RepositoryCRUD repositoryService = new RepositoryCRUD();

            ICollection<byte[]> docListByte = new List<byte[]>();
            try
            {
                // this method uses SessionID and WorkItemID to start the assembly
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                await BeginWorkItemAssembly(assemblySessionId, workItemId, assemblyServiceRepo, settings, log);

                // complete the assembly and check for the results
                await CompleteActiveWorkItemAssembly(workItemId, assemblyServiceRepo, settings, log);

                // Check Status
                ICollection<Document> documentIds = await assemblyServiceRepo.GetDocumentList(workItemId, token, repositoryService, settings, log);
                // A null or empty list is rethrown as an error; it ends up wrapped by the catch
                // below under WIS01.
                if (documentIds == null || documentIds.Count == 0)
                {
                    throw new HotDocsMissingResponseDataException("Session did not return a Document Url.", new Exception($"There was a problem with the data returned from the HotDocs Advance API"))
                    {
                        ResourceReferenceProperty = "Method: GetDocument; Call to GetStatus",
                        ErrorNumberReferenceProperty = "WIS02"
                    };
                }

                foreach (var item in documentIds)
                {
                    // DownloadDocumentToDisk is awaited so the disk save finishes, and any failure
                    // is seen, before the bytes are downloaded.
                    await assemblyServiceRepo.DownloadDocumentToDisk(item.documentId, item.fileName, workItemId, filepath, token, repositoryService, settings, log);
                    byte[] file = await assemblyServiceRepo.DownloadDocumentToByteArray(item.documentId, workItemId, token, repositoryService, settings, log);
                    docListByte.Add(file);
                }

                return docListByte;
            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Work Item Service: Assembly Session Error. Could not get Document.", ex)
                {
                    ResourceReferenceProperty = "Method: GetDocument; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WIS01"
                };
            }
        }



        /// <summary>
        /// Downloads the documents of an assembled work item to filepath and returns what the
        /// repository gives back for each file. It does not start or complete assembly.
        /// </summary>
        public static async Task<ICollection<string>> GetDocument(Guid assemblySessionId, Guid workItemId, string filename, string filepath,
                                                                       IAssemblyServiceRepo assemblyServiceRepo, Settings settings, ILog log = null)
        {
            RepositoryCRUD repositoryService = new RepositoryCRUD();

            ICollection<string> docListStr = new List<string>();
            try
            {
                // Check Status
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                ICollection<Document> documentIds = await assemblyServiceRepo.GetDocumentList(workItemId, token, repositoryService, settings, log);
                if (documentIds == null || documentIds.Count == 0)
                {
                    throw new HotDocsMissingResponseDataException("Session did not return a Document Url.", new Exception($"There was a problem with the data returned from the HotDocs Advance API"))
                    {
                        ResourceReferenceProperty = "Method: GetDocument; Call to GetStatus",
                        ErrorNumberReferenceProperty = "WIS02"
                    };
                }

                foreach (var item in documentIds)
                {
                    // A filename passed in is used for the first document only, the one callers
                    // open and stamp; the others, or all when it is blank, keep the server's names.
                    string fileUrl = string.IsNullOrWhiteSpace(filename) || docListStr.Count > 0 ? item.fileName : filename;
                    
                    docListStr.Add(await assemblyServiceRepo.DownloadDocumentToDisk(item.documentId, fileUrl, workItemId, filepath, token, repositoryService, settings, log));
                }

                return docListStr;
            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Work Item Service: Assembly Session Error. Could not get Document.", ex)
                {
                    ResourceReferenceProperty = "Method: GetDocument; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WIS01"
                };
            }
        }



        /// <summary>
        ///This one return byte array instead of saving the doc in file path.
        ///Orchestrator will handle saving and all finalize process.
        /// </summary>
        /// <param name="assemblySessionId"></param>
        /// <param name="workItemId"></param>
        /// <param name="templatePackageVersionId"></param>
        /// <param name="assemblyServiceRepo"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        public static async Task<ICollection<byte[]>> GetDocumentAsByteArray(Guid assemblySessionId, Guid workItemId, Guid templatePackageVersionId,
                                                                       IAssemblyServiceRepo assemblyServiceRepo, Settings settings, ILog log = null)
        {
            RepositoryCRUD repositoryService = new RepositoryCRUD();

            ICollection<byte[]> docListByte = new List<byte[]>();
            try
            {
                string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
                // Check Status
                ICollection<Document> documentIds = await assemblyServiceRepo.GetDocumentList(workItemId, token, repositoryService, settings, log);
                if (documentIds == null || documentIds.Count == 0)
                {
                    throw new HotDocsMissingResponseDataException("Session did not return a Document Url.", new Exception($"There was a problem with the data returned from the HotDocs Advance API"))
                    {
                        ResourceReferenceProperty = "Method: GetDocument; Call to GetStatus",
                        ErrorNumberReferenceProperty = "WIS02"
                    };
                }


                foreach (var item in documentIds)
                {
                    byte[] file = await assemblyServiceRepo.DownloadDocumentToByteArray(item.documentId,  workItemId, token, repositoryService, settings, log);
                    docListByte.Add(file);
                }

     
                return docListByte;
            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Work Item Service: Assembly Session Error. Could not get Document.", ex)
                {
                    ResourceReferenceProperty = "Method: GetDocument; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WIS01"
                };
            }
        }

        /// <summary>
        /// Gets the workItemService; returns
        /// </summary>
        /// <param name="WorkItemRepo">Pass in the repository that will be used to get the service class.</param>
        /// <param name="settings">Your app configuration</param>
        /// <returns></returns>
        public static async Task<ICollection<WorkItem>> GetAllAsync(IWorkItemRepo WorkItemRepo, Settings settings, PagingFilter pagingFilter = null, ILog log = null)
        {
            try
            {
                string authToken = await AuthorizationService.GetTokenIfNotFound(settings, log);

                return await WorkItemRepo.GetAllAsync(authToken, new RepositoryCRUD(), settings, pagingFilter, log);
            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Work Item Service: Get All Error", ex)
                {
                    ResourceReferenceProperty = "Method: GetAllAsync; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WIS07"
                };
            }
        }

        /// <summary>
        /// Gets the workItemService; returns
        /// </summary>
        /// <param name="WorkItemRepo">Pass in the repository that will be used to get the service class.</param>
        /// <param name="settings">Your app configuration</param>
        /// <returns></returns>
        public static async Task<WorkItemDetail> GetAsync(Guid id, IWorkItemRepo WorkItemRepo, Settings settings, ILog log = null)
        {
            try
            {
                string authToken = await AuthorizationService.GetTokenIfNotFound(settings, log);
                return await WorkItemRepo.GetAsync(id, authToken, new RepositoryCRUD(), settings, log);
            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Work Item Service: Get One Error", ex)
                {
                    ResourceReferenceProperty = "Method: GetAsync; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WIS06"
                };
            }
        }

        /// <summary>
        /// Add an item by passing in a WorkItemEntity
        /// </summary>
        /// <param name="entity">WorkItem Entity; Can't be null.</param>
        /// <param name="WorkItemRepo">The actual repository that will be accessed.</param>
        /// <param name="settings">app settings for all the configurations.</param>
        /// <param name="log">Ilog system.</param>
        /// <returns></returns>
        public static async Task AddAsync(Guid workItemId, WorkItemCreate entity, IWorkItemRepo WorkItemRepo, Settings settings, ILog log = null)
        {
            try
            {
                // A new Id is made when the one passed in is empty. Because the Guid is passed by
                // value, the caller never sees the new Id.
                if (workItemId == Guid.Empty)
                {
                    workItemId = Guid.NewGuid();
                }
                string authToken = await AuthorizationService.GetTokenIfNotFound(settings, log);

                // When no answers are given, an empty answer set is sent in their place.
                if (string.IsNullOrWhiteSpace(entity.AnswerXml))
                {
                    string AnswerXml = "<AnswerSet title=\"\" version=\"1.1\" useMangledNames=\"false\"></AnswerSet>";
                    entity.AnswerXml = AnswerXml;
                }

                await WorkItemRepo.AddAsync(workItemId, entity, authToken, new RepositoryCRUD(), settings, log);

            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Work Item Service: Add Error", ex)
                {
                    ResourceReferenceProperty = "Method: AddAsync; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WIS05"
                };
            }
        }

        /// <summary>
        /// Delete an item by passing in a Guid
        /// </summary>
        /// <param name="id">Guid</param>
        /// <param name="WorkItemRepo">The actual repository that will be accessed.</param>
        public static async Task<System.Net.HttpStatusCode> DeleteAsync(Guid id, IWorkItemRepo WorkItemRepo, Settings settings, ILog log = null)
        {
            try
            {
                string authToken = await AuthorizationService.GetTokenIfNotFound(settings, log);
                await WorkItemRepo.DeleteAsync(id, authToken, new RepositoryCRUD(), settings, log);
                // This always returns default(HttpStatusCode), which is 0 and not a real status;
                // failures arrive as exceptions, not as a status.
                return default(System.Net.HttpStatusCode);
            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Work Item Service: Delete Error", ex)
                {
                    ResourceReferenceProperty = "Method: DeleteAsync; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WIS04"
                };
            }
        }


        /// <summary>
        /// Edit an item by passing in a Entity object
        /// </summary>
        /// <param name="entity">WorkItem Entity; Can't be null.</param>
        /// <param name="WorkItemRepo">The actual repository that will be accessed.</param>
        public static async Task EditAsync(WorkItemEdit entity, IWorkItemRepo WorkItemRepo, Settings settings, ILog log = null)
        {
            try
            {
                string authToken = await AuthorizationService.GetTokenIfNotFound(settings, log);
                await WorkItemRepo.EditAsync(entity, authToken, new RepositoryCRUD(), settings, log);
            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Work Item Service: Edit Error", ex)
                {
                    ResourceReferenceProperty = "Method: EditAsync; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WIS03"
                };
            }
        }

        /// <summary>
        /// This service start the assembling process for the Author/Advance
        /// </summary>
        /// <param name="workItemId"></param>
        /// <param name="assemblyServiceRepo"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        public static async Task<AssemblySession> BeginWorkItemAssembly(Guid assemblySessionId, Guid workItemId,
                                                        IAssemblyServiceRepo assemblyServiceRepo, Settings settings, ILog log = null)
        {
            string authToken = await AuthorizationService.GetTokenIfNotFound(settings, log);
            return await assemblyServiceRepo.BeginAssemblySession(workItemId, assemblySessionId, authToken, new RepositoryCRUD(), settings, log);
        }

        /// <summary>
        /// This service Completes the current active assembling session for the given item.
        /// 
        /// Once this service is completed, it returns the status to its caller.
        /// </summary>
        /// <param name="workItemId"></param>
        /// <param name="assemblyServiceRepo"></param>
        /// <returns></returns>
        public static async Task<bool> CompleteActiveWorkItemAssembly(Guid workItemId, IAssemblyServiceRepo assemblyServiceRepo, Settings settings, ILog log = null)
        {
            string token = await AuthorizationService.GetTokenIfNotFound(settings, log);
            await assemblyServiceRepo.CompleteActiveAssemblySession(workItemId, token, new RepositoryCRUD(), settings, log);
            // after the above, check if all documents are created then return true/complete
            ICollection<Document> documentList = await assemblyServiceRepo.GetDocumentList(workItemId, token, new RepositoryCRUD(), settings, log);
            if(log != null) { log.Write("Document List",documentList); }
            if (documentList == null || documentList.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// This service gets the current Document Lists by the given template pakcage Id.
        /// 
        /// It is a pretty straight forward task.
        /// </summary>
        /// <param name="workItemId"></param>
        /// <param name="assemblyServiceRepo"></param>
        /// <returns></returns>

        public static async Task<ICollection<Document>> GetDocumentList(Guid workItemId, IAssemblyServiceRepo assemblyServiceRepo, Settings settings, ILog log = null)
        {
            RepositoryCRUD repositoryService = new RepositoryCRUD();
            ICollection<string> docListStr = new List<string>();
            try
            {
                // Check Status
                string authToken = await AuthorizationService.GetTokenIfNotFound(settings, log);
                return await assemblyServiceRepo.GetDocumentList(workItemId, authToken, repositoryService, settings, log);

            }
            catch (Exception ex)
            {
                throw new HotDocsServiceException("Work Item Service: Assembly Session Error. Could not get Document List.", ex)
                {
                    ResourceReferenceProperty = "Method: GetDocumentList; Generic Catch Block",
                    ErrorNumberReferenceProperty = "WIS09"
                };
            }
        }

    }
}
