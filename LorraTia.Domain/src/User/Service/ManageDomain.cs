/*
 * Sets up the per-request user context from a token's claims and the HTTP request.
 * InitializeDomain drives the sequence. First, parseClaims reads the claims into private fields
 * and into a WebUserCompany that holds the database connection details. The user view model is
 * then loaded for that company, a stat is recorded, the session header is checked, and inactive
 * users and missing domain permissions are rejected before everything is logged. The checks after
 * loading report failures by adding to the JSResponse error dictionary instead of throwing. Every
 * call overwrites the fields, so an instance holds the state of one request at a time.
 */
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Common.Models;
using LorraTia.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Net.Http;
using Logger = LorraTia.Common.Logger;
using System.Reflection;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.Stat.Service;

namespace LorraTia.Domain.User.Service
{
    /// <summary>
    /// Manage things that you would store in the token.
    /// Manage things that you would always do at the beginning of a request
    ///     to get the user
    /// </summary>
    public class ManageDomain
    {
        private ManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        private ManageUserOption manageUserOption = new ManageUserOption();
        /// <summary>
        /// Filled by parseClaims with the connection details from the token and then passed into
        /// the user lookup; it stays on the instance between calls.
        /// </summary>
        private WebUserCompany webUserCompany = new WebUserCompany();
        private Logger log = Logger.Instance;

        /// <summary>
        /// Written by parseClaims and read later in the same request: username by the user lookup
        /// and clientID by parseHeaders.
        /// </summary>
        private string companyID;
        private string username;
        private string clientID;
        private string environment;
        private string apiUrlPrimary;
        private string apiUrlFailOver;
        private string oauthUrlPrimary;
        private string oauthUrlFailOver;
        private string dbPath;
        private string connectionTimeout;
        private string companyId;
        private string hostName;
        private string dbhost;                        
        private string dbport;
        private string dbname;
        private string dbschema;
        private bool ispostgres;
        private Application application;

        /// <summary>
        /// Important call the pieces together into a single process.
        /// For the beginning of every request later returning the the UserViewModel user context.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="uvm"></param>
        /// <param name="claimsPrincipal"></param>
        /// <param name="httpRequestMessage"></param>
        /// <param name="authDomain"></param>
        /// <param name="jsr"></param>
        /// <returns></returns>
        public bool InitializeDomain<T>(ref UserViewModel uvm, ClaimsPrincipal claimsPrincipal, HttpRequestMessage httpRequestMessage, AuthDomain authDomain, AuthLevel authLevel, List<string> authApp, StatModel statmodel, JSResponse<T> jsr)
        {
            // Created first because the later checks add entries to it directly.
            if (jsr.error == null)
                jsr.error = new Dictionary<string, List<string>>();

            // Must run first because it sets username and webUserCompany, which the lookup below
            // needs. It throws if the name identifier or ispostgres claim is missing.
            parseClaims(uvm, claimsPrincipal, jsr);

            string message = "Request URI: " + httpRequestMessage.RequestUri.ToString();

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = username });

            // Replaces the caller's view model through the ref parameter. The incoming instance
            // only supplies the log level for the message above.
            uvm = manageUserViewModels.GetUserViewModelByWebUserId(username, webUserCompany.companyID, true, webUserCompany);

            // we overrid clientid name inside the GetUserViewbyWeuUserId
            // because it is assumed..
            // so set it now
            uvm.application.ClientId = application.ClientId;
            // Client id and name come from the application that parseClaims resolved from the
            // token's client_id claim.
            uvm.application.Name = application.Name;
            
            // Runs before the session and active checks, so the stat is upserted even for a
            // request those checks later reject.
            processStat(uvm, statmodel, jsr);

            // do this after the user is setup.
            parseHeaders<T>(uvm, httpRequestMessage, jsr);

            // Adds an error without stopping the sequence, so authorization and logging still run
            // for an inactive user.
            CheckUserIsStillActive<T>(uvm, jsr);

            // user header domain information
            // compare it users domain permission in lorratia
            // authorize this user for domain access.
            // no need to set anything.
            manageUserOption.CheckAuthorization(uvm, authDomain, authLevel, authApp, jsr);

            logAllInitializations(uvm, httpRequestMessage, claimsPrincipal);

