/*
 * Wraps contacts from ManageContacts in ContactViewModel objects, one per contact in the order
 * returned. The matter-based methods first fetch a page of contacts and then keep only those that
 * have a cross-reference to the given matter, and optionally to a given link type. They do this by
 * joining in memory with the cross-reference rows loaded for those same contacts. Because of this,
 * filtering happens after paging, and a page can hold fewer contacts than the page size.
 */
using System.Collections.Generic;
using System.Linq;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Contact;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.Contact.Service;

namespace LorraTia.Domain.Contact.Service
{
    public class ManageContactViewModels : IManageContactViewModels
    {
        /// <summary>
        /// Collaborators are created per instance with concrete implementations rather than
        /// injected.
        /// </summary>
        private IManageContacts manageContacts = new ManageContacts();
        private LorraTia.Domain.Matter.Service.IManageMatters manageMatters = new LorraTia.Domain.Matter.Service.ManageMatters();
        private LorraTia.Domain.MatterToContactxRef.Service.IManageMatterToContactxRefs manageMatterToContactxRefs = new LorraTia.Domain.MatterToContactxRef.Service.ManageMatterToContactxRefs();

        /// <summary>
        /// Copies each ContactModel into a new view model; an empty contact list gives an empty
        /// result.
        /// </summary>
        public List<ContactViewModel> GetContactViewModel(UserViewModel uvm, Paging paging)
        {
            List<ContactModel> contactModels = manageContacts.GetContacts(uvm, paging);
            List<ContactViewModel> contactViewModels = new List<ContactViewModel>();
            foreach (var model in contactModels)
            {
                var cvm = new ContactViewModel
                {
                    contact = model
                };
                contactViewModels.Add(cvm);
            }
            return contactViewModels;
        }
        public List<ContactViewModel> GetContactViewModelByName(UserViewModel uvm, string name)
        {
            List<ContactModel> contactModels = manageContacts.GetContactsByName(uvm, name);
            List<ContactViewModel> contactViewModels = new List<ContactViewModel>();
            foreach (var model in contactModels)
            {
                var cvm = new ContactViewModel
                {
                    contact = model
                };
                contactViewModels.Add(cvm);
            }

            return contactViewModels;
        }
        /// <summary>
        /// The Contactid argument is passed to the contact-number lookup, so callers must pass a
        /// contact number.
        /// </summary>
        public List<ContactViewModel> GetContactViewModelByContactId(UserViewModel uvm, string Contactid)
        {
            List<ContactModel> contactModels = manageContacts.GetContactByContactNum(uvm, Contactid);
            List<ContactViewModel> contactViewModels = new List<ContactViewModel>();
            foreach (var model in contactModels)
            {
                var cvm = new ContactViewModel
                {
                    contact = model
                };
                contactViewModels.Add(cvm);
            }
            return contactViewModels;
        }
        /// <summary>
        /// Only contacts in the page chosen by paging are considered; contacts linked to the matter
        /// but outside that page are not returned.
        /// </summary>
        public List<ContactViewModel> GetContactViewModelByMatterUID(UserViewModel uvm, string matterUID, Paging paging)
        {
            List<ContactModel> contactList = manageContacts.GetContacts(uvm, paging);
            // Cross-references are loaded only for the fetched contacts, so the join below never
            // sees links of other contacts.
            var matterToContactxRefs = manageMatterToContactxRefs.GetMatterToContactxRefsByContactUIDs(uvm, contactList);

            // Pairs each contact with each of its cross-reference rows for matterUID; a contact
            // with two such rows appears twice here.
            var innerJoin =
            from c in contactList
            join x in matterToContactxRefs
            on c.uid equals x.contactuid
            where c.uid == x.contactuid && x.matteruid == matterUID
            select new { c, x };

            // Grouping by contact uid collapses those duplicates, so two links to the same matter
            // yield one group for that contact.
            var uniqueJoin = innerJoin
                        .GroupBy(l => l.c.uid)
                        .Select(cl => new
                        {
                            uid = cl.Key,
                            items = cl.Select(
                                lj => lj.c).ToList(),
                        }
            );

            // Joining back to contactList keeps the original contact order and yields one view
            // model per matching contact.
            var joinMatters = from c in contactList
                              join u in uniqueJoin on c.uid equals u.uid
                              select new ContactViewModel
                              {
                                  contact = c
                              };

            return joinMatters.ToList();

        }

        /// <summary>
        /// Same as the matter filter, but a cross-reference counts only when its type equals
        /// linkType exactly, using ordinal, case-sensitive string equality.
        /// </summary>
        public List<ContactViewModel> GetContactViewModelByMatterUIDAndLinkType(UserViewModel uvm, string matterUID, string linkType, Paging paging)
        {
            List<ContactModel> contactList = manageContacts.GetContacts(uvm, paging);
            var matterToContactxRefs = manageMatterToContactxRefs.GetMatterToContactxRefsByContactUIDs(uvm, contactList);

            var innerJoin =
            from c in contactList
            join x in matterToContactxRefs
            on c.uid equals x.contactuid
            where c.uid == x.contactuid && x.matteruid == matterUID && x.type == linkType
            select new { c, x };

            // Groups by uid so that a contact with several matching links of this type is still
            // returned once.
            var uniqueJoin = innerJoin
                        .GroupBy(l => l.c.uid)
                        .Select(cl => new
                        {
                            uid = cl.Key,
                            items = cl.Select(
                                lj => lj.c).ToList(),
                        }
            );

            var joinMatters = from c in contactList
                              join u in uniqueJoin on c.uid equals u.uid
                              select new ContactViewModel
                              {
                                  contact = c
                              };

            return joinMatters.ToList();
        }

    }

}
