/*
 * Declares one call that returns the EthicalWallModel settings for the given user.
 */
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Setting.Service
{
    public interface IManageEthicalWall
    {
        EthicalWallModel GetSettingsForEthicalWall(UserViewModel uvm);
    }
}
