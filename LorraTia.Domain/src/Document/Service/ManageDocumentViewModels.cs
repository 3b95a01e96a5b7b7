/*
 * Assembles DocumentViewModel objects. Each one pairs a DocumentModel from the document service
 * with ExtraFields, which resolve its where, type and status codes against law-code lookups and
 * its contactUid and matterUid against contact and matter records. The three list methods fetch
 * the documents first, load all three law-code types in one call and load contacts and matters in
 * bulk, then match each document in memory. The single-document methods make one lookup call per
 * field instead. The services are created as field initializers, so each ManageDocumentViewModels
 * instance builds its own set.
 */
namespace LorraTia.Domain.Document.Service
{
    using System.Collections.Generic;
    using System.Linq;
    using LorraTia.Domain.Contact.Model;
    using LorraTia.Common.Models;
    using LawCode.Model;
    using Matter.Model;
    using LawCode.Service;
    using LorraTia.Domain.Contact.Service;
    using LorraTia.Domain.Document.Model;
    using LorraTia.Domain.User.Model;
    using LorraTia.Domain.Matter.Service;

    public class ManageDocumentViewModels : IManageDocumentViewModels
    {
        /// <summary>
        /// These are created directly rather than passed in, so they are built whenever this class
        /// is instantiated and cannot be replaced from outside.
        /// </summary>
        IManageDocuments manageDocuments = new ManageDocuments();
        IManageLawCodeClientPortalViewModel manageLawCodeClientPortalViewModel = new ManageLawCodeClientPortalViewModel();
        IManageContacts manageContacts = new ManageContacts();
        IManageMatters manageMatters = new ManageMatters();

        /// <summary>
        /// returns a list of DocumentViewModels for a given user fully populated
        /// as per the paging
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="paging"></param>
        /// <returns>Returns a list of populated DocumentViewModels</returns>
        public List<DocumentViewModel> GetDocumentViewModel(UserViewModel uvm, Paging paging)
        {
            List<Document.Model.DocumentModel> documentList = this.manageDocuments.GetDocuments(uvm, paging);
            List<DocumentViewModel> documentViewList = new List<DocumentViewModel>();

            // Requesting the three code types together returns one flat list. Each entry is a
            // dictionary that must contain "codeType" and "code" keys, because the indexers used
            // below throw KeyNotFoundException otherwise.
            List<string> codeTypeList = new List<string>();
            codeTypeList.Add("WHERE");
            codeTypeList.Add("DOC_TYPE");
            codeTypeList.Add("DOC_STATUS");
            List<Dictionary<string, string>> lawCodeViewModelsList = this.manageLawCodeClientPortalViewModel.GetLawCodeViewModelByCodeType(uvm, codeTypeList);

            // Separate Paging objects narrow the contact and matter queries to the uids referenced
            // by the documents in documentList.
            Paging contactPaging = new Paging();
            contactPaging.complexFilters = new List<complexFilter>();
            Paging matterPaging = new Paging();
            matterPaging.complexFilters = new List<complexFilter>();

            // One filter per document is added to each list, so both lists always have the same
            // count. Duplicate or null uids are added as they are.
            foreach (Document.Model.DocumentModel dModel in documentList)
            {
                contactPaging.complexFilters.Add(new complexFilter
                {
                    caseSensitive = true,
                    connector = "OR",
                    fieldName = "uid",
                    operation = "=",
                    filterValue = dModel.contactUid
                });

                matterPaging.complexFilters.Add(new complexFilter
                {
                    caseSensitive = true,
                    connector = "OR",
                    fieldName = "uid",
                    operation = "=",
                    filterValue = dModel.matterUid
                });
            }

            // The filters are chained with OR, and the last connector is cleared so that only the
            // links between filters carry OR. For example, three documents with contact uids a, b
            // and c give uid=a OR uid=b OR uid=c, with an empty final connector. Checking only the
            // contact count is enough because both lists grew together.
            if (contactPaging.complexFilters.Count > 0)
            {
                contactPaging.complexFilters[contactPaging.complexFilters.Count - 1].connector = string.Empty;
                matterPaging.complexFilters[matterPaging.complexFilters.Count - 1].connector = string.Empty;
            }
            else
            {
                // With no documents there is nothing to filter by, so null paging is passed to
                // GetContacts and GetMatters.
                contactPaging = null;
                matterPaging = null;
            }

            List<LorraTia.Domain.Contact.Model.ContactModel> contactModels = this.manageContacts.GetContacts(uvm, contactPaging);
            List<LorraTia.Domain.Matter.Model.MatterModel> matterModels = this.manageMatters.GetMatters(uvm, matterPaging);

            // Each document is matched in memory. FirstOrDefault yields null when a code, contact
            // or matter has no match, and the first entry when several match. String == is ordinal
            // and case-sensitive.
            foreach (Document.Model.DocumentModel dModel in documentList)
            {
                var newViewModel = new Document.Model.DocumentViewModel
                {
                    document = dModel,
                    extraFields = new ExtraFields
                    {
                        where = lawCodeViewModelsList.Where(lc => lc["codeType"] == "WHERE" && lc["code"] == dModel.where).FirstOrDefault(),
                        type = lawCodeViewModelsList.Where(lc => lc["codeType"] == "DOC_TYPE" && lc["code"] == dModel.type).FirstOrDefault(),
                        status = lawCodeViewModelsList.Where(lc => lc["codeType"] == "DOC_STATUS" && lc["code"] == dModel.status).FirstOrDefault(),
                        contact = contactModels.Where(c => c.uid == dModel.contactUid).FirstOrDefault(),
                        matter = matterModels.Where(m => m.uid == dModel.matterUid).FirstOrDefault()
                    }
                };

                documentViewList.Add(newViewModel);
            }

            return documentViewList;
        }

