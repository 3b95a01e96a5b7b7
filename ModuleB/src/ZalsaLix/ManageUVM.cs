/*
 * Builds the UserViewModel for the provisioning user from the command-line arguments, and later
 * refreshes that user's REST API session. CreateUVM should run first: it keeps the arguments in
 * args, which ResetUVM reads for the acr values, and without it those values come out blank.
 * ResetUVM signs in for a token and then sends a PUT with it. Every failure, whether a rejected
 * request or an exception, comes back as a MethodResponseObject with Success false rather than
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using LorraTia.Common.Models.UserInfo;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using ModuleB.Models;
using Newtonsoft.Json.Linq;

namespace ModuleB.ZalsaLix
{
    /// <summary>
    /// The user the settings form works as (the local install of the company named on the command line), and
    /// the refresh of that user's session in the REST API once its settings change.
    /// </summary>
    public class ManageUVM
    {
        private IModuleBArguments args;

        public UserViewModel CreateUVM(IModuleBArguments moduleBArguments)
        {
            args = moduleBArguments;
            // CompanyInfo serves only to build the connection strings below. ispostgres is true
            // whenever dbhost is set: "db01" gives true, while blank or null gives false.
            var ci = new CompanyInfo
            {
                CompanyId = args.companyid, CompanyName = args.hostname, dbPath = args.dbpath, dbname = args.dbname,
                dbhost = args.dbhost, dbport = args.dbport, dbschema = args.dbschema, ispostgres = !string.IsNullOrWhiteSpace(args.dbhost)
            };
            var uvm = new UserViewModel();
            uvm.user.webUserID = "RemoteAPIProvisioning";
            uvm.user.appOperator = "@OP";
            uvm.userCompany.companyID = args.companyid;
            uvm.userCompany.companyHostName = args.hostname;
            uvm.userCompany.dbPath = args.dbpath;
            uvm.userCompany.dbname = args.dbname;
            uvm.userCompany.dbhost = args.dbhost;
            uvm.userCompany.dbport = args.dbport;
            uvm.userCompany.dbschema = args.dbschema;
            uvm.userCompany.ispostgres = ci.ispostgres;
            // This is the same 30 that ResetUVM sends as connxto:30.
            uvm.userCompany.connectionTimeout = 30;
            // Both connection strings come from the shared AppSettingsStoreByCompany instance,
            // built from the company details above.
            uvm.userCompany.connectionString = AppSettingsStoreByCompany.Instance.AddSettingConnxString(ci);
            uvm.userCompany.connectionString_FreeFiles = AppSettingsStoreByCompany.Instance.AddSettingConnxString_FreeFile(ci);
            return uvm;
        }

        /// <summary>
        /// Signs in to the token server as the local install (resource-owner password, the company in the acr
        /// values) and asks the REST API to rebuild that user's cached session.
        /// </summary>
        public async Task<MethodResponseObject> ResetUVM(string companyId, IRestApiSettingsModel model)
        {
            try
            {
                using (var http = new HttpClient())
                {
                    // The app settings take precedence; the built-in values are used only when a
                    // key is absent.
                    string clientId = ConfigurationManager.AppSettings["RemoteApiClientId"] ?? "localonpreminstallotxapiclient";
                    string clientSecret = ConfigurationManager.AppSettings["RemoteApiClientSecret"] ?? "<local-on-premise-ixtevex-relay-api-client-secret>";
                    // These are space-separated key:value pairs, and booleans print as
                    // "True"/"False". For example, a hostname "host1" with no dbhost gives
                    // "company:host1 … ispostgres:False". If CreateUVM never ran, every args value
                    // is empty.
                    string acr = $"company:{args?.hostname} companyid:{companyId} connxto:30 path:{args?.dbpath} dbname:{args?.dbname} dbhost:{args?.dbhost} dbport:{args?.dbport} dbschema:{args?.dbschema} ispostgres:{!string.IsNullOrWhiteSpace(args?.dbhost)}";
                    var form = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        ["grant_type"] = "password", ["username"] = model.login, ["password"] = model.pwd, ["scope"] = "openid read LorraTiaScope",
                        ["client_id"] = clientId, ["client_secret"] = clientSecret, ["acr_values"] = acr
                    });
                    HttpResponseMessage tokenResponse = await http.PostAsync(ModuleBSettings.RemoteApiTokenUrl, form);
                    string tokenBody = await tokenResponse.Content.ReadAsStringAsync();
                    // A refused sign-in stops here, and the server's body is added to the message.
                    if (!tokenResponse.IsSuccessStatusCode)
                        return new MethodResponseObject { Success = false, Message = "Unable to sign in to the Remote API. " + tokenBody };

                    // A token body that isn't JSON makes Parse throw, and the catch below turns
                    // that into a failure.
                    http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)JObject.Parse(tokenBody)["access_token"]);
                    // The trailing '/' is trimmed so the path doesn't double it. Login and company
                    // id are escaped, so "j smith" becomes "j%20smith", and null becomes an empty
                    // segment.
                    string url = ModuleBSettings.RemoteApiUrl.TrimEnd('/') + "/api/user/v1/resetuvm/username/" + Uri.EscapeDataString(model.login ?? "") + "/companyid/" + Uri.EscapeDataString(companyId ?? "");
                    HttpResponseMessage reset = await http.PutAsync(url, new StringContent(""));
                    string body = await reset.Content.ReadAsStringAsync();
                    // On success the message is empty; on failure it carries the response body.
                    return new MethodResponseObject { Success = reset.IsSuccessStatusCode, Message = reset.IsSuccessStatusCode ? "" : "Unable to refresh the Remote API session. " + body };
                }
            }
            catch (Exception e)
            {
                // Network, parse and any other exceptions end here as a failed result.
                return new MethodResponseObject { Success = false, Message = "Unable to refresh the Remote API session. " + e.Message };
            }
        }
    }
}
