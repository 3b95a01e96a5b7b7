/*
 * Assembles matter view models for a user by pairing each matter with the contacts linked to it
 * through matter-to-contact cross-reference records. Every method follows the same path: it reads
 * matters from the matter service, reads xrefs (all of the user's, or only those for the fetched
 * matters), and reads all of the user's contacts. It then joins contacts to xrefs on the contact
 * uid and keeps the pairs whose xref points at the current matter. The name and contact searches
 * filter the built view models afterwards, and two of them then take the requested page from what
 * is left.
 */
using LorraTia.Domain.MatterToContactxRef.Service;
using System.Collections.Generic;
using LorraTia.Common.Models;
using System.Linq;

using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Contact.Service;

namespace LorraTia.Domain.Matter.Service
{
    /// <summary>
    /// Each instance creates its own matter, xref and contact services in field initializers, so
    /// all methods of one instance share those three objects.
    /// </summary>
    public class ManageMatterViewModelsV3 : IManageMatterViewModelsV3
    {
        IManageMattersV3 manageMattersV3 = new ManageMattersV3();
        IManageMatterToContactxRefs manageMatterToContactxRefs = new ManageMatterToContactxRefs();
        IManageContacts manageContacts = new ManageContacts();

        /// <summary>
        /// Returns one page of matters, with each matter's linked contacts attached.
        /// </summary>
        public List<MatterWithMatterExtViewModel> GetMatterViewModelV3(UserViewModel uvm, Paging paging)
        {
            List<MatterWithMatterExtModel> matters;
            // Firms with accounting access get matters with the accounting extension, and others
            // get them without it. Paging is handed to the matter service, so the list below is
            // already one page.
            if (uvm.userCompany.hasAccountingAccess)
            {
                matters = manageMattersV3.GetMattersWithMatterExtV3(uvm, paging);
            }
            else
            {
                matters = manageMattersV3.GetMattersWithOutMatterExtV3(uvm, paging);
            }

            //query the MatterContactxRef Contacts
            var xrefs = manageMatterToContactxRefs.GetMatterToContactxRefs(uvm);

            //query our contacts
            var contacts = manageContacts.GetContacts(uvm, null);

            // The list keeps the order of the matters, and there is one entry per matter, even if
            // the matter has no contacts.
            var vms = new List<MatterWithMatterExtViewModel>();

            //using Linq
            foreach (var matter in matters)
            {
                var vm = new MatterWithMatterExtViewModel { matter = matter };
                // This is an inner join, so a contact with no xref, or an xref whose contact is
                // not in the list, adds nothing. For example, for matter m1 with xrefs (m1,c1),
                // (m2,c1) and (m1,c3) and contacts c1 and c2, the join yields (c1,m1) and (c1,m2),
                // and the filter leaves one MatterContact for c1. The join is rebuilt for every
                // matter, so the cost grows with matters times contacts and xrefs.
                var matterContacts = contacts.Join(xrefs,
                                                                                      c => c.uid,
                                                                                      x => x.contactuid,
                                                                                      (c, x) => new { c, x })
                                                            .Where(a => vm.matter.uid == a.x.matteruid)
                                                        .Select(a => new MatterContact { contact = a.c, xref = a.x });

                // The query is deferred until ToList, so the join and the filter run here, once
                // for each matter.
                vm.matterContacts = matterContacts.ToList();
                vms.Add(vm);
            }

            return vms;
        }

        /// <summary>
        /// Builds the view model for a single matter found by its uid.
        /// </summary>
        public MatterViewModel GetMatterViewModelByUIDV3(UserViewModel uvm, string uid)
        {
            // Only the xrefs for this matter's uid are read below, so this matter must be resolved
            // before the xref query.
            var matter = manageMattersV3.GetMatterByUIDV3(uvm, uid);

            //query the MatterContactxRef Contacts
            //filtered by our matters
            var xrefs = manageMatterToContactxRefs.GetMatterToContactxRefsByMatterUID(uvm, matter.uid);

            //query our contacts
            var contacts = manageContacts.GetContacts(uvm, null);

            // A contact linked to this matter by two xrefs appears twice, once with each xref.
            var vm = new MatterViewModel { matter = matter };

            // get the matter contacts from the xrefs
            //using Linq
            var matterContacts = contacts.Join(xrefs,
                                                        c => c.uid,
                                                        x => x.contactuid,
                                                        (c, x) => new { c, x })
                                                    .Where(a => vm.matter.uid == a.x.matteruid)
                                                .Select(a => new MatterContact { contact = a.c, xref = a.x })
                                                .ToList();

                vm.matterContacts = matterContacts;

            return vm;
        }

        /// <summary>
        /// Builds view models for every matter with the given case number, without paging.
        /// </summary>
        public List<MatterViewModel> GetMatterViewModelByCaseNumV3(UserViewModel uvm, string caseNum)
        {
            // The xref query takes these matters, so only their links are read, not every link the
            // user has.
            var matters = manageMattersV3.GetMattersByCaseNumV3(uvm, caseNum);

            //query the MatterContactxRef Contacts
            //filtered by our matters
            var xrefs = manageMatterToContactxRefs.GetMatterToContactxRefsByMatterUIDs(uvm, matters);

            //query our contacts
            var contacts = manageContacts.GetContacts(uvm, null);

            var vms = new List<MatterViewModel>();

            //using Linq
            foreach (var matter in matters)
            {
                var vm = new MatterViewModel { matter = matter };
                var matterContacts = contacts.Join(xrefs,
                                                        c => c.uid,
                                                        x => x.contactuid,
                                                        (c, x) => new { c, x })
                                                    .Where(a => vm.matter.uid == a.x.matteruid)
                                                .Select(a => new MatterContact { contact = a.c, xref = a.x });

                vm.matterContacts = matterContacts.ToList();
                vms.Add(vm);
            }

            return vms;
        }

