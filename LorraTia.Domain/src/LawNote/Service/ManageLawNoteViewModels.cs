/*
 * Assembles law-note view models by pairing each note with its related records. Each of the three
 * read methods first loads the NOTETYPE law codes and the user's contacts and matters, then
 * fetches the notes and looks up each note's code, contact and matter in those lists in memory.
 * Lookups use exact string equality with FirstOrDefault. A note whose type, contactUid or
 * matterUid has no match therefore gets null for that part rather than an error.
 */
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.LawCode.Service;
using LorraTia.Domain.LawLink.Service;
using LorraTia.Domain.LawNote.Model;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using LorraTia.Common.Models;
using System.Linq;

namespace LorraTia.Domain.LawNote.Service
{
    /// <summary>
    /// Creates its own service instances as fields, so each object works with concrete
    /// ManageLawNotes, ManageContacts, ManageMatters and law-code services rather than injected
    /// ones.
    /// </summary>
    public class ManageLawNoteViewModels : IManageLawNoteViewModels
    {
        private IManageLawNotes manageLawNotes = new ManageLawNotes();
        private IManageLawLinkViewModels manageLawLinkViewModels = new ManageLawLinkViewModels();
        private IManageLawCodeClientPortalViewModel manageLawCodeClientPortalViewModels = new ManageLawCodeClientPortalViewModel();
        private IManageContacts manageContacts = new ManageContacts();
        private IManageMatters manageMatters = new ManageMatters();

        public List<LawNoteViewModel> GetLawNoteViewModel(UserViewModel uvm, Paging paging)
        {
            string codeType = "NOTETYPE";

            List<Dictionary<string, string>> noteCodeSet = manageLawCodeClientPortalViewModels.GetLawCodeViewModelByCodeType(uvm, codeType);
            // Contacts and matters are fetched once per call, independent of paging, and joined
            // below. Each note scans both lists, so the work grows with notes times contacts plus
            // notes times matters.
            List<ContactModel> contactModels = manageContacts.GetContacts(uvm, null);
            List<MatterModel> matterModels = manageMatters.GetMatters(uvm, null);
            List<LawNoteModel> lawNoteModels = manageLawNotes.GetLawNotes(uvm, paging);

            // A null note list is passed through as null rather than turned into an empty list.
            // lc["code"] uses the dictionary indexer, so a code entry without a "code" key throws
            // KeyNotFoundException instead of being skipped.
            return (lawNoteModels == null) ? null : lawNoteModels.Select(
                    ct => new LawNoteViewModel
                    {
                        lawNote = ct,
                        extraFields = new ExtraFields
                        {
                            note = noteCodeSet.Where(lc => lc["code"] == ct.type).FirstOrDefault(),
                            contact = contactModels.Where(c => c.uid == ct.contactUid).FirstOrDefault(),
                            matter = matterModels.Where(m => m.uid == ct.matterUid).FirstOrDefault()
                        }
                    }).ToList<LawNoteViewModel>(); ;
        }
        /// <summary>
        /// Uses the same in-memory join as GetLawNoteViewModel, but the notes come filtered by type
        /// from GetLawNotesByType, and no paging is applied.
        /// </summary>
        public List<LawNoteViewModel> GetLawNoteViewModelByType(UserViewModel uvm, string type)
        {
            string codeType = "NOTETYPE";

            List<Dictionary<string, string>> noteCodeSet = manageLawCodeClientPortalViewModels.GetLawCodeViewModelByCodeType(uvm, codeType);
            List<ContactModel> contactModels = manageContacts.GetContacts(uvm, null);
            List<MatterModel> matterModels = manageMatters.GetMatters(uvm, null);
            List<LawNoteModel> lawNoteModels = manageLawNotes.GetLawNotesByType(uvm, type);

            return (lawNoteModels == null) ? null : lawNoteModels.Select(
                    ct => new LawNoteViewModel
                    {
                        lawNote = ct,
                        extraFields = new ExtraFields
                        {
                            note = noteCodeSet.Where(lc => lc["code"] == ct.type).FirstOrDefault(),
                            contact = contactModels.Where(c => c.uid == ct.contactUid).FirstOrDefault(),
                            matter = matterModels.Where(m => m.uid == ct.matterUid).FirstOrDefault()
                        }
                    }).ToList<LawNoteViewModel>(); ;
        }

        public LawNoteViewModel GetLawNoteViewModelByUid(UserViewModel uvm, string uid)
        {
            string codeType = "NOTETYPE";

            List<Dictionary<string, string>> noteCodeSet = manageLawCodeClientPortalViewModels.GetLawCodeViewModelByCodeType(uvm, codeType);
            List<ContactModel> contactModels = manageContacts.GetContacts(uvm, null);
            List<MatterModel> matterModels = manageMatters.GetMatters(uvm, null);
            LawNoteModel lawNotes = manageLawNotes.GetLawNoteByUid(uvm, uid);

            // A missing note returns null before any view model is built, even though the codes,
            // contacts and matters have already been loaded.
            if (lawNotes == null)
                return null;

            LawNoteViewModel lawNoteViewModelFinal = new LawNoteViewModel
            {
                lawNote = lawNotes,
                extraFields = new ExtraFields
                {
                    note = noteCodeSet.Where(lc => lc["code"] == lawNotes.type).FirstOrDefault(),
                    contact = contactModels.Where(c => c.uid == lawNotes.contactUid).FirstOrDefault(),
                    matter = matterModels.Where(m => m.uid == lawNotes.matterUid).FirstOrDefault()
                }
            };
            return lawNoteViewModelFinal;
        }

        /// <summary>
        /// Builds the view model for a new, unsaved note from CreateDefaultLawNote. Unlike the read
        /// methods it loads no contact or matter lists. It fetches a single contact only when the
        /// default note carries a non-blank contactUid, and it leaves matter null.
        /// </summary>
        public LawNoteViewModel CreateDefaultLawNoteViewModel(UserViewModel uvm)
        {
            string codeType = "NOTETYPE";

            List<Dictionary<string, string>> noteCodeSet = manageLawCodeClientPortalViewModels.GetLawCodeViewModelByCodeType(uvm, codeType);

            LawNoteModel lawNoteModels = manageLawNotes.CreateDefaultLawNote(uvm);
            ContactModel contactModel = null;
            // The result of CreateDefaultLawNote is dereferenced without a null check, so this
            // method relies on it always returning a note.
            if (!string.IsNullOrWhiteSpace(lawNoteModels.contactUid))
            {
                contactModel = manageContacts.GetContactByUid(uvm, lawNoteModels.contactUid);
            }

            LawNoteViewModel lawNoteViewModelFinal = new LawNoteViewModel
            {
                lawNote = lawNoteModels,
                extraFields = new ExtraFields
                {
                    note = noteCodeSet.Where(lc => lc["code"] == lawNoteModels.type).FirstOrDefault(),
                    contact = contactModel,
                    matter = null
                }
            };
            return lawNoteViewModelFinal;
        }

    }
}
