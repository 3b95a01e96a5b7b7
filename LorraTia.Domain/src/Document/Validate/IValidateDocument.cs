/*
 * Declares document save checks and naming checks that return bool and report through a
 * JSResponse<T>. The naming checks hand their chosen names back through out parameters. The
 * combined check returns both a file name and a document name and is marked Obsolete. The two
 * checks after it each return only one of those names.
 */
using LorraTia.Domain.Document.Model;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Document.Validate
{
    public interface IValidateDocument
    {
        bool ValidateDocumentSave<T>(UserViewModel uvm, DocumentModel model, JSResponse<T> jsResponse);

        [System.Obsolete("No longer is use.  Separated to two newer functions that separate the file name vs db doc name and use faster domain methods")]

        bool DocumentNameSuppliedAndForcedToBeUnique_onDisk<T>(UserViewModel uvm, string orgFileName, string fieldName, string matterUid, JSResponse<T> jsResponse, out string newFileName, out string docName);

        /// <summary>
        /// Also receives a list of other original file names and the path string used for the
        /// database, and returns only newFileName.
        /// </summary>
        bool DocumentFileNameSuppliedAndForcedToBeUnique_onDisk<T>(UserViewModel uvm, string orgFileName, List<string> otherOrgFilename, string filenameAndPathForDB, string fieldName, string matterUid, JSResponse<T> jsResponse, out string newFileName);
        /// <summary>
        /// Returns only docName and takes no field name, unlike the file-name check above.
        /// </summary>
        bool DocumentNameSuppliedAndForcedToBeUnique_inDB<T>(UserViewModel uvm, string orgFileName, string matterUid, JSResponse<T> jsResponse, out string docName);


        bool ValidateDocumentSave_Oladdin<T>(UserViewModel uvm, DocumentModel model, JSResponse<T> jsResponse);
    }
}
