/*
 * Declares read access to LawLinkModel records for a user, either the full list or a single record
 * looked up by a string LinkId.
 */
using LorraTia.Domain.LawLink.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawLink.Service
{
    public interface IManageLawLinks
    {
        List<LawLinkModel> GetLawLinks(UserViewModel uvm);

        LawLinkModel GetLawLinkByLinkId(UserViewModel uvm, string LinkId);
    }
}
