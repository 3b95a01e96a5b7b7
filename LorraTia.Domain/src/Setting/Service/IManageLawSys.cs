/*
 * Declares how to read the single settings row, by user or by primary key, how to save it back,
 * and how to compare two version strings.
 */
namespace LorraTia.Domain.Setting.Service
{
    using LorraTia.DataAccessLayer.Commands;
    using LorraTia.Domain.Setting.Model;
    using LorraTia.Domain.User.Model;
    using System.Web;

    public interface IManageLawSys
    {
        LawSysModel GetSettingsFromLawSys(UserViewModel uvm);

        LawSysModel GetLawSysByPK(UserViewModel uvm, object pk);

        LawSysModel SaveLawSys<T>(UserViewModel uvm, object pk, LawSysModel model, LorraTia.Common.Models.JSResponse<T> jsr);

        string CheckVersion(UserViewModel uvm, string version, string versionToCheckAgainst);

    }
}
