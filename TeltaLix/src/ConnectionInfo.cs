/*
 * Carries the settings that one PostgresDML instance works with. The constructor copies all six
 * arguments into public properties and stores connSchema as schema. PostgresDML opens every
 * connection from connectionString and uses connectionTimeOut as the command timeout for its
 * lawsys counter statements.
 */
namespace TeltaLix
{
    public class ConnectionInfo
    {
        public string webUserId { get; set; }
        public string companyId { get; set; }
        public string companyName { get; set; }
        public string connectionString { get; set; }
        public int connectionTimeOut { get; set; }
        public string schema { get; set; }

        public ConnectionInfo(string webUserId, string companyId, string companyName, string connectionString, int connectionTimeOut, string connSchema)
        {
            this.webUserId = webUserId;
            this.companyId = companyId;
            this.companyName = companyName;
            this.connectionString = connectionString;
            this.connectionTimeOut = connectionTimeOut;
            this.schema = connSchema;
        }

    }//end ConnectionInfo class
}
