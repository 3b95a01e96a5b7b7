/*
 * Runs SQL text against an Advantage database at a given path, holding one connection per instance
 * that each query opens and always closes again. Results come back as a DataTable, or null when
 * the query returns no rows, so callers must check for null.
 */
using Advantage.Data.Provider;
using System;
using System.Data;

namespace TelbeFen.DAL
{
    public class DbConnection
    {
        private readonly AdsConnection connection;

        public DbConnection(string dbPath)
        {
            this.connection = new AdsConnection(GetConnectionString(dbPath));
        }

        public DataTable ExecuteQuery(string query)
        {
            try
            {
                connection.Open();
                AdsCommand command = new AdsCommand(query, connection);
                AdsDataReader reader = command.ExecuteReader();

                if (reader.HasRows)
                {
                    DataTable results = new DataTable();
                    results.Load(reader);
                    return results;
                }

                return null;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception with only the message, not the original
                // exception type.
                throw new Exception(ex.Message);
            }
            finally
            {
                connection.Close();
            }
        }

        private string GetConnectionString(string dbPath)
        {
            // Connects to a remote server using ADT tables and an empty user name and password.
            return "data source = " + dbPath + ";User ID=''; Password=''; ServerType=REMOTE; TableType=ADT";
        }
    }
}
