/*
 * Holds the host, company, database, log path and prefix values that ViewBViewModel deserializes
 * from one command-line JSON string and reads throughout start-up.
 */
namespace ModuleB.Models
{
    public class IModuleBArguments
    {
        public string hostname { set; get; }
        public string companyid { set; get; }
        public string dbpath { set; get; }
        public string logpath { set; get; }
        public string dbname { set; get; }
        public string dbhost { set; get; }
        public string dbport { set; get; }
        public string dbschema { set; get; }
        public string prefix { set; get; }
        /// <summary>
        /// Json.NET uses this only public constructor, matching its parameter names to JSON
        /// property names case-insensitively, so each argument is filled from the same-named key.
        /// </summary>
        public IModuleBArguments(string hostName, string companyId, string dbPath, string logPath, string dbName, string dbHost, string dbPort, string dbSchema, string prefiX)
        {
            hostname = hostName;
            companyid = companyId;
            dbpath = dbPath;
            logpath = logPath;
            dbname = dbName;
            dbhost = dbHost;
            dbport = dbPort;
            dbschema = dbSchema;
            prefix = prefiX;
        }
    }
}
