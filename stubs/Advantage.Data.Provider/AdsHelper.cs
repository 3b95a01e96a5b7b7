// Stand-in for Advantage.Data.Provider.AdsHelper (Advantage Database Server ADO.NET provider):
// one-call helpers that run a statement on a connection string or on a connection.
using System.Data;

namespace Advantage.Data.Provider
{
    public static class AdsHelper
    {
        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params AdsParameter[] commandParameters)
        {
            using (var connection = new AdsConnection(connectionString))
            {
                connection.Open();
                return ExecuteScalar(connection, commandType, commandText, commandParameters);
            }
        }

        public static object ExecuteScalar(AdsConnection connection, CommandType commandType, string commandText, params AdsParameter[] commandParameters)
        {
            using (AdsCommand cmd = Command(connection, commandType, commandText, commandParameters))
                return cmd.ExecuteScalar();
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params AdsParameter[] commandParameters)
        {
            using (var connection = new AdsConnection(connectionString))
            {
                connection.Open();
                return ExecuteNonQuery(connection, commandType, commandText, commandParameters);
            }
        }

        public static int ExecuteNonQuery(AdsConnection connection, CommandType commandType, string commandText, params AdsParameter[] commandParameters)
        {
            using (AdsCommand cmd = Command(connection, commandType, commandText, commandParameters))
                return cmd.ExecuteNonQuery();
        }

        private static AdsCommand Command(AdsConnection connection, CommandType commandType, string commandText, AdsParameter[] commandParameters)
        {
            if (connection.Sqlite == null)
                connection.Open();
            var cmd = new AdsCommand(commandText, connection) { CommandType = commandType };
            if (commandParameters != null)
                cmd.Parameters.AddRange(commandParameters);
            return cmd;
        }
    }
}
