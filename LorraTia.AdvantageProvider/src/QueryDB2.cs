/*
 * Runs SQL against an Advantage database using the ConnectionInfo connection string, in the same
 * way as QueryDB. Rows come back either as dictionaries keyed by column name or as new T objects
 * mapped by property name. Each call creates, opens and disposes its own connection and command,
 * so only the ConnectionInfo is kept between calls. The generic form wraps read and mapping
 * failures in a new Exception that keeps the original as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Advantage.Data.Provider;
using System.Text;

namespace LorraTia.AdvantageProvider
{
    /// <summary>
    /// Querys Mamos and other SQL databses
    /// </summary>
    public class QueryDB2
    {
        private ConnectionInfo connInfo;

        public QueryDB2(ConnectionInfo connectionInfo)
        {
            this.connInfo = connectionInfo;
        }

        /// <summary>
        /// Unlike QueryDB, this method has no catch block. The reader is closed only on success,
        /// and the command and connection are disposed in a finally block.
        /// </summary>
        public List<Dictionary<string, object>> ExecuteReader(string sql)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            List<Dictionary<string, object>> TheResults = new List<Dictionary<string, object>>();
            AdsConnection conn = new AdsConnection(connInfo.connectionString);
            AdsCommand cmd = new AdsCommand(sql, conn);

            try
            {
                // Opening inside the try means a failed Open still disposes the command and
                // connection in the finally block.
                conn.Open();
                cmd.CommandText = sql;
                AdsDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Dictionary<string, object> theRow = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // The row keeps only name and value; a repeated column name keeps the last
                        // value, and nulls are stored as DBNull.Value.
                        theRow[reader.GetName(i)] = reader.GetValue(i);
                        var col_name = reader.GetName(i);
                        var col_val = reader.GetValue(i);
                        var col_type = reader.GetFieldType(i);
                        var col_sqltype = reader.GetDataTypeName(i);
                        var col_size = reader.GetDataLength(i);

                    }

                    TheResults.Add(theRow);
                }
                reader.Close();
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
            // The connection is opened and parameters are added before the try, so an Open failure
            // or a null parameters argument is not wrapped; each parameter name reaches
            // AdsParameter exactly as given.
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
                    // Mapping needs a column named after each public property of T; null columns
                    // are skipped, so the property keeps its default.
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
