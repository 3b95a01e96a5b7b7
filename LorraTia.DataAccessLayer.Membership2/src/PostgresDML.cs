/*
 * Runs parameterised SQL against Postgres on a fresh connection for each call. Query creates one T
 * per row with its parameterless constructor and sets every public property from the column of the
 * same name, so T's property names must match the result columns. NonQuery reports whether any row
 * was affected. Both wrap execution and mapping errors in an Exception whose inner exception holds
 * the cause.
 */
using Npgsql;

using System.Collections.Generic;

namespace LorraTia.DataAccessLayer.Membership2
{
    public class PostgresDML
    {
        private string connectionString;

        public PostgresDML(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public List<T> Query<T>(string sqlString, Parameters parameters) where T : new()
        {
            List<T> list = new List<T>();
           
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                // Opening the connection and adding parameters happen before the try, so their
                // errors reach the caller unwrapped.
                conn.Open();
                NpgsqlCommand cmd = new NpgsqlCommand(sqlString, conn);
                processParameters(cmd, parameters);

                try
                {
                    NpgsqlDataReader npgsqlDataReader = cmd.ExecuteReader();

                    while (npgsqlDataReader.Read())
                    {
                        T t = new T();
                        System.Reflection.PropertyInfo[] properties = t.GetType().GetProperties();

                        foreach (System.Reflection.PropertyInfo p in properties)
                        {
                            // Lookup is by property name; a property with no matching column makes
                            // the reader throw, and the catch wraps that error.
                            p.SetValue(t, npgsqlDataReader[p.Name]);
                        }
                        
                        list.Add(t);
                    }
                } 
                catch (System.Exception ex)
                {
                    throw new System.Exception("Error: unable to excute SQL statement or map results.", ex);
                }
                finally
                {
                    cmd.Dispose();
                    conn.Dispose();
                }
            }
            return list;
        }

        public bool NonQuery(string sqlString, Parameters parameters)
        {
            int rowsImpacted = -1;
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand cmd = new NpgsqlCommand(sqlString, conn);
                processParameters(cmd, parameters);

                try
                {
                    rowsImpacted = cmd.ExecuteNonQuery();                   
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("Error: unable to excute SQL statement.", ex);
                }
                finally
                {
                    cmd.Dispose();
                    conn.Dispose();
                }
            }

            // -1 remains only if execution threw, and that path rethrows, so false here means zero
            // rows were affected.
            return rowsImpacted < 1 ? false : true;
        }

        private void processParameters(NpgsqlCommand cmd, Parameters parameters)
        {
            foreach (Parameters.Parameter param in parameters.parameter)
            {
                // Names are given without '@' and bind to the @name placeholders in the SQL text.
                cmd.Parameters.AddWithValue(param.parameterName, param.parameterValue);
            }
        }
    }




}