        /// <summary>
        /// Assembles view models the same way as GetDocumentViewModel, but the documents come from
        /// a docName lookup. Contacts and matters are fetched with null paging instead of a uid
        /// filter built from the documents.
        /// </summary>
        public List<DocumentViewModel> GetDocumentViewModelByDocName(UserViewModel uvm, string docName)
        {
            List<Document.Model.DocumentModel> documentList = this.manageDocuments.GetDocumentsByDocName(uvm, docName);
            List<DocumentViewModel> documentViewList = new List<DocumentViewModel>();

            List<string> codeTypeList = new List<string>();
            codeTypeList.Add("WHERE");
            codeTypeList.Add("DOC_TYPE");
            codeTypeList.Add("DOC_STATUS");
            List<Dictionary<string, string>> lawCodeViewModelsList = this.manageLawCodeClientPortalViewModel.GetLawCodeViewModelByCodeType(uvm, codeTypeList);

            List<LorraTia.Domain.Contact.Model.ContactModel> contactModels = this.manageContacts.GetContacts(uvm, null);
            List<LorraTia.Domain.Matter.Model.MatterModel> matterModels = this.manageMatters.GetMatters(uvm, null);

            foreach (Document.Model.DocumentModel dModel in documentList)
            {
                var newViewModel = new Document.Model.DocumentViewModel
                {
                    document = dModel,
                    extraFields = new ExtraFields
                    {
                        where = lawCodeViewModelsList.Where(lc => lc["codeType"] == "WHERE" && lc["code"] == dModel.where).FirstOrDefault(),
                        type = lawCodeViewModelsList.Where(lc => lc["codeType"] == "DOC_TYPE" && lc["code"] == dModel.type).FirstOrDefault(),
                        status = lawCodeViewModelsList.Where(lc => lc["codeType"] == "DOC_STATUS" && lc["code"] == dModel.status).FirstOrDefault(),
                        contact = contactModels.Where(c => c.uid == dModel.contactUid).FirstOrDefault(),
                        matter = matterModels.Where(m => m.uid == dModel.matterUid).FirstOrDefault()
                    }
                };

                documentViewList.Add(newViewModel);
            }

            return documentViewList;
        }

