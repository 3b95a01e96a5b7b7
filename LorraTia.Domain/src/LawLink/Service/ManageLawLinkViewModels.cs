/*
 * Wraps the law links returned by ManageLawLinks into view models, one per link, in the same
 * order.
 */
using LorraTia.Domain.LawLink.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawLink.Service
{
    public class ManageLawLinkViewModels : IManageLawLinkViewModels
    {
        private IManageLawLinks manageLawLinks = new ManageLawLinks();

        public List<LawLinkViewModel> GetLawLinkViewModel(UserViewModel uvm)
        {
            List <LawLinkModel> links = manageLawLinks.GetLawLinks(uvm);
            List<LawLinkViewModel> lawLinkViewModels = new List<LawLinkViewModel>();
            foreach (var link in links)
            {
                LawLinkViewModel lawLink = new LawLinkViewModel
                {
                    lawLink = link
                };
                lawLinkViewModels.Add(lawLink);
            }
            return lawLinkViewModels;
        }
        /// <summary>
        /// When no link matches, lawLink ends up null. The object initializer runs after the
        /// constructor and replaces its empty model.
        /// </summary>
        public LawLinkViewModel GetLawLinkViewModelByLinkId(UserViewModel uvm, string LinkId)
        {
            LawLinkModel link = manageLawLinks.GetLawLinkByLinkId(uvm, LinkId);
            LawLinkViewModel lawLinkViewModel = new LawLinkViewModel
            {
                lawLink = link
            };
            return lawLinkViewModel;
        }
    }
}
