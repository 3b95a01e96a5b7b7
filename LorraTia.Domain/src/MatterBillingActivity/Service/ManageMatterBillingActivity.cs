using LorraTia.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.QueryRestriction.Model;
using LorraTia.Domain.QueryRestriction.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System.Collections.Generic; 
using System.Linq;

namespace LorraTia.Domain.MatterBillingActivity.Service {
    /// <summary>
    /// Wraps the billing stored procedures; every call sends the combined matter and ethical-wall
    /// restriction as sWhere so results stay within what the user may see.
    /// </summary>
    public class ManageMatterBillingActivity : IManageMatterBillingActivity {

        IManageQueryRestriction manageQueryRestriction = new ManageQueryRestriction();
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        // Table properties are needed for mapping the select
        static TableProperties currentTable = TableMap.GetTableMap("Matter");

        /// <summary>
        /// ClientNum and MatterNum are ignored here; both parameters are sent as null, so the
        /// procedure returns billing for every matter the restriction allows.
        /// </summary>
        public List<Dictionary<string, string>> GetMBA(UserViewModel uvm, string ClientNum, string MatterNum) {

            // set up the call to the stored proc
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            LorraTia.DataAccessLayer.Commands.Common Common = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);

            List<SqlParams> sqlParams = new List<SqlParams>();

            // get the restriction for the matters
            string restrictions = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL);

            sqlParams.Add(new SqlParams { paramName = "MatterNumber", paramValue = null });
            sqlParams.Add(new SqlParams { paramName = "ClientNumber", paramValue = null });
            sqlParams.Add(new SqlParams { paramName = "sWhere", paramValue = restrictions });

            // call the multi recordset query command
            // we should have 2 recordsets usually
            List<Dictionary<string, string>> resultSets = Common.QueryAbacusSP("sp_WebAPI_MBA", sqlParams);


