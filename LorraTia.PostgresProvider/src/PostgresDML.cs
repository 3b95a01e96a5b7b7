/*
 * Runs SQL against PostgreSQL through Npgsql, using the connection string held in a
 * ConnectionInfo. Every public method opens its own connection, binds the caller's Parameters
 * through processParameters, executes, and disposes the command and connection before returning.
 * The class therefore keeps no open connection between calls, and the methods can be called in any
 * order. Reads come back either as objects of a caller-chosen type filled by property name, or as
 * string dictionaries; writes report whether any row was affected. Errors raised while executing
 * are rethrown as System.Exception, with the original kept as InnerException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Npgsql;

namespace LorraTia.PostgresProvider
{
    public class PostgresDML
    {
        /// <summary>
        /// Set once by the constructor and shared by every call; each method opens a new connection
        /// from its connectionString.
        /// </summary>
        private ConnectionInfo connectionInfo { get; set; }
        
        public PostgresDML(ConnectionInfo _connectionInfo)
        {
            connectionInfo = _connectionInfo;
        }

        /// <summary>
        /// Maps each row to a new T (hence the new() constraint) by using reflection to assign
        /// every public property from the column of the same name. SetValue does no conversion, so
        /// each property needs a matching column whose value it accepts as is. A missing column, a
        /// NULL (read as DBNull) or a different type throws, and the error is rethrown wrapped. An
        /// empty result gives an empty list.
        /// </summary>
        public List<T> Query<T>(string sqlString, Parameters parameters)
            where T : new()
        {
            List<T> EntityCollection = new List<T>();

            using (var conn = new NpgsqlConnection(connectionInfo.connectionString))
            {
                // Opening the connection and binding parameters happen before the try, so their
                // failures propagate unwrapped; only execution and mapping errors are wrapped.
                conn.Open();
                var cmd = new NpgsqlCommand(sqlString, conn);
                processParameters(cmd, parameters);

                try
                {
                    NpgsqlDataReader rdr = cmd.ExecuteReader();

                    while (rdr.Read())
                    {
                        var myObject = new T();
                        foreach (var prop in myObject.GetType().GetProperties())
                        {
                            // Example: a type with a long pk and a string section needs the query
                            // to return a bigint column named pk and a text column named section.
                            prop.SetValue(myObject, rdr[prop.Name]);
                        }
                        EntityCollection.Add(myObject);
                    }
                    return EntityCollection;
                }
                catch (Exception ex)
                {
                    throw new System.Exception("Error: unable to excute SQL statement or map results.", ex);
                }
                finally
                {
                    cmd.Dispose();
                    conn.Dispose();
                }
            } //using
        } //Query<T>(string sqlString, Parameters parameters)


        //SELECT a,b,c from MYTABLE
        //Returns a list of dictionaries,
        //where, the dictionry is
        //key: column name
        //value: value of the column
        public List<Dictionary<string, string>> Query(string sqlString, Parameters parameters)
        {
            List<Dictionary<string, string>> EntityCollection = new List<Dictionary<string, string>>();
            
            using (var conn = new NpgsqlConnection(connectionInfo.connectionString))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sqlString, conn);
                processParameters(cmd, parameters);

                try
                {
                    NpgsqlDataReader dataReader = cmd.ExecuteReader();

                    while (dataReader.Read())
                    {
                        var entityDataCollection = new Dictionary<string, string>();

                        for (var i = 0; i < dataReader.FieldCount; i++)
                        {
                            // Every value becomes its ToString() with surrounding whitespace
                            // trimmed. A NULL (DBNull) yields an empty string, and a character(n)
                            // value loses its padding, e.g. 'ab   ' from a character(5) column
                            // becomes 'ab'. Numbers and dates are formatted with the current
                            // culture. If two columns share a name, as in SELECT a, a, the indexer
                            // keeps only the later value.
                            entityDataCollection[dataReader.GetName(i)] = dataReader.GetValue(i).ToString().Trim();
                        }

                        EntityCollection.Add(entityDataCollection);
                    }

                    return EntityCollection;
                }
                catch (Exception ex)
                {
                    throw new System.Exception("Error: unable to excute SQL statement or map results.", ex);
                }
                finally
                {
                    cmd.Dispose();
                    conn.Dispose();
                }
            }
        } //query(string sqlString)


        /// <summary>
        /// Returns true only when ExecuteNonQuery reports at least one row. An UPDATE or DELETE
        /// that matches nothing gives 0, and a statement that reports no row count gives a negative
        /// value; both return false.
        /// </summary>
        public bool NonQuery(string sqlString, Parameters parameters)
        {
            int rowsAffected = -1;
            using (var conn = new NpgsqlConnection(connectionInfo.connectionString))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sqlString, conn);
                processParameters(cmd, parameters);

                try
                {
                    //INSERT, UPDATE, DELETE
                    rowsAffected = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw new System.Exception("Error: unable to excute SQL statement.", ex);
                }
                finally
                {
                    cmd.Dispose();
                    conn.Dispose();
                }
            }

            if (rowsAffected >= 1)
                return true;
            else
                return false;
        } //NonQuery(string sqlString)

        /// <summary>
        /// Adds each entry by name with AddWithValue, which lets Npgsql infer the database type
        /// from the value's CLR type. parameters must not be null, and each name must match a
        /// placeholder in the SQL.
        /// </summary>
        private void processParameters(NpgsqlCommand cmd, Parameters parameters)
        {
            foreach (var param in parameters.parameter)
            {
                cmd.Parameters.AddWithValue(param.parameterName, param.parameterValue);
            }
        }//processParameters(NpgsqlCommand cmd, Parameters parameters)

        /// <summary>
        /// Runs each statement in list order on one shared connection and returns whether the last
        /// statement affected at least one row. Counts from earlier statements are overwritten, so
        /// a batch reporting 3 rows and then 0 rows returns false. No transaction is opened, so
        /// statements that finished before a failure keep their effects. Null or empty input
        /// returns false without connecting.
        /// </summary>
        public bool NonQuery_Batch(List<SqlAndParamsBatch> sqlAndParamsList)
        {
            if (sqlAndParamsList == null || sqlAndParamsList.Count == 0)
                return false;

            int rowsAffected = -1;
            // Taken from the first item only, so it labels the wrapped error whichever statement
            // failed.
            string tableName = sqlAndParamsList.FirstOrDefault().TableName;

            using (var conn = new NpgsqlConnection(connectionInfo.connectionString))
            {
                conn.Open();
                try
                {
                    foreach (SqlAndParamsBatch sqlandparams in sqlAndParamsList)
                    {
                        NpgsqlCommand cmd = new NpgsqlCommand(sqlandparams.Sql, conn);
                        processParameters(cmd, sqlandparams.Parameters);
                        rowsAffected = cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    throw new System.Exception("Error: unable to excute SQL statement. " +
                        tableName + ".  ",
                        ex);
                }
                finally
                {
                    conn.Dispose();
                }
            }

            return rowsAffected >= 1 ? true : false;
        } //NonQuery_Batch(List<SqlAndParamsBatch> sqlAndParamsList)

        /// <summary>
        /// Unlike NonQuery, returns no row count; opening and binding run synchronously and only
        /// the execution is awaited.
        /// </summary>
        public async Task NonQueryAsync(string sqlString, Parameters parameters)
        {
            using (var conn = new NpgsqlConnection(connectionInfo.connectionString))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sqlString, conn);
                processParameters(cmd, parameters);

                try
                {
                    //See: https://github.com/npgsql/npgsql/issues/2907
                    await cmd.ExecuteNonQueryAsync(); 
                }
                catch (Exception ex)
                {
                    throw new System.Exception("Error: unable to excute SQL statement.", ex);
                }
                finally
                {
                    cmd.Dispose();
                    conn.Dispose();
                }
            }
        }//NonQueryAsync

    } //class
} //namespace
