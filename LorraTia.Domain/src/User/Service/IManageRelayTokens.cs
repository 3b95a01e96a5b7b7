/*
 * Declares one lookup that returns a RelayTokenModel for a UserViewModel and a token string.
 */
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.User.Service
{
    public interface IManageRelayTokens
    {
        RelayTokenModel GetRelayToken(UserViewModel uvm, string token);
    }
}
