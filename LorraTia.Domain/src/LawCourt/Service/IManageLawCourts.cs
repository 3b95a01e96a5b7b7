/*
 * Declares law court reads: a list for the user, or a single model by id or by uid.
 */
using LorraTia.Domain.LawCourt.Model;
using System.Collections.Generic;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.LawCourt.Service
{
    public interface IManageLawCourts
    {
        List<LawCourtModel> GetLawCourts(UserViewModel uvm);
        LawCourtModel GetLawCourtById(UserViewModel uvm, string id);
        LawCourtModel GetLawCourtByUid(UserViewModel uvm, string uid);
    
    }
}
