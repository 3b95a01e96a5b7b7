/*
 * Declares how callers get the ethical wall settings for a given user's connection.
 */
namespace LorraTia.Domain.Setting.Service
{
    using LorraTia.Domain.Setting.Model;
    using LorraTia.Domain.User.Model;
    using System.Web;

    public interface IManageEthicalWall
    {
        EthicalWallModel GetSettingsForEthicalWall(UserViewModel uvm);
    }
}
