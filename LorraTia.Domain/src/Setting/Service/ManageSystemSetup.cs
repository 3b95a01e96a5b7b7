/*
 * Reads the system setup settings over the user's connection. It builds a select with an empty
 * where string, runs it, maps the rows and keeps only the first one.
 */
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Setting.Model;
using System.Linq;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;

namespace LorraTia.Domain.Setting.Service
{
    public class ManageSystemSetup : IManageSystemSetup
    {
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public SystemSetupModel GetSettingsFromSystemSetup(UserViewModel uvm)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);

            var sqlStmt = SystemSetupModelMap.mapSystemSetupModelToDB("");

            List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(sqlStmt, ci);

            List<SystemSetupModel> systemSetupModel = SystemSetupModelMap.mapDBToSystemSetupModel(results);
            // With no rows the result is null, and any rows after the first are ignored.
            return systemSetupModel.Select(e => e).FirstOrDefault();
        }

    }
}