        /// <summary>
        /// Follows the same pattern, with documents selected by the fromDate and toDate strings,
        /// which are passed unparsed to the document service.
        /// </summary>
        public List<DocumentViewModel> GetDocumentsByDate(UserViewModel uvm, string fromDate, string toDate)
        {
            List<Document.Model.DocumentModel> documentList = this.manageDocuments.GetDocumentsByDate(uvm, fromDate, toDate);
            List<DocumentViewModel> documentViewList = new List<DocumentViewModel>();

            List<string> codeTypeList = new List<string>();
            codeTypeList.Add("WHERE");
            codeTypeList.Add("DOC_TYPE");
            codeTypeList.Add("DOC_STATUS");
            List<Dictionary<string, string>> lawCodeViewModelsList = this.manageLawCodeClientPortalViewModel.GetLawCodeViewModelByCodeType(uvm, codeTypeList);

            List<LorraTia.Domain.Contact.Model.ContactModel> contactModels = this.manageContacts.GetContacts(uvm, null);
            List<LorraTia.Domain.Matter.Model.MatterModel> matterModels = this.manageMatters.GetMatters(uvm, null);

            foreach (Document.Model.DocumentModel dModel in documentList)
            {
                var newViewModel = new Document.Model.DocumentViewModel
                {
                    document = dModel,
                    extraFields = new ExtraFields
                    {
                        where = lawCodeViewModelsList.Where(lc => lc["codeType"] == "WHERE" && lc["code"] == dModel.where).FirstOrDefault(),
                        type = lawCodeViewModelsList.Where(lc => lc["codeType"] == "DOC_TYPE" && lc["code"] == dModel.type).FirstOrDefault(),
                        status = lawCodeViewModelsList.Where(lc => lc["codeType"] == "DOC_STATUS" && lc["code"] == dModel.status).FirstOrDefault(),
                        contact = contactModels.Where(c => c.uid == dModel.contactUid).FirstOrDefault(),
                        matter = matterModels.Where(m => m.uid == dModel.matterUid).FirstOrDefault()
                    }
                };

                documentViewList.Add(newViewModel);
            }

            return documentViewList;
        }

        /// <summary>
        /// returns a specific DocumentViewModel for a given User fully populated
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="uid">the uid of the document to retreive</param>
        /// <returns>Returns the populated DocumentViewModel, or null if the document was not found</returns>
        public DocumentViewModel GetDocumentViewModelByUid(UserViewModel uvm, string uid)
        {
            Document.Model.DocumentModel documentModel = this.manageDocuments.GetDocumentByUid(uvm, uid);

            // A missing document returns null before any lookup is made.
            if (documentModel == null)
            {
                return null;
            }

            // Each of the five extra fields is a separate service call keyed by the document's own
            // code or uid, rather than a match against a preloaded list.
            var newViewModel = new Document.Model.DocumentViewModel
            {
                document = documentModel,
                extraFields = new ExtraFields
                {
                    where = manageLawCodeClientPortalViewModel.GetLawCodeViewModelByCodeTypeAndCode(uvm, "WHERE", documentModel.where),
                    type = manageLawCodeClientPortalViewModel.GetLawCodeViewModelByCodeTypeAndCode(uvm, "DOC_TYPE", documentModel.type),
                    status = manageLawCodeClientPortalViewModel.GetLawCodeViewModelByCodeTypeAndCode(uvm, "DOC_STATUS", documentModel.status),
                    contact = this.manageContacts.GetContactByUid(uvm, documentModel.contactUid),
                    matter = manageMatters.GetMatterByUID(uvm, documentModel.matterUid)
                }
            };

            return newViewModel;
        }

        /// <summary>
        /// Builds a view model around the document from CreateDefaultDocument and resolves its
        /// codes, contact and matter one field at a time, as GetDocumentViewModelByUid does. Unlike
        /// that method, it reads the document's fields without checking it for null.
        /// </summary>
        public DocumentViewModel CreateDefaultDocumentViewModel(UserViewModel uvm)
        {
            Document.Model.DocumentModel documentModel = this.manageDocuments.CreateDefaultDocument(uvm);
            // ExtraFields is created empty and then filled one property at a time.
            Document.Model.DocumentViewModel documentViewModel = new DocumentViewModel { document = documentModel, extraFields = new ExtraFields() };
            documentViewModel.extraFields.where = this.manageLawCodeClientPortalViewModel.GetLawCodeViewModelByCodeTypeAndCode(uvm, "WHERE", documentModel.@where);
            documentViewModel.extraFields.type = this.manageLawCodeClientPortalViewModel.GetLawCodeViewModelByCodeTypeAndCode(uvm, "DOC_TYPE", documentModel.type);
            documentViewModel.extraFields.status = this.manageLawCodeClientPortalViewModel.GetLawCodeViewModelByCodeTypeAndCode(uvm, "DOC_STATUS", documentModel.status);
            documentViewModel.extraFields.contact = this.manageContacts.GetContactByUid(uvm, documentModel.contactUid);
            documentViewModel.extraFields.matter = this.manageMatters.GetMatterByUID(uvm, documentModel.matterUid);
            return documentViewModel;
        }
    }
}
