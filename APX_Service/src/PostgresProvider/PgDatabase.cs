/*
 * Runs one SqlQuery per call through Dapper. Each call opens a fresh Npgsql connection from the
 * connection string the shared IConnectionInfo holds at that moment and disposes it before
 * returning. The connection string must therefore be built before the first call.
 */
using APX_Service.DAL.Interfaces;
using Dapper;
using Npgsql;
using System.Collections.Generic;
using System.Linq;

namespace APX_Service.PostgresProvider
{
    /// <summary>
    /// Runs ISql's statements on PostgreSQL (Npgsql), mapping rows to T by column name (Dapper).
    /// Takes IConnectionInfo, the singleton that APXService fills from the registry.
    /// </summary>
    public class PgDatabase : IDataProvider
    {
        private readonly IConnectionInfo _connectionInfo;

        public PgDatabase(IConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        /// <summary>
        /// Reads ConnectionString on every call, so a rebuilt string takes effect on the next
        /// query. The caller disposes the returned open connection.
        /// </summary>
        private NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(_connectionInfo.ConnectionString);
            connection.Open();
            return connection;
        }

        public List<T> MultipleResultsQuery<T>(SqlQuery sql)
        {
            using (var connection = Open())
            {
                return connection.Query<T>(sql.Text, sql.Parameters).ToList();
            }
        }

        public T SingleResultQuery<T>(SqlQuery sql)
        {
            using (var connection = Open())
            {
                // With no rows this gives default(T), which is null for classes and 0 for numbers.
                // Any rows after the first are ignored.
                return connection.QueryFirstOrDefault<T>(sql.Text, sql.Parameters);
            }
        }

        public object SingleResultQuery(SqlQuery sql)
        {
            using (var connection = Open())
            {
                return connection.ExecuteScalar(sql.Text, sql.Parameters);
            }
        }

        /// <summary>True when the statement wrote at least one row.</summary>
        public bool ExecuteNonQuery(SqlQuery sql)
        {
            using (var connection = Open())
            {
                return connection.Execute(sql.Text, sql.Parameters) > 0;
            }
        }

        public bool ExecuteNonQueryBatch(List<SqlQuery> sql)
        {
            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var query in sql)
                {
                    // Every statement runs inside the transaction. If one throws, Commit is
                    // skipped and disposing the uncommitted transaction rolls everything back, and
                    // the exception reaches the caller.
                    connection.Execute(query.Text, query.Parameters, transaction);
                }
                transaction.Commit();
                // True whenever the commit succeeds, even when no statement changed a row or the
                // list was empty.
                return true;
            }
        }
    }
}
