/*
 * Plain data carriers for documents. DocumentInsertUpdateModel holds the editable document fields,
 * DocumentModel extends it with identifier and record fields, and a pair of copy constructors
 * converts between the two. FileModel pairs a uid with a full path. DocumentUpdateEnd pairs matter
 * and contact ids with a file name, a list of chunk ids and a size.
 */
namespace LorraTia.Domain.Document.Model
{
    using System;

    /// <summary>
    /// position used to pass in information from the client
    /// </summary>
    public class FileModel
    {
        public string uid { get; set; }

        public string fullPath { get; set; }
    }
    
    /// <summary>
    /// Inherits every editable field, so a DocumentModel can be passed wherever a
    /// DocumentInsertUpdateModel is expected without copying.
    /// </summary>
    public class DocumentModel : DocumentInsertUpdateModel
    {
        public string uid { get; set; }

        public long? pk { get; set; }
        
        public string caseNum { get; set; }

        public string contactNum { get; set; }

        public string appOperator { get; set; }

        public string ewAccess { get; set; }

        public string timeStamp { get; set; }

        public DocumentModel()
        {
        }

        /// <summary>
        /// Copies the fifteen shared fields one by one, including cpShare. tempName and orgFileName
        /// are not copied and stay null, and uid, pk and the other added fields keep their
        /// defaults. Passing null throws a NullReferenceException on the first read.
        /// </summary>
        public DocumentModel(DocumentInsertUpdateModel documentInsertUpdateModel)
        {
            this.docName = documentInsertUpdateModel.docName;
            this.fullPath = documentInsertUpdateModel.fullPath;
            this.formPath = documentInsertUpdateModel.formPath;
            this.author = documentInsertUpdateModel.author;
            this.when = documentInsertUpdateModel.when;
            this.where = documentInsertUpdateModel.where;
            this.type = documentInsertUpdateModel.type;
            this.status = documentInsertUpdateModel.status;
            this.boxNumber = documentInsertUpdateModel.boxNumber;
            this.note = documentInsertUpdateModel.note;
            this.contactUid = documentInsertUpdateModel.contactUid;
            this.matterUid = documentInsertUpdateModel.matterUid;
            this.billStatus = documentInsertUpdateModel.billStatus;
            this.duration = documentInsertUpdateModel.duration;
            this.cpShare = documentInsertUpdateModel.cpShare;
        }
    }

    public class DocumentInsertUpdateModel
    {
        public string docName { get; set; }

        public string fullPath { get; set; }

        public string formPath { get; set; }

        public string author { get; set; }

        public DateTime? when { get; set; }

        public string where { get; set; }

        public string type { get; set; }

        public string status { get; set; }

        public string boxNumber { get; set; }

        public string note { get; set; }

        public string contactUid { get; set; }

        public string matterUid { get; set; }
    
        public decimal? duration { get; set; } 

        public string billStatus { get; set; }

        public string tempName { get; set; }

        public string orgFileName { get; set; }

        public bool? cpShare { get; set; }
        
        public DocumentInsertUpdateModel()
        {
        }

        /// <summary>
        /// Copies fourteen fields from the full model. cpShare, tempName and orgFileName stay null.
        /// uid, pk and the other DocumentModel-only fields are dropped because this type has
        /// nowhere to hold them.
        /// </summary>
        public DocumentInsertUpdateModel(DocumentModel documentModel)
        {
            this.docName = documentModel.docName;
            this.fullPath = documentModel.fullPath;
            this.formPath = documentModel.formPath;
            this.author = documentModel.author;
            this.when = documentModel.when;
            this.where = documentModel.where;
            this.type = documentModel.type;
            this.status = documentModel.status;
            this.boxNumber = documentModel.boxNumber;
            this.note = documentModel.note;
            this.contactUid = documentModel.contactUid;
            this.matterUid = documentModel.matterUid;
            this.billStatus = documentModel.billStatus;
            this.duration = documentModel.duration;
        }
    }

    /// <summary>
    /// Document Upload Model
    /// </summary>
    public class DocumentUpdateEnd
    {
        public string matterId { get; set; }

        public string contactId { get; set; }

        public string fileName { get; set; }

        /// <summary>
        /// The constructor does not set this, so it is null until a caller assigns a list.
        /// </summary>
        public System.Collections.Generic.List<string> chunkIdList { get; set; }

        /// <summary>
        /// This is a non-nullable long, so it reads 0 unless it is set.
        /// </summary>
        public long fileSize { get; set; }

        public DocumentUpdateEnd()
        {
        }
    }
}
