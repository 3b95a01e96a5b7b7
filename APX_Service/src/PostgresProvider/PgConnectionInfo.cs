using APX_Service.DAL.Interfaces;
using Npgsql;
using System.Configuration;

namespace APX_Service.PostgresProvider
{
    /// <summary>
    /// The company database's connection. BuildConnectionString takes the database name (the
    /// registry value Name); the server comes from the appSetting "PgServer" (default this machine).
    /// </summary>
    public class PgConnectionInfo : IConnectionInfo
    {
        public const string DefaultServer = "Host=127.0.0.1;Port=5432;Username=postgres";

        public string DataDir { get; set; }
        public string ClientNumber { get; set; }
        public string ConnectionString { get; private set; }

        public void BuildConnectionString(string name)
        {
            var builder = new NpgsqlConnectionStringBuilder(ConfigurationManager.AppSettings["PgServer"] ?? DefaultServer)
            {
                Database = name
            };
            ConnectionString = builder.ConnectionString;
        }
    }
}
