using System.Data;
using Npgsql;

namespace Postgres.Data.Provider
{
    /// <summary>
    /// Runs one command on a PostgreSQL connection, opening the connection first when it is
    /// closed. The connection stays open afterwards, also under a returned reader. Each command
    /// gets copies of the parameters, so one array can serve several commands.
    /// </summary>
    public static class AdsPGHelper
    {
        static NpgsqlCommand Command(NpgsqlConnection connection, CommandType commandType, string commandText, NpgsqlParameter[] parameters)
        {
            if (connection.State != ConnectionState.Open)
                connection.Open();
            var command = new NpgsqlCommand(commandText, connection) { CommandType = commandType };
            if (parameters != null)
                foreach (var p in parameters)
                    if (p != null) command.Parameters.Add(p.Clone()); // callers pass one set to several commands
            return command;
        }

        public static object ExecuteScalar(NpgsqlConnection connection, CommandType commandType, string commandText, params NpgsqlParameter[] parameters)
        {
            using (var command = Command(connection, commandType, commandText, parameters))
                return command.ExecuteScalar();
        }

        public static int ExecuteNonQuery(NpgsqlConnection connection, CommandType commandType, string commandText, params NpgsqlParameter[] parameters)
        {
            using (var command = Command(connection, commandType, commandText, parameters))
                return command.ExecuteNonQuery();
        }

        public static NpgsqlDataReader ExecuteReader(NpgsqlConnection connection, CommandType commandType, string commandText, params NpgsqlParameter[] parameters)
        {
            var command = Command(connection, commandType, commandText, parameters);
            return command.ExecuteReader();
        }
    }
}
