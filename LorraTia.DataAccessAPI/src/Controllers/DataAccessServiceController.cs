/*
 * Exposes POST endpoints that run SQL, batch SQL, stored procedures and functions against the
 * AbacusWeb connection, and wrap each result in a JSResponse envelope. Every action follows the
 * same order. IsLocal rejects callers that are not on this machine. DecryptionAndHashCheck checks
 * expiry and the hashes on the payload as sent, then decodes its fields in place. CheckSqlParams
 * rejects a missing statement, and only then is the data layer called. Each check throws an
 * HttpResponseException carrying a 400 before the try, while a data-layer exception is caught and
 * rethrown by ProcessError as a 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Web;
using System.Web.Http;

using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Query;
using LorraTia.DataAccessLayer.Models;

using System.Configuration;

using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.Net.Http.Headers;

namespace LorraTia.DataAccessAPI.Controllers
{
    /// <summary>
    /// The actions here carry no Route attribute, so this prefix does not shape their URLs. They
    /// are reached through the DefaultApi template set up in Startup, for example POST
    /// DataAccessService/QueryAbacusDB, where the action segment matches the ActionName attribute.
    /// </summary>
    [RoutePrefix("dataaccessservice")]
    public class DataAccessServiceController : ApiController
    {
        /// <summary>
        /// Read once from app settings when the class is first used. AppSettings gives null for a
        /// missing key, so a missing setting leaves this null.
        /// </summary>
        public static readonly string deploymentEnvironment = ConfigurationManager.AppSettings["deploymentEnvironment"];
        /// <summary>
        /// Same one-time lookup as deploymentEnvironment, for the apiweb setting.
        /// </summary>
        private static string webApiBaseUrl = ConfigurationManager.AppSettings["apiweb"];

        // RESTful service POST request with a return for single select, so please keep it as a POST.
        [ActionName("QueryAbacusDB")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> GetDatawSQLandParams([FromBody] SqlAndParams sqlandparams)
        {
            // Created before the checks so that each check can record its error in this object and
            // send it back inside the 400 body.
            JSResponse<List<Dictionary<string, string>>> jsResponse = new JSResponse<List<Dictionary<string, string>>>();

            // Order matters here. The hash check must see the fields exactly as sent, before they
            // are decoded in place, and CheckSqlParams then tests the sql after decoding. A null
            // body passes DecryptionAndHashCheck untouched and is rejected by CheckSqlParams.
            IsLocal(jsResponse);
            DecryptionAndHashCheck(sqlandparams, jsResponse);
            CheckSqlParams(sqlandparams, jsResponse);

            // Set after the hash check, so whatever type the caller sent is replaced without
            // affecting the hash, and the query runs on the AbacusWeb connection.
            sqlandparams.connectionInfo.connectionType = ConnxType.AbacusWeb;

            try {
                // Stays false if the data-layer call throws. ProcessError also sets it to false
                // before rethrowing.
                jsResponse.success = false;

                // Read-only selects go through Query.Common, built from the decoded connection
                // info. The statement runs with the decoded sql and parameter values.
                jsResponse.model = new LorraTia.DataAccessLayer.Query.Common(sqlandparams.connectionInfo)
                .QueryAbacusDB(sqlandparams.sql, sqlandparams.sqlParams);

                jsResponse.success = true;
            }
            catch (Exception ex) {
                // ProcessError always throws, so on failure the return below is never reached and
                // the caller gets a 500 instead.
                ProcessError(ex, jsResponse);
            }

            return jsResponse;
        }

        // RESTful service POST request with a return for single select, so please keep it as a POST.
        [ActionName("ScalarQueryAbacusDB")]
        [HttpPost]
        public JSResponse<string> GetScalarDatawSQLandParams([FromBody] SqlAndParams sqlandparams)
        {
            JSResponse<string> jsResponse = new JSResponse<string>();

            IsLocal(jsResponse);
            DecryptionAndHashCheck(sqlandparams, jsResponse);
            CheckSqlParams(sqlandparams, jsResponse);

            sqlandparams.connectionInfo.connectionType = ConnxType.AbacusWeb;

            try {
                jsResponse.success = false;

                // Called with string as the type argument so the single value fits the
                // JSResponse<string> model.
                jsResponse.model = new LorraTia.DataAccessLayer.Query.Common(sqlandparams.connectionInfo)
                .ScalarQueryAbacusDB<string>(sqlandparams.sql, sqlandparams.sqlParams);

                jsResponse.success = true;
            }
            catch (Exception ex) {
                ProcessError(ex, jsResponse);
            }

            return jsResponse;
        }

        // RESTful service POST request with a return for batch select, so please keep it as a POST.
        //SELECT URI must be QueryAbacusDB_Batch
        [ActionName("QueryAbacusDB_Batch")]
        [HttpPost]
        public JSResponse<Dictionary<string, List<Dictionary<string, string>>>> GetBatchDatawSQLandParams([FromBody] SqlAndParams_Batch sqlandparams)
        {
            JSResponse<Dictionary<string, List<Dictionary<string, string>>>> jsResponse = new JSResponse<Dictionary<string, List<Dictionary<string, string>>>>();

            IsLocal(jsResponse);
            DecryptionAndHashCheck(sqlandparams, jsResponse);
            // The batch overload requires at least one entry in sqlList instead of a single sql
            // string.
            CheckSqlParams(sqlandparams, jsResponse);

            sqlandparams.connectionInfo.connectionType = ConnxType.AbacusWeb;

            try {
                jsResponse.success = false;

                // The batch result holds one list of rows per string key in the outer dictionary,
                // returned together in a single response.
                jsResponse.model = new LorraTia.DataAccessLayer.Query.Common(sqlandparams.connectionInfo)
                .QueryAbacusDB_Batch(sqlandparams.batchSQLStatements);

                jsResponse.success = true;
            }
            catch (Exception ex) {
                ProcessError(ex, jsResponse);
            }

            return jsResponse;
        }

        // RESTful service POST request with a return for insert, so please keep it as a POST
        [ActionName("InsertAbacusDB")]
        [HttpPost]
        public JSResponse<long> PostDatawSQLandParams([FromBody] SqlAndParams sqlandparams)
        {
            JSResponse<long> jsResponse = new JSResponse<long>();

            IsLocal(jsResponse);
            DecryptionAndHashCheck(sqlandparams, jsResponse);
            CheckSqlParams(sqlandparams, jsResponse);

            sqlandparams.connectionInfo.connectionType = ConnxType.AbacusWeb;

            try {
                jsResponse.success = false;

                // Convert.ToInt64 turns whatever the insert returns into a long. A value it cannot
                // convert throws inside the try and so surfaces as a 500 through ProcessError.
                jsResponse.model = Convert.ToInt64(new LorraTia.DataAccessLayer.Commands.Common(sqlandparams.connectionInfo)
                .InsertAbacusDB(sqlandparams.sql, sqlandparams.sqlParams, sqlandparams.tableProperties, sqlandparams.var1));

                jsResponse.success = true;
            }
            catch (Exception ex) {
                ProcessError(ex, jsResponse);
            }

            return jsResponse;
        }

        [ActionName("InsertAbacusDBAndSetUid")]
        [HttpPost]
        public JSResponse<string> PostDatawSQLandParamsAnd1var([FromBody] SqlAndParams sqlandparams)
        {
            JSResponse<string> jsResponse = new JSResponse<string>();

            IsLocal(jsResponse);
            DecryptionAndHashCheck(sqlandparams, jsResponse);
            CheckSqlParams(sqlandparams, jsResponse);

            sqlandparams.connectionInfo.connectionType = ConnxType.AbacusWeb;

            try {
                jsResponse.success = false;

                // This data-layer call takes var1 before tableProperties, the reverse of
                // InsertAbacusDB's argument order, so keep each call aligned with its own
                // signature when editing.
                jsResponse.model = new LorraTia.DataAccessLayer.Commands.Common(sqlandparams.connectionInfo)
                .InsertAbacusDBAndSetUid(sqlandparams.sql, sqlandparams.sqlParams, sqlandparams.var1, sqlandparams.tableProperties);

                jsResponse.success = true;
            }
            catch (Exception ex) {
                ProcessError(ex, jsResponse);
            }

            return jsResponse;
        }

        // RESTful service POST request with a return for update, so please keep it as a POST
        [ActionName("UpdateAbacusDBwParams")]
        [HttpPost]
        public JSResponse<bool> PutDatawSQLandParamsAnd1var([FromBody] SqlAndParams sqlandparams)
        {
            JSResponse<bool> jsResponse = new JSResponse<bool>();

            IsLocal(jsResponse);
            DecryptionAndHashCheck(sqlandparams, jsResponse);
            CheckSqlParams(sqlandparams, jsResponse);

            sqlandparams.connectionInfo.connectionType = ConnxType.AbacusWeb;

            try {
                jsResponse.success = false;

                // The bool from the update becomes the model. success only says that no exception
                // was thrown, so a caller must read the model as well.
                jsResponse.model = new LorraTia.DataAccessLayer.Commands.Common(sqlandparams.connectionInfo)
                .UpdateAbacusDBwParams(sqlandparams.sql, sqlandparams.sqlParams, sqlandparams.tableProperties);

                jsResponse.success = true;
            }
            catch (Exception ex) {
                ProcessError(ex, jsResponse);
            }

            return jsResponse;
        }

        // RESTful service POST request with a return for delete, so please keep it as a POST
        [ActionName("DeleteFromAbacusDB")]
        [HttpPost]
        public JSResponse<bool> DeleteDatawSQLAnd1var([FromBody] SqlAndParams sqlandparams)
        {
            JSResponse<bool> jsResponse = new JSResponse<bool>();

            IsLocal(jsResponse);
            DecryptionAndHashCheck(sqlandparams, jsResponse);
            CheckSqlParams(sqlandparams, jsResponse);

            sqlandparams.connectionInfo.connectionType = ConnxType.AbacusWeb;

            try {
                jsResponse.success = false;

                // Unlike DeleteFromAbacusDBwParams, only sql and the decoded var1 reach the data
                // layer here. sqlParams and tableProperties are not passed.
                jsResponse.model = new LorraTia.DataAccessLayer.Commands.Common(sqlandparams.connectionInfo)
                .DeleteFromAbacusDB<string>(sqlandparams.sql, sqlandparams.var1);

                jsResponse.success = true;
            }
            catch (Exception ex) {
                ProcessError(ex, jsResponse);
            }

            return jsResponse;
        }

        // RESTful service POST request with a return for delete, so please keep it as a POST
        [ActionName("DeleteFromAbacusDBwParams")]
        [HttpPost]
        public JSResponse<bool> DeleteDatawSQLandParamsAnd1var([FromBody] SqlAndParams sqlandparams)
        {
            JSResponse<bool> jsResponse = new JSResponse<bool>();

            IsLocal(jsResponse);
            DecryptionAndHashCheck(sqlandparams, jsResponse);
            CheckSqlParams(sqlandparams, jsResponse);

            sqlandparams.connectionInfo.connectionType = ConnxType.AbacusWeb;

            try {
                jsResponse.success = false;

                // Passes sqlParams and tableProperties instead of var1.
                jsResponse.model = new LorraTia.DataAccessLayer.Commands.Common(sqlandparams.connectionInfo)
                .DeleteFromAbacusDBwParams(sqlandparams.sql, sqlandparams.sqlParams, sqlandparams.tableProperties);

                jsResponse.success = true;
            }
            catch (Exception ex) {
                ProcessError(ex, jsResponse);
            }

            return jsResponse;
        }

        // RESTful service POST request with a return for select, stored proc style
        [ActionName("QueryAbacusSP")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostStoredProcDatawSQLandParams([FromBody] SqlAndParams sqlandparams)
        {
            JSResponse<List<Dictionary<string, string>>> jsResponse = new JSResponse<List<Dictionary<string, string>>>();

            IsLocal(jsResponse);
            DecryptionAndHashCheck(sqlandparams, jsResponse);
            CheckSqlParams(sqlandparams, jsResponse);

            sqlandparams.connectionInfo.connectionType = ConnxType.AbacusWeb;

            try {
                jsResponse.success = false;

                // Stored procedures go through Commands.Common, not the Query.Common used by
                // QueryAbacusDB.
                jsResponse.model = new LorraTia.DataAccessLayer.Commands.Common(sqlandparams.connectionInfo)
                .QueryAbacusSP(sqlandparams.sql, sqlandparams.sqlParams);

                jsResponse.success = true;
            }
            catch (Exception ex) {
                ProcessError(ex, jsResponse);
            }

            return jsResponse;
        }

        // RESTful service POST request with a return for select, function style
        [ActionName("QueryAbacusFunc")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostFuncDatawSQLandParams([FromBody] SqlAndParams sqlandparams)
        {
            JSResponse<List<Dictionary<string, string>>> jsResponse = new JSResponse<List<Dictionary<string, string>>>();

            IsLocal(jsResponse);
            DecryptionAndHashCheck(sqlandparams, jsResponse);
            CheckSqlParams(sqlandparams, jsResponse);

            sqlandparams.connectionInfo.connectionType = ConnxType.AbacusWeb;

            try {
                jsResponse.success = false;

                // Function-style counterpart of QueryAbacusSP, with the same arguments and the
                // same result shape.
                jsResponse.model = new LorraTia.DataAccessLayer.Commands.Common(sqlandparams.connectionInfo)
                .QueryAbacusFunc(sqlandparams.sql, sqlandparams.sqlParams);

                jsResponse.success = true;
            }
            catch (Exception ex) {
                ProcessError(ex, jsResponse);
            }

            return jsResponse;
        }

        // RESTful service POST request with a return for stored proc style Non-Query, such as inserts, updates and deletes
        [ActionName("QueryAbacusSP_NonQuery")]
        [HttpPost]
        public JSResponse<List<Dictionary<string, string>>> PostStoredProcDatawSQLandParams_NonQuery([FromBody] SqlAndParams sqlandparams)
        {
            JSResponse<List<Dictionary<string, string>>> jsResponse = new JSResponse<List<Dictionary<string, string>>>();

            IsLocal(jsResponse);
            DecryptionAndHashCheck(sqlandparams, jsResponse);
            CheckSqlParams(sqlandparams, jsResponse);

            sqlandparams.connectionInfo.connectionType = ConnxType.AbacusWeb;

            try {
                jsResponse.success = false;

                // Makes the same QueryAbacusSP call as the QueryAbacusSP action. Only the action
                // name differs, so both return rows in the same shape.
                jsResponse.model = new LorraTia.DataAccessLayer.Commands.Common(sqlandparams.connectionInfo)
                .QueryAbacusSP(sqlandparams.sql, sqlandparams.sqlParams);

                jsResponse.success = true;
            }
            catch (Exception ex) {
                ProcessError(ex, jsResponse);
            }

            return jsResponse;
        }

        /// <summary>
        /// Rejects a null body, or a sql that is null, empty or only whitespace, with a 400 whose
        /// message carries jsResponse under DataAccessServiceSQLError. Because it runs after
        /// decoding, it sees the decoded sql.
        /// </summary>
        private void CheckSqlParams<jsr>(SqlAndParams sqlandparams, JSResponse<jsr> jsResponse) {
            if (sqlandparams == null || string.IsNullOrWhiteSpace(sqlandparams.sql)) {
                jsResponse.success = false;

                List<string> lstrErrors = new List<string>();

                lstrErrors.Add("Required SQL statement was not sent");
                jsResponse.error.Add("DataAccessServiceSQLError", lstrErrors);

                // HttpResponseException stops the action here. It is thrown before any try in the
                // actions, so ProcessError never turns it into a 500.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, new HttpError() { { "message", jsResponse } }));
            }
        }

        /// <summary>
        /// Batch form: a null body, or a sqlList with zero entries, gives a 400 under
        /// DataAccessServiceBatchSQLError. Statements are counted, not checked for blank sql.
        /// </summary>
        private void CheckSqlParams<jsr>(SqlAndParams_Batch sqlandparams, JSResponse<jsr> jsResponse) {
            if (sqlandparams == null || sqlandparams.batchSQLStatements.sqlList.Count == 0) {
                jsResponse.success = false;

                List<string> lstrErrors = new List<string>();

                lstrErrors.Add("Required Batch SQL statements were not sent");
                jsResponse.error.Add("DataAccessServiceBatchSQLError", lstrErrors);

                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, new HttpError() { { "message", jsResponse } }));
            }
        }

        /// <summary>
        /// Returns at once on a null body so that CheckSqlParams can report it. Otherwise the
        /// expiry is tested first, then four hashes. Each hash is computed over the JSON of a field
        /// as received and compared with the matching Hash_ value in transferSecurity.
        /// </summary>
        private void DecryptionAndHashCheck<jsr>(SqlAndParams sqlAndParams, JSResponse<jsr> jsResponse) {
            if (sqlAndParams == null) return;

            // Counts failed hashes. All four are tested even after one fails, but any count above
            // zero gives the same single error, which does not say which field failed. For
            // example, a bad Hash_params with the other three valid counts 1 and gives a 400.
            int hashCheck = 0;
            TransferSecurity transferSecurity = sqlAndParams.transferSecurity;

            // Check expiry, the primitive way
            if (transferSecurity.isExpired(transferSecurity.Expiry)) {
                jsResponse.success = false;

                List<string> lstrErrors = new List<string>();

                lstrErrors.Add("Security Check failed.  Security values have expired.");
                jsResponse.error.Add("DataAccessServiceExpiryError", lstrErrors);

                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, new HttpError() { { "message", jsResponse } }));
            }

            // Check hashes, the primitive way
            if (!transferSecurity.isHashValid(JsonConvert.SerializeObject(sqlAndParams.connectionInfo), transferSecurity.Hash_connx)) {
                hashCheck++;
            }

            if (!transferSecurity.isHashValid(JsonConvert.SerializeObject(sqlAndParams.sqlParams), transferSecurity.Hash_params)) {
                hashCheck++;
            }

            // The sql is hashed as a JSON string, so the value hashed is the quoted and escaped
            // form JsonConvert produces: abc is hashed as "abc" with its quotes. A sender has to
            // hash the same serialized form to match.
            if (!transferSecurity.isHashValid(JsonConvert.SerializeObject(sqlAndParams.sql), transferSecurity.Hash_sql)) {
                hashCheck++;
            }

            // A null var1 serializes to the text null, and that text is what is hashed.
            if (!transferSecurity.isHashValid(JsonConvert.SerializeObject(sqlAndParams.var1), transferSecurity.Hash_var1)) {
                hashCheck++;
            }

            if (hashCheck > 0) {
                jsResponse.success = false;

                List<string> lstrErrors = new List<string>();

                lstrErrors.Add("Security Check failed.  Hash does not match.");
                jsResponse.error.Add("DataAccessServiceHashError", lstrErrors);

                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, new HttpError() { { "message", jsResponse } }));
            }

            //If it gets this far, then the hash values have passed, so let's decrypt all the data
            IStringExtensions_Dashes sd = new StringExtensions_Dashes();

            // The decoding key joins the request's own transferSecurity.Key with this relayed
            // value, so a change to either part changes the key.
            string Key_link = StringExtensions_Dashes.RelayKey("KEY_LINK_PLACEHOLDER");

            string Key_secure = sqlAndParams.transferSecurity.Key + Key_link;

            // Each field is decoded in place, overwriting the value sent. Afterwards the object
            // holds the decoded values, which are what the data layer receives, so the hashes
            // above cannot be rechecked against it.
            sqlAndParams.connectionInfo.connectionString = sd.RemoveDashes(sqlAndParams.connectionInfo.connectionString, Key_secure);
            sqlAndParams.connectionInfo.companyId = sd.RemoveDashes(sqlAndParams.connectionInfo.companyId, Key_secure);
            sqlAndParams.connectionInfo.companyName = sd.RemoveDashes(sqlAndParams.connectionInfo.companyName, Key_secure);
            sqlAndParams.connectionInfo.webUserId = sd.RemoveDashes(sqlAndParams.connectionInfo.webUserId, Key_secure);

            sqlAndParams.sql = sd.RemoveDashes(sqlAndParams.sql, Key_secure);
            sqlAndParams.var1 = sd.RemoveDashes(sqlAndParams.var1, Key_secure);

            // Parameters are optional: a null sqlParams list skips this loop. Each value is turned
            // into text before decoding, and a null paramValue reaches RemoveDashes as null
            // through ?. rather than throwing.
            if (sqlAndParams != null && sqlAndParams.sqlParams != null) {
                foreach (SqlParams sqlParam in sqlAndParams.sqlParams) {
                    sqlParam.paramValue = sd.RemoveDashes(sqlParam.paramValue?.ToString(), Key_secure);
                    sqlParam.Type = System.Data.DbType.Object;   // every value arrives as text: 013 sends it untyped, for PostgreSQL to read as the type needed
                }
            }
        }

        /// <summary>
        /// Batch counterpart. It checks expiry, then only two hashes: the connection info against
        /// Hash_connx and the whole batchSQLStatements object against Hash_sql. There is no params
        /// or var1 hash here.
        /// </summary>
        private void DecryptionAndHashCheck<jsr>(SqlAndParams_Batch sqlAndParams, JSResponse<jsr> jsResponse) {
            if (sqlAndParams == null) return;

            TransferSecurity transferSecurity = sqlAndParams.transferSecurity;
            int hashCheck = 0;

            // Check expiry, the primitive way
            if (transferSecurity.isExpired(sqlAndParams.transferSecurity.Expiry)) {
                jsResponse.success = false;

                List<string> lstrErrors = new List<string>();

                lstrErrors.Add("Security Check failed.  Security values have expired.");
                jsResponse.error.Add("DataAccessServiceExpiryError", lstrErrors);

                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, new HttpError() { { "message", jsResponse } }));
            }

            // Check hashes, the primitive way
            if (!transferSecurity.isHashValid(JsonConvert.SerializeObject(sqlAndParams.connectionInfo), transferSecurity.Hash_connx)) {
                hashCheck++;
            }

            if (!transferSecurity.isHashValid(JsonConvert.SerializeObject(sqlAndParams.batchSQLStatements), transferSecurity.Hash_sql)) {
                hashCheck++;
            }

            // One failed hash or both gives the same 400 under DataAccessServiceHashError.
            if (hashCheck > 0) {
                jsResponse.success = false;

                List<string> lstrErrors = new List<string>();

                lstrErrors.Add("Security Check failed.  Hash does not match.");
                jsResponse.error.Add("DataAccessServiceHashError", lstrErrors);

                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, new HttpError() { { "message", jsResponse } }));
            }

            //If it gets this far, then the hash values have passed, so let's decrypt all the data
            IStringExtensions_Dashes sd = new StringExtensions_Dashes();

            string Key_link = StringExtensions_Dashes.RelayKey("KEY_LINK_PLACEHOLDER");

            // Built the same way as in the single-statement overload, so both forms decode with
            // the same key.
            string Key_secure = sqlAndParams.transferSecurity.Key + Key_link;

            sqlAndParams.connectionInfo.connectionString = sd.RemoveDashes(sqlAndParams.connectionInfo.connectionString, Key_secure);
            sqlAndParams.connectionInfo.companyId = sd.RemoveDashes(sqlAndParams.connectionInfo.companyId, Key_secure);
            sqlAndParams.connectionInfo.companyName = sd.RemoveDashes(sqlAndParams.connectionInfo.companyName, Key_secure);
            sqlAndParams.connectionInfo.webUserId = sd.RemoveDashes(sqlAndParams.connectionInfo.webUserId, Key_secure);

            // Only each statement's sql is decoded. Anything else a statement carries is passed on
            // as sent.
            if (sqlAndParams != null && sqlAndParams.batchSQLStatements != null) {
                foreach (SqlStatement sqlStatement in sqlAndParams.batchSQLStatements) {
                    sqlStatement.sql = sd.RemoveDashes(sqlStatement.sql, Key_secure);
                }
            }
        }

        public void IsLocal<jsr>(JSResponse<jsr> jsResponse) {
            int failedChecks = 0;

            string RemoteIpAddress = Request.GetOwinContext().Request.RemoteIpAddress;
            string LocalIpAddress = Request.GetOwinContext().Request.LocalIpAddress;

            // A missing remote address counts as a failure. It is rejected even when the local
            // address is also missing and the two compare equal.
            if (String.IsNullOrEmpty(RemoteIpAddress))
            {
                failedChecks++;
            }

            if ((RemoteIpAddress == "127.0.0.1") || (RemoteIpAddress == "::1")) return;   //If local, then do not do the other checks
            
            if (RemoteIpAddress != LocalIpAddress)
            {
                failedChecks++;
            }

            if (failedChecks > 0)
            {
                jsResponse.success = false;

                List<string> lstrErrors = new List<string>();

                lstrErrors.Add("Security Check failed.  Request must come from local host.");
                jsResponse.error.Add("DataAccessServiceIPError", lstrErrors);

                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, new HttpError() { { "message", jsResponse } }));
            }

        }

        /// <summary>
        /// Returns the first IPv4 address, in AddressList order, that DNS lists for this host's
        /// name, skipping IPv6 entries. It throws if no IPv4 entry is found.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        /// <summary>
        /// Builds the 500 for a data-layer failure from a generic line, the exception message and,
        /// when present, one level of inner exception message. Paging is set to null before the
        /// envelope is serialized.
        /// </summary>
        private void ProcessError<jsr>(Exception ex, JSResponse<jsr> jsResponse) {
            jsResponse.success = false;

            List<string> lstrErrors = new List<string>();

            lstrErrors.Add("Failed to query data");
            lstrErrors.Add(ex.Message);

            if (ex.InnerException != null)
                lstrErrors.Add(ex.InnerException.Message);

            jsResponse.error.Add("DataAccessServiceError", lstrErrors);
            jsResponse.paging = null;

            // Unlike the 400s, which put jsResponse itself under message, this serializes
            // jsResponse to a JSON string and uses that as the HttpError message. The client gets
            // it as an escaped string that must be parsed again.
            throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError(JsonConvert.SerializeObject(jsResponse))));
        }
    }
}
