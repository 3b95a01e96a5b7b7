/*
 * Holds a group of SQL statements, each with its parameters and a queryIdentifier.
 * Query.Common.QueryAbacusDB_Batch runs them in list order inside one transaction and returns one
 * result list per identifier.
 */
using LorraTia.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Query;
using Npgsql;
using System.Collections;
using System.Collections.Generic;

namespace LorraTia.DataAccessLayer.Models
{
    public class BatchSqlStatements
    {
        public List<SqlStatement> sqlList { get; set; }
        public NpgsqlTransaction transaction { get; set; }
        public NpgsqlConnection databaseConnection { get; set; }

        public BatchSqlStatements()
        {
            this.sqlList = new List<SqlStatement>();
        }
        /// <summary>
        /// A public GetEnumerator lets foreach walk the batch even though the class does not
        /// implement IEnumerable. It yields statements in sqlList order.
        /// </summary>
        public IEnumerator<SqlStatement> GetEnumerator()
        {
            foreach (SqlStatement sql in this.sqlList)
                yield return sql;
        }
    }

    public class SqlStatement
    {
        public SqlStatement( string sql, ICollection<SqlParams> sqlParams, string queryIdentifier )
        {
            this.sql = sql;
            this.sqlParams = sqlParams;
            this.queryIdentifier = queryIdentifier;
        }
        public string sql { get; set; }
        public ICollection<SqlParams> sqlParams { get; set; }
        /// <summary>
        /// Becomes the key of the batch result dictionary. When two statements share an identifier,
        /// the later statement's rows replace the earlier ones.
        /// </summary>
        public string queryIdentifier { get; set; }
    }

}
