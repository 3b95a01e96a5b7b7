using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.AdvantageProvider
{
    /// <summary>
    /// Data Conection Info.
    /// </summary>
    public class ConnectionInfo
    {
        /// <summary> User Id from RRM </summary>
        public string webUserId { get; set; }
        /// <summary> Company Id from RRM </summary>
        public string companyId { get; set; }
        /// <summary> Company Id in Integration Db caretaker for RRM </summary>
        public string companyName { get; set; }
        /// <summary> Connection String to connect to Mamos DD </summary>
        public string connectionString { get; set; }
        /// <summary> DD (Data Dictionary - enc) or Free Table</summary>
        public ConnxType connectionType { get; set; }
        /// <summary> Timeout in seconds for query.
        /// if applicable in provider 
        /// </summary>
        public int connectionTimeOut { get; set; }

        /// <summary>
        /// Data Conection Info. Used by QueryDB 
        /// </summary>
        /// <param name="webUserId">User Id from RRM</param>
        /// <param name="companyId">Company Id from RRM</param>
        /// <param name="companyName">Company Id in Integration Db caretaker for RRM</param>
        /// <param name="connectionString">Connection String to connect to Mamos DD</param>
        /// <param name="connectionType">DD (Data Dictionary - enc) or Free Table</param>
        /// <param name="connectionTimeOut">Timeout in seconds for query. if applicable in provider</param>
        public ConnectionInfo(string webUserId, string companyId, string companyName, string connectionString, int connectionTimeOut, ConnxType connectionType = ConnxType.Advantage_DataDictionary)
        {
            // Values are stored exactly as passed; nothing here checks for null, empty strings or
            // a non-positive timeout.
            this.webUserId = webUserId;
            this.companyId = companyId;
            this.companyName = companyName;
            this.connectionString = connectionString;
            // The type defaults to Advantage_DataDictionary when the caller omits it. QueryDB,
            // QueryDB2 and QueryFreeFile never read this field, so it does not choose a query
            // path.
            this.connectionType = connectionType;
            // Only QueryFreeFile's table readers copy this into CommandTimeout. The SQL readers in
            // QueryDB and QueryDB2 keep the provider's default timeout.
            this.connectionTimeOut = connectionTimeOut;
        }
    }
}
