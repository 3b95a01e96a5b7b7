/*
 * Declares the contact lookups that return rows as string-keyed dictionaries instead of typed
 * models, each taking the caller's UserViewModel. Several members also receive a JSResponse whose
 * type parameter matches their own return type.
 */
using LorraTia.Domain.User.Model;
using LorraTia.Common.Models;
using System.Collections.Generic;

namespace LorraTia.Domain.Contact.Service
{
    public interface IManageContactClientPortalViewModel
    {
        List<Dictionary<string, string>> GetContactClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr);
        Dictionary<string, string> GetContactClientPortalViewModelByUid(UserViewModel uvm, string contactUid);
        Dictionary<string, string> GetContactClientPortalViewModelFirstContact(UserViewModel uvm);
        Dictionary<string, string> GetContactClientPortalViewModelByContactnum(UserViewModel uvm, string casenum, JSResponse<Dictionary<string, string>> jsr);
        /// <summary>
        /// Has exactly the same parameters as the method above, so callers can switch between the
        /// two without other changes.
        /// </summary>
        Dictionary<string, string> GetContactClientPortalViewModelByContactnum_NoRestrictions(UserViewModel uvm, string casenum, JSResponse<Dictionary<string, string>> jsr);
        /// <summary>
        /// useLawQueryRestrictions defaults to true, so callers that leave it out pass true.
        /// </summary>
        List<Dictionary<string, string>> GetContactOladdinViewModelwPaging(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr, bool useLawQueryRestrictions = true);




    }
}
