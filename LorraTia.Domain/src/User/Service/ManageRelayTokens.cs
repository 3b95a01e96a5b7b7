/*
 * Builds a relay token model by pairing the caller's token with the client, company, host name and
 * web user identifiers held in the supplied user view model.
 */
using LorraTia.Domain.User;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;

namespace LorraTia.Domain.User.Service
{
    public class ManageRelayTokens : IManageRelayTokens
    {
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public RelayTokenModel GetRelayToken(UserViewModel uvm, string token)
        {
            DataAccessLayer.Models.ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            RelayTokenModel relayToken = new RelayTokenModel();
            // Each value is copied straight from uvm, so any field unset there stays null in the
            // returned model.
            relayToken.clientId = uvm.application.ClientId;
            relayToken.companyId = uvm.userCompany.companyID;
            relayToken.hostName = uvm.userCompany.companyHostName;
            relayToken.webUserId = uvm.user.webUserID;
            relayToken.token = token;
            return relayToken;
                
        }
    }
}
