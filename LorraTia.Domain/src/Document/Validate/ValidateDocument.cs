/*
 * Validates document records before they are saved and chooses unused file names and short names
 * for new documents. The save methods run every rule without stopping at the first failure. Each
 * failing rule sets success to false, adds its message to the shared JSResponse error map and logs
 * through the singleton logger. The uniqueness helpers loop, appending a counter to a truncated
 * name until neither the disk nor the stored documents conflict, then return the result through
 * out parameters. ValidateDocFileName serves both as a save rule and as the conflict probe for
 * those loops.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Validate;
using LorraTia.Domain.Document.Model;
using LorraTia.Domain.Document.Service;
using LorraTia.Domain.LawCode.Validate;
using LorraTia.Domain.Matter.Validate;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Validate;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LorraTia.Domain.Document.Validate
{
    #region ValidateDocument

    public class ValidateDocument : IValidateDocument
    {
        private LorraTia.Common.Logger log = LorraTia.Common.Logger.Instance;
        /// <summary>
        /// Shared by every rule and overwritten by each failure, so after a call it holds only the
        /// most recent message.
        /// </summary>
        private string message = "";

        #region ValidateDocumentSave

        /// <summary>
        /// Returns false if any rule failed. Each check is evaluated on its own, so the caller
        /// receives every error from one pass rather than only the first. The field strings passed
        /// to ValidateFileName become the keys of their error entries.
        /// </summary>
        public bool ValidateDocumentSave<T>(UserViewModel uvm, DocumentModel model, JSResponse<T> jsResponse)
        {
            bool status = true;
            IValidateLawCode LawCodeValidator = new ValidateLawCode();
            IValidateUser UserValidator = new ValidateUser();

            if (!ValidateFileName(uvm, model.docName, jsResponse, "DocName"))
                status = false;
            if (!ValidateFileName(uvm, model.formPath, jsResponse, "FormPath"))
                status = false;

            if (!LawCodeValidator.LawCodeExists(uvm, "WHERE", model.where, jsResponse, "Where Code"))
                status = false;
            if (!LawCodeValidator.LawCodeExists(uvm, "DOC_TYPE", model.type, jsResponse, "Type Code"))
                status = false;
            if (!LawCodeValidator.LawCodeExists(uvm, "DOC_Status", model.status, jsResponse, "Document Status Code"))
                status = false;

            if (!UserValidator.UserSuppliedAndExists(uvm, model.appOperator, jsResponse))
                status = false;

            if (!DocNameExists(uvm, model, jsResponse))
                status = false;


            IValidateMatter matterValidator = new ValidateMatter();
            if (!matterValidator.MatterExistsByUid(uvm, model.matterUid, jsResponse))
                status = false;

            IValidateContact contactValidator = new ValidateContact();
            if (!contactValidator.ContactExistsByUid(uvm, model.contactUid, jsResponse))
                status = false;

            // This fails only when both uids are blank. Whether a single blank uid passes the two
            // existence checks above is decided by those validators.
            if (!ValidateContactOrMatterMustExist(uvm, model.contactUid, model.matterUid, jsResponse))
                status = false;
            if (!ValidateDuration(uvm, model.duration, jsResponse))
                status = false;

            ValidateBillingStatusType valBillStatus = new ValidateBillingStatusType();
            if (!valBillStatus.BillingStatusTypeValid(uvm, model.billStatus, jsResponse))
                status = false;


            // The model's own uid is passed so that, when an existing document is saved again, its
            // own stored path does not count as a duplicate.
            if (!ValidateDocFileName(uvm, model.fullPath, model.matterUid, model.uid, jsResponse))
                status = false;


            return status;
        }
        #endregion

        /// <summary>
        /// Runs a subset of the full save rules: file and form names, short name, duration, billing
        /// status and the per-matter path check. The law code, user, matter, contact and
        /// contact-or-matter rules are not applied here.
        /// </summary>
        public bool ValidateDocumentSave_Oladdin<T>(UserViewModel uvm, DocumentModel model, JSResponse<T> jsResponse)
        {
            bool status = true;
            IValidateLawCode LawCodeValidator = new ValidateLawCode();
            IValidateUser UserValidator = new ValidateUser();

            if (!ValidateFileName(uvm, model.docName, jsResponse, "DocName"))
                status = false;
            if (!ValidateFileName(uvm, model.formPath, jsResponse, "FormPath"))
                status = false;


            if (!DocNameExists(uvm, model, jsResponse))
                status = false;

            if (!ValidateDuration(uvm, model.duration, jsResponse))
                status = false;

            ValidateBillingStatusType valBillStatus = new ValidateBillingStatusType();
            if (!valBillStatus.BillingStatusTypeValid(uvm, model.billStatus, jsResponse))
                status = false;

            if (!ValidateDocFileName(uvm, model.fullPath, model.matterUid, model.uid, jsResponse))
                status = false;

            return status;
        }
        #region File and document names

        /// <summary>
        /// Produces a file path that is free both on disk and among the matter's stored documents,
        /// plus a short name of at most 15 characters. The short name is not used by any other
        /// document, whatever its matter. An empty name fails with an error under fieldName;
        /// otherwise the method returns true.
        /// </summary>
        public bool DocumentNameSuppliedAndForcedToBeUnique_onDisk<T>(UserViewModel uvm, string orgFileName, string fieldName, string matterUid, JSResponse<T> jsResponse, out string newFileName, out string docName)
        {
            int maxChars_filename = 255; //also in production the dbfield doc.filename is limited to 255
            int maxChars_docname = 15;

            // Splits the path so a counter can be inserted before the extension, e.g.
            // "C:\docs\letter.docx" gives "C:\docs\letter" and ".docx".
            string localFileName = Path.Combine(Path.GetDirectoryName(orgFileName), Path.GetFileNameWithoutExtension(orgFileName));
            string extension = Path.GetExtension(orgFileName);

            IManageDocuments mgr = new ManageDocuments();

            int localFileName_indexLen = localFileName.Length < maxChars_filename ? localFileName.Length : maxChars_filename;
            // The short name starts as the file name without directory or extension, cut to 15
            // characters, e.g. "QuarterlyReport2023" becomes "QuarterlyReport".
            int docName_indexLen = Path.GetFileNameWithoutExtension(orgFileName).Length < maxChars_docname ? Path.GetFileNameWithoutExtension(orgFileName).Length : maxChars_docname;

            string shortLocalFilename = localFileName.Substring(0, localFileName_indexLen);
            newFileName = orgFileName;
            docName = Path.GetFileNameWithoutExtension(orgFileName).Substring(0, docName_indexLen);

            // Only the directory-plus-name part is tested, so a path holding just an extension
            // counts as not supplied.
            if (string.IsNullOrWhiteSpace(shortLocalFilename))
            {
                jsResponse.success = false;
                message = "Document Validation Error. " + fieldName + " is required and was not supplied. ";
                jsResponse.error.Add(fieldName, new List<String> { message });
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            int append = 0;
            bool check = true;
            while (check)
            {
                // A name is taken only when no file with it exists on disk and no other document
                // of the matter already stores that path. A null matter is passed as "" so the
                // lookup always gets a string. ValidateDocFileName writes into a separate response
                // here, so a rejected candidate leaves no docFileName error in jsResponse.
                check = File.Exists(newFileName) || !this.ValidateDocFileName(uvm, newFileName, matterUid ?? "", null, new JSResponse<T>());
                if (!check)
                {
                    break;
                }

                // The 255 limit covers the path without its extension. When the counter would push
                // the name to 255 or more, the base is cut to leave room for three digits. For
                // example, a 254-character base with counter 0 gives 254 + 1, which is not below
                // 255, so the base becomes 252 characters.
                if (!(localFileName_indexLen + append.ToString().Length < maxChars_filename))
                {
                    localFileName_indexLen = maxChars_filename - append.ToString("D3").Length;
                }

                // The counter is zero-padded to three digits and starts at 0, so "letter.docx" is
                // tried first, then "letter000.docx", "letter001.docx" and so on.
                newFileName = localFileName.Substring(0, localFileName_indexLen).Trim() +
                    append.ToString("D3") + extension;
                append++;
            }

            // Doc name MUST BE UNIQUE....
            append = 0;
            List<DocumentModel> docs = null;
            while (true)
            {
                // The lookup is by short name alone across all documents, unlike the matter-scoped
                // check in DocumentNameSuppliedAndForcedToBeUnique_inDB.
                docs = mgr.GetDocumentsByDocName(uvm, docName);
                if (docs == null || docs.Count == 0) break;  //docname unique!!!

                // If the name plus the counter's digits reaches 15, the base is shortened. For
                // example, "QuarterlyReport" with counter 0 becomes "QuarterlyRepor0", and at
                // counter 10 the base drops to 13 characters, giving "QuarterlyRepo10".
                if (!(docName_indexLen + append.ToString().Length < maxChars_docname))
                {
                    docName_indexLen = maxChars_docname - append.ToString("D1").Length;
                }

                docName = Path.GetFileNameWithoutExtension(orgFileName).Substring(0, docName_indexLen).Trim() +
                    append.ToString("D1");
                append++;
            }

            return true;
        }


        /// <summary>
        /// Keeps two candidate names in step: the physical path from orgFileName and the stored
        /// path from filenameAndPathForDB. Both receive the same three-digit counter. A physical
        /// candidate is rejected if it appears in otherOrgFilename or exists on disk, and the
        /// stored candidate is rejected if another document of the matter already uses it.
        /// </summary>
        public bool DocumentFileNameSuppliedAndForcedToBeUnique_onDisk<T>(UserViewModel uvm, string orgFileName, List<string> otherOrgFilename, string filenameAndPathForDB, string fieldName, string matterUid, JSResponse<T> jsResponse, out string newFileName)
        {
            int maxChars_filename = 255; //also in production the dbfield doc.filename is limited to 255


            string localFileName = Path.Combine(Path.GetDirectoryName(orgFileName), Path.GetFileNameWithoutExtension(orgFileName));
            string extension = Path.GetExtension(orgFileName);

            int localFileName_indexLen = localFileName.Length < maxChars_filename ? localFileName.Length : maxChars_filename;
            string shortLocalFilename = localFileName.Substring(0, localFileName_indexLen);
            newFileName = orgFileName;


            // The stored path is split the same way as the physical one, so both can be given an
            // identical counter suffix.
            string localFileName2 = Path.Combine(Path.GetDirectoryName(filenameAndPathForDB), Path.GetFileNameWithoutExtension(filenameAndPathForDB));

            string newFileName2 = filenameAndPathForDB;
            string extension2 = Path.GetExtension(filenameAndPathForDB);

            int localFileName_indexLen2 = localFileName2.Length < maxChars_filename ? localFileName2.Length : maxChars_filename;


            if (string.IsNullOrWhiteSpace(shortLocalFilename))
            {
                jsResponse.success = false;
                message = "Document Validation Error. " + fieldName + " is required and was not supplied. ";
                jsResponse.error.Add(fieldName, new List<String> { message });
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            int append = 0;
            bool check = true;
            while (check)
            {
                // Retries while the physical name is in the supplied list or on disk, or while the
                // stored path conflicts. The probe writes to a fresh response, so rejected
                // candidates leave no docFileName entry in jsResponse.
                check = !(!FileInList(newFileName, otherOrgFilename) && !File.Exists(newFileName)) || !this.ValidateDocFileName(uvm, newFileName2, matterUid ?? "", null, new JSResponse<T>());
                if (!check)
                {
                    break;
                }

                if (!(localFileName_indexLen + append.ToString().Length < maxChars_filename))
                {
                    localFileName_indexLen = maxChars_filename - append.ToString("D3").Length;
                }

                newFileName = localFileName.Substring(0, localFileName_indexLen).Trim() +
                    append.ToString("D3") + extension;

                // The stored candidate uses its own length cap, computed once from the stored path
                // before the loop.
                newFileName2 = localFileName2.Substring(0, localFileName_indexLen2).Trim() +
                    append.ToString("D3") + extension2;

                append++;
            }



            return true;
        }

        /// <summary>
        /// Confirm is in filename list
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="ListOfFilenames"></param>
        /// <returns></returns>
        private bool FileInList(string filename, List<string> ListOfFilenames)
        {
            // A null or empty list matches nothing. Otherwise List.Contains compares whole strings
            // exactly, so case or separator differences count as different names.
            if (ListOfFilenames == null || ListOfFilenames.Count == 0) return false;
            else if (ListOfFilenames.Contains(filename)) return true;
            else return false;

        }


        /// <summary>
        /// Chooses a short name of at most 15 characters that no other document of the same matter
        /// uses, with the same truncate-and-count scheme as the on-disk variant. It does not touch
        /// jsResponse and always returns true.
        /// </summary>
        public bool DocumentNameSuppliedAndForcedToBeUnique_inDB<T>(UserViewModel uvm, string orgFileName, string matterUid, JSResponse<T> jsResponse, out string docName)
        {
            int maxChars_filename = 255; //also in production the dbfield doc.filename is limited to 255
            int maxChars_docname = 15;

            string localFileName = Path.Combine(Path.GetDirectoryName(orgFileName), Path.GetFileNameWithoutExtension(orgFileName));
            string extension = Path.GetExtension(orgFileName);

            IManageDocuments mgr = new ManageDocuments();

            int localFileName_indexLen = localFileName.Length < maxChars_filename ? localFileName.Length : maxChars_filename;
            int docName_indexLen = Path.GetFileNameWithoutExtension(orgFileName).Length < maxChars_docname ? Path.GetFileNameWithoutExtension(orgFileName).Length : maxChars_docname;

            string shortLocalFilename = localFileName.Substring(0, localFileName_indexLen);
            docName = Path.GetFileNameWithoutExtension(orgFileName).Substring(0, docName_indexLen);

            int append = 0;
            while (true)
            {
                // A null result means no document of this matter has the name, so the current
                // candidate is kept.
                DocumentModel doc = mgr.GetDocumentByDocNameAndMatter(uvm, docName, matterUid);
                if (doc == null) break;

                if (!(docName_indexLen + append.ToString().Length < maxChars_docname))
                {
                    // Same cut as the on-disk variant: "QuarterlyReport" with counter 0 is tried
                    // as "QuarterlyRepor0".
                    docName_indexLen = maxChars_docname - append.ToString("D1").Length;
                }

                docName = Path.GetFileNameWithoutExtension(orgFileName).Substring(0, docName_indexLen).Trim() +
                    append.ToString("D1");
                append++;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Validate a document Full PATH (DB only, not necessarily physical file) is unique for the matter
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="uvm"></param>
        /// <param name="fullPath"></param>
        /// <param name="matterUid"></param>
        /// <param name="uid"></param>
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        private bool ValidateDocFileName<T>(UserViewModel uvm, string fullPath, string matterUid, string uid, JSResponse<T> jsResponse)
        {

            IManageDocuments managerDocuments = new ManageDocuments();

            string tag = "docFileName";

            // Looks for a stored document with this exact path in the given matter.
            DocumentModel getresult = managerDocuments.GetDocumentByFileName(uvm, fullPath, matterUid);

            // A match carrying the same uid is the document being saved, so it is not a conflict.
            // When uid is null, as in the uniqueness loops, any match with a non-null uid
            // conflicts.
            if (getresult != null && getresult.uid != uid)
            {
                jsResponse.success = false;
                message = "Document Duplicate File Name Validation Error. A file with that name already exists for that matter.  Please select another. ";
                // Assigned through the indexer, so repeated failures replace the docFileName entry
                // rather than adding a second one.
                jsResponse.error[tag] = new List<String> { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }


            return true;
        }


        private bool DocNameExists<T>(UserViewModel uvm, DocumentModel model, JSResponse<T> jsResponse)
        {
            string tag = "docName";

            // Whitespace-only names count as missing. This is the rule that makes docName
            // required, since ValidateFileName accepts blank values.
            if (string.IsNullOrWhiteSpace(model.docName))
            {
                jsResponse.success = false;
                message = "Document Short Name Validation Error. Name is required and was not supplied. ";
                jsResponse.error[tag] = new List<String> { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            return true;
        }

        public bool ValidateFileName<T>(UserViewModel uvm, string fileName, JSResponse<T> jsResponse, string field = "")
        {
            // A blank field label falls back to "FileName", which then serves as both the message
            // text and the error key.
            if (string.IsNullOrWhiteSpace(field)) field = "FileName";
            var jsResponseFileName = new JSResponse<T>();

            // A null or blank file name passes, so this rule only checks the characters of a value
            // that was supplied.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                IValidateUser userValidator = new ValidateUser();

                // The character rule belongs to the IsValidFileName extension. A failure stores
                // the message under the field key, replacing any earlier entry for that key.
                if (!fileName.IsValidFileName(true))
                {
                    jsResponse.success = false;
                    message = "Document Validation Error. " + field + " has invalid characters. ";
                    jsResponse.error[field] = new List<String> { message };
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }
            }
            return true;
        }

        public bool ValidateContactOrMatterMustExist<T>(UserViewModel uvm, string contactUid, string matteruid, JSResponse<T> jsResponse)
        {

            string tag = "contact";
            var jsResponseContact = new JSResponse<T>();

            // if no contact and no matter...
            if (string.IsNullOrWhiteSpace(contactUid) && string.IsNullOrWhiteSpace(matteruid))
            {
                // Stored under the "contact" key even when the matter uid is also missing.
                jsResponse.success = false;
                message = "Document Validation Error. Either a Matter or a Contact must be supplied. ";
                jsResponse.error[tag] = new List<String> { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            return true;
        }

        public bool ValidateDuration<T>(UserViewModel uvm, decimal? duration, JSResponse<T> jsResponse)
        {
            // Both bounds are inclusive: 0 and 99.99 pass, while -0.01 and 100 fail.
            decimal maxDuration = 99.99M;
            decimal minDuration = 0M;
            string tag = "duration";

            // A missing duration is rejected first, so the later comparisons always run on a
            // value.
            if (!duration.HasValue)
            {
                jsResponse.success = false;
                message = "Document Validation Error. Duration is required and was not supplied. ";
                jsResponse.error[tag] = new List<String> { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            // Both range failures produce the same message, which quotes the two bounds, so the
            // user sees the full allowed range whichever side was exceeded.
            if (duration < minDuration)
            {
                jsResponse.success = false;
                message = $"Document Validation Error. Duration must be between {minDuration} and {maxDuration}. ";
                jsResponse.error[tag] = new List<String> { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            if (duration > maxDuration)
            {
                jsResponse.success = false;
                message = $"Document Validation Error. Duration must be between {minDuration} and {maxDuration}. ";
                jsResponse.error[tag] = new List<String> { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }



            return true;
        }
    }

    #endregion
}
