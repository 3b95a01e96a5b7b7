/*
 * Builds matter view models by pairing each matter with the contacts linked to it through
 * matter-to-contact cross-reference records. Every lookup follows one path. It reads the matters,
 * then the cross-references and all of the user's contacts, and inner-joins contacts to
 * cross-references on contact uid. For each matter it then keeps the pairs whose matteruid equals
 * that matter's uid. The name and contact searches read matters without a page, filter the built
 * view models in memory and only then cut the page, so Unpaged and TakePage work as a pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.MatterToContactxRef.Model;
using LorraTia.Domain.MatterToContactxRef.Service;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Contact.Service;
using LorraTia.Common.Models;

namespace LorraTia.Domain.Matter.Service
{
    public class ManageMatterViewModels: IManageMatterViewModels
    {
        /// <summary>
        /// The three service fields are created with each instance rather than passed in, so every
        /// call goes through these concrete implementations.
        /// </summary>
        private IManageMatters manageMatters = new ManageMatters();
        private IManageMatterToContactxRefs manageMatterToContactxRefs = new ManageMatterToContactxRefs();
        private IManageContacts manageContacts = new ManageContacts();
        public List<MatterWithMatterExtViewModel> GetMatterViewModel(UserViewModel uvm, Paging paging)
        {
            
            List<MatterWithMatterExtModel> matters = new List<MatterWithMatterExtModel>();
            WebUserCompany ucm = new WebUserCompany();
            ucm = uvm.userCompany;

            // Users with accounting access get matters with the extension data and all others get
            // them without it, but both come back as the same model type. Reading
            // hasAccountingAccess requires uvm.userCompany to be set.
            if (ucm.hasAccountingAccess)
            {
                matters = manageMatters.GetMattersWithMatterExt(uvm, paging);
            }
            else
            {
                matters = manageMatters.GetMattersWithOutMatterExt(uvm, paging);
            }
            
            MatterWithMatterExtViewModel mvm;
            List<MatterContact> mcList;
            // All cross-references and contacts visible to the user are read, not only those for
            // the requested page, so every matter on the page can find its links.
            List<MatterToContactxRefModel> xrefs = manageMatterToContactxRefs.GetMatterToContactxRefs(uvm);
            List<ContactModel> contacts = manageContacts.GetContacts(uvm, null);
            // This is an inner join, so a contact with no cross-reference, or a cross-reference
            // whose contactuid matches no contact, produces no pair. The query is deferred, so it
            // runs again against contacts and xrefs each time a matter filters it below.
            var newmodel = from c in contacts
                           join x in xrefs
                           on c.uid equals x.contactuid
                           select new { c, x };
            List<MatterWithMatterExtViewModel> returnvm = new List<MatterWithMatterExtViewModel>();
            foreach(var m in matters)
            {
                mvm = new MatterWithMatterExtViewModel()
                {
                    matter = m
                };
                // ToList runs the filter at once while mvm still holds this matter. mvm is
                // declared outside the loop and captured by the lambda, so a deferred query would
                // let every matter see whichever matter mvm held last. A matter with no links gets
                // an empty list, not null.
                mcList = newmodel.Where(a => mvm.matter.uid == a.x.matteruid).Select(a => new MatterContact()
                {
                    contact = a.c,
                    xref = a.x
                }).ToList();
                mvm.matterContacts = mcList;
                returnvm.Add(mvm);
            }
            return returnvm;
        }

        public MatterViewModel GetMatterViewModelByUID(UserViewModel uvm, string uid)
        {
            MatterModel m = manageMatters.GetMatterByUID(uvm, uid);
            // Only the contact list is read unfiltered. The pairs are narrowed to this matter by
            // the matteruid comparison below.
            List<MatterToContactxRefModel> xrefs = manageMatterToContactxRefs.GetMatterToContactxRefsByMatterUID(uvm, m.uid);
            List<ContactModel> contacts = manageContacts.GetContacts(uvm, null);

            var newmodel = from c in contacts
                           join x in xrefs
                           on c.uid equals x.contactuid
                           select new { c, x };

            MatterViewModel vm = new MatterViewModel()
            {
                matter = m
            };
            List<MatterContact> mcList = newmodel.Where(a => vm.matter.uid == a.x.matteruid).Select(a => new MatterContact()
            {
                contact = a.c,
                xref = a.x
            }).ToList();
            vm.matterContacts = mcList;
            return vm;
        }

        public List<MatterViewModel> GetMatterViewModelByCaseNum(UserViewModel uvm, string caseNum)
        {
            // A case number can match several matters, so a list is built. Cross-references are
            // requested only for the matters found here.
            List<MatterModel> matterModels = manageMatters.GetMattersByCaseNum(uvm, caseNum);
            List<MatterToContactxRefModel> xrefs = manageMatterToContactxRefs.GetMatterToContactxRefsByMatterUIDs(uvm, matterModels);
            List<ContactModel> contacts = manageContacts.GetContacts(uvm, null);

            var newmodel = from c in contacts
                           join x in xrefs
                           on c.uid equals x.contactuid
                           select new { c, x };


            List<MatterViewModel> returnvm = new List<MatterViewModel>();
            foreach (var m in matterModels)
            {
                MatterViewModel vm = new MatterViewModel()
                {
                    matter = m
                };
                // vm is declared inside this loop, so each lambda sees its own matter. A matter
                // with no linked contact keeps an empty list.
                List<MatterContact> mcList = newmodel.Where(a => vm.matter.uid == a.x.matteruid).Select(a => new MatterContact()
                {
                    contact = a.c,
                    xref = a.x
                }).ToList();
                vm.matterContacts = mcList;
                returnvm.Add(vm);
            }
            return returnvm;
        }

        public List<MatterViewModel> GetMatterViewModelByName(UserViewModel uvm, string name, Paging paging)
        {

            // search on MatterContact. The matters are read with the caller's sort and filters but
            // unpaged, because the page is taken after the name filter below.
            List<MatterModel> matterModels = manageMatters.GetMatters(uvm, Unpaged(paging));
            // Every cross-reference is read because the name filter needs the contacts of every
            // matter before any page is cut.
            List<MatterToContactxRefModel> xrefs = manageMatterToContactxRefs.GetMatterToContactxRefs(uvm);
            List<ContactModel> contacts = manageContacts.GetContacts(uvm, null);

            var newmodel = from c in contacts
                           join x in xrefs
                           on c.uid equals x.contactuid
                           select new { c, x };

            List<MatterViewModel> returnvm = new List<MatterViewModel>();
            foreach (var m in matterModels)
            {
                MatterViewModel vm = new MatterViewModel()
                {
                    matter = m
                };
                List<MatterContact> mcList = newmodel.Where(a => vm.matter.uid == a.x.matteruid).Select(a => new MatterContact()
                {
                    contact = a.c,
                    xref = a.x
                }).ToList();
                vm.matterContacts = mcList;
                returnvm.Add(vm);
            }

            // Comparison is case-insensitive substring matching on first or last name, with a null
            // name part treated as empty. An empty search name matches every matter that has at
            // least one linked contact, while matters with no contacts are always dropped. The page
            // is taken from the matching matters, and the total counts only those.
            return TakePage(returnvm.Where(vm => vm.matterContacts.Any(ct => (ct.contact.firstname ?? "").ToLower().Contains(name.ToLower()) || (ct.contact.lastname ?? "").ToLower().Contains(name.ToLower()))).ToList(), paging);
        }

        public List<MatterViewModel> GetMatterViewModelByNameAndCaseNum(UserViewModel uvm, string name, string caseNum)
        {
            List<MatterModel> matterModels = manageMatters.GetMattersByCaseNum(uvm, caseNum);
            List<MatterToContactxRefModel> xrefs = manageMatterToContactxRefs.GetMatterToContactxRefsByMatterUIDs(uvm, matterModels);
            List<ContactModel> contacts = manageContacts.GetContacts(uvm, null);

            var newmodel = from c in contacts
                           join x in xrefs
                           on c.uid equals x.contactuid
                           select new { c, x };

            List<MatterViewModel> returnvm = new List<MatterViewModel>();
            foreach (var m in matterModels)
            {
                MatterViewModel vm = new MatterViewModel()
                {
                    matter = m
                };
                List<MatterContact> mcList = newmodel.Where(a => vm.matter.uid == a.x.matteruid).Select(a => new MatterContact()
                {
                    contact = a.c,
                    xref = a.x
                }).ToList();
                vm.matterContacts = mcList;
                returnvm.Add(vm);
            }

            // No paging here: every case-number match whose contacts pass the name test is
            // returned. The test is the same as in GetMatterViewModelByName, so an empty name
            // keeps only matters with at least one linked contact.
            return returnvm.Where(vm => vm.matterContacts.Any(ct => (ct.contact.firstname ?? "").ToLower().Contains(name.ToLower()) || (ct.contact.lastname ?? "").ToLower().Contains(name.ToLower()))).ToList();
        }

        public List<MatterViewModel> GetMatterViewModelByContactUID(UserViewModel uvm, string contactUID, Paging paging)
        {
            // Read unpaged, as in the name search: the page is taken after the contact filter.
            List<MatterModel> matters = manageMatters.GetMatters(uvm, Unpaged(paging));
            // Cross-references are requested for every matter read above, because each one must be
            // tested for the contact.
            List<MatterToContactxRefModel> xrefs = manageMatterToContactxRefs.GetMatterToContactxRefsByMatterUIDs(uvm, matters);
            List<ContactModel> contacts = manageContacts.GetContacts(uvm, null);

            var newmodel = from c in contacts
                           join x in xrefs
                           on c.uid equals x.contactuid
                           select new { c, x };

            List<MatterViewModel> returnvm = new List<MatterViewModel>();
            foreach (var m in matters)
            {
                MatterViewModel vm = new MatterViewModel()
                {
                    matter = m
                };
                List<MatterContact> mcList = newmodel.Where(a => vm.matter.uid == a.x.matteruid).Select(a => new MatterContact()
                {
                    contact = a.c,
                    xref = a.x
                }).ToList();
                vm.matterContacts = mcList;
                returnvm.Add(vm);
            }

            // The contact uid is compared with ordinal, case-sensitive string equality. Only
            // matters linked to that contact survive, and the total that TakePage writes counts
            // only them.
            return TakePage(returnvm.Where(vm => vm.matterContacts.Any(ct => ct.contact.uid == contactUID)).ToList(), paging);
        }

        /// <summary>
        /// The caller's sort, filters and picked fields without the page, for the searches that
        /// filter the matters here and then take the page with TakePage.
        /// </summary>
        internal static Paging Unpaged(Paging paging)
        {
            // A null paging stays null. The page number and page size are not copied, so the copy
            // carries whatever defaults Paging gives them. Anything the matter read writes into
            // the copy leaves the caller's object untouched.
            return paging == null ? null : new Paging { sortField = paging.sortField, sortFieldAsc = paging.sortFieldAsc, filterSimple = paging.filterSimple, complexFilters = paging.complexFilters, fieldsToSelect = paging.fieldsToSelect };
        }

        /// <summary>
        /// Counts the matches into paging and returns the page of them that paging asks for.
        /// </summary>
        internal static List<MatterViewModel> TakePage(List<MatterViewModel> matches, Paging paging)
        {
            // Without paging, the matches come back whole and no count is recorded.
            if (paging == null)
                return matches;
            paging.totalRecordCount = matches.Count;
            // The count is set before this check, so a request with no page size or page number
            // still learns the total while receiving every match.
            if (paging.recordsPerPage == 0 || paging.pageNum == 0)
                return matches;
            // Pages are numbered from 1. With 23 matches, recordsPerPage 10 and pageNum 3, it
            // skips 20 and takes the last 3. With pageNum 4 it skips 30 and returns an empty list.
            return matches.Skip(paging.recordsPerPage * (paging.pageNum - 1)).Take(paging.recordsPerPage).ToList();
        }
    }
}
