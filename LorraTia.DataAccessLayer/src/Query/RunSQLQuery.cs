/*
 * Thin entry points that build a Query.Common for the given ConnectionInfo. They run either the
 * text from SelectStmt.GetSQL with optional parameters, or a whole-table read by name.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Common;

namespace LorraTia.DataAccessLayer.Query
{

    public class RunSQLQuery
    {

        //Get list of rows
        public List<Dictionary<string, string>> GetAll(SelectStmt SQL, ConnectionInfo connectionInfo, ICollection<SqlParams> sqlParams = null)
        {

            return new Common(connectionInfo).QueryAbacusDB(SQL.GetSQL(), sqlParams);
        }

        //Get list of rows from FreeFile SQL
        public List<Dictionary<string, string>> GetAll_FreeFile(SelectStmt SQL, ConnectionInfo connectionInfo, string tablename)
        {

            // The rows come from reading the table named by tablename through QueryAbacusFreeFile.
            return new Common(connectionInfo).QueryAbacusFreeFile(tablename);
        }

    }

}
