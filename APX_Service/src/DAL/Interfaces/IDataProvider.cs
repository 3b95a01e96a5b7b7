using System.Collections.Generic;

namespace APX_Service.DAL.Interfaces
{
    /// <summary>
    /// Runs the SQL text that ISql builds. Rows map to T by column name (the queries alias columns
    /// to the property names).
    /// </summary>
    public interface IDataProvider
    {
        List<T> MultipleResultsQuery<T>(SqlQuery sql);
        T SingleResultQuery<T>(SqlQuery sql);
        object SingleResultQuery(SqlQuery sql);
        bool ExecuteNonQuery(SqlQuery sql);
        /// <summary>All statements in one transaction: all are written or none.</summary>
        bool ExecuteNonQueryBatch(List<SqlQuery> sql);
    }
}
