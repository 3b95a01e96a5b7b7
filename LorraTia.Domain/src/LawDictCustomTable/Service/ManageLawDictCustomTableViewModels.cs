/*
 * Fetches every custom-table row for the user through ManageLawDictCustomTables and wraps each
 * model in a new LawDictCustomTableViewModel, in query order. No rows give an empty list. Each
 * wrapper references the fetched model itself rather than a copy.
 */
using LorraTia.Domain.LawDictCustomTable.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawDictCustomTable.Service
{
    public class ManageLawDictCustomTableViewModels : IManageLawDictCustomTableViewModels
    {
        /// <summary>
        /// Created with this service, so each instance queries through its own
        /// ManageLawDictCustomTables.
        /// </summary>
        IManageLawDictCustomTables manageLawDictCustomTables = new ManageLawDictCustomTables();

        public List<LawDictCustomTableViewModel> GetLawDictCustomTableViewModel(UserViewModel uvm)
        {
            List<LawDictCustomTableModel> lawDictCustomTables = this.manageLawDictCustomTables.GetLawDictCustomTables(uvm);
            List<LawDictCustomTableViewModel> lawDictCustCustomTableViewModel = new List<LawDictCustomTableViewModel>();

            foreach (var lawDictCustomTable in lawDictCustomTables)
            {
                LawDictCustomTableViewModel lawDictCustCustomTable = new LawDictCustomTableViewModel();
                lawDictCustCustomTable.lawDictCustomTable = lawDictCustomTable;

                lawDictCustCustomTableViewModel.Add(lawDictCustCustomTable);
            }

            return lawDictCustCustomTableViewModel;
        }
    }
}
