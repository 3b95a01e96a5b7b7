/*
 * Loads every law dictionary row for the user through ManageLawDicts and wraps each model in its
 * own LawDictViewModel, keeping the query's order. No rows give an empty list.
 */
using LorraTia.Domain.LawDict.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawDict.Service
{
    public class ManageLawDictViewModels : IManageLawDictViewModels
    {
        IManageLawDicts manageLawDicts = new ManageLawDicts();

        public List<LawDictViewModel> GetLawDictViewModel(UserViewModel uvm)
        {
            List<LawDictModel> lawDicts = this.manageLawDicts.GetLawDicts(uvm);
            List<LawDictViewModel> lawDictCustViewModel = new List<LawDictViewModel>();

            foreach (var lawDict in lawDicts)
            {
                LawDictViewModel lawDictCust = new LawDictViewModel();
                // The wrapper holds the fetched model object itself, not a copy.
                lawDictCust.lawDict = lawDict;

                lawDictCustViewModel.Add(lawDictCust);
            }

            return lawDictCustViewModel;
        }
    }
}
