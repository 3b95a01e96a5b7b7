/*
 * Runs SQL against an Advantage database through the connection string held in a ConnectionInfo.
 * Each row comes back either as a column-name-to-value dictionary or as a new T filled by matching
 * public property names to column names. Each call opens its own connection and disposes it and
 * the command before returning, so an instance holds no open state and calls need no order. The
 * command timeout and connection type in ConnectionInfo are not read here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Reflection;
using Advantage.Data.Provider;

namespace LorraTia.AdvantageProvider
{
    /// <summary>
    /// Querys Mamos and other SQL databses
    /// </summary>
    public class QueryDB
    {
        private ConnectionInfo connInfo;

        public QueryDB(ConnectionInfo connectionInfo)
        {
            this.connInfo = connectionInfo;
        }

        public List<Dictionary<string, object>> ExecuteReader(string sql)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            AdsConnection conn = new AdsConnection(connInfo.connectionString);
            AdsCommand cmd = new AdsCommand(sql, conn);
            List<Dictionary<string, object>> TheResults = new List<Dictionary<string, object>>();
            // Open and ExecuteReader run before the try, so their exceptions reach the caller
            // unwrapped; only failures while reading rows get the wrapper message.
            conn.Open();
            cmd.CommandText = sql;
            AdsDataReader reader = cmd.ExecuteReader();
            try
            {
                while (reader.Read())
                {
                    Dictionary<string, object> theRow = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                        theRow[reader.GetName(i)] = reader.GetValue(i);

                    TheResults.Add(theRow);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error: unable to excute SQL statement in Reader.", e);
            }
            finally
            {
                cmd.Dispose();
                conn.Dispose();
            }

            return TheResults;
        }

        public List<T> ExecuteReader<T>(string sql, LorraTia.AdvantageProvider.Parameters parameters) where T : new()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            List<T> TheResults = new List<T>();
            AdsConnection conn = new AdsConnection(connInfo.connectionString);
            AdsCommand cmd = new AdsCommand(sql, conn);
            conn.Open();
            cmd.CommandText = sql;

            foreach (LorraTia.AdvantageProvider.Parameters.Parameter prm in parameters.parameter)
                cmd.Parameters.Add(new AdsParameter(prm.parameterName, prm.parameterValue));

            try
            {
                AdsDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    T obj = new T();
                    foreach (var prop in obj.GetType().GetProperties())
                        if (!reader.IsDBNull(reader.GetOrdinal(prop.Name)))
                            prop.SetValue(obj, reader[prop.Name]);

                    TheResults.Add(obj);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error: unable to excute SQL statement or map results.", e);
            }
            finally
            {
                cmd.Dispose();
                conn.Dispose();
            }
            return TheResults;
        }
    }
}
