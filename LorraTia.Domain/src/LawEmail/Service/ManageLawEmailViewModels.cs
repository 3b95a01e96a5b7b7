/*
 * Wraps LawEmailModel records from IManageLawEmails into LawEmailViewModel objects. Each one
 * carries the matching contact and matter in extraFields. Every lookup method first fetches the
 * emails, then the caller's full contact and matter lists via GetContacts and GetMatters with a
 * null second argument. Each email is then paired by comparing its contactUid and matterUid
 * against those lists. The by-case and by-contact lists pass a null result from the email service
 * straight back as null.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.LawLink.Service;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.LawEmail.Model;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Domain.LawLink.Model;

namespace LorraTia.Domain.LawEmail.Service
{
    public class ManageLawEmailViewModels : IManageLawEmailViewModels
    {
        /// <summary>
        /// Each instance builds its own concrete services in field initializers, so no
        /// implementation can be supplied from outside.
        /// </summary>
        private IManageLawEmails manageLawEmails = new ManageLawEmails();
        private IManageLawLinkViewModels manageLawLinkViewModels = new ManageLawLinkViewModels();
        private IManageContacts manageContacts = new ManageContacts();
        private IManageMatters manageMatters = new ManageMatters();

        public List<LawEmailViewModel> GetLawEmailViewModel(UserViewModel uvm, Paging paging)
        {
            // paging reaches only the email query; the contact and matter lists below are fetched
            // whole, whatever the page size.
            var lawEmails = manageLawEmails.GetLawEmails(uvm, paging);

            var timeEntry = new List<LawEmailViewModel>();
            var contacts = manageContacts.GetContacts(uvm, null);
            var matters = manageMatters.GetMatters(uvm, null);

            foreach (var email in lawEmails)
            {

                var timeEntryViewModel = new LawEmailViewModel
                {
                    lawEmail = email,
                    extraFields = new ExtraFields { contact = contacts.Where(c => c.uid == email.contactUid).FirstOrDefault(), matter = matters.Where(m => m.uid == email.matterUid).FirstOrDefault() }
                };

                timeEntry.Add(timeEntryViewModel);
            }
            return timeEntry;
        }
        public List<LawEmailViewModel> GetLawEmailViewModelByCaseNum(UserViewModel uvm, string caseNum)
        {
            var timeEntries = manageLawEmails.GetLawEmailsByCaseNum(uvm, caseNum);
            // Passing null through keeps a null service result distinct from an empty list, which
            // yields an empty view-model list.
            if (timeEntries != null)
            {
                var timeEntry = new List<LawEmailViewModel>();
                var contacts = manageContacts.GetContacts(uvm, null);
                var matters = manageMatters.GetMatters(uvm, null);

                foreach (var email in timeEntries)
                {
                    var timeEntryViewModel = new LawEmailViewModel
                    {
                        lawEmail = email,
                        extraFields = new ExtraFields { contact = contacts.Where(c => c.uid == email.contactUid).FirstOrDefault(), matter = matters.Where(m => m.uid == email.matterUid).FirstOrDefault() }
                    };

                    timeEntry.Add(timeEntryViewModel);
                }
                return timeEntry;
            }
            else
                return null;
        }
        public List<LawEmailViewModel> GetLawEmailViewModelByContactNum(UserViewModel uvm, string contactNum)
        {
            var TimeEntries = manageLawEmails.GetLawEmailsByContactNum(uvm, contactNum);
            if (TimeEntries != null)
            {
                var timeEntry = new List<LawEmailViewModel>();
                var contacts = manageContacts.GetContacts(uvm, null);
                var matters = manageMatters.GetMatters(uvm, null);

                foreach (var email in TimeEntries)
                {
                    var timeEntryViewModel = new LawEmailViewModel
                    {
                        lawEmail = email,
                        extraFields = new ExtraFields { contact = contacts.Where(c => c.uid == email.contactUid).FirstOrDefault(), matter = matters.Where(m => m.uid == email.matterUid).FirstOrDefault() }
                    };

                    timeEntry.Add(timeEntryViewModel);
                }
                return timeEntry;
            }
            else
                return null;
        }

        public LawEmailViewModel GetLawEmailViewModelByUid(UserViewModel uvm, string uid)
        {
            var TimeEntry = manageLawEmails.GetLawEmailByUid(uvm, uid);
            // Contacts and matters are loaded before the null check below, so they are fetched
            // even when no email has this uid.
            var contacts = manageContacts.GetContacts(uvm, null);
            var matters = manageMatters.GetMatters(uvm, null);

            if (TimeEntry == null)
            {
                return null;
            }
            else
            {
                var timeEntryViewModel = new LawEmailViewModel
                {
                    lawEmail = TimeEntry,
                    extraFields = new ExtraFields { contact = contacts.Where(c => c.uid == TimeEntry.contactUid).FirstOrDefault(), matter = matters.Where(m => m.uid == TimeEntry.matterUid).FirstOrDefault() }
                };

                return timeEntryViewModel;
            }
        }

        /// <summary>
        /// Only lawEmail is set; extraFields keeps whatever LawEmailViewModel gives it by default,
        /// as no contact or matter is looked up.
        /// </summary>
        public LawEmailViewModel CreateDefaultLawEmailViewModel(UserViewModel uvm)
        {

            var lawEmail = manageLawEmails.CreateDefaultLawEmail(uvm);
            var timeEntryViewModel = new LawEmailViewModel
            {
                lawEmail = lawEmail
            };
            return timeEntryViewModel;

        }
    }
}
