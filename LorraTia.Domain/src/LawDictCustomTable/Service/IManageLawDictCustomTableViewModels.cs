/*
 * Declares how to fetch LawDictCustomTableViewModel lists for a user.
 */
using LorraTia.Domain.LawDictCustomTable.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using LorraTia.Common.Models;

namespace LorraTia.Domain.LawDictCustomTable.Service
{
    public interface IManageLawDictCustomTableViewModels
    {
        /// <summary>
        /// Takes only the UserViewModel, with no table or field filter.
        /// </summary>
        List<LawDictCustomTableViewModel> GetLawDictCustomTableViewModel(UserViewModel uvm);
    }
}
