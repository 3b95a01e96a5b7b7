/*
 * Reads the ethical wall settings for a user. It resolves the user's connection, runs an
 * unfiltered select built by EthicalWallModelMap and maps the result rows back to models. Only the
 * first mapped row is returned, or null when the query yields none.
 */
namespace LorraTia.Domain.Setting.Service
{
    using LorraTia.DataAccessLayer.Common;
    using LorraTia.DataAccessLayer.Query;
    using LorraTia.Domain.Setting.Model;
    using LorraTia.Domain.User.Model;
    using System.Linq;

    public class ManageEthicalWall : LorraTia.Domain.Setting.Service.IManageEthicalWall
    {
        private LorraTia.Domain.User.Service.IManageUserViewModels manageUserViewModels = new LorraTia.Domain.User.Service.ManageUserViewModels();

        public EthicalWallModel GetSettingsForEthicalWall(UserViewModel uvm)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // get the ethical wall settings from the lorraTia db
            SelectStmt select = EthicalWallModelMap.mapEthicalWallModelToDB(null);
            var coldict = new RunSQLQuery().GetAll(select, connInfo, null);
            EthicalWallModel results = EthicalWallModelMap.mapDBToEthicalWallModel(coldict).FirstOrDefault();

            return results;
        }

    }
}
