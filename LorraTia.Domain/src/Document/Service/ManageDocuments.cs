/*
 * Reads, filters, inserts, updates and deletes document records, and builds the document directory
 * and file names that the stored paths use. Each query combines the user's restrictions, including
 * the ethical-wall matter SQL, into a statement from DocumentModelMap, runs it, maps the rows to
 * DocumentModel objects and expands the "{Abacus}" token in their paths from the configured UNC
 * root. Saves copy matter and contact fields into the record, validate it, write it, and then read
 * it back through GetDocumentByUid. Directory and file name building loads the FormsLib document
 * configuration once per instance and walks up to five configured parts in order, reusing matter,
 * contact and linked-contact lookups from per-instance caches. Because the configuration and
 * caches live in instance fields, one instance keeps whatever it loaded for as long as it is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Document.Model;
using LorraTia.Domain.Document.Validate;
using System.Text.RegularExpressions;
using LorraTia.Domain.QueryRestriction.Service;
using LorraTia.Domain.Common;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Common;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.Contact.Service;
using Newtonsoft.Json;
using LorraTia.Domain.Setting.Service;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Domain.MatterToContactxRef.Model;

namespace LorraTia.Domain.Document.Service
{
    /// <summary>
    /// Every collaborator below is created per instance, so the caches and the loaded
    /// DocumentConfig belong to a single ManageDocuments object and are never shared between
    /// instances.
    /// </summary>
    public class ManageDocuments : IManageDocuments
    {
        private IManageQueryRestriction manageQueryRestriction = new ManageQueryRestriction();
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        private IManageMatters manageMatters = new ManageMatters();
        private IManageContacts manageContacts = new ManageContacts();
        private IManageLawSysIni manageLawSysIni = new ManageLawSysIni();
        /// <summary>
        /// Regex character class that strips / : * ? &lt; &gt; | and the double quote from each
        /// value placed in a directory or file name part; backslash is not in the class.
        /// </summary>
        private string invalidChars = "[\\/:*?<>|\"]";
        private Logger log = Logger.Instance;
        /// <summary>
        /// Static initializer, so the "Document" table map is looked up once for the type rather
        /// than once per instance.
        /// </summary>
        private static TableProperties currentTable = TableMap.GetTableMap("Document");

        /// <summary>
        /// Returns one page of the documents the user may see, with both paths expanded, and when
        /// paging is given also stores the unpaged total in paging.totalRecordCount.
        /// </summary>
        public List<DocumentModel> GetDocuments(UserViewModel uvm, Paging paging)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            // The empty second argument adds no extra filter, so only the user's own restrictions
            // and the ethical-wall matter SQL limit the rows.
            var combinedRestrictions = Common.DomainCommon.CombineRestrictions(uvm, "", uvm.restrictions.ethicalWallMatterRestrictionSQL);
            var selectStmt = DocumentModelMap.mapDocumentModelToDB(uvm, combinedRestrictions, paging);

            DataAccessLayer.Query.Common commandAbacus = new DataAccessLayer.Query.Common(connInfo);

            // The paged statement runs first; its parameter list is reused later for the count
            // query, so both queries see the same filters.
            var resultsDocument = new DataAccessLayer.Query.RunSQLQuery().GetAll(selectStmt, connInfo, selectStmt.paramList);

            var mdm =
                DocumentModelMap.mapDBToDocumentModel(resultsDocument);

            List<DocumentModel> documents =
                mdm
                .Select(e => e)
                .ToList()
                ;

            // Resolved once before the loop, so a root without "\Abacus" throws here even if no
            // returned path contains the token.
            string fullPathSubstitude = Document_GetAbacusPathConversion(uvm);
            foreach (DocumentModel item in documents)
            {
                // The pattern matches the literal text "{Abacus}\" and the replacement keeps the
                // backslash, so with root "\\srv\Abacus\Docs\" the path "{Abacus}\L\a.doc" becomes
                // "\\srv\Abacus\L\a.doc". Regex.Replace throws on a null input, so both paths must
                // be non-null here.
                item.fullPath = Regex.Replace(item.fullPath, "{Abacus}" + @"\\", fullPathSubstitude + @"\");
                item.formPath = Regex.Replace(item.formPath, "{Abacus}" + @"\\", fullPathSubstitude + @"\");
            }

            //Calculate totalRecordCount and add to Paging
            if (paging != null)
            {
                // GetRecordCount receives the same statement object before its SQL is read again
                // with GetSQL, and the scalar result of that SQL becomes the total; this step runs
                // after the page query has already been executed.
                DocumentModelMap.GetRecordCount(selectStmt);
                var totalRecordCount = commandAbacus.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = totalRecordCount;
            };


            return documents;
        }

        /// <summary>
        /// Loads every document the user may see and filters in memory, so the cost grows with the
        /// whole visible set rather than with the match count.
        /// </summary>
        public List<DocumentModel> GetDocumentsByDocName(UserViewModel uvm, string docName)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var combinedRestrictions = Common.DomainCommon.CombineRestrictions(uvm, "", uvm.restrictions.ethicalWallMatterRestrictionSQL);

            var selectStmt = DocumentModelMap.mapDocumentModelToDB(uvm, combinedRestrictions);

            var resultsDocument = new DataAccessLayer.Query.RunSQLQuery().GetAll(selectStmt, connInfo);

            var mdm =
                DocumentModelMap.mapDBToDocumentModel(resultsDocument);

            // string.Contains is case-sensitive and ordinal, so "lease" does not match "Lease"; an
            // empty docName matches every document, and a document whose docName is null throws
            // here.
            List<DocumentModel> documents =
                mdm
                .Where(e => e.docName.Contains(docName))
                .ToList()
                ;

            string fullPathSubstitude = Document_GetAbacusPathConversion(uvm);
            foreach (DocumentModel item in documents)
            {
                item.fullPath = Regex.Replace(item.fullPath, "{Abacus}" + @"\\", fullPathSubstitude + @"\");
                item.formPath = Regex.Replace(item.formPath, "{Abacus}" + @"\\", fullPathSubstitude + @"\");
            }
            return documents;
        }

        /// <summary>
        /// Returns documents whose "when" value lies within both bounds inclusive, or null (not an
        /// empty list) when either date string fails to parse.
        /// </summary>
        public List<DocumentModel> GetDocumentsByDate(UserViewModel uvm, string fromDate, string toDate)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var combinedRestrictions = Common.DomainCommon.CombineRestrictions(uvm, "", uvm.restrictions.ethicalWallMatterRestrictionSQL);

            var selectStmt = DocumentModelMap.mapDocumentModelToDB(uvm, combinedRestrictions);

            var resultsDocument = new DataAccessLayer.Query.RunSQLQuery().GetAll(selectStmt, connInfo);

            var mdm =
                DocumentModelMap.mapDBToDocumentModel(resultsDocument);

            DateTime _fromDate = new DateTime(), _toDate = new DateTime();
            
            // Both strings must parse; because of the && the second TryParse is skipped when the
            // first fails.
            if (DateTime.TryParse(fromDate, out _fromDate) && DateTime.TryParse(toDate, out _toDate))
            {
                // A toDate with no time part parses as midnight, so documents later on that day
                // fall outside the upper bound.
                List<DocumentModel> documents =
                    mdm
                    .Where(e => (e.when >= _fromDate && e.when <= _toDate))
                    .ToList()
                    ;
                string fullPathSubstitude = Document_GetAbacusPathConversion(uvm);
                foreach (DocumentModel item in documents)
                {
                    item.fullPath = Regex.Replace(item.fullPath, "{Abacus}" + @"\\", fullPathSubstitude + @"\");
                    item.formPath = Regex.Replace(item.formPath, "{Abacus}" + @"\\", fullPathSubstitude + @"\");
                }
                return documents;
            }
            else
                return null;
        }

        /// <summary>
        /// Looks up one document by its matter and exact full path and returns it only when the
        /// restricted query yields exactly one row.
        /// </summary>
        public DocumentModel GetDocumentByFileName(UserViewModel uvm, string filenameAndPath, string matterUid)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var combinedRestrictions = Common.DomainCommon.CombineRestrictions(uvm, "", uvm.restrictions.ethicalWallMatterRestrictionSQL);

            var mdmlocal = DocumentModelMap.DocumentModelMapToLorraTiaDB;
            // Builds "(matterUid = value AND fullPath = value)": the first parameter opens the
            // parenthesis and carries the AND connector, the second closes it; the matter
            // comparison is case-sensitive and the path comparison is not.
            var paramList = new List<SqlParams>() {
                new SqlParams() { paramName = mdmlocal["matterUid"], paramValue = matterUid ,operation = "=" ,openParen = true, closeParen = false, CaseSensitive=true, connector = "AND"},
                new SqlParams() { paramName = mdmlocal["fullPath"], paramValue = filenameAndPath, operation = "=" ,openParen = false, closeParen = true, CaseSensitive=false}
                };

            // The combined user restrictions are merged with these parameters, so a document
            // hidden from the user yields no row and the method returns null.
            var selectStmt = DocumentModelMap.mapDocumentModelToDB(paramList, combinedRestrictions);

            var resultsDocument = new DataAccessLayer.Query.RunSQLQuery().GetAll(selectStmt, connInfo, paramList);

            var mdm =
                DocumentModelMap.mapDBToDocumentModel(resultsDocument);

            // Zero rows and more than one row are treated alike and both give null.
            DocumentModel document =
                mdm.Count == 1
                ? mdm[0]
                : null
                ;

            string txtToFind = "{Abacus}";
            if (document != null)
            {
                // Here plain string.Replace swaps "{Abacus}" alone, without the following
                // backslash, so "{Abacus}\x" still becomes root + "\x"; formPath is left as
                // stored.
                if (document.fullPath.Contains(txtToFind))
                {
                    string txtToReplaceWith = Document_GetAbacusPathConversion(uvm);
                    document.fullPath = document.fullPath.Replace(txtToFind, txtToReplaceWith);
                }

                // Written at DEBUG, so it appears only when the user's configured log level lets
                // DEBUG messages through.
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "GetDocumentByUid: " + document.fullPath + "  "
                });
            };
            return document;

        }


        /// <summary>
        /// Same lookup as GetDocumentByFileName with the document name in place of the full path;
        /// the name comparison is case-insensitive and the matter comparison case-sensitive.
        /// </summary>
        public DocumentModel GetDocumentByDocNameAndMatter(UserViewModel uvm, string docName, string matterUid)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var combinedRestrictions = Common.DomainCommon.CombineRestrictions(uvm, "", uvm.restrictions.ethicalWallMatterRestrictionSQL);

            var mdmlocal = DocumentModelMap.DocumentModelMapToLorraTiaDB;
            var paramList = new List<SqlParams>() {
                new SqlParams() { paramName = mdmlocal["matterUid"], paramValue = matterUid ,operation = "=" ,openParen = true, closeParen = false, CaseSensitive=true, connector = "AND"},
                new SqlParams() { paramName = mdmlocal["docName"], paramValue = docName, operation = "=" ,openParen = false, closeParen = true, CaseSensitive=false}
                };

            var selectStmt = DocumentModelMap.mapDocumentModelToDB(paramList, combinedRestrictions);

            var resultsDocument = new DataAccessLayer.Query.RunSQLQuery().GetAll(selectStmt, connInfo, paramList);

            var mdm =
                DocumentModelMap.mapDBToDocumentModel(resultsDocument);

            DocumentModel document =
                mdm.Count == 1
                ? mdm[0]
                : null
                ;

            string txtToFind = "{Abacus}";
            if (document != null)
            {
                if (document.fullPath.Contains(txtToFind))
                {
                    string txtToReplaceWith = Document_GetAbacusPathConversion(uvm);
                    document.fullPath = document.fullPath.Replace(txtToFind, txtToReplaceWith);
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "GetDocumentByUid: " + document.fullPath + "  "
                });
            };
            return document;

        }
        

        /// <summary>
        /// Reads a single document by uid through the user's restrictions; the save, update and
        /// delete methods all call it, so a document the user cannot see looks the same as one that
        /// does not exist.
        /// </summary>
        public DocumentModel GetDocumentByUid(UserViewModel uvm, string uid)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var combinedRestrictions = Common.DomainCommon.CombineRestrictions(uvm, "", uvm.restrictions.ethicalWallMatterRestrictionSQL);

            var mdmlocal = DocumentModelMap.DocumentModelMapToLorraTiaDB;
            // The one parameter both opens and closes the parenthesis, giving "(uid = value)" with
            // a case-sensitive comparison.
            var paramList = new List<SqlParams>() { new SqlParams() { paramName = mdmlocal["uid"], paramValue = uid, operation = "=", openParen = true, closeParen = true, CaseSensitive = true } };
            
            var selectStmt = DocumentModelMap.mapDocumentModelToDB(paramList, combinedRestrictions);

            var resultsDocument = new DataAccessLayer.Query.RunSQLQuery().GetAll(selectStmt, connInfo, paramList);
            
            var mdm =
                DocumentModelMap.mapDBToDocumentModel(resultsDocument);

            // Returns null unless exactly one row comes back, so callers treat null as "missing or
            // not permitted".
            DocumentModel document =
                mdm.Count == 1
                ? mdm[0]
                : null
                ;

            string txtToFind = "{Abacus}";
            if (document != null)
            {
                if (document.fullPath.Contains(txtToFind))
                {
                    string txtToReplaceWith = Document_GetAbacusPathConversion(uvm);
                    document.fullPath = document.fullPath.Replace(txtToFind, txtToReplaceWith);
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.DEBUG,
                    logLevelOfLogger = uvm.logLevel,
                    message = "GetDocumentByUid: " + document.fullPath + "  "
                });
            };
            return document;
            
        }

        /// <summary>
        /// Returns an unsaved DocumentModel holding only the defaults that MapDocumentDefaults
        /// fills in for this user.
        /// </summary>
        public DocumentModel CreateDefaultDocument(UserViewModel uvm)
        {
            DocumentModel document = new DocumentModel();

            DocumentModelMap.MapDocumentDefaults(uvm, document);

            return document;

        }

        /// <summary>
        /// Same defaults as CreateDefaultDocument, wrapped in the insert/update model that the save
        /// methods accept.
        /// </summary>
        public DocumentInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm)
        {
            DocumentModel document = new DocumentModel();
            DocumentModelMap.MapDocumentDefaults(uvm, document);
            return new DocumentInsertUpdateModel(document);
        }

        /// <summary>
        /// Insert path: build the model from the input, apply defaults, copy matter and contact
        /// fields, validate, insert, fill nulls, then read the new row back.
        /// </summary>
        public DocumentModel SaveDocument(UserViewModel uvm, DocumentInsertUpdateModel insertModel, JSResponse<DocumentModel> jsr)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            DocumentModel document = new DocumentModel(insertModel);

            // Defaults are applied before unProcessCalcField, so the matter's caseNum and ewAccess
            // overwrite any default values for those fields.
            DocumentModelMap.MapDocumentDefaults(uvm, document);

            //Process a few calculated fields that are not user driven (but needed for doc path generation and validation)
            unProcessCalcField(uvm, insertModel, document);

            IValidateDocument validateDocument = new ValidateDocument();
            // Failures go into jsr and then an ArgumentException stops the insert, so nothing is
            // written for an invalid document.
            if (!validateDocument.ValidateDocumentSave(uvm, document, jsr))
            {
                throw new ArgumentException("Document failed validation. ");
            }

            var sqlStmt = DocumentModelMap.mapInsert(document);

            //Do the DB Insert
            var commandsAbacus = new DataAccessLayer.Commands.Common(connInfo);
            // The data layer returns the uid it sets on the new row in the "U_ID18" column;
            // FillNulls and the read-back below both key on that value.
            string newUID = commandsAbacus.InsertAbacusDBAndSetUid(sqlStmt.GetSQL(), sqlStmt.paramList, "U_ID18", DocumentModelMap.currentTable);

            IManageCommon manageCommon = new ManageCommon();

            // FillNulls runs against the new row by its uid column; its result is not inspected.
            var rv2 = manageCommon.FillNulls(uvm, DocumentModelMap.currentTable, DocumentModelMap.DocumentModelMapToLorraTiaDB["uid"], newUID);

            // get the record back from the db, now that it has the correct uid.
            return GetDocumentByUid(uvm, newUID);
        }

        /// <summary>
        /// Update path: the existing document must be visible to the user, and the new values are
        /// validated and written against it.
        /// </summary>
        public DocumentModel SaveDocument(UserViewModel uvm, string uid, DocumentInsertUpdateModel updateModel, JSResponse<DocumentModel> jsr)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            // A null result means the uid is unknown or restricted for this user, and both cases
            // throw before any write.
            DocumentModel currentDocumentModel = GetDocumentByUid(uvm, uid);
            if (currentDocumentModel == null)
            {
                throw new ArgumentException("Document Update failed validation.  No Law Note was found with the supplied ID.  You may not have permission to update this item.");
            }

            DocumentModel updatedDocumentModel = new DocumentModel(updateModel);
            updatedDocumentModel.uid = uid;
            // The access code is carried over from the stored record, but unProcessCalcField below
            // replaces it with the matter's access code whenever a matterUid is given and that
            // matter is found.
            updatedDocumentModel.ewAccess = currentDocumentModel.ewAccess;  //don't want to mess with the access.
            DocumentModelMap.MapDocumentDefaults(uvm, updatedDocumentModel);

            //Process a few calculated fields that are not user driven (but needed for doc path generation and validation)
            unProcessCalcField(uvm, updateModel, updatedDocumentModel);

            // validate
            IValidateDocument validateDocument = new ValidateDocument();
            if (!validateDocument.ValidateDocumentSave(uvm, updatedDocumentModel, jsr))
            {
                throw new ArgumentException("Document failed validation. ");
            }

            // mapUpdate receives both the new and the stored model, so the statement is built from
            // the pair rather than from the new values alone.
            var sqlStmt =
                DocumentModelMap.mapUpdate(updatedDocumentModel, currentDocumentModel);

            //Do the DB Update
            var commandsAbacus = new DataAccessLayer.Commands.Common(connInfo);
            bool result = commandsAbacus.UpdateAbacusDBwParams(sqlStmt.GetSQL(), sqlStmt.paramList, DocumentModelMap.currentTable);

            IManageCommon manageCommon = new ManageCommon();
            var rv2 = manageCommon.FillNulls(uvm, DocumentModelMap.currentTable, DocumentModelMap.DocumentModelMapToLorraTiaDB["uid"], uid);

            // get the record back from the db
            return GetDocumentByUid(uvm, uid);
        }

        /// <summary>
        /// Returns the data layer's delete result; throws when the uid is not visible to the user,
        /// so a restricted document cannot be deleted by uid.
        /// </summary>
        public bool DeleteDocument(UserViewModel uvm, string uid)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            if (GetDocumentByUid(uvm, uid) == null)
            {
                throw new ArgumentException("Document failed validation.  No Document was found with the supplied ID.  You may not have permission to delete this item.");
            }

            var sqlStmt = DocumentModelMap.mapDelete(uid);

            //Do the DB Delete
            var commandsAbacus = new DataAccessLayer.Commands.Common(connInfo);
            bool result = commandsAbacus.DeleteFromAbacusDBwParams(sqlStmt.GetSQL(), sqlStmt.paramList, DocumentModelMap.currentTable);

            return result;

        }

        /// <summary>
        /// Insert variant that uses ValidateDocumentSave_Oladdin, skips FillNulls and the
        /// read-back, and returns only the new uid.
        /// </summary>
        public string SaveDocument_Oladdin(UserViewModel uvm, DocumentInsertUpdateModel insertModel, JSResponse<DocumentModel> jsr)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            DocumentModel document = new DocumentModel(insertModel);

            DocumentModelMap.MapDocumentDefaults(uvm, document);

            //Process a few calculated fields that are not user driven (but needed for doc path generation and validation)
            unProcessCalcField(uvm, insertModel, document);

            IValidateDocument validateDocument = new ValidateDocument();
            if (!validateDocument.ValidateDocumentSave_Oladdin(uvm, document, jsr))
            {
                throw new ArgumentException("Document failed validation. ");
            }

            var sqlStmt = DocumentModelMap.mapInsert(document);

            //Do the DB Insert
            var commandsAbacus = new DataAccessLayer.Commands.Common(connInfo);
            string newUID = commandsAbacus.InsertAbacusDBAndSetUid(sqlStmt.GetSQL(), sqlStmt.paramList, "U_ID18", DocumentModelMap.currentTable);

            return newUID;
        }

        /// <summary>
        /// Copies caseNum and ewAccess from the referenced matter and contactNum from the
        /// referenced contact; blank uids and records that are not found leave the model's values
        /// as they were.
        /// </summary>
        private void unProcessCalcField(UserViewModel uvm, DocumentInsertUpdateModel insertUpdateModel, DocumentModel model)
        {
            if (insertUpdateModel != null)
            {
                //Matter Fields
                if (!string.IsNullOrWhiteSpace(insertUpdateModel.matterUid))
                {
                    // Calls the matter service directly rather than GetDocumentMatterFromCache, so
                    // an unknown uid is skipped here instead of throwing.
                    MatterModel matterRecord = manageMatters.GetMatterByUID(uvm, insertUpdateModel.matterUid);
                    if (matterRecord != null)
                    {
                        model.caseNum = matterRecord.caseNum;
                        //Also set access code
                        model.ewAccess = matterRecord.ewAccess;
                    }
                }

                //Contact Fields
                if (!string.IsNullOrWhiteSpace(insertUpdateModel.contactUid))
                {
                    ContactModel contactRecord = manageContacts.GetContactByUid(uvm, insertUpdateModel.contactUid);
                    if (contactRecord != null)
                        model.contactNum = contactRecord.contactNum;
                }
            }
        }

        /// <summary>
        /// Per-instance cache of matters keyed by matter uid, filled by GetDocumentMatterFromCache
        /// and never cleared.
        /// </summary>
        private Dictionary<string, MatterModel> matterList;
        /// <summary>
        /// The getter creates an empty dictionary on first use, so callers never see null even
        /// before anything has been cached.
        /// </summary>
        private Dictionary<string, MatterModel> MatterList
        {
            get
            {
                if (matterList == null)
                {
                    matterList = new Dictionary<string, MatterModel>();
                }
                return matterList;
            }
            set
            {
                matterList = value;
            }
        }

        /// <summary>
        /// Per-instance cache of contacts keyed by contact uid, created on first use in the same
        /// way as the matter cache.
        /// </summary>
        private Dictionary<string, ContactModel> contactList;
        private Dictionary<string, ContactModel> ContactList
        {
            get
            {
                if (contactList == null)
                {
                    contactList = new Dictionary<string, ContactModel>();
                }
                return contactList;
            }
            set
            {
                contactList = value;
            }
        }

        /// <summary>
        /// Per-instance cache of linked contacts keyed by "matterUid|linkType", for example
        /// "M1|CLIENT".
        /// </summary>
        private Dictionary<string, ContactViewModel> associatedContactListByMatter;
        private Dictionary<string, ContactViewModel> AssociatedContactListByMatter
        {
            get
            {
                if (associatedContactListByMatter == null)
                {
                    associatedContactListByMatter = new Dictionary<string, ContactViewModel>();
                }
                return associatedContactListByMatter;
            }
            set
            {
                associatedContactListByMatter = value;
            }
        }

        //Document Config Objects
        private DocumentConfig documentConfig { get; set; }

        /// <summary>
        /// Holds the HTARGETEXT object from the configuration JSON, one string per listed file
        /// type.
        /// </summary>
        public class HTARGETEXT
        {
            public string fileType_af { get; set; }
            public string fileType_dot { get; set; }
            public string fileType_frm { get; set; }
            public string fileType_wpt { get; set; }
            public string fileType_xlt { get; set; }
            public string fileType_dotx { get; set; }
            public string fileType_xltx { get; set; }
        }

        /// <summary>
        /// Shape of the DocumentConfigJSON setting; Json.NET fills these properties from the JSON
        /// keys, and an int with no key in the JSON stays 0.
        /// </summary>
        public class DocumentConfig
        {
            public List<string> ADIROPTIONS { get; set; }
            public List<string> AFILEOPTIONS { get; set; }
            public List<string> AUSERDEFINED { get; set; }
            public string CDESIGNMATTERID { get; set; }
            public string CDOCSFNAME1 { get; set; }
            public string CDOCSFNAME2 { get; set; }
            public string CDOCSFNAME3 { get; set; }
            public string CDOCSFNAME4 { get; set; }
            public string CDOCSFNAME5 { get; set; }
            private string cDOCSROOTDIR;
            public string CDOCSROOTDIR
            {
                get
                {
                    return cDOCSROOTDIR;
                }
                set
                {
                    // Trims every trailing platform separator and then adds exactly one back, so
                    // "D\\" and "D" both become "D\" on Windows; null stays null.
                    cDOCSROOTDIR = (value == null ? cDOCSROOTDIR = null : cDOCSROOTDIR = value.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
                }
            }
            private string cDOCSROOTDIRUNC;
            public string CDOCSROOTDIRUNC
            {
                get
                {
                    return cDOCSROOTDIRUNC;
                }
                set
                {
                    // Same normalisation as CDOCSROOTDIR, with the backslash of a UNC path on every
                    // platform. GetDocDirectory relies on the trailing separator so that the
                    // sub-directory parts can be appended directly.
                    cDOCSROOTDIRUNC = (value == null ? cDOCSROOTDIRUNC = null : cDOCSROOTDIRUNC = value.TrimEnd('\\') + '\\');
                }
            }
            public string CDOCSSUBDIR1 { get; set; }
            public string CDOCSSUBDIR2 { get; set; }
            public string CDOCSSUBDIR3 { get; set; }
            public string CDOCSSUBDIR4 { get; set; }
            public string CDOCSSUBDIR5 { get; set; }
            public string CFILE { get; set; }
            public string CFLATTENEDSUFFIX { get; set; }
            public HTARGETEXT HTARGETEXT { get; set; }
            public string CMASTERDIR { get; set; }
            public string CNAMELINKTYPE { get; set; }
            public string CPDFALF { get; set; }
            public string CWPALF { get; set; }
            public int NDEFAULTBIN { get; set; }
            public int NDEFAULTDUPLEX { get; set; }

        }


        /// <summary>
        /// Builds the document directory from the UNC root plus up to five configured sub-directory
        /// parts, optionally followed by a comma and the same path rewritten with the "{Abacus}"
        /// token.
        /// </summary>
        public string GetDocDirectory(UserViewModel uvm, string contactUid, string matterUid, bool includeSubstitutedPathString = false)
        {
            string constructedPath = "";

            // Loads the configuration if needed; GetDocumentSubDirectory reads documentConfig
            // directly and depends on this call having run first.
            GetDocumentConfig(uvm);

            constructedPath = documentConfig.CDOCSROOTDIRUNC;

            if (string.IsNullOrWhiteSpace(constructedPath))
            {
                string constructedPathError = "Document Directory Error: Unable to create the document directory path. UNC path variable is empty or missing from lawsysini. ";
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.INFO,
                    logLevelOfLogger = uvm.logLevel,
                    message = constructedPathError,
                    username = uvm.user.webUserID
                });
                throw new ArgumentException(constructedPathError);
            };

            // Both lookups throw when a given uid has no record, and a blank uid gives null;
            // either record may be null when that uid is blank.
            MatterModel matterRecord = GetDocumentMatterFromCache(uvm, matterUid);
            ContactModel contactRecord = GetDocumentContactFromCache(uvm, contactUid);

            // The parts chain: a part is read only when every earlier part is set, so a blank
            // CDOCSSUBDIR2 ends the path even if CDOCSSUBDIR3 is set. The last argument is the
            // part's index into AUSERDEFINED, 0 to 4 for directories.
            if (!string.IsNullOrWhiteSpace(documentConfig.CDOCSSUBDIR1))
            {
                //Get all sub options in sub dir list
                constructedPath += GetDocumentSubDirectory(uvm, documentConfig.CDOCSSUBDIR1, matterRecord, contactRecord, 0);
                if (!string.IsNullOrWhiteSpace(documentConfig.CDOCSSUBDIR2))
                {
                    constructedPath += GetDocumentSubDirectory(uvm, documentConfig.CDOCSSUBDIR2, matterRecord, contactRecord, 1);
                    if (!string.IsNullOrWhiteSpace(documentConfig.CDOCSSUBDIR3))
                    {
                        constructedPath += GetDocumentSubDirectory(uvm, documentConfig.CDOCSSUBDIR3, matterRecord, contactRecord, 2);
                        if (!string.IsNullOrWhiteSpace(documentConfig.CDOCSSUBDIR4))
                        {
                            constructedPath += GetDocumentSubDirectory(uvm, documentConfig.CDOCSSUBDIR4, matterRecord, contactRecord, 3);
                            if (!string.IsNullOrWhiteSpace(documentConfig.CDOCSSUBDIR5))
                            {
                                constructedPath += GetDocumentSubDirectory(uvm, documentConfig.CDOCSSUBDIR5, matterRecord, contactRecord, 4);
                            }
                        }
                    }

                }
            }

            //Clean up spaces and extra slashes
            do
            {
                // Collapses runs of backslashes to one, including the two that open the UNC root,
                // so "\\srv\Abacus\\1234\" becomes "\srv\Abacus\1234\" before the next step.
                constructedPath = constructedPath.Replace("\\\\", @"\");
            } while (constructedPath.Contains(@"\\"));

            // Restores the double backslash that opens a UNC path after the collapse above removed
            // it.
            constructedPath = @"\" + constructedPath;
            // Spaces are removed from the whole path, root included, so a part such as "Doe Jane"
            // becomes "DoeJane".
            constructedPath = constructedPath.Replace(" ", "");

            // With root "\\srv\Abacus\" and one part "1234\", the path is "\\srv\Abacus\1234\";
            // "\Abacus" sits at index 5, so the returned text is
            // "\\srv\Abacus\1234\,{Abacus}\1234\".
            if (includeSubstitutedPathString)
            {
                string txtToFind = @"\Abacus";
                string fullPathSubstitude = "";
                if (constructedPath.IndexOf(txtToFind, StringComparison.CurrentCultureIgnoreCase) > -1)
                {
                    // The search ignores case, and the text kept after the token starts just past
                    // the seven characters of "\Abacus".
                    fullPathSubstitude = "{Abacus}" + constructedPath.Substring(constructedPath.IndexOf(txtToFind, StringComparison.CurrentCultureIgnoreCase) + txtToFind.Length);
                    return (constructedPath + "," + fullPathSubstitude);
                }
                else
                {
                    string constructedPathError = "Document Directory Error: Unable to create the document directory path. Directory name does not include the word '" + txtToFind + "' needed for substitution. ";
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.INFO,
                        logLevelOfLogger = uvm.logLevel,
                        message = constructedPathError,
                        username = uvm.user.webUserID
                    });
                    throw new ArgumentException(constructedPathError);
                }

            }

            return constructedPath;

        }

        /// <summary>
        /// Deletes files in dirName (top level only) that match searchPattern and were last
        /// accessed more than 60 minutes ago by local time; Directory.GetFiles throws if the
        /// directory does not exist.
        /// </summary>
        public void DeleteOldTempFiles(string dirName, string searchPattern)
        {
            // process only the files matching the search pattern.
            string[] files = System.IO.Directory.GetFiles(dirName, searchPattern);

            // iterate over these files.
            foreach (string filename in files)
            {
                // Access time rather than write time decides age, so a file read within the last
                // hour is kept however old it is.
                FileInfo fi = new FileInfo(filename);

                // if the file is older than 60 minutes (could be a little low, just adding a bit of buffer)
                // delete it.
                if (fi.LastAccessTime < DateTime.Now.AddMinutes(-60))
                    fi.Delete();
            }
        }

        /// <summary>
        /// Returns the configured UNC root up to and including the first case-insensitive match of
        /// replacementWord, which is the text the path readers put in place of "{Abacus}".
        /// </summary>
        public string Document_GetAbacusPathConversion(UserViewModel uvm, string replacementWord = @"\Abacus")
        {
            GetDocumentConfig(uvm);
            string fullPathSubstitude = "";
            string rootDir = documentConfig.CDOCSROOTDIRUNC;
            // With root "\\srv\Abacus\Docs\" the match is at index 5 and the length is 7, so the
            // result is "\\srv\Abacus", without a trailing backslash.
            if (rootDir.IndexOf(replacementWord, StringComparison.CurrentCultureIgnoreCase) > -1)
            {
                fullPathSubstitude = rootDir.Substring(0, rootDir.IndexOf(replacementWord, StringComparison.CurrentCultureIgnoreCase) + replacementWord.Length);
            }
            else
            {
                string constructedPathError = "Document Directory Error: Unable substitute the document directory path. Directory name does not include the word '" + replacementWord + "' needed for substitution. ";
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.INFO,
                    logLevelOfLogger = uvm.logLevel,
                    message = constructedPathError,
                    username = uvm.user.webUserID
                });
                throw new ArgumentException(constructedPathError);
            };

            return fullPathSubstitude;
        }

        /// <summary>
        /// Builds a file name stem from up to five configured parts joined by underscores, with
        /// spaces removed.
        /// </summary>
        public string GetDocumentFileName(UserViewModel uvm, string filename, string contactUid, string matterUid)
        {
            string documentFilename = "";
            GetDocumentConfig(uvm);

            MatterModel matterRecord = GetDocumentMatterFromCache(uvm, matterUid);
            // The contact is looked up only when there is no matter, so with a matter the contact
            // uid is ignored and parts that fall back to contact fields never see it.
            ContactModel contactRecord = null;
            if (matterRecord == null)
            {
                contactRecord = GetDocumentContactFromCache(uvm, contactUid);
            };

            // The parts chain in the same way as the directory parts; indexes 5 to 9 select
            // AUSERDEFINED entries for "User-defined" parts.
            if (!string.IsNullOrWhiteSpace(documentConfig.CDOCSFNAME1))
            {
                //Get all sub options in sub dir list
                documentFilename += GetDocumentFileNamePart(uvm, documentConfig.CDOCSFNAME1, matterRecord, contactRecord, 5);
                if (!string.IsNullOrWhiteSpace(documentConfig.CDOCSFNAME2))
                {
                    documentFilename += GetDocumentFileNamePart(uvm, documentConfig.CDOCSFNAME2, matterRecord, contactRecord, 6);
                    if (!string.IsNullOrWhiteSpace(documentConfig.CDOCSFNAME3))
                    {
                        documentFilename += GetDocumentFileNamePart(uvm, documentConfig.CDOCSFNAME3, matterRecord, contactRecord, 7);
                        if (!string.IsNullOrWhiteSpace(documentConfig.CDOCSFNAME4))
                        {
                            documentFilename += GetDocumentFileNamePart(uvm, documentConfig.CDOCSFNAME4, matterRecord, contactRecord, 8);
                            if (!string.IsNullOrWhiteSpace(documentConfig.CDOCSFNAME5))
                            {
                                documentFilename += GetDocumentFileNamePart(uvm, documentConfig.CDOCSFNAME5, matterRecord, contactRecord, 9);
                            }
                        }
                    }
                }

            }


            //Clean up the last underscore and remove spaces
            int lastUnderscore = documentFilename.LastIndexOf('_');
            // Each part ends with "_", so "1234_" + "Lease_" is "1234_Lease_" and cutting at the
            // last underscore gives "1234_Lease"; when the last part returns "" the cut falls on
            // the previous part's underscore instead.
            documentFilename = (lastUnderscore > -1 ? documentFilename.Substring(0, lastUnderscore) : documentFilename);
            // An empty part such as a blank attorney still adds "_", and this replace merges the
            // resulting "__" into one.
            documentFilename = documentFilename.Replace("__", "_");
            documentFilename = documentFilename.Replace(" ", "");

            return documentFilename;
        }

        /// <summary>
        /// Maps one configured option name to its value followed by separator; the config must
        /// already be loaded, and an option not listed in ADIROPTIONS throws.
        /// </summary>
        public string GetDocumentSubDirectory(UserViewModel uvm, string subDirField, MatterModel matterRecord, ContactModel contactRecord, int optionNumber, char separator = '\\')
        {
            bool hasMatter = true;

            //Confirm that the config options are allowed
            if (!documentConfig.ADIROPTIONS.Contains(subDirField))
            {
                string constructedPathError = "Document Directory Error: Unable to create the document directory path. Sub directory value " + subDirField + " is not a valid directoy path option. ";
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.INFO,
                    logLevelOfLogger = uvm.logLevel,
                    message = constructedPathError,
                    username = uvm.user.webUserID
                });
                throw new ArgumentException(constructedPathError);
            }

            // The ADIROPTIONS check runs first, so a blank option reaches this return only if the
            // list itself contains that blank value.
            if (string.IsNullOrWhiteSpace(subDirField))
            {
                return "";
            }
            else
            {
                //Sometimes no matter is assigned to a document
                if (matterRecord == null)
                {
                    hasMatter = false;
                };

                // For Matter, CaseNum and CaseCode a missing matter falls back to the contact's
                // name, number and class, so a contact record is required whenever there is no
                // matter.
                if (subDirField == "Matter")
                {
                    // A matter named "A/B: C" becomes "AB C", and the space is removed later by
                    // the path or file-name builder.
                    string m = (hasMatter ? Regex.Replace(matterRecord.matter, invalidChars, "") : Regex.Replace(contactRecord.calcLastNameFirstName, invalidChars, ""));
                    return (m + separator);
                }
                else if (subDirField == "CaseNum")
                {
                    string c = (hasMatter ? Regex.Replace(matterRecord.caseNum, invalidChars, "") : Regex.Replace(contactRecord.contactNum, invalidChars, ""));
                    return (c + separator);
                }
                else if (subDirField == "CaseCode")
                {
                    string c = (hasMatter ? Regex.Replace(matterRecord.caseCode, invalidChars, "") : Regex.Replace(contactRecord.contactClass, invalidChars, ""));
                    return (c + separator);
                }
                else if (subDirField == "Attorney")
                {
                    string a = (hasMatter ? Regex.Replace(matterRecord.attorney, invalidChars, "") : "");
                    return (a + separator);
                }
                else if (subDirField == "Operator")
                {
                    // Comes from the current user, not from the matter or contact, so it is filled
                    // in even when neither record exists.
                    string o = Regex.Replace(uvm.user.appOperator, invalidChars, "");
                    return (o + separator);
                }
                else if (subDirField == "LinkedNameID")
                {
                    if(hasMatter)
                    {
                        // A blank CNAMELINKTYPE falls back to "CLIENT".
                        string lt = (string.IsNullOrWhiteSpace(documentConfig.CNAMELINKTYPE) ? "CLIENT" : documentConfig.CNAMELINKTYPE);
                        // Throws when the matter has no contact of that link type; a result is
                        // cached per matter and link type.
                        ContactViewModel linkedContact = GetDocumentContactAssociatedToMatterFromCache(uvm, matterRecord.uid, lt);
                        string lc = Regex.Replace(linkedContact.contact.contactNum, invalidChars, "");
                        return (lc + separator);
                    } else
                    {
                        return "";
                    }
                }
                else if (subDirField == "LinkedLastFirst")
                {
                    if (hasMatter)
                    {
                        string lt = (string.IsNullOrWhiteSpace(documentConfig.CNAMELINKTYPE) ? "CLIENT" : documentConfig.CNAMELINKTYPE);
                        ContactViewModel linkedContact = GetDocumentContactAssociatedToMatterFromCache(uvm, matterRecord.uid, lt);

                        string lc = Regex.Replace(linkedContact.contact.calcLastNameFirstName, invalidChars, "");
                        return (lc + separator);
                    }
                    else
                    {
                        return "";
                    }
                }
                else if (subDirField == "FormID")
                {
                    return "";
                }
                else if (subDirField == "User-defined")
                {
                    // Without a matter only the separator is returned, which leaves an empty
                    // directory level or a lone underscore.
                    string ud = "";
                    if (matterRecord != null)
                    {
                        //Convert XSql into sql before calling the db
                        string[] allUserDefinedFields = documentConfig.AUSERDEFINED.ToArray();
                        // optionNumber picks the xSQL text by position, so AUSERDEFINED needs an
                        // entry at every index in use: 0 to 4 for directory parts and 5 to 9 for
                        // file-name parts.
                        string xsqlUserDefinedField = xSQLUtilities.ConvertXsqlToSql(allUserDefinedFields[optionNumber]);

                        ud = getUserDefinedData(uvm, xsqlUserDefinedField, matterRecord.uid, contactRecord);
                    }

                    return (ud + separator);
                }
                else if (subDirField == "User1")
                {
                    string dir = (hasMatter ? Regex.Replace(matterRecord.userCharacter1, invalidChars, "") : "");
                    return (dir + separator);
                }
                else if (subDirField == "User2")
                {
                    string dir = (hasMatter ? Regex.Replace(matterRecord.userCharacter2, invalidChars, "") : "");
                    return (dir + separator);
                }
                else if (subDirField == "User3")
                {
                    string dir = (hasMatter ? Regex.Replace(matterRecord.userCharacter3, invalidChars, "") : "");
                    return (dir + separator);
                }
                else if (subDirField == "User4")
                {
                    // Uses the value's ToString text with / and : removed; any spaces in it are
                    // dropped later by the callers.
                    string dir = (hasMatter ? Regex.Replace(matterRecord.userDate1.ToString(), invalidChars, "") : "");
                    return (dir + separator);
                }
                else return "";
            }

        }

        /// <summary>
        /// Doubles each single quote, so "a'b" becomes "a''b"; null passes through as null.
        /// </summary>
        private static string escapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads one value for a user-defined part by querying the table named before the first dot
        /// of convertedXSql; any failure is logged and gives "".
        /// </summary>
        private string getUserDefinedData(UserViewModel uvm, string convertedXSql, string matterUid, ContactModel contactRecord)
        {
            //Craft a query to get the needed data
            if (!string.IsNullOrWhiteSpace(matterUid))
            {
                try
                {

                    string separator = ".";
                    // For "Matters.F1" the table name is "Matters"; without a dot IndexOf returns
                    // -1, Substring throws, and the outer catch returns "".
                    string tableName = convertedXSql.Substring(0, convertedXSql.IndexOf(separator));
                    // The table map is looked up by the upper-cased name, and its DBTableName is
                    // used in FROM with the original name as the alias.
                    TableProperties tblMap = TableMap.GetTableMap(tableName.ToUpper());
                    string tableAlias =  (tblMap != null ? tblMap.DBTableName.ToUpper() : "" );
                    
                    if (tableAlias == "") return ""; //If table does not exist bail out

                    // For "Matters.F1" this builds "SELECT Matters.F1 FROM <DBTableName> Matters
                    // ", with the WHERE clause added after the switch.
                    string q = "SELECT " + convertedXSql + " FROM " + tableAlias + " " + tableName + " ";

                    string u3 = "";
                    // MATTERS filters on U_ID, NAMES filters by contact or by linked contact, and
                    // every other table filters its U_ID3 column by the matter uid.
                    switch (tableName.ToUpper())
                    {
                        case "MATTERS":
                            {
                                u3 = tableName + ".U_ID='" + escapeSqlLiteral(matterUid) + "'";
                                break;
                            }
                        case "NAMES":
                            {
                                TableProperties tblNAMES = TableMap.GetTableMap("Contact");

                                if (contactRecord == null)
                                {
                                    // With no contact, the Contact map's MATTERS join is appended
                                    // and the row is found through the cross-reference link type
                                    // and the matter uid.
                                    string inn = tblNAMES.joins["MATTERS"];
                                    TableProperties tblLink = TableMap.GetTableMap("XREF");
                                    string linkTypeDBField = MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB["type"];

                                    q += inn;
                                    u3 = tblLink.DBTableAlias + "." + linkTypeDBField + "= '" + escapeSqlLiteral(documentConfig.CNAMELINKTYPE) + "' AND MATTERS.U_ID = '" + escapeSqlLiteral(matterUid) + "'";
                                }
                                else
                                {
                                    // With a contact, only that contact's U_ID is matched, and no
                                    // join is added.
                                    u3 = " U_ID = '" + escapeSqlLiteral(contactRecord.uid) + "'";
                                }

                                break;
                            }
                        default:
                            {
                                u3 = tableName + ".U_ID3='" + escapeSqlLiteral(matterUid) + "'";
                                break;
                            }
                    }

                    // A single WHERE is added here, after any join text, so the join must not
                    // carry its own WHERE.
                    q += " WHERE " + u3 + " ";
                    //Makesure we are ok converting xsql to sql
                    if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(tableAlias))
                    {
                        // Reached when the text before the dot is blank, for example ".F1"; a
                        // blank alias already returned above.
                        string c = "Minor Error during creation of Document SubDir/FilePath. TableName / Alias mapping based on userdefined field failed " + convertedXSql + ". "
                            + "So the code will move on.  This is NOT a critical error. "
                            + q + ".  ";
                        log.Log(new LogValue()
                        {
                            logLevelOfMsg = LogLevel.INFO,
                            logLevelOfLogger = uvm.logLevel,
                            message = c,
                            username = uvm.user.webUserID
                        });

                        return "";
                    }

                    try
                    {
                        ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);
                        DataAccessLayer.Query.Common commandAbacus = new DataAccessLayer.Query.Common(connInfo);
                        List<Dictionary<string, string>> results;
                        // Runs the text query built above, with no parameter list, on the user's
                        // own connection.
                        results = commandAbacus.QueryAbacusDB(q);

                        if (results.Count > 0)
                        {
                            // Returns the first non-null column of the first row; a row whose
                            // columns are all null gives "".
                            foreach (KeyValuePair<string, string> k in results.FirstOrDefault())
                            {
                                string v = k.Value;
                                if (v != null)
                                {
                                    return v;
                                }
                            }
                        }

                        return "";

                    }
                    catch (Exception ex)
                    {
                        // Query failures are logged at ERROR and the method then falls through to
                        // the final return of "".
                        string c = "Minor Error during creation of Document SubDir/FilePath. SQL statement generated from user defined fields could not be used.  "
                            + "So the code will move on.  This is NOT a critical error. "
                            + q + ".  " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : "");

                        log.Log(new LogValue()
                        {
                            logLevelOfMsg = LogLevel.ERROR,
                            logLevelOfLogger = uvm.logLevel,
                            message = c,
                            username = uvm.user.webUserID,
                            ex = ex
                        });
                    }
                }
                catch (Exception ex)
                {

                    // Catches failures while building the query, such as a missing dot or a
                    // missing join key, and logs them at ERROR.
                    string c = "Minor Error during creation of Document SubDir/FilePath.  This is NOT a critical error.  " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : "");
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.ERROR,
                        logLevelOfLogger = uvm.logLevel,
                        message = c,
                        username = uvm.user.webUserID,
                        ex = ex
                    });
                }

            }
            return "";


        }


        /// <summary>
        /// Maps one file-name option to its value followed by separator; the three date and time
        /// formats are handled here and any other option goes to GetDocumentSubDirectory.
        /// </summary>
        public string GetDocumentFileNamePart(UserViewModel uvm, string subFileNameField, MatterModel matterRecord, ContactModel contactRecord, int optionNumber, char separator = '_')
        {
            //Confirm that the config options are allowed
            if (!documentConfig.AFILEOPTIONS.Contains(subFileNameField))
            {
                string constructedPathError = "Document File Name Error: Unable to create the document file name. File name value " + subFileNameField + " is not a valid file name option. ";
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.INFO,
                    logLevelOfLogger = uvm.logLevel,
                    message = constructedPathError,
                    username = uvm.user.webUserID
                });
                throw new ArgumentException(constructedPathError);
            }
            // As in GetDocumentSubDirectory, the AFILEOPTIONS check comes first, so a blank value
            // returns "" only if the list contains it.
            if (string.IsNullOrWhiteSpace(subFileNameField))
            {
                return "";
            }
            else
            {
                //Get a server time to use in the naming convention
                DateTime now = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC);

                // now is the database server time from the company's DB-to-UTC offset, not the web
                // server clock.
                if (subFileNameField == "MM-DD-YY")
                {
                    string fd = Regex.Replace(now.ToString("MM-dd-yy"), invalidChars, "");
                    return (fd + separator);
                }
                else if (subFileNameField == "YYYYMMDD")
                {
                    string fd = Regex.Replace(now.ToString("yyyyMMdd"), invalidChars, "");
                    return (fd + separator);
                }
                else if (subFileNameField == "HH:MM:SS")
                {
                    // The regex strips the colons, so a time of 14:05:09 becomes "140509_".
                    string fd = Regex.Replace(now.ToString("HH:mm:ss"), invalidChars, "");
                    return (fd + separator);
                }
                else
                {
                    // Passes '_' explicitly and calls the directory-part mapper, so a file-name
                    // option outside this method's three formats must also be listed in
                    // ADIROPTIONS or it throws there.
                    return GetDocumentSubDirectory(uvm, subFileNameField, matterRecord, contactRecord, optionNumber, '_');
                }
            }

        }

        /// <summary>
        /// Loads and parses DocumentConfigJSON from the FormsLib settings on the first call only;
        /// later calls return the stored object, even if the setting has changed since.
        /// </summary>
        public DocumentConfig GetDocumentConfig(UserViewModel uvm)
        {
            if (documentConfig == null)
            {
                //Get Lawsysini dict with lparam 'FormsLib'
                var iniDict = manageLawSysIni.GetFormsLibrarySettings(uvm);
                string documentConfigJSON = iniDict["DocumentConfigJSON"];
                //Parse json into object
                try
                {
                    // A parse failure is logged and rethrown as ArgumentException, and
                    // documentConfig stays null, so the next call tries to load the setting again.
                    documentConfig = JsonConvert.DeserializeObject<DocumentConfig>(documentConfigJSON);
                }
                catch (Exception ex)
                {
                    string constructedPathError = "JSON deserialization error: Unable to parse the document directory.  This is a configuration error.  Make sure the FormsLib setting in the LawSysIni is valid and the format has not changed."
                        + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : "");

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.ERROR,
                        logLevelOfLogger = uvm.logLevel,
                        message = constructedPathError,
                        username = uvm.user.webUserID,
                        ex = ex
                    });

                    throw new ArgumentException(constructedPathError);
                }
            }
            return documentConfig;
        }

        /// <summary>
        /// Replaces the stored configuration with one parsed from the given JSON, without reading
        /// the settings; later GetDocumentConfig calls return it.
        /// </summary>
        public DocumentConfig SetDocumentConfig(UserViewModel uvm, string documentConfigJSON)
        {

            try
            {
                documentConfig = JsonConvert.DeserializeObject<DocumentConfig>(documentConfigJSON);
            }
            catch (Exception ex)
            {
                string constructedPathError = "JSON deserialization error: Unable to parse the document directory.  This is a configuration error.  Make sure the FormsLib setting in the LawSysIni is valid and the format has not changed."
                    + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : "");

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = constructedPathError,
                    username = uvm.user.webUserID,
                    ex = ex
                });

                throw new ArgumentException(constructedPathError);
            }
            return documentConfig;
        }



        //Caching functions
        public MatterModel GetDocumentMatterFromCache(UserViewModel uvm, string matterUid)
        {
            // A blank uid returns null without caching, which callers treat as "no matter".
            if (string.IsNullOrWhiteSpace(matterUid)) return null;
            // The first request for a uid reads the matter, and later requests return the cached
            // object, so changes made to it during the life of this instance are not seen.
            if (!MatterList.ContainsKey(matterUid))
            {
                MatterModel matterRecord = manageMatters.GetMatterByUID(uvm, matterUid);
                if (matterRecord == null)
                {
                    string constructedPathError = "Matter Validation error: Matter does not exist.  ";
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.INFO,
                        logLevelOfLogger = uvm.logLevel,
                        message = constructedPathError,
                        username = uvm.user.webUserID
                    });
                    throw new ArgumentException(constructedPathError);
                }
                // Only found matters are cached; an unknown uid throws each time it is requested.
                MatterList[matterUid] = matterRecord;
                return matterRecord;
            }
            else
                return matterList[matterUid];
        }

        public ContactModel GetDocumentContactFromCache(UserViewModel uvm, string contactUid)
        {
            // Same cache pattern as the matter lookup: blank gives null, an unknown uid throws,
            // and a found contact is cached by uid.
            if (string.IsNullOrWhiteSpace(contactUid)) return null;
            if (!ContactList.ContainsKey(contactUid))
            {
                ContactModel contactRecord = manageContacts.GetContactByUid(uvm, contactUid);
                if (contactRecord == null)
                {
                    string constructedPathError = "Contact Validation error: Contact does not exist.  ";
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.INFO,
                        logLevelOfLogger = uvm.logLevel,
                        message = constructedPathError,
                        username = uvm.user.webUserID
                    });
                    throw new ArgumentException(constructedPathError);
                }
                ContactList[contactUid] = contactRecord;
                return contactRecord;
            }
            else
                return contactList[contactUid];

        }

        /// <summary>
        /// Returns the first contact linked to the matter with the given link type, caching it
        /// under "matterUid|linkType"; throws when there is none.
        /// </summary>
        public ContactViewModel GetDocumentContactAssociatedToMatterFromCache(UserViewModel uvm, string matterUid, string linkType)
        {
            // The key joins both values, so one matter can have separate cached entries for
            // different link types.
            if (!AssociatedContactListByMatter.ContainsKey(matterUid + "|" + linkType))
            {
                IManageContactViewModels manageContactViewModels = new ManageContactViewModels();
                ContactViewModel contactViewModel = manageContactViewModels.GetContactViewModelByMatterUIDAndLinkType(uvm, matterUid, linkType, null).FirstOrDefault();
                if (contactViewModel == null)
                {
                    string constructedPathError = "Contact Validation error: Contact does not exist for matter uid " + matterUid + " and link type " + linkType + ".  ";
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.INFO,
                        logLevelOfLogger = uvm.logLevel,
                        message = constructedPathError,
                        username = uvm.user.webUserID
                    });
                    throw new ArgumentException(constructedPathError);
                }
                AssociatedContactListByMatter[matterUid + "|" + linkType] = contactViewModel;
                return contactViewModel;
            }
            else
                return AssociatedContactListByMatter[matterUid + "|" + linkType];
        }
    }
}
