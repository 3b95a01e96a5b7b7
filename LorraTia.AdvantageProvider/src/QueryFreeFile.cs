/*
 * Reads Advantage tables by name with CommandType.TableDirect, which returns every row and column
 * of the named table without SQL, and also runs a SQL statement for a single value. Each method
 * builds its own connection and command from ConnectionInfo and closes and disposes both in
 * finally. Only the table reads apply connectionTimeOut as the command timeout. Failures are
 * rethrown as Exception with the original as the inner exception, and the table reads put the
 * table name in the message.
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
    /// Querys Non fox Database using Direct method
    /// </summary>
    public class QueryFreeFile
    {
        private ConnectionInfo connInfo;

        public QueryFreeFile(ConnectionInfo connectionInfo)
        {
            this.connInfo = connectionInfo;
        }

        public List<Dictionary<string, object>> QueryAbacusFreeFile(string tablename)
        {
            AdsConnection conn = new AdsConnection(connInfo.connectionString);
            AdsCommand cmd = conn.CreateCommand();
            cmd.CommandType = CommandType.TableDirect;
            cmd.CommandText = tablename;
            cmd.CommandTimeout = connInfo.connectionTimeOut;
            try
            {
                conn.Open();
                List<Dictionary<string, object>> TheResults = new List<Dictionary<string, object>>();

                AdsDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Dictionary<string, object> theRow = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                        theRow[reader.GetName(i)] = reader.GetValue(i).ToString().Trim();

                    TheResults.Add(theRow);
                }
                reader.Close();
                return TheResults;
            }
            catch (Exception e)
            {
                throw new Exception("Error: unable to query ADS FreeFile in Reader: " + tablename + ".", e);
            }
            finally
            {
                cmd.Dispose();
                conn.Close();
                conn.Dispose();
            }

        }

        public List<T> QueryAbacusFreeFile<T>(string tablename) where T : new()
        {
            List<T> TheResults = new List<T>();
            AdsConnection conn = new AdsConnection(connInfo.connectionString);
            AdsCommand cmd = conn.CreateCommand();
            cmd.CommandType = CommandType.TableDirect;
            cmd.CommandText = tablename;
            cmd.CommandTimeout = connInfo.connectionTimeOut;

            try
            {
                conn.Open();
                AdsDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    T obj = new T();
                    foreach (var prop in obj.GetType().GetProperties())
                        if (!reader.IsDBNull(reader.GetOrdinal(prop.Name)))
                            prop.SetValue(obj, reader[prop.Name]);

                    TheResults.Add(obj);
                }
                reader.Close();
                return TheResults;
            }
            catch (Exception e)
            {
                throw new Exception("Error: unable to query ADS FreeFile in Reader: " + tablename + ".", e);
            }
            finally
            {
                cmd.Dispose();
                conn.Close();
                conn.Dispose();
            }
        }

        public object SingleResultQuery(string sqlString)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            object val = new object();
            AdsConnection conn = new AdsConnection(connInfo.connectionString);
            AdsCommand command = new AdsCommand(sqlString, conn);
            try
            {
                conn.Open();
                command.CommandText = sqlString;
                AdsDataReader reader = command.ExecuteReader();
                // With no rows the result is null; a row whose first column is null yields
                // DBNull.Value instead, so callers can tell the two apart.
                if (!reader.HasRows)
                    return null;
                // All rows are read and only the last one's first column is kept, so a query
                // returning 5, 7 and 9 in its first column yields 9.
                while (reader.Read())
                    val = reader[0];
                return val;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to excute query or map results.", e);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
                command.Dispose();
            }
        }
    }
}
