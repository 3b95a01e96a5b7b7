using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common;
using LorraTia.Domain.Document.Service;
using LorraTia.Domain.Event.Service;
using LorraTia.Domain.LawNote.Service;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.UserClient.Model;
using System.Collections.Generic;


namespace LorraTia.Domain.UserClient.Service
{
    /// <summary>
    /// Returns data when the db query is done for User to use with UserClient as Model.
    /// </summary>
    public class ManageUserClientClientPortalViewModel : IManageUserClientClientPortalViewModel
    {
        IManageUserViewModels manageUserViewModels = new User.Service.ManageUserViewModels();

        /// <summary>
        /// Formulates and executes db query that has all rows that the user is permitted to view for the UserClient ClientPortal
        /// The view model is used for display in the CP.
        ///  
        /// </summary>
        /// <param name="uvm"></param>
        /// <returns>dictionary row that represents backend name and backend data based upon the view model</returns>
        public List<Dictionary<string, string>> GetUserClientClientPortalViewModel(UserViewModel uvm, Paging paging)
        {            
            SelectStmt stmt = new SelectStmt();
            ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            ViewSql viewSql = UserClientClientPortalViewModelMap.GetModelMap_ForList();

            // Select, From, restrictions and paging must be built in this order, because each step
            // adds to the same stmt.
            SelectGenerateWithPaging.GenerateSelect(stmt, viewSql);

            //calculated fields
            stmt.Select += ", '' as calcFirstNameLastName, '' as calcLastNameFirstName ";
            stmt.Select += ", 'UserClient' as calcUserType ";


            SelectGenerateWithPaging.GenerateFrom(stmt, viewSql);

            // Adds the rows-the-user-may-view restriction keyed on "pk" before paging is applied,
            // so page sizes and counts reflect only permitted rows.
            DomainCommon.CreateRestrictions(uvm, viewSql, stmt, "pk");

            //filtering on calculated columns need to be done in this special way
            SelectStmt filterStmt = UserClientModelMap.processFiltersOnCalcFields(uvm, paging);
            SelectGenerateWithPaging.GeneratePaging(stmt, viewSql, filterStmt, paging);


            //execute the query against the backend system and load up the resultSet
            LorraTia.DataAccessLayer.Query.Common queryCommon = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sql = stmt.GetSQL();
            List<Dictionary<string, string>> resultSet = queryCommon.QueryAbacusDB(sql, stmt.paramList);


            //Loop through the result set and replace the aliased names with the calculated names
            foreach (var row in resultSet)
            {
                // Trims each part and then the whole, so "Ann" with an empty last name gives "Ann"
                // and not "Ann ".
                row["calcFirstNameLastName"] = (row["firstName"].Trim() + " " + row["lastName"].Trim()).Trim();
                // A blank first name gives just the last name. Otherwise the result is "Smith,
                // Ann". Both keys must be present in every row, or the indexer throws.
                row["calcLastNameFirstName"] = string.IsNullOrWhiteSpace(row["firstName"]) ? row["lastName"].Trim() : row["lastName"].Trim() + ", " + row["firstName"].Trim() ;
            }

            if (paging != null)
            {
                // Rewrites stmt into a count query that reuses the same paramList. The page query
                // above must therefore run first.
                SelectGenerateWithPaging.GetRecordCount(stmt);

                string sqlRecordCount = stmt.GetSQL();

                // Sets totalRecordCount only when paging is supplied. A null paging skips the
                // count query.
                int totRecordCount = queryCommon.ScalarQueryAbacusDB<int>(sqlRecordCount, stmt.paramList);

                paging.totalRecordCount = totRecordCount;
            }


            return resultSet;
        }

