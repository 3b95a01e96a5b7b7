/*
 * Declares document API operations: a fetch by numeric key, saves with or without a uid, a delete,
 * a settings lookup and an asynchronous post. Saves report through a JSResponse<String> and return
 * bool.
 */
using LorraTia.Domain.User.Model;
using System;
using LorraTia.Domain.Document.Model;
using System.Threading.Tasks;
using LorraTia.Common.Models;

namespace LorraTia.Domain.DocumentAPI.Service
{
    public interface IManageDocumentAPIs
    {
        bool GetDocumentAPI(UserViewModel uvm, long pk);
        bool SaveDocumentAPI(UserViewModel uvm, DocumentInsertUpdateModel insertModel, JSResponse<String> jsr);

        bool SaveDocumentAPI(UserViewModel uvm, string uid, DocumentInsertUpdateModel updateModel, JSResponse<String> jsr);
        bool DeleteDocumentAPI(UserViewModel uvm, string uid);

        /// <summary>
        /// pk is nullable, and version and apiVersion default to null.
        /// </summary>
        DocumentAPISettings DocumentAPISettings(UserViewModel uvm, long? pk, long? version = null, string apiVersion = null);

        /// <summary>
        /// This is the only asynchronous member; it returns a Task of the JSResponse.
        /// </summary>
        Task<JSResponse<DocumentModel>> PostToDocService(UserViewModel uvm, DocumentInsertUpdateModel documentModel, JSResponse<DocumentModel> jsr);
    }
}
