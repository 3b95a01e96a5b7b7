/*
 * Bundles the settings for one database connection, all set by the constructor; PostgresDML opens
 * each of its connections from connectionString.
 */
namespace LorraTia.PostgresProvider
{
    public enum ConnxType
    {
        Regular
    }

    public class ConnectionInfo
    {
        public string webUserId { get; set; }
        public string companyId { get; set; }
        public string companyName { get; set; }
        public string connectionString { get; set; }
        public ConnxType connectionType { get; set; }
        public int connectionTimeOut { get; set; }

        /// <summary>
        /// connectionType may be omitted, and then takes Regular, the only value ConnxType
        /// declares.
        /// </summary>
        public ConnectionInfo(string webUserId,
            string companyId,
            string companyName,
            string connectionString,
            int connectionTimeOut,
            ConnxType connectionType = ConnxType.Regular)
        {
            this.webUserId = webUserId;
            this.companyId = companyId;
            this.companyName = companyName;
            this.connectionString = connectionString;
            this.connectionType = connectionType;
            this.connectionTimeOut = connectionTimeOut;
        }
    }
}