        /// <summary>
        /// The match is a case-insensitive substring of a linked contact's first or last name. With
        /// an empty name, every matter that has at least one linked contact matches, and matters
        /// with no contacts never match.
        /// </summary>
        public List<MatterViewModel> GetMatterViewModelByNameV3(UserViewModel uvm, string name, Paging paging)
        {
            // Matters are fetched without the accounting extension, whatever access the firm has.
            // They are read with the caller's sort and filters but unpaged, because the page is
            // taken after the name filter below.
            var matters = manageMattersV3.GetMattersV3(uvm, ManageMatterViewModels.Unpaged(paging));

            //query the MatterContactxRef Contacts
            var xrefs = manageMatterToContactxRefs.GetMatterToContactxRefs(uvm);

            //query our contacts
            var contacts = manageContacts.GetContacts(uvm, null);

            // Contacts are attached to every unpaged matter before filtering, because the name
            // test needs them.
            var vms = new List<MatterViewModel>();

            //using Linq
            foreach (var matter in matters)
            {
                var vm = new MatterViewModel { matter = matter };

                var matterContacts = contacts.Join(xrefs,
                                                        c => c.uid,
                                                        x => x.contactuid,
                                                        (c, x) => new { c, x })
                                                    .Where(a => vm.matter.uid == a.x.matteruid)
                                                .Select(a => new MatterContact { contact = a.c, xref = a.x });

                // Each match carries all of the matter's contacts, not only the ones whose names
                // matched.
                vm.matterContacts = matterContacts.ToList();
                vms.Add(vm);
            }

            // The page is taken from the matching matters, and the total counts only those.
            var viewModelsFiltered = vms.Where(vm => vm.matterContacts.Any(ct => ct.contact.firstname.ToLower().Contains(name.ToLower()) || ct.contact.lastname.ToLower().Contains(name.ToLower()))).ToList();

            return ManageMatterViewModels.TakePage(viewModelsFiltered, paging);
        }

        /// <summary>
        /// Combines the case number lookup with the same name filter as the name search. It takes
        /// no paging and returns every match.
        /// </summary>
        public List<MatterViewModel> GetMatterViewModelByNameAndCaseNumV3(UserViewModel uvm, string name, string caseNum)
        {
            // Here the case number narrows the matters first, so the name filter runs only over
            // those matters.
            var matters = manageMattersV3.GetMattersByCaseNumV3(uvm, caseNum);

            //query the MatterContactxRef Contacts
            //filtered by our matters
            var xrefs = manageMatterToContactxRefs.GetMatterToContactxRefsByMatterUIDs(uvm, matters);

            //query our contacts
            var contacts = manageContacts.GetContacts(uvm, null);

            var vms = new List<MatterViewModel>();

            //using Linq
            foreach (var matter in matters)
            {
                var vm = new MatterViewModel { matter = matter };
                var matterContacts = contacts.Join(xrefs,
                                                        c => c.uid,
                                                        x => x.contactuid,
                                                        (c, x) => new { c, x })
                                                    .Where(a => vm.matter.uid == a.x.matteruid)
                                                .Select(a => new MatterContact { contact = a.c, xref = a.x });

                vm.matterContacts = matterContacts.ToList();
                vms.Add(vm);
            }

            // ToLower uses the current culture, so the case folding here can change with the
            // culture the code runs under.
            var viewModelsFiltered = vms.Where(vm => vm.matterContacts.Any(ct => ct.contact.firstname.ToLower().Contains(name.ToLower()) || ct.contact.lastname.ToLower().Contains(name.ToLower()))).ToList();

            return viewModelsFiltered;
        }

        /// <summary>
        /// Returns the matters that have the given contact linked to them. Each one still carries
        /// all of its linked contacts.
        /// </summary>
        public List<MatterViewModel> GetMatterViewModelByContactUIDV3(UserViewModel uvm, string contactUID, Paging paging)
        {
            // Read unpaged, as in the name search: the page is taken after the contact filter.
            var matters = manageMattersV3.GetMattersV3(uvm, ManageMatterViewModels.Unpaged(paging));

            //query the MatterContactxRef Contacts
            //filtered by our matters
            var xrefs = manageMatterToContactxRefs.GetMatterToContactxRefsByMatterUIDs(uvm, matters);

            //query our contacts
            var contacts = manageContacts.GetContacts(uvm, null);

            // The xrefs were read for the whole unpaged list of matters, so contacts can be found
            // for every matter before the contact filter runs.
            var vms = new List<MatterViewModel>();

            //using Linq
            foreach (var matter in matters)
            {
                var vm = new MatterViewModel { matter = matter };
                var matterContacts = contacts.Join(xrefs,
                                                        c => c.uid,
                                                        x => x.contactuid,
                                                        (c, x) => new { c, x })
                                                    .Where(a => vm.matter.uid == a.x.matteruid)
                                                .Select(a => new MatterContact { contact = a.c, xref = a.x });

                vm.matterContacts = matterContacts.ToList();
                vms.Add(vm);
            }

            // The contact id must match exactly, including case. As with the name search, the
            // page is taken from the matching matters.
            var viewModelsFiltered = vms.Where(vm => vm.matterContacts.Any(ct => ct.contact.uid == contactUID)).ToList();

            // A matter linked to the contact more than once is still returned only once, because
            // the filter tests each view model and does not test each link.
            return ManageMatterViewModels.TakePage(viewModelsFiltered, paging);
        }
    }

}
