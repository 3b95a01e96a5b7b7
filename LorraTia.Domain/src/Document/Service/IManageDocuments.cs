/*
 * Declares document reads, default creation, saves and deletion, plus helpers for document
 * directories, file names and temporary files. Saves come as an overload pair in which the second
 * adds a uid. Both overloads return DocumentModel and receive a JSResponse<DocumentModel>.
 * SaveDocument_Oladdin takes the same response type but returns a string.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Document.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Document.Service
{
    public interface IManageDocuments
    {
        List<DocumentModel> GetDocuments(UserViewModel uvm, Paging paging);
        List<DocumentModel> GetDocumentsByDocName(UserViewModel uvm, string docName);
        /// <summary>
        /// Returns a single model, where GetDocumentsByDocName returns a list; the matter uid is
        /// passed alongside the name.
        /// </summary>
        DocumentModel GetDocumentByDocNameAndMatter(UserViewModel uvm, string docName, string matterUid);

        List<DocumentModel> GetDocumentsByDate(UserViewModel uvm, string fromDate, string toDate);

        DocumentModel GetDocumentByFileName(UserViewModel uvm, string fullPath, string matterUid);
        DocumentModel GetDocumentByUid(UserViewModel uvm, string uid);
        DocumentModel CreateDefaultDocument(UserViewModel uvm);
        DocumentInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm);

        DocumentModel SaveDocument(UserViewModel uvm, DocumentInsertUpdateModel insertModel, JSResponse<DocumentModel> jsr);
        DocumentModel SaveDocument(UserViewModel uvm, string uid, DocumentInsertUpdateModel updateModel, JSResponse<DocumentModel> jsr);

        string SaveDocument_Oladdin(UserViewModel uvm, DocumentInsertUpdateModel insertModel, JSResponse<DocumentModel> jsr);

        bool DeleteDocument(UserViewModel uvm, string uid);

        /// <summary>
        /// replacementWord defaults to "Abacus" when omitted.
        /// </summary>
        string Document_GetAbacusPathConversion(UserViewModel uvm, string replacementWord = "Abacus");

        /// <summary>
        /// includeSubstitutedPathString defaults to false.
        /// </summary>
        string GetDocDirectory(UserViewModel uvm, string contactUid, string matterUid, bool includeSubstitutedPathString = false);


        /// <summary>
        /// This is the only member that takes no UserViewModel; it receives just a directory name
        /// and a search pattern.
        /// </summary>
        void DeleteOldTempFiles(string dirName, string searchPattern);

        string GetDocumentFileName(UserViewModel uvm, string filename, string contactUid, string matterUid);
    }
}
