/*
 * Builds the ConnectionInfo record that other data-access code passes around, carrying user,
 * company, host, connection string, timeout and schema.
 */
using LorraTia.Common;
using LorraTia.DataAccessLayer.Models;
using System.Runtime.ExceptionServices;
using System.Security;

namespace LorraTia.DataAccessLayer.Commands
{
    public class ConnectionUtils
    {
        private Logger log = Logger.Instance;

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public ConnectionInfo CreateConnection(string webUserId, string companyID, string companyHostName, string connectionString, int timeout, string connectionSchema)
        {
            // Every connection made here is tagged Advantage_DataDictionary; the caller cannot
            // choose another ConnxType.
            return new ConnectionInfo(webUserId, companyID, companyHostName, connectionString, timeout, connectionSchema, ConnxType.Advantage_DataDictionary);
        }
    }
}
