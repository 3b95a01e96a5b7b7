/*
 * Holds the connection details and the user and company identity that go with each relayed query.
 * ExternalDALService copies it through this constructor before rewriting its strings.
 */
namespace LorraTia.DataAccessLayer.Models
{
    public class ConnectionInfo
    {
        
        public string webUserId { get; set; }
        public string companyId { get; set; }
        public string companyName { get; set; }
        
        public string connectionString { get; set; }
        public ConnxType connectionType { get; set; }

        public int connectionTimeOut { get; set; }
        
        public string connectionSchema { get; set; }


        /// <summary>
        /// When no type is given, the connection type defaults to
        /// ConnxType.Advantage_DataDictionary.
        /// </summary>
        public ConnectionInfo(string webUserId, string companyId, string companyName, string connectionString, int connectionTimeOut, string connectionSchema, ConnxType connectionType = ConnxType.Advantage_DataDictionary )
        {
            this.webUserId = webUserId;
            this.companyId = companyId;
            this.companyName = companyName;
            this.connectionString = connectionString;
            this.connectionType = connectionType;
            this.connectionTimeOut = connectionTimeOut;
            this.connectionSchema = connectionSchema;
        }
    }
}
