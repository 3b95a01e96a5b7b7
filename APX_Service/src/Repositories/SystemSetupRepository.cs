/*
 * Reads the system setup row and the pay-now flag, and updates a token. Each call gets its query
 * from ISql and runs it through IDataProvider.
 */
using APX_Service.Core.Models;
using APX_Service.DAL.Interfaces;
using APX_Service.Repository.Interfaces;
using APX_Service.Objects;
using System;

namespace APX_Service.Repository
{
    public class SystemSetupRepository : ISystemSetupRepository
    {
        private readonly IDataProvider _dataProvider;
        private readonly ISql _queries;
        
        public SystemSetupRepository(IDataProvider dataProvider, ISql queries)
        {
            _dataProvider = dataProvider;
            _queries = queries;
        }

        public SystemSetup GetSystemSetup()
        {
            return _dataProvider.SingleResultQuery<SystemSetup>(_queries.GetSystemSetup());
        }

        /// <summary>
        /// Both strings go to the query builder unchanged, and the result is the provider's success
        /// flag.
        /// </summary>
        public bool UpdateApxToken(string apx, string token)
        {
            return _dataProvider.ExecuteNonQuery(_queries.UpdateApxToken(apx, token));
        }

        public bool GetPayNowEnabled()
        {
            // The single value returned is passed to Convert.ToBoolean, so a null result gives
            // false and a numeric result is true only when it is non-zero.
            return Convert.ToBoolean(_dataProvider.SingleResultQuery(_queries.GetPayNowEnabled()));
        }
    }
}
