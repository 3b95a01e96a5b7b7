/*
 * Fetches every law court for the user through ManageLawCourts and wraps each one in its own
 * LawCourtViewModel, keeping the order of the query results. An empty result gives an empty list.
 */
using LorraTia.Domain.LawCourt.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawCourt.Service
{
    public class ManageLawCourtViewModels : IManageLawCourtViewModels
    {
        IManageLawCourts manageLawCourts = new ManageLawCourts();

        public List<LawCourtViewModel> GetLawCourtViewModel(UserViewModel uvm)
        {
            List<LawCourtModel> lawCourts = manageLawCourts.GetLawCourts(uvm);


            List<LawCourtViewModel> lawCourtVMList = new List<LawCourtViewModel>();
            foreach (var r in lawCourts)
            {
                // The object initializer replaces the empty model that the constructor created
                // with the fetched one.
                LawCourtViewModel lawCourtViewModel = new LawCourtViewModel()
                {
                    lawCourt = r
                    
                };
                lawCourtVMList.Add(lawCourtViewModel);
            }

            return lawCourtVMList;
        }

    }
}