        /// <summary>
        /// This method assumes that the JS has the correct webUserID (userClient.webUserID), 
        /// clientAccessURL info.
        /// It throws an ArgumentException if the login does not exist as a user client.
        /// </summary>
        /// <param name="uvm"></param>
        /// <returns></returns>
        public Dictionary<string, List<Dictionary<string, string>>> GetUserClientData(UserViewModel uvm)
        {
            //store all the records from all the queries
            Dictionary<string, List<Dictionary<string, string>>> data = new Dictionary<string, List<Dictionary<string, string>>>();

            // Resolves the portal login first, since every query below is scoped by that client's
            // contactUid.
            IManageUserClients manageUserClient = new ManageUserClients();

            //get login from userClient 
            Model.UserClientModel userClientLogin = manageUserClient.GetUserClientByLogin(uvm);

            if (userClientLogin == null)
            {
                // Throws instead of returning empty data, so a token for a non-client account
                // never reaches the contact-scoped queries.
                throw new System.ArgumentException("User not found.  Account used to create token does not exist as a User Client. " + uvm.user.webUserID);
            }

            //get the contactUid for all the queries
            string contactUid = userClientLogin.contactUid;

            IManageUserViewModels manageUserViewModelsForSecurity = new User.Service.ManageUserViewModels();
            // Must run before the isView checks below. userAuthorization is indexed directly, so a
            // missing "Event", "Document" or "LawNote" key throws.
            manageUserViewModelsForSecurity.ProcessZalsaLixSecurity(uvm);

            //calendarEvent
            List<Dictionary<string, string>> eventVms;
            if (uvm.userAuthorization["Event"].isView)
            {
                IManageEventClientPortalViewModel manageEventClientPortalViewModel = new Event.Service.ManageEventClientPortalViewModel();
                eventVms = manageEventClientPortalViewModel.GetEventUCPVMByContactUidAndCpShare(uvm, contactUid);
            }
            else eventVms = null;

            //documents
            List < Dictionary<string, string>> documentVms;
            if (uvm.userAuthorization["Document"].isView)
            {
                IManageDocumentClientPortalViewModel manageDocumentClientPortalViewModel = new Document.Service.ManageDocumentClientPortalViewModel();
                documentVms = manageDocumentClientPortalViewModel.GetDocumentUCPVMByContactUidAndCpShare(uvm, contactUid);
            }
            else documentVms = null;

            //LawNote
            List<Dictionary<string, string>> lawNoteVms;
            if (uvm.userAuthorization["LawNote"].isView)
            {
                IManageLawNoteClientPortalViewModel manageLawNoteClientPortalViewModel = new LawNote.Service.ManageLawNoteClientPortalViewModel();
                lawNoteVms = manageLawNoteClientPortalViewModel.GetLawNoteUCPVMByContactUidAndCpShare(uvm, contactUid);
            }
            else lawNoteVms = null;

            //matters
            IManageMatterClientPortalViewModel manageMatterClientPortalViewModel = new Matter.Service.ManageMatterClientPortalViewModel();
            // Matters are fetched without a permission check. Any errors land in this local
            // jsResponse and are not returned to the caller.
            JSResponse<List<Dictionary<string, string>>> jsResponse = new JSResponse<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> matterVms = manageMatterClientPortalViewModel.GetMatterUCPVMByContactUidAndCpShare(uvm, contactUid, jsResponse);

            //contact; get the contact for the name
            Contact.Service.IManageContactClientPortalViewModel manageContactClientPortalViewModel = new Contact.Service.ManageContactClientPortalViewModel();
            List<Dictionary<string, string>> contactVms = new List<Dictionary<string, string>>();
            Dictionary<string, string> contactVm = manageContactClientPortalViewModel.GetContactClientPortalViewModelByUid(uvm, contactUid);
            // Always a one-element list, which may contain null if the lookup finds nothing.
            contactVms.Add(contactVm);

            //Add the results to the data package
            data.Add("calendarEvent", eventVms);
            data.Add("matters", matterVms);
            data.Add("documents", documentVms);
            data.Add("lawNotes", lawNoteVms);
            data.Add("contacts", contactVms);

            return data;
        }


    }
}
