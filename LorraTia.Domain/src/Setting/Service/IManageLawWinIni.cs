/*
 * Declares a single call that returns the LawWinIniModel list for the given user.
 */
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Setting.Service
{
    public interface IManageLawWinIni
    {
        List<LawWinIniModel> GetSettings(UserViewModel uvm);
    }
}
