/*
 * Declares a read that returns one LawSysModel, a save keyed by an object-typed pk, and a version
 * comparison that returns a string.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Setting.Service
{
    public interface IManageLawSys
    {
        LawSysModel GetSettingsFromLawSys(UserViewModel uvm);
        LawSysModel SaveLawSys<T>(UserViewModel uvm, object pk, LawSysModel model, JSResponse<T> jsr);
        string CheckVersion(UserViewModel uvm, string version, string versionToCheckAgainst);
    }
}
