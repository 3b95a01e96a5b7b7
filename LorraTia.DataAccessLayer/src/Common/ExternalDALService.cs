/*
 * Relays SQL work to a remote data access service over HTTP. Each Post2API overload copies the
 * caller's connection data and statements into a fresh payload and hands it to the matching
 * AddSecurity overload. AddSecurity rewrites the sensitive strings with AddDashes, using the
 * payload's random key plus a relay key, and stores hashes of the rewritten values in the
 * payload's TransferSecurity. The payload is then posted as JSON to the base address plus
 * "/dataaccessservice/" plus the query type. Both responses and failures come back as strings, and
 * failures start with "Relay Error.".
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;
using System.Configuration;

namespace LorraTia.DataAccessLayer.Common
{
    public class ExternalDALService
    {
       /// <summary>
       /// On a success status the response body is returned. Any other status returns a "Relay
       /// Error." message, with the body and reason phrase appended only when the body is not
       /// blank, so callers tell failure apart by the text.
       /// </summary>
       public async Task<string> Post2API(string queryType, ConnectionInfo connectionInfo1,string sql1, ICollection<SqlParams> sqlParams1 = null, string var1 = null, TableProperties tableProperties1 = null)
        {

            var baseAddr = ConfigurationManager.AppSettings["DALServiceBaseAddress"];
            baseAddr = baseAddr.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseAddr.Substring(0, baseAddr.LastIndexOf(Path.DirectorySeparatorChar)) : baseAddr;
            var dataAccessBaseUrl = baseAddr + "/dataaccessservice/";


            // A new ConnectionInfo is built from the caller's values because AddSecurity
            // overwrites its string fields in place; this way the caller's object keeps its plain
            // values.
            var tmpConnx = new Models.ConnectionInfo(connectionInfo1.webUserId, connectionInfo1.companyId, connectionInfo1.companyName, connectionInfo1.connectionString, connectionInfo1.connectionTimeOut, connectionInfo1.connectionSchema, connectionInfo1.connectionType);

            // The JSON round trip gives a separate copy of the parameters, since AddSecurity
            // replaces every paramValue; a null collection comes back as null.
            var tmpSqlParams = JsonConvert.SerializeObject(sqlParams1);
            var tmpSqlParams2 = JsonConvert.DeserializeObject<ICollection<SqlParams>>(tmpSqlParams);
            // tableProperties is the caller's own object, placed into the payload without copying;
            // AddSecurity does not touch it.
            var sqlAndParams = new SqlAndParams
            {
                connectionInfo = tmpConnx,
                sql = sql1,
                sqlParams = tmpSqlParams2,
                var1 = var1,
                tableProperties = tableProperties1
            };

            //  30 May 2020 - go get the security constants
            //          Client will call by adding security constants to the data.
            //          Server will evaluate to ensure they are not doctored.
            AddSecurity(sqlAndParams);


            // Serialization has to come after AddSecurity so the body carries the rewritten values
            // and the hashes computed from them.
            var contentBody = JsonConvert.SerializeObject(sqlAndParams);

            var uri = new Uri(dataAccessBaseUrl + queryType);

            // A blank queryType yields an error string, and no request is sent.
            if (string.IsNullOrWhiteSpace(queryType)) return "Relay Error.  API Route failed. No Query Type supplied to the call to the external DAL. ";
    
            using (var client = new HttpClient())
            {
                var httpContent = new StringContent(contentBody, Encoding.UTF8, "application/json");


                var response = await client.PostAsync(uri, httpContent);

                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }

                var result = await response.Content.ReadAsStringAsync();
                return $"Relay Error.  API Route failed. { (string.IsNullOrWhiteSpace(result) ? "" : ("API Error: " + result + " " + response.ReasonPhrase))}";
            }

        }


        // --------------------------------------------------------
        // BATCH
        public async Task<string> Post2API( string queryType, ConnectionInfo connectionInfo1, BatchSqlStatements batchSQLStatements1)
        {

            var baseAddr = ConfigurationManager.AppSettings["DALServiceBaseAddress"];
            baseAddr = baseAddr.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseAddr.Substring(0, baseAddr.LastIndexOf(Path.DirectorySeparatorChar)) : baseAddr;
            var dataAccessBaseUrl = baseAddr + "/dataaccessservice/";


            var tmpConnx = new Models.ConnectionInfo(connectionInfo1.webUserId, connectionInfo1.companyId, connectionInfo1.companyName, connectionInfo1.connectionString, connectionInfo1.connectionTimeOut, connectionInfo1.connectionSchema, connectionInfo1.connectionType);

            
            // The whole batch is copied through JSON because AddSecurity rewrites each statement's
            // sql, and the caller's batch must keep its plain text.
            var tmpbatchSQLStatements1 = JsonConvert.SerializeObject(batchSQLStatements1);
            var tmpbatchSQLStatements2 = JsonConvert.DeserializeObject<BatchSqlStatements>(tmpbatchSQLStatements1);
            var sqlAndParams = new SqlAndParams_Batch
            {
                connectionInfo = tmpConnx,
                batchSQLStatements = tmpbatchSQLStatements2,
            };

            //  30 May 2020 - go get the security constants
            //          Client will call by adding security constants to the data.
            //          Server will evaluate to ensure they are not doctored.
            AddSecurity(sqlAndParams);


            // As in the single-statement overload, the body is built only after AddSecurity has
            // rewritten the payload and set its hashes.
            var contentBody = JsonConvert.SerializeObject(sqlAndParams);

            var uri = new Uri(dataAccessBaseUrl + queryType);

            if (string.IsNullOrWhiteSpace(queryType)) return "Relay Error.  API Route failed. No Query Type supplied to the call to the external DAL. ";

            using (var client = new HttpClient())
            {
                var httpContent = new StringContent(contentBody, Encoding.UTF8, "application/json");


                var response = await client.PostAsync(uri, httpContent);

                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }

                var result = await response.Content.ReadAsStringAsync();
                return $"Relay Error.  API Route failed. { (string.IsNullOrWhiteSpace(result) ? "" : ("API Error: " + result + " " + response.ReasonPhrase))}";
            }

        }



        // ------------------
        // ---------- Stuff used during post calls to external dal -------------------

        private void AddSecurity(SqlAndParams sqlAndParams)
        {
            // saltCombo joins the payload's own random Key with the relay key, so each payload is
            // rewritten with a different combination; the Key itself travels in the serialized
            // transferSecurity.
            IStringExtensions_Dashes iseDashes = new StringExtensions_Dashes();
            var appId = StringExtensions_Dashes.RelayKey("YOUR_APP_SALT");
            var saltCombo = sqlAndParams.transferSecurity.Key + appId;

            // encrypt the stuff we're sending
            sqlAndParams.connectionInfo.connectionString = iseDashes.AddDashes(sqlAndParams.connectionInfo.connectionString, saltCombo);
            sqlAndParams.connectionInfo.companyId = iseDashes.AddDashes(sqlAndParams.connectionInfo.companyId, saltCombo);
            sqlAndParams.connectionInfo.companyName = iseDashes.AddDashes(sqlAndParams.connectionInfo.companyName, saltCombo);
            sqlAndParams.connectionInfo.webUserId = iseDashes.AddDashes(sqlAndParams.connectionInfo.webUserId, saltCombo);
            sqlAndParams.sql = iseDashes.AddDashes(sqlAndParams.sql, saltCombo);
            sqlAndParams.var1 = iseDashes.AddDashes(sqlAndParams.var1, saltCombo);


            // Sql Params are System.Data.IDataParameter
            // for example:    p0 is the first one in the view query
            if (sqlAndParams != null && sqlAndParams.sqlParams != null)
            {
                foreach (var p in sqlAndParams.sqlParams)
                {
                    // Each value is converted to its string form before rewriting, so the payload
                    // carries every parameter value as a string, and a null value reaches
                    // AddDashes as null.
                    p.paramValue = iseDashes.AddDashes( p.paramValue?.ToString(), saltCombo);
                }   
            }

            //  Now that we changed all that data, create the hashes from them!
            sqlAndParams.transferSecurity.Hash_connx = sqlAndParams.transferSecurity.HashCreate(Newtonsoft.Json.JsonConvert.SerializeObject(sqlAndParams.connectionInfo));
            // Hashes are taken over the JSON of the already rewritten values, and the connection
            // hash covers the whole object, including the timeout, schema and type that are not
            // rewritten. A null parameter collection is hashed as the text "null".
            sqlAndParams.transferSecurity.Hash_params = sqlAndParams.transferSecurity.HashCreate(Newtonsoft.Json.JsonConvert.SerializeObject(sqlAndParams.sqlParams));
            sqlAndParams.transferSecurity.Hash_sql = sqlAndParams.transferSecurity.HashCreate(Newtonsoft.Json.JsonConvert.SerializeObject(sqlAndParams.sql));
            sqlAndParams.transferSecurity.Hash_var1 = sqlAndParams.transferSecurity.HashCreate(Newtonsoft.Json.JsonConvert.SerializeObject(sqlAndParams.var1));

        }


        /// <summary>
        /// In the batch version, the connection fields and each statement's sql are rewritten, and
        /// Hash_sql covers the JSON of the whole batch; Hash_params and Hash_var1 are never set and
        /// stay null.
        /// </summary>
        private void AddSecurity(SqlAndParams_Batch sqlAndParams)
        {
            IStringExtensions_Dashes iseDashes = new StringExtensions_Dashes();
            var appId = StringExtensions_Dashes.RelayKey("YOUR_APP_SALT");
            var saltCombo = sqlAndParams.transferSecurity.Key + appId;

            // encrypt the stuff we're sending
            sqlAndParams.connectionInfo.connectionString = iseDashes.AddDashes(sqlAndParams.connectionInfo.connectionString, saltCombo);
            sqlAndParams.connectionInfo.companyId = iseDashes.AddDashes(sqlAndParams.connectionInfo.companyId, saltCombo);
            sqlAndParams.connectionInfo.companyName = iseDashes.AddDashes(sqlAndParams.connectionInfo.companyName, saltCombo);
            sqlAndParams.connectionInfo.webUserId = iseDashes.AddDashes(sqlAndParams.connectionInfo.webUserId, saltCombo);

            if (sqlAndParams != null && sqlAndParams.batchSQLStatements != null)
            {
                foreach (var s in sqlAndParams.batchSQLStatements)
                {
                    s.sql = iseDashes.AddDashes(s.sql, saltCombo);
                }
            }

            //  Now that we changed all that data, create the hashes from them!
            sqlAndParams.transferSecurity.Hash_connx = sqlAndParams.transferSecurity.HashCreate(Newtonsoft.Json.JsonConvert.SerializeObject(sqlAndParams.connectionInfo));
            sqlAndParams.transferSecurity.Hash_sql = sqlAndParams.transferSecurity.HashCreate(Newtonsoft.Json.JsonConvert.SerializeObject(sqlAndParams.batchSQLStatements));
        }
    }



    /// <summary>
    /// Request body for a single statement. Each new instance creates its own TransferSecurity, and
    /// so gets its own random Key and expiry.
    /// </summary>
    public class SqlAndParams
    {
        public SqlAndParams()
        {
            // http://www.dofactory.com/reference/csharp-using-nullable-types
            sqlParams = null;
            transferSecurity = new TransferSecurity();
        }

        public ConnectionInfo connectionInfo;
        public string sql;
        public TransferSecurity transferSecurity { get; set; }
        public ICollection<SqlParams> sqlParams = null;
        public string var1 = null;
        public TableProperties tableProperties = null;
    }


    // ------
    public class SqlAndParams_Batch
    {
        public SqlAndParams_Batch()
        {
            // Like the single-statement body, each batch payload gets a fresh TransferSecurity.
            transferSecurity = new TransferSecurity();
        }

        public ConnectionInfo connectionInfo;
        public BatchSqlStatements batchSQLStatements;
        public TransferSecurity transferSecurity { get; set; }
    }


    // ------------
    public class TransferSecurity
    {
        /// <summary>
        /// The round-trip "O" format keeps the UTC kind and all fraction digits, which isExpired
        /// relies on when it parses with ParseExact.
        /// </summary>
        public const string DateFormat = "O"; //  modified sortable date format -- yyyy-MM-ddTHH:mm:ss.fffffff

        /// <summary>
        /// Each instance gets a new 20-character Key and an Expiry two hours after creation in UTC,
        /// rewritten with AddDashes under that Key. For example, an object built at 10:00 UTC
        /// carries 12:00 UTC. isExpired undoes the rewrite with the same Key.
        /// </summary>
        public TransferSecurity()
        {
            Key = StringUtils.RandomString(20);
            AppId = "YOUR_APP_ID";

            IStringExtensions_Dashes iseDash = new StringExtensions_Dashes();
            DateTime dt = DateTime.UtcNow;
            dt = dt.AddHours(2);
            var exp = dt.ToString(DateFormat);
            Expiry = iseDash.AddDashes( exp, Key );

        }

        public string Key { get; set; }
        public string AppId { get;}

        public String Hash_connx { get; set; }

        public String Hash_sql { get; set; }

        public String Hash_params { get; set; }

        public String Hash_var1 { get; set; }

        public string Expiry { get; set; }

        /// <summary>
        /// expiry must be text rewritten with this instance's Key; RemoveDashes reverses it, and
        /// ParseExact throws FormatException if the result does not match the "O" format. The
        /// method returns false up to and including the exact expiry moment, and true once the
        /// current UTC time is later.
        /// </summary>
        public bool isExpired(string expiry)
        {
            IStringExtensions_Dashes iseDash = new StringExtensions_Dashes();
            string expNoDash = iseDash.RemoveDashes(expiry, Key);
            DateTime dtRcvd = DateTime.ParseExact(expNoDash, TransferSecurity.DateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
            DateTime dtNow = DateTime.UtcNow;
            int comparisonRes = DateTime.Compare(dtNow, dtRcvd);

            if (comparisonRes < 0) return false; // until them is earlier than now, then they're not expired
            else if (comparisonRes == 0) return false; // until them is earlier than now, then they're not expired
            else return true;   // until them is later than now, they're expired
        }

        /// <summary>
        /// Hashes the given text with the CreateMD5 string extension; isHashValid checks a text
        /// against such a hash through verifyMD5Hash.
        /// </summary>
        public String HashCreate(String item)
        {
            string retVal = item.CreateMD5();
            return retVal;
        }
        public bool isHashValid(String item, String hash)
        {
            if (item.verifyMD5Hash(hash))
                return true;
            else
                return false;
        }
    }
}
