/*
 * Declares contact reads, creation of a default contact, saves, patches and deletion, each taking
 * the caller's UserViewModel. Save and patch each come as an overload pair in which the second
 * adds a uid string. Every save and patch returns a ContactModel and also receives a
 * JSResponse<ContactModel>.
 */
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Common.Models;
using System.Collections.Generic;

namespace LorraTia.Domain.Contact.Service
{
    public interface IManageContacts
    {
        List<ContactModel> GetContacts(UserViewModel uvm, Paging paging);
        List<ContactModel> GetContacts_NoRestrictions(UserViewModel uvm, Paging paging);

        List<ContactModel> GetContactsByName(UserViewModel uvm, string name);
        /// <summary>
        /// Returns a list even though it takes a single contact number.
        /// </summary>
        List<ContactModel> GetContactByContactNum(UserViewModel uvm, string contactNum);
        ContactModel GetContactByUid(UserViewModel uvm, string uid);
        ContactModel GetContactByUid_NoRestrictions(UserViewModel uvm, string uid);


        ContactModel CreateDefaultContact(UserViewModel uvm);
        ContactInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm);

        ContactModel SaveContact(UserViewModel uvm, ContactInsertUpdateModel model, JSResponse<ContactModel> jsr);
        ContactModel SaveContact(UserViewModel uvm, string uid, ContactInsertUpdateModel model, JSResponse<ContactModel> jsr);
        /// <summary>
        /// Patches take a ContactCustomFieldModel, not the ContactInsertUpdateModel that
        /// SaveContact takes.
        /// </summary>
        ContactModel PatchContact(UserViewModel uvm, ContactCustomFieldModel insertModel, JSResponse<ContactModel> jsr);
        ContactModel PatchContact(UserViewModel uvm, string uid, ContactCustomFieldModel updateModel, JSResponse<ContactModel> jsr);
        /// <summary>
        /// Reports the outcome only as a bool and receives no JSResponse, unlike the saves and
        /// patches.
        /// </summary>
        bool DeleteContact(UserViewModel uvm, string uid);

    }
}
