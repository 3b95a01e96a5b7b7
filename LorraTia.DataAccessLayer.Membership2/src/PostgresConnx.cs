/*
 * Builds the Postgres connection string by reading the "dbconn_postgres" setting and replacing its
 * {u} and {p} placeholders with two further settings, read afresh on each call.
 */
using LorraTia.Common;

namespace LorraTia.DataAccessLayer.Membership2
{
    public static class PostgresConnx
    {
        public static string GetConnectionString()
        {
            AppSettingsStore settings = AppSettingsStore.Instance;

            string connectionString = settings.GetSetting("dbconn_postgres");
            string pw = settings.GetSetting("paprika5");
            string un = settings.GetSetting("thyme4");

            connectionString = connectionString.Replace("{u}", un);
            connectionString = connectionString.Replace("{p}", pw);

            return connectionString;
        }
    }
}
