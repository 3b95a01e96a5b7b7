/*
 * Declares a paged client-portal email query that returns string-to-string dictionaries instead of
 * typed models.
 */
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using LorraTia.Common.Models;

namespace LorraTia.Domain.LawEmail.Service
{
    public interface IManageLawEmailClientPortalViewModel
    {
        List<Dictionary<string, string>> GetLawEmailClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging);
    }
}
