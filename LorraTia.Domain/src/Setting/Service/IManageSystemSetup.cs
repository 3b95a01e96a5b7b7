/*
 * Declares one call that returns the SystemSetupModel for the given user.
 */
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Setting.Service
{
    public interface IManageSystemSetup
    {
        SystemSetupModel GetSettingsFromSystemSetup(UserViewModel uvm);
    }
}
