/*
 * Declares reading the system setup row, storing an APX token and reading the PayNow flag.
 */
using APX_Service.Core.Models;

namespace APX_Service.Repository.Interfaces
{
    public interface ISystemSetupRepository
    {
        SystemSetup GetSystemSetup();
        bool UpdateApxToken(string apx, string token);
        bool GetPayNowEnabled();
    }
}
