/*
 * Stores the data provider and the query builder for subclasses such as PayNowRepository, which
 * build queries with _sql and run them with _dataProvider.
 */
using APX_Service.DAL.Interfaces;
using System.Runtime.CompilerServices;

namespace APX_Service.Repository
{
    public class RepositoryBase
    {
        protected readonly IDataProvider _dataProvider;
        protected readonly ISql _sql;

        public RepositoryBase(IDataProvider dataProvider, ISql sql)
        {
            _dataProvider = dataProvider;
            _sql = sql;
        }
    }
}