            // The result is false only when success is false and at least one error was recorded.
            // An inactive user gives success false plus a "userActiveCheck" entry, so the method
            // returns false; success false with an empty error dictionary still returns true.
            if (!jsr.success)
            {
                if (jsr.error.Count > 0)
                {
                    return false;
                }
            }

            return true;
        }

        private void logAllInitializations(UserViewModel uvm, HttpRequestMessage httpRequestMessage, ClaimsPrincipal claimsPrincipal)
        {
            string message = "";
            message = WhatToLog(uvm);
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
            message = "";
            // The token itself is never written. The message is "Token: *****" when the
            // Authorization header has a value and "Token: " when it is absent or empty.
            string token = httpRequestMessage.Headers.getHeaderValue("Authorization");
            message = "Token: " + (String.IsNullOrEmpty(token) ? "" : "*****");
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
            message = "";
            Version pluginVersion = Assembly.GetExecutingAssembly().GetName().Version;
            System.Reflection.AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            // Formatting the AssemblyName gives the full display name of the executing assembly,
            // so the name and version both appear in the log.
            message += String.Format("AssemblyName: {0}; ", name);
            message += String.Format("AssemblyVersion: {0}; ", pluginVersion);
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
        }

        private void CheckUserIsStillActive<T>(UserViewModel uvm, JSResponse<T> jsr)
        {
            // Only an explicit false flag denies access. The error list for the key is created on
            // first use, so repeated failures append to it.
            if (uvm.user.active == false)
            {
                jsr.success = false; 
                if (!jsr.error.ContainsKey("userActiveCheck"))
                    jsr.error.Add("userActiveCheck", new List<string>());

                jsr.error["userActiveCheck"].Add("Authorization Denied.  User is flagged inactive. " + uvm.user.webUserID + ".");
            }
        }

        /// <summary>
        /// Grab the contents of the token claims.
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="claimsPrincipal"></param>
        private void parseClaims<T>(UserViewModel uvm, ClaimsPrincipal claimsPrincipal, JSResponse<T> jsr)
        {
            // This URI is the standard name identifier claim type, and its value becomes username.
            var getUserCheck = claimsPrincipal?.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");

            if (getUserCheck == null)
            {
                // A missing subject claim aborts the whole request with an exception instead of an
                // entry in jsr.
                throw new Exception("Token is invalid. ");
            }

            username = claimsPrincipal?.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier").Value;
            // Each claim read here is required. If one is absent, FindFirst returns null and
            // reading Value throws NullReferenceException.
            companyID = claimsPrincipal?.FindFirst("company_name").Value.RemoveBlankSpaces();
            clientID = claimsPrincipal?.FindFirst("client_id").Value;
            environment = claimsPrincipal?.FindFirst("environment").Value.RemoveBlankSpaces();
            connectionTimeout = claimsPrincipal?.FindFirst("connectionTimeout").Value.RemoveBlankSpaces();
            dbPath = claimsPrincipal?.FindFirst("dbPath").Value.RemoveBlankSpaces();
            companyId = claimsPrincipal?.FindFirst("companyId").Value.RemoveBlankSpaces();
            hostName = claimsPrincipal?.FindFirst("hostName").Value.RemoveBlankSpaces();

            // this assumes everyone on the planet is using a postgres token.
            var ispostgresCheck = claimsPrincipal?.FindFirst("ispostgres");
            // A token without the ispostgres claim stops the request with ArgumentNullException
            // before any database claim is read.
            if (ispostgresCheck == null)
            {
                throw new ArgumentNullException("Domain Error. Postgres Args from Token are null. Check that the version of OAuth, and the Relay are the Postgres Version. ");
            }

            dbhost = claimsPrincipal?.FindFirst("dbhost").Value.RemoveBlankSpaces();
            dbport = claimsPrincipal?.FindFirst("dbport").Value.RemoveBlankSpaces();
            dbname = claimsPrincipal?.FindFirst("dbname").Value.RemoveBlankSpaces();
            dbschema = claimsPrincipal?.FindFirst("dbschema").Value.RemoveBlankSpaces();
            // Convert.ToBoolean accepts "true" or "false" in any letter case; any other text
            // throws FormatException.
            ispostgres = Convert.ToBoolean(claimsPrincipal?.FindFirst("ispostgres").Value.RemoveBlankSpaces());

            // Resolves the application from the client_id claim. Its Name becomes the login client
            // id here and later overwrites the client details of the loaded view model.
            application = App.GetApplication(clientID);

            webUserCompany.companyHostName = hostName;
            // Takes the companyId claim, not the company_name claim held in companyID.
            webUserCompany.companyID = companyId;
            // The connectionTimeout claim must be an integer string; for example, "30" gives 30,
            // and anything else throws FormatException.
            webUserCompany.connectionTimeout = int.Parse(connectionTimeout);
            webUserCompany.dbPath = dbPath;
            webUserCompany.loginClientId = application.Name;
            webUserCompany.dbhost = dbhost;
            webUserCompany.dbport = dbport;
            webUserCompany.dbname = dbname;
            webUserCompany.dbschema = dbschema;
            webUserCompany.ispostgres = ispostgres;
        }

        /// <summary>
        /// Grab the contents of the header.
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="httpRequestMessage"></param>
        private void parseHeaders<T>(UserViewModel uvm, HttpRequestMessage httpRequestMessage, JSResponse<T> jsr)
        {
            // only check sessions for the CalcUserType = User
            if (uvm.user.calcUserType == "User" && clientID == App.CP.ClientId)
            {
                // Also limited to tokens issued to the App.CP client. It runs after the view model
                // is loaded because calcUserType comes from that model.
                string APISessionId = httpRequestMessage.Headers.getHeaderValue("APISessionId");
                manageUserOption.CheckSession(uvm, APISessionId, jsr);
            }
        }

        private void processStat<T>(UserViewModel uvm, StatModel statModel, JSResponse<T> jsr)
        {
            // A new ManageStats is created on each call.
            IManageStats manageStats = new ManageStats();
            manageStats.UpsertStat(uvm, statModel, jsr);
        }

        // for logging purposes big message all the fields parsed.
        public string WhatToLog(UserViewModel uvm)
        {
            // Builds one string of "name: value; " pairs from the loaded view model. The password
            // is written as a fixed mask and never read, while the restriction SQL strings are
            // included in full.
            string message = "UVM: ";
            message = message + "webUserID: " + uvm.user.webUserID + "; ";
            message += "webPassword: *****";
            message = message + "username: " + uvm.user.username + "; ";
            message = message + "firstname: " + uvm.user.firstname + "; ";
            message = message + "lastname: " + uvm.user.lastname + "; ";
            message = message + "email: " + uvm.user.email + "; ";
            message = message + "appOperator: " + uvm.user.appOperator + "; ";
            message = message + "calcUserType: " + uvm.user.calcUserType + "; ";
            message += String.Format("active: {0}; ", uvm.user.active);
            message = message + "ClientId: " + uvm.application.ClientId + "; ";
            message = message + "ClientName: " + uvm.application.Name + "; ";
            message = message + "companyHostName: " + uvm.userCompany.companyHostName + "; ";
            message = message + "companyID: " + uvm.userCompany.companyID + "; ";
            message = message + "dbPath: " + uvm.userCompany.dbPath + "; ";
            message = message + "TimeZone: " + uvm.userCompany.TimeZone + "; ";
            message = message + "dbhost: " + uvm.userCompany.dbhost + "; ";
            message = message + "dbport: " + uvm.userCompany.dbport + "; ";
            message = message + "dbname: " + uvm.userCompany.dbname + "; ";
            message = message + "dbschema: " + uvm.userCompany.dbschema + "; ";
            message += String.Format("ispostgres: {0}; ", uvm.userCompany.ispostgres);
            message = message + "ethicalWallMatterRestrictionSQL: " + uvm.restrictions.ethicalWallMatterRestrictionSQL + "; ";
            message = message + "contactRestrictionSQL: " + uvm.restrictions.contactRestrictionSQL + "; ";
            message = message + "eventRestrictionSQL: " + uvm.restrictions.eventRestrictionSQL + "; ";
            message = message + "matterRestrictionSQL: " + uvm.restrictions.matterRestrictionSQL + "; ";

            return message;
        }
    }
}