            return resultSets;
        }

        public List<Dictionary<string, string>> GetMBAByClientNumAndMatterNum(UserViewModel uvm, string ClientNum, string MatterNum) {

            // set up the call to the stored proc
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            LorraTia.DataAccessLayer.Commands.Common Common = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);

            List<SqlParams> sqlParams = new List<SqlParams>();

            // get the restriction for the matters
            string restrictions = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL);

            // The CALL passes the parameters by position, so these additions follow the procedure's
            // declaration order (sp_webapi_mba: matter, client, sWhere).
            sqlParams.Add(new SqlParams { paramName = "MatterNumber", paramValue = MatterNum });
            sqlParams.Add(new SqlParams { paramName = "ClientNumber", paramValue = ClientNum });
            sqlParams.Add(new SqlParams { paramName = "sWhere", paramValue = restrictions });

            // call the multi recordset query command
            // we should have 2 recordsets usually
            List<Dictionary<string, string>> resultSets = Common.QueryAbacusSP("sp_WebAPI_MBA", sqlParams);


            return resultSets;
        }

        public List<Dictionary<string, string>> GetARByClientNumAndMatterNum(UserViewModel uvm, string ClientNum, string MatterNum) {

            // set up the call to the stored proc
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            LorraTia.DataAccessLayer.Commands.Common Common = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);

            List<SqlParams> sqlParams = new List<SqlParams>();

            // get the restriction for the matters
            string restrictions = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL);

            sqlParams.Add(new SqlParams { paramName = "ClientNumber", paramValue = ClientNum });
            sqlParams.Add(new SqlParams { paramName = "MatterNumber", paramValue = MatterNum });
            sqlParams.Add(new SqlParams { paramName = "sWhere", paramValue = restrictions });


            // call the multi recordset query command
            // we should have 2 recordsets usually
            List<Dictionary<string, string>> resultSets = Common.QueryAbacusSP("sp_WebAPI_ARAging", sqlParams);


            return resultSets;
        }

        public List<Dictionary<string, string>> GetBilledTimeTickets(UserViewModel uvm, string MatterNum, string TimeKeeper, string FromDate, string ToDate) {

            // set up the call to the stored proc
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            LorraTia.DataAccessLayer.Commands.Common Common = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);

            List<SqlParams> sqlParams = new List<SqlParams>();

            // get the restriction for the matters
            string restrictions = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL);

            sqlParams.Add(new SqlParams { paramName = "sWhere", paramValue = restrictions });
            // Unlike the unbilled query, blank dates are passed through as-is instead of being
            // converted to null.
            sqlParams.Add(new SqlParams { paramName = "FromDate", paramValue = FromDate });
            sqlParams.Add(new SqlParams { paramName = "ToDate", paramValue = ToDate });
            sqlParams.Add(new SqlParams { paramName = "Timekeeper", paramValue = TimeKeeper });
            sqlParams.Add(new SqlParams { paramName = "MatterNumber", paramValue = MatterNum });
            // call the multi recordset query command
            // we should have 2 recordsets usually
            List<Dictionary<string, string>> resultSets = Common.QueryAbacusSP("sp_WebAPI_BilledTimeTickets", sqlParams);


            return resultSets;
        }

        public List<Dictionary<string, string>> GetUnBilledTimeTickets(UserViewModel uvm, string MatterNum, string TimeKeeper, string FromDate, string ToDate) {

            // set up the call to the stored proc
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            LorraTia.DataAccessLayer.Commands.Common Common = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);

            List<SqlParams> sqlParams = new List<SqlParams>();

            // get the restriction for the matters
            string restrictions = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL);

            sqlParams.Add(new SqlParams { paramName = "sWhere", paramValue = restrictions });
            // Blank dates become null so the procedure sees no bound at all rather than an empty
            // string it cannot convert.
            sqlParams.Add(new SqlParams { paramName = "FromDate", paramValue = FromDate.ChangeBlanksToNull() });
            sqlParams.Add(new SqlParams { paramName = "ToDate", paramValue = ToDate.ChangeBlanksToNull() });
            sqlParams.Add(new SqlParams { paramName = "Timekeeper", paramValue = TimeKeeper });
            sqlParams.Add(new SqlParams { paramName = "MatterNumber", paramValue = MatterNum });
            // call the multi recordset query command
            // we should have 2 recordsets usually
            List<Dictionary<string, string>> resultSets = Common.QueryAbacusSP("sp_WebAPI_UnbilledTimeTickets", sqlParams);


            return resultSets;
        }

        public List<Dictionary<string, string>> GetLastClientPaymentByClientNumAndMatterNum(UserViewModel uvm, string ClientNum, string MatterNum) {

            // set up the call to the stored proc
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            LorraTia.DataAccessLayer.Commands.Common Common = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);

            List<SqlParams> sqlParams = new List<SqlParams>();

            // get the restriction for the matters
            string restrictions = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL);

            sqlParams.Add(new SqlParams { paramName = "ClientNumber", paramValue = ClientNum });
            sqlParams.Add(new SqlParams { paramName = "MatterNumber", paramValue = MatterNum });
            sqlParams.Add(new SqlParams { paramName = "sWhere", paramValue = restrictions });

            // call the multi recordset query command
            // we should have 2 recordsets usually
            List<Dictionary<string, string>> resultSets = Common.QueryAbacusSP("sp_WebAPI_LastClientPayment", sqlParams);

            return resultSets;
        }


        /// <summary>
        /// Returns an empty string when no saved restriction matches the user's matter restriction
        /// ID and the Matter table alias; otherwise it converts the stored query text to SQL.
        /// </summary>
        private string GetConvertedSQL(UserViewModel uvm) {
            // if the restriction xml is non null get the querystring from the restriction 
            QueryRestrictionModel qr = manageQueryRestriction.GetQueryRestrictionsByIDAndAlias(uvm,
                                                                                   uvm?.restrictions?.matterRestrictionID, 
                                                                                   currentTable.DBTableAlias).FirstOrDefault();
            if (qr == null) {
                return "";
            }

            return xSQLUtilities.ConvertXsqlToSql(qr.queryString);


        }



    }
}
