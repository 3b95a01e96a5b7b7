/*
 * Builds and checks the per-request user context (UserViewModel) for the web API. A login ID
 * resolves to one of four things: a fixed built-in account, a LOPI account built from the stored
 * "RestProvSettings" JSON, a database user, or a client-portal login. The context is then filled
 * with company connection data, query restrictions, ethical-wall SQL and a per-domain permission
 * table. GetUserViewModelByWebUserId drives this flow: it either defers to the MemoryCache
 * singleton, or runs ProcessCompanyInfo first so later database lookups see this company's
 * connection data, then ProcessRestriction (ProcessLawQuery, then ProcessEthicalWall) and
 * ProcessUserAuth. CheckPassword and CheckPassword_FromConfig count every attempt before verifying
 * a BCrypt hash and lock at five. Smaller checks compare stored host name, customer ID and access
 * flags against the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;
using LorraTia.AMFunctions;
using LorraTia.Common.Models;
using LorraTia.Common;
using LorraTia.Domain.QueryRestriction.Service;
using LorraTia.Domain.QueryRestriction.Model;
using LorraTia.Domain.UserGroup.Service;
using LorraTia.Domain.UserClient.Service;
using LorraTia.Domain.UserClient.Model;
using LorraTia.Common.Models.UserInfo;
using LorraTia.DataAccessLayer.Models;
using System.Security;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json;
using LorraTia.Domain.LawCode.Service;

namespace LorraTia.Domain.User.Service
{
    /// <summary>
    /// The only instance state is the ForceLogging flag; collaborators such as ManageUsers,
    /// ManageLawSys, MemoryCache and Logger are created or fetched inside each call. Many methods
    /// write into the UserViewModel they are given rather than returning a copy, so the order in
    /// which callers invoke them changes what later calls see.
    /// </summary>
    public class ManageUserViewModels : IManageUserViewModels
    {
        /// <summary>
        /// Backing field for ForceLogging, false unless set. When true, GetUserViewModelByWebUserId
        /// and ProcessCompanyInfo assign the static Logger.DisableLogging the text "ForceLogging"
        /// on entry; that is shared logger state, and nothing in this class sets it back.
        /// </summary>
        private bool forceLogging;

        /// <summary>
        /// Forces logging to provide more details. Used in Debug.
        /// </summary>
        public bool ForceLogging
        {
            get { return forceLogging; }
            set { forceLogging = value; }
        }

        /// <summary>
        /// gets UserViewModel for a specified WebUser
        /// </summary>
        /// <param name="uvm">UserViewModel</param>
        /// <returns>List of UserViewModel Objects</returns>
        public List<UserViewModel> GetUserViewModel(UserViewModel uvm)
        {
            //get the web user object
            IManageUsers manageUsers = new ManageUsers();
            // The caller's whole view model is the filter and query context for GetUsers; every
            // UserModel it returns becomes its own view model below, so no matches give an empty
            // list.
            List<UserModel> mw = manageUsers.GetUsers(uvm);

            List<UserViewModel> listUsers = new List<UserViewModel>();

            foreach (UserModel user in mw)
            {
                // ProcessRestriction runs its lookups (application client ID, query restrictions,
                // ethical-wall settings) through the caller's uvm, while the restriction IDs and
                // user fields come from each listed user.
                listUsers.Add(ProcessRestriction(uvm, user));
            }

            return listUsers;
        }        

        /// <summary>
        /// Gets the WhoAmI view model for a user
        /// </summary>
        /// <param name="uvm"></param>
        /// <returns></returns>
        public WhoAmIViewModel GetWhoAmIViewModelByWebUserId(UserViewModel uvm)
        {
            // With a null uvm the caller gets this empty WhoAmIViewModel, not null and not an
            // exception.
            WhoAmIViewModel wvm = new WhoAmIViewModel();

            if (uvm != null)
            {
                // Get WhoCode for contact pic and display name (for menus that use name)
                IManageLawCodeClientPortalViewModel codeManager = new ManageLawCodeClientPortalViewModel();

                // Fetches the display dictionary of the "WHO" code whose code equals the user's
                // appOperator, for example "@AL" for the built-in ZalsaLix account or "@CP" for a
                // client-portal login.
                Dictionary<string, string> codeDisplay = codeManager.GetLawCodeViewModelByCodeTypeAndCode(uvm, "WHO", uvm.user.appOperator);
                wvm.webuser = uvm.user;
                // The password is masked on the user object handed to the WhoAmI caller so the
                // stored password value is not returned.
                wvm.webuser.webPassword = "*****";
                // The restrictions are passed through as already computed on uvm; nothing here
                // rebuilds them.
                wvm.restriction = uvm.restrictions;
                wvm.whoCode = codeDisplay;

                // Builds a fresh permission table on wvm from the user's calcUserType; the next
                // call adjusts the table held on uvm, not the one on wvm.
                ProcessUserAuth_whoami(wvm);
                // For a "UserClient" uvm this needs uvm.userAuthorization to already hold the
                // client-portal keys, which ProcessUserAuth adds when GetUserViewModelByWebUserId
                // built the view model.
                ProcessZalsaLixSecurity(uvm);

                // Replaces the table built by ProcessUserAuth_whoami with uvm's table, so the
                // caller receives uvm.userAuthorization including any client-portal switches
                // applied just above.
                wvm.userAuthorization = uvm.userAuthorization;
            }

            return wvm;
        }

        /// <summary>
        /// Gets the User's connection info
        /// </summary>
        /// <param name="uvm"></param>
        /// <returns></returns>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public ConnectionInfo getUserConnectionInfo(UserViewModel uvm)
        {
            // The connection descriptor is built only from uvm.user and uvm.userCompany, so
            // ProcessCompanyInfo or one of the CheckPassword methods must have filled the
            // connection string and schema first; a null user or userCompany throws
            // NullReferenceException. ConnxType.Advantage_DataDictionary pairs it with the
            // data-dictionary connection string.
            Logger log = Logger.Instance;
            bool cont = false;

            //get the connectionstring and timeout for entity from appsettingsstore static collection
            return new ConnectionInfo(
                uvm.user.webUserID,
                uvm.userCompany.companyID,
                uvm.userCompany.companyHostName,
                 uvm.userCompany.connectionString,
                uvm.userCompany.connectionTimeout
                , uvm.userCompany.dbschema
                , ConnxType.Advantage_DataDictionary);
        }

        /// <summary>
        /// Gets the User's connection info
        /// </summary>
        /// <param name="uvm"></param>
        /// <returns></returns>
        public ConnectionInfo getUserConnectionInfo_FreeTable(UserViewModel uvm)
        {
            // Same descriptor as getUserConnectionInfo but with connectionString_FreeFiles and
            // ConnxType.Advantage_FreeTable; ProcessCompanyInfo and both CheckPassword methods set
            // that string alongside the data-dictionary one.
            Logger log = Logger.Instance;

            //get the connectionstring and timeout for entity from appsettingsstore static collection
            return new ConnectionInfo(
                    uvm.user.webUserID,
                    uvm.userCompany.companyID,
                    uvm.userCompany.companyHostName,
                    uvm.userCompany.connectionString_FreeFiles,
                    uvm.userCompany.connectionTimeout
                    , uvm.userCompany.dbschema
                    , ConnxType.Advantage_FreeTable);
        }
        /// <summary>
        /// Resolves four fixed login IDs ("ZalsaLix", "ProServe", "SELRATEC", "JALNOBEX") to
        /// built-in accounts without any database access, and returns null for every other ID.
        /// Matching is exact and case-sensitive, so "zalsalix" is not matched. Each account gets pk
        /// -1, a masked password, its own appOperator and calcUserType, and the caller's company
        /// object. Only "ZalsaLixAdmin" has a case in ProcessUserAuth, so the other three end up
        /// with an empty permission table.
        /// </summary>
        private UserViewModel GetUserViewModelForZalsaLixAdmin(string webUserId, string companyId, 
            bool useMemoryCache = true, WebUserCompany webUserCompany = null)
        {
            if (webUserId == "ZalsaLix")
            {
                UserViewModel userVM = new UserViewModel();

                userVM.user = new WebUser();
                userVM.user.pk = -1;
                userVM.user.webUserID = "ZalsaLix";
                userVM.user.webPassword = "*****";
                userVM.user.username = "ZalsaLix";
                userVM.user.firstname = "ZalsaLix";
                userVM.user.lastname = "";
                userVM.user.email = "admin@vendor.example";
                userVM.user.active = true;
                userVM.user.appOperator = "@AL";
                // calcUserType "ZalsaLixAdmin" selects the ProcessUserAuth case granting User,
                // Company, Document and Delta.
                userVM.user.calcUserType = "ZalsaLixAdmin";
                userVM.user.webEnabled = true;
                userVM.user.webRemoteWipe = false;
                // userCompany is the caller's object as passed, possibly null; ProcessCompanyInfo
                // is not run for built-in accounts, so they carry connection data only if the
                // caller supplied it.
                userVM.userCompany = webUserCompany;

                return userVM;
            }
            else if (webUserId == "ProServe")
            {
                UserViewModel userVM = new UserViewModel();

                userVM.user = new WebUser();
                userVM.user.pk = -1;
                userVM.user.webUserID = "ProServe";
                userVM.user.webPassword = "*****";
                userVM.user.username = "ProServe";
                userVM.user.firstname = "Professional";
                userVM.user.lastname = "Services";
                userVM.user.email = "admin@vendor.example";
                userVM.user.active = true;
                userVM.user.appOperator = "@PS";
                userVM.user.calcUserType = "ProServe";
                userVM.user.webEnabled = true;
                userVM.user.webRemoteWipe = false;
                userVM.userCompany = webUserCompany;

                return userVM;
            }
            else if (webUserId == "SELRATEC")
            {
                UserViewModel userVM = new UserViewModel();

                userVM.user = new WebUser();
                userVM.user.pk = -1;
                userVM.user.webUserID = "SELRATEC";
                userVM.user.webPassword = "*****";
                userVM.user.username = "SELRATEC";
                userVM.user.firstname = "Legal Counsel Bureau";
                userVM.user.lastname = "";
                userVM.user.email = "admin@vendor.example";
                userVM.user.active = true;
                userVM.user.appOperator = "@AG"; // SELRATEC
                userVM.user.calcUserType = "SELRATEC";
                userVM.user.webEnabled = true;
                userVM.user.webRemoteWipe = false;
                userVM.userCompany = webUserCompany;

                return userVM;
            }
            else if (webUserId == "JALNOBEX")
            {
                UserViewModel userVM = new UserViewModel();

                userVM.user = new WebUser();
                userVM.user.pk = -1;
                userVM.user.webUserID = "JALNOBEX";
                userVM.user.webPassword = "*****";
                userVM.user.username = "JALNOBEX";
                userVM.user.firstname = "Licensing Bureau";
                userVM.user.lastname = "";
                userVM.user.email = "admin@vendor.example";
                userVM.user.active = true;
                userVM.user.appOperator = "@CA";
                userVM.user.calcUserType = "JALNOBEX";
                userVM.user.webEnabled = true;
                userVM.user.webRemoteWipe = false;
                userVM.userCompany = webUserCompany;

                return userVM;
            }
            // Null tells GetUserViewModelByWebUserId to continue with the LOPI or database path.
            return null;
        }

        /// <summary>
        /// Gets a user by login webUserID
        /// </summary>
        /// <param name="webUserId"></param>
        /// <returns></returns>
        public UserViewModel GetUserViewModelByWebUserId(string webUserId, string companyId, bool useMemoryCache = true, 
            WebUserCompany passedInWebUserCompany=null)
        {
            // The method logs the call, then returns the cached view model if useMemoryCache is
            // set. Otherwise it tries the built-in accounts, then branches on
            // passedInWebUserCompany.loginClientId. The LOPI name builds the user from stored REST
            // settings; anything else loads the database user and the client-portal login.
            // passedInWebUserCompany may be null: every test on it uses ?., so null compares
            // unequal to both App.LOPI.Name and App.OL.ClientId and takes the plain database path.
            Logger log = Logger.Instance;
            // Changes the shared static logger state; see the ForceLogging field.
            if (ForceLogging) Logger.DisableLogging = "ForceLogging";
            string errorMsg = "";

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , message = "Begin GetUserViewModelByWebUserId"
                , username = webUserId
            });
            // Json.NET serializes the caller's company object into the log line; a null object is
            // written as "null".
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , message = "GetUserViewModelByWebUserId passed in arguments: webuserId=" + webUserId +"; companyId="+companyId 
                    + "; passedInWebUserCompany=" + JsonConvert.SerializeObject(passedInWebUserCompany) 
                , username = webUserId
            });

            // Initialize memory cache
            MemoryCache mc = MemoryCache.Instance;

            //  SET USER VM LIST
            List<UserViewModel> UserVMList = new List<UserViewModel>();

            // With the cache enabled this method does no lookup of its own. It returns whatever
            // MemoryCache.getUserViewModelByWebUserId gives for the ID, company ID and passed-in
            // company, with false as the third argument. Everything below runs only when
            // useMemoryCache is false.
            if (useMemoryCache)
            {
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , message = "GetUserViewModelByWebUserId used the static value from MEMORY"
                    , username = webUserId
                });
                return mc.getUserViewModelByWebUserId(webUserId, companyId, false, passedInWebUserCompany);
            }

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , message = "GetUserViewModelByWebUserId used the static value from the DATABASE"
                , username = webUserId
            });

            // USER CHECK
            UserViewModel uvm = new UserViewModel();
            // A bare view model holding only the login ID becomes the query context for the
            // lookups below; ProcessCompanyInfo fills its userCompany before the first database
            // read.
            WebUser webUser = new WebUser();
            webUser.webUserID = webUserId;
            uvm.user = webUser;

            UserViewModel zalsaLixUserVM = GetUserViewModelForZalsaLixAdmin(webUserId, companyId, 
                useMemoryCache, passedInWebUserCompany);
            // Built-in IDs return here with their permission table, before any company processing
            // or database lookup.
            if (zalsaLixUserVM != null)
            {
                ProcessUserAuth(zalsaLixUserVM);
                return zalsaLixUserVM;
            }

            // Determine if login is for OL and if so get info through 
            // LawPersist. This log in is different then all the others.
            //     OL logs in with server hosting the local LawOnPrem(LOPI) 
            //     connection inforamtion. Meaning data for all authorized offices on the network
            //     is available.  API is hosted by client with connection setup inside Abacus. 
            //     Structure is same as CWS but the server is the client's own host or ip.

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , message = "GetUserViewModelByWebUserId: ClientID: " + passedInWebUserCompany?.loginClientId //ClientId
                , username = webUserId
            });

            // LOPI is chosen by comparing loginClientId with App.LOPI.Name, whereas the OL tests
            // further down compare it with App.OL.ClientId.
            if (passedInWebUserCompany?.loginClientId == App.LOPI.Name)
            {
                // Process Company Info for this user
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , message = "GetUserViewModelByWebUserId: Processing LOPI"
                    , username = webUserId
                });

                // first time here process company info
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , message = "GetUserViewModelByWebUserId: LOPI: Process Company Info, pass #1"
                    , username = webUserId
                });
                // Company info is resolved first because the LawPersist read below takes uvm,
                // which now carries this company's connection strings and schema.
                ProcessCompanyInfo(uvm, webUserId, companyId, passedInWebUserCompany);

                IManageLawPersist manageLawPersist = new ManageLawPersist();

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , message = "GetUserViewModelByWebUserId: LOPI: GetLawPersistBySettingName-RestProvSettings"
                    , username = webUserId
                });

                // "RestProvSettings" is the stored JSON record. It holds the LOPI login, the
                // password hash, the attempt counter, the query IDs and the ag_/ew_ flags
                // deserialized below. When the record is missing, the caller receives null with no
                // message.
                LawPersistModel lawPersistModel = manageLawPersist.GetLawPersistBySettingName(uvm, "RestProvSettings");
                if (lawPersistModel == null)
                {
                    errorMsg = string.Format("Error: No Local On-Premise API credentials exist.  Check if it has been setup. {0}.", webUserId);
                    return null;
                }

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , message = "GetUserViewModelByWebUserId: LOPI: lawPersistModel.json loaded"
                    , username = webUserId
                });

                // If the stored JSON is the literal "null", Json.NET returns null and the
                // assignments below throw NullReferenceException.
                RestApiSettingsModel restApiSettingsModel = JsonConvert.DeserializeObject<RestApiSettingsModel>(lawPersistModel.json);

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , message = "GetUserViewModelByWebUserId: LOPI: populate uvm"
                    , username = webUserId
                });
                // The LOPI user is synthesized from the settings. The login becomes both webUserID
                // and username, and the stored pwd value stays on this view model unmasked. active
                // and webEnabled both follow the single enable flag. pwdFailCount comes from
                // loginAttemptCount.
                uvm.user.pk = restApiSettingsModel.pk;
                uvm.user.webUserID = restApiSettingsModel.login;
                uvm.user.webPassword = restApiSettingsModel.pwd;
                uvm.user.username = restApiSettingsModel.login;
                uvm.user.firstname = "Local On-Premise Install";
                uvm.user.lastname = "";
                uvm.user.appOperator = "@OP";
                uvm.user.active = restApiSettingsModel.enable;
                uvm.user.pwdFailCount = restApiSettingsModel.loginAttemptCount;
                uvm.user.webEnabled = restApiSettingsModel.enable;
                uvm.user.webRemoteWipe = false;
                // calcUserType "LOPI" selects the LOPI case of the two-argument ProcessUserAuth
                // and satisfies the condition in ProcessEthicalWall.
                uvm.user.calcUserType = "LOPI";
                // The three restriction IDs come from the settings (lq_names, lq_events,
                // lq_matters) instead of a user row; ProcessLawQuery below turns them into SQL.
                uvm.restrictions = new Restrictions();
                uvm.restrictions.contactRestrictionID = restApiSettingsModel.lq_names; // WebUserContactRestrictionId
                uvm.restrictions.eventRestrictionID = restApiSettingsModel.lq_events;
                uvm.restrictions.matterRestrictionID = restApiSettingsModel.lq_matters;

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , message = "GetUserViewModelByWebUserId: LOPI: Process user auth"
                    , username = webUserId
                });

                // Adds LOPI permissions into uvm.userAuthorization without clearing it first. That
                // dictionary must already exist and hold none of the added keys, because
                // Dictionary.Add throws ArgumentException on a repeated key.
                ProcessUserAuth(uvm, restApiSettingsModel);

                // Add restriction to user view model
                // Doing this here because we cannot use the ProcessRestriction method 
                // because it does to calls to the database to get info
                // And for LOPI we do not have the same restrictions.
                

                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , message = "GetUserViewModelByWebUserId: LOPI: Process law query"
                    , username = webUserId
                });

                // uvm is both context and target: restrictions are looked up through uvm's
                // connection and written back into uvm.restrictions.
                uvm = ProcessLawQuery(uvm, uvm);

                // Add ethical wall to user view model
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , message = "GetUserViewModelByWebUserId: LOPI: Process ethical wall"
                    , username = webUserId
                });

                // Setting ew_IgnoreEthicalWallRestrictions in the stored settings skips the wall,
                // so ethicalWallMatterRestrictionSQL is not set on this path.
                if (!restApiSettingsModel.ew_IgnoreEthicalWallRestrictions)
                {
                    uvm = ProcessEthicalWall(uvm, uvm);
                }

                // The LOPI view model returns without the client-portal lookup, the one-argument
                // ProcessUserAuth and the third ProcessCompanyInfo pass of the other branch.
                return uvm;

            }
            else
            {
                // Process OTHERS - Company Info for this user
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , message = "GetUserViewModelByWebUserId: Process Company Info, pass #2"
                    , username = webUserId
                });
                // first time here process company info
                ProcessCompanyInfo(uvm, webUserId, companyId, passedInWebUserCompany);


                // Get user
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , message = "GetUserViewModelByWebUserId: GetUserByWebUserId"
                    , username = webUserId
                });
                // The bare uvm has just received company info (pass #2), so both user lookups run
                // against this company's database.
                IManageUsers manageUsers = new ManageUsers();

                //  bool flag to determine client login (OnLine is the only client that has a client ID as its login webUserID)
                UserModel user;
                // For the OL client the incoming ID is an app operator, not a web login, so the
                // user is found by GetUserByAppOperator. Every other caller, including one with no
                // company object, looks up by uvm.user.webUserID.
                if (passedInWebUserCompany?.loginClientId == App.OL.ClientId) // OnLine Client ID
                {
                    // Here the logic depends on the loginClientId, the webuser is actually the
                    // client id from the OL client. Since we don't have the WebUserId.
                    // So we will route the call to GetUserByAppOperator()
                    user = manageUsers.GetUserByAppOperator(uvm, webUserId, false);
                }
                else
                {
                    user = manageUsers.GetUserByWebUserId(uvm, false);
                }  

                // Disable the following tests if the client ID is OnLine.
                if (passedInWebUserCompany?.loginClientId != App.OL.ClientId)
                {

                    // Remote-wipe and disabled users throw AccessViolationException here instead
                    // of returning null. These tests run only for non-OL callers and only when a
                    // user row was found; a missing user falls through to the client-portal
                    // lookup.
                    if (user != null && user.webRemoteWipe ==true)
                    {
                        errorMsg = "Authorization Denied.  Remote wipe requested for user " + user.webUserID + ".";
                        log.Log(new LogValue()
                        {
                            logLevelOfMsg = LogLevel.API_INFO
                            , message = errorMsg
                            , username = webUserId
                        });
                        throw new AccessViolationException(errorMsg);
                    }
                    if (user != null && user.webEnabled ==false)
                    {
                        errorMsg = "Error: User not webEnabled " + user.webUserID + ".";
                        log.Log(new LogValue()
                        {
                            logLevelOfMsg = LogLevel.API_INFO
                            , message = errorMsg
                            , username = webUserId
                        });
                        throw new AccessViolationException(errorMsg);
                    }


                }

                if (user != null)
                {
                    // For OL the context's application is stamped with OL's ClientId and Name
                    // before ProcessRestriction, which reads that ClientId to choose
                    // LawWinIni-based restrictions. The same stamp is then applied to the view
                    // model it returns. uvm.application must be an Application or the cast throws
                    // InvalidCastException.
                    if (passedInWebUserCompany?.loginClientId == App.OL.ClientId)
                    {
                        ((Application)uvm.application).ClientId = App.OL.ClientId;
                        ((Application)uvm.application).Name = App.OL.Name;
                    }

                    // rest of the logic will work here with some adjustments.
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.API_INFO
                        , message = "Process Restrictions"
                        , username = webUserId
                    });

                    // The result is a new view model; uvm stays the bare lookup context.
                    UserViewModel vm = ProcessRestriction(uvm, user);
                    // OnLine business rule here : This will not work.  This UVM should be used from the UserClientModel.
                    if (passedInWebUserCompany?.loginClientId == App.OL.ClientId)
                    {
                        ((Application)vm.application).ClientId = App.OL.ClientId;
                        ((Application)vm.application).Name = App.OL.Name;
                    }
                    // The database user is added first, so when both a user and a client-portal
                    // login match, FirstOrDefault picks the user.
                    UserVMList.Add(vm);
                }


                // if we don't find a matching user then check to see if its a user client
                IManageUserClients manageUserClients = new ManageUserClients();
                // Runs whether or not a user was found, using the same bare uvm (login ID plus
                // company info).
                UserClientModel userClient = manageUserClients.GetUserClientByLogin(uvm);

                if (userClient != null)
                {
                    // The client-portal login is mapped onto a WebUser. The email becomes the
                    // login ID, username is "first last", and appOperator is the fixed "@CP".
                    // calcUserType "UserClient" selects the client-portal permission case.
                    // pwdFailCount is not copied on this path.
                    UserViewModel UVM = new UserViewModel();
                    UVM.user = new WebUser();
                    UVM.user.pk = userClient.pk;
                    UVM.user.webUserID = userClient.email;
                    UVM.user.webPassword = userClient.webPassword;
                    UVM.user.username = userClient.firstName + " " + userClient.lastName;
                    UVM.user.firstname = userClient.firstName;
                    UVM.user.lastname = userClient.lastName;
                    UVM.user.email = userClient.email;
                    UVM.user.active = true;
                    UVM.user.appOperator = "@CP"; // Client portal user
                    UVM.user.calcUserType = "UserClient";
                    UVM.user.webEnabled = true;
                    UVM.user.webRemoteWipe = false;

                    // Only the WebUser is carried into the list; this entry has no restrictions
                    // and no userCompany until pass #3 below fills the company data.
                    UserVMList.Add(new UserViewModel() { user = UVM.user });
                    
                }

                // The webapi only handles 1 login at a time and we
                // process LFI regardless - Here we just pick the first one
                UserViewModel foundUserVM = UserVMList.FirstOrDefault();

                // Add additional userAuth
                ProcessUserAuth(foundUserVM);

                // New User was found so process the company Info for the new user
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , message = "GetUserViewModelByWebUserId: Process Company Info, pass #3"
                    , username = webUserId
                });
                // Pass #3 fills the chosen view model's company data; for a client-portal entry
                // this is the first userCompany it gets. If neither a user nor a client matched,
                // foundUserVM was null and the ProcessUserAuth call above has already thrown
                // ArgumentNullException.
                ProcessCompanyInfo(foundUserVM, webUserId, companyId, passedInWebUserCompany);
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , message = "GetUserViewModelByWebUserId: Complete"
                    , username = webUserId
                });

                // return the first user
                return foundUserVM;
            }   
        }       


        /// <summary>
        /// Process Company Info - CompanyHostName, dbpath, CompanyId and connectionString
        /// </summary>
        /// <param name="webUserID"></param>
        /// <param name="companyHostName"></param>
        public void ProcessCompanyInfo(UserViewModel uvm, string webUserID, string companyHostName, WebUserCompany passedInWebUserCompany=null)
        {
            // Fills uvm.userCompany in this order: company mapping, connection strings, startup
            // auto-increment flags, time zone, access flags, accounting access and version. The
            // callers in this class pass the company ID as the third argument. uvm must be
            // non-null, as its logLevel is read for every log entry. A missing mapping or time
            // zone throws ArgumentNullException, and failures of the lookups it calls propagate
            // unchanged.
            Logger log = Logger.Instance;
            if (ForceLogging) Logger.DisableLogging = "ForceLogging";

            AppSettingsStore appSettingsStore = AppSettingsStore.Instance;
            // VALIDATE USER & COMPANY
            //
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "ProcessCompanyInfo: Attempting to pull company mapping for uvm."
                , username = webUserID
            });

            // create the models
            WebUserCompany twc = ManageUserCompanyPathMap.GetCompanyPath(companyHostName, passedInWebUserCompany);
            // The mapping comes from ManageUserCompanyPathMap.GetCompanyPath, using the third
            // argument and the caller's company object. A null result stops the whole login with
            // ArgumentNullException under the parameter name "MapPath".
            if (twc == null)
            {
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.API_INFO
                    , logLevelOfLogger = uvm.logLevel
                    , message = "ProcessCompanyInfo: Unable to retrieve the path of the database for this company " + companyHostName + ". Check that the company exists in mappath file."
                    , username = companyHostName
                });
                throw new ArgumentNullException("MapPath", "Path Mapping Error: Unable to retrieve the path of the database for this company " + companyHostName + ". Check that the company exists in mappath file.");
            }
            

            // The mapped company will only have the path of the db, so we need to reset the model
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "ProcessCompanyInfo: Assigning Company Data."
                , username = webUserID
            });
            // CompanyInfo is the input AppSettingsStoreByCompany builds connection strings from;
            // db path, host, port, name, schema and the ispostgres flag all come from the mapping.
            CompanyInfo ci = new CompanyInfo();
            ci.CompanyId = twc.companyID;
            ci.CompanyName = twc.companyHostName;
            ci.dbPath = twc.dbPath;
            ci.dbhost = twc.dbhost;
            ci.dbport = twc.dbport;
            ci.dbname = twc.dbname;
            ci.dbschema = twc.dbschema;
            ci.ispostgres = twc.ispostgres;

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "ProcessCompanyInfo: Assigning Company Data:" + twc.companyID+";"
                + twc.companyHostName+";" + twc.dbPath
                , username = webUserID
            });

            // begin uvm items
            
            // GET STARTUP SETTINGS
            //
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "ProcessCompanyInfo: Check Lawsysini settings."
                , username = webUserID
            });

            // CONNECTION STRING LOGIC
            //
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "ProcessCompanyInfo: Set and Get Connx Strings."
                , username = webUserID
            });
            AppSettingsStoreByCompany asfc = AppSettingsStoreByCompany.Instance; // create the connx info.
            // The data-dictionary string serves ConnxType.Advantage_DataDictionary connections;
            // the free-file string serves the FreeTable ones (see the two getUserConnectionInfo
            // methods).
            string connString = asfc.AddSettingConnxString(ci);
            string connString_FreeFile = asfc.AddSettingConnxString_FreeFile(ci);

            // Save info to return in uvm
            if (uvm.userCompany == null)
            {
                // A caller without a company object gets a new one; an existing one is updated in
                // place, so fields not reassigned below keep their old values.
                uvm.userCompany = new WebUserCompany();
            }
            // GetStartUpSettings, GetSettingsFromLawSys and the access checks all receive uvm
            // after this point, so they see the new company's connection fields, not stale ones.
            uvm.userCompany.companyHostName = twc.companyHostName;
            uvm.userCompany.companyID = twc.companyID;
            uvm.userCompany.dbPath = twc.dbPath;
            uvm.userCompany.connectionString = connString;
            uvm.userCompany.connectionString_FreeFiles = connString_FreeFile;
            uvm.userCompany.dbhost = twc.dbhost;
            uvm.userCompany.dbname = twc.dbname;
            uvm.userCompany.dbport = twc.dbport;
            uvm.userCompany.dbschema = twc.dbschema;


            // WHAT
            // Get some info 
            // lawsysini stuff into dictionary. -- might want to pass down the application
            IManageLawSysIni mlsi = new ManageLawSysIni();
            //    in some non-default app section in the future.
            Dictionary<string, string> startupSettings = mlsi.GetStartUpSettings(uvm, ci);

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "ProcessCompanyInfo: Assign new Autoincrement fields"
                , username = webUserID
            });

            // The dictionary indexer throws KeyNotFoundException when "AutoIncrementNames" or
            // "AutoIncrementMatters" is absent. Only the exact string "1" turns a flag on; "0",
            // "true" or "" give false.
            uvm.userCompany.autoIncrementContactNumber = 
                startupSettings["AutoIncrementNames"] == "1";
            uvm.userCompany.autoIncrementMatterNumber = 
                startupSettings["AutoIncrementMatters"] == "1";

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "ProcessCompanyInfo: Assigned new Autoincrement fields" +
                    $": {uvm.userCompany.autoIncrementContactNumber}" +
                    $"; {uvm.userCompany.autoIncrementMatterNumber}"
                , username = webUserID
            });

            // WHAT
            // Get timezone
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "ProcessCompanyInfo: Assign Timezone"
                , username = webUserID
            });
            IManageLawSys manageLawSys = new ManageLawSys();
            // LawSys supplies the time zone, the database-to-UTC offset and the version stored
            // below; a blank or whitespace time zone aborts the whole login with
            // ArgumentNullException.
            LawSysModel lawSysModel = manageLawSys.GetSettingsFromLawSys(uvm);

            string timezone = lawSysModel.timezone;
            if (String.IsNullOrWhiteSpace(timezone)) {
                throw new ArgumentNullException("Time Zone", "Error: Time Zone is blank.  Make sure LawSys has a timezone field and it is filled in with Time Zone of the data.");
            }
            uvm.userCompany.TimeZone = timezone;
            // The offset is copied as LawSysModel computed it.
            uvm.userCompany.TimeZoneOffset_DbToUTC = lawSysModel.calcTimezoneOffset_DbToUTC;
            
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = $"ProcessCompanyInfo: Assigned Timezone: {timezone}; offset={lawSysModel.calcTimezoneOffset_DbToUTC}"
                , username = webUserID
            });

            // WHAT
            // Get & Set HasAccountingAccess
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "ProcessCompanyInfo: Check AM class to see if they have accounting"
                , username = webUserID
            });

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "ProcessCompanyInfo: set Mobile/CP access"
                , username = webUserID
            });
            // The access checks run through a new instance whose ForceLogging is false.
            // CheckClientPortalAccess and CheckMobileAccess each read LawSys again. Only their
            // booleans are kept, so a flag that is null or off simply becomes false here.
            IManageUserViewModels mngUserViewModel = new ManageUserViewModels();

            uvm.userCompany.hasClientPortalAccess = mngUserViewModel.CheckClientPortalAccess(uvm, out string errorMsg);
            uvm.userCompany.hasMobileAccess = mngUserViewModel.CheckMobileAccess(uvm, out errorMsg);

            //        Check abacus accounting from AMFunctions
            SendGridInfo sendGridInfo = new SendGridInfo(
                appSettingsStore.GetSetting("sg_sp"),
                Convert.ToInt32(appSettingsStore.GetSetting("sg_spp")),
                appSettingsStore.GetSetting("sg_dms"),
                appSettingsStore.GetSetting("sg_muid"),
                appSettingsStore.GetSetting("sg_mup"));
            // AMClass is built from mail settings read from AppSettingsStore ("sg_" keys).
            // "sg_spp" must parse as an integer or Convert.ToInt32 throws FormatException, while a
            // null value gives 0. The class is then pointed at this company's connection string
            // and schema before the client query.
            AMClass amClass = new AMClass(sendGridInfo);
            amClass.SetConnString(uvm.userCompany.connectionString);
            amClass.SetConnSchemaString(uvm.userCompany.dbschema);
            AbacusClient abacusClient = amClass.GetAbacusClientInfo(out errorMsg);

            // Accounting access needs a non-null client record and its HasAccessToAccounting flag;
            // && short-circuits, so a null record gives false without the second
            // GetAbacusClientInfo call.
            uvm.userCompany.hasAccountingAccess = abacusClient != null && amClass.GetAbacusClientInfo(out errorMsg).HasAccessToAccounting;
            // ALVersion comes from the LawSys settings read earlier, not from the accounting
            // client.
            uvm.userCompany.ALVersion = lawSysModel.zalsaLixVersion;


            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = $"ProcessCompanyInfo: Checked AM class to see if they have accounting: {uvm.userCompany.hasAccountingAccess}; ALVersion={uvm.userCompany.ALVersion}"
                , username = webUserID
            });

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "ProcessCompanyInfo: Completed."
                , username = webUserID
            });
        }

        /// <summary>
        /// Check the password using the Config (which is really the API to LawPersist).
        /// WebUser Model's calculatedUserType=LOPI
        /// </summary>
        /// <param name="uvm">UserViewModel to be populated</param>
        /// <param name="password">Password to match stored password</param>
        /// <param name="ErrorMsg">output variable for error messages</param>
        /// <returns>UserViewModel for the webUser</returns>
        public UserViewModel CheckPassword_FromConfig(UserViewModel uvm, CompanyInfo companyInfo, string password, out string ErrorMsg)
        {
            // Password check for the LOPI login, whose credentials live in the "RestProvSettings"
            // LawPersist record rather than a user table. uvm.userCompany must be non-null, since
            // the connection strings are written into it before the record is read. On success it
            // returns a new view model with a masked password and an empty WebUserCompany, not
            // uvm's. Otherwise it returns null with ErrorMsg set.
            Logger log = Logger.Instance;
            AppSettingsStore appSettingsStore = AppSettingsStore.Instance;

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "CheckPassword from Config (LawPersist)"
                , username = uvm.user.webUserID
            });

            //  CONNECTION STRING LOGIC

            AppSettingsStoreByCompany asfc = AppSettingsStoreByCompany.Instance; // create the connx info.
            string connString = asfc.AddSettingConnxString(companyInfo);
            uvm.userCompany.connectionString = connString;
            string connString_FreeFile = asfc.AddSettingConnxString_FreeFile(companyInfo);
            uvm.userCompany.connectionString_FreeFiles = connString_FreeFile;

            // Run Queries and get New Password

            IManageLawPersist manageLawPersist = new ManageLawPersist();

            // The record is read through uvm after its connection strings were set above.
            LawPersistModel lawPersist = manageLawPersist.GetLawPersistBySettingName(uvm, "RestProvSettings");

            // Without the record nothing is counted and the caller gets null with a setup message.
            if (lawPersist == null)
            {
                ErrorMsg = String.Format("Error: No Local On-Premise API credentials exist.  Check if it has been setup. {0}.", uvm.user.webUserID);
                return null;
            }

            RestApiSettingsModel settings = JsonConvert.DeserializeObject<RestApiSettingsModel>(lawPersist.json);

            // newUVM is built from the stored settings; its webPassword holds the stored hash
            // until verification succeeds, and restrictions stay null.
            UserViewModel newUVM = new UserViewModel
            {
                user = new WebUser { webUserID = settings.login },
                restrictions = null,  // refresh query restrictions
                userCompany = new WebUserCompany()
            };

            // Create New User
            newUVM.user.pk = settings.pk;
            newUVM.user.webUserID = settings.login;
            newUVM.user.webPassword = settings.pwd;
            newUVM.user.username = settings.login;
            // firstname and lastname are both the login name, unlike the LOPI view model in
            // GetUserViewModelByWebUserId, which uses a fixed display name.
            newUVM.user.firstname = settings.login;
            newUVM.user.lastname = settings.login;
            newUVM.user.appOperator = "@OP";
            newUVM.user.active = settings.enable;
            newUVM.user.pwdFailCount = settings.loginAttemptCount;
            newUVM.user.webEnabled = settings.enable;
            newUVM.user.webRemoteWipe = false;
            newUVM.user.calcUserType = "LOPI";

            // The attempt is counted and saved before the password is checked, so every try
            // reaches storage first; a success then saves the reset to 0. Example: a stored count
            // of 3 becomes 4 and is saved, and a wrong password then reports "Attempt 4". A stored
            // count of 4 becomes 5, and the account is reported locked even with the right
            // password.
            settings.loginAttemptCount++;
            if (settings != null)
            {
                string json = JsonConvert.SerializeObject(settings);
                lawPersist.json = json;
            };
            JSResponse<LawPersistModel> jsr = new JSResponse<LawPersistModel>();

            // Writes the updated JSON back to the same record by its pk; the same jsr instance is
            // reused for the reset save on success.
            manageLawPersist.SaveLawPersist(uvm, lawPersist.pk, lawPersist, jsr);

            string s = "Check Password found this attempt count: " + settings.loginAttemptCount.ToString();
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.API_INFO, logLevelOfLogger = uvm.logLevel, message = s, username = uvm.user.webUserID });

            // TEST - check password attempt count is too high
            if (settings.loginAttemptCount >= 5)
            {
                // Locking happens at five counted attempts. The counter is not reset on this path,
                // so each later try raises and saves it again and stays locked. Only a successful
                // verification, which can no longer be reached, sets it back to 0.
                ErrorMsg = "Error: Account " + newUVM.user.webUserID + " is locked out due to invalid password attempts.";
                return null;
            }

            // Verify password
            bool matched = TelbeFenDLL.BCrypt_Verify(password.Trim(), newUVM.user.webPassword.Trim());
            // mask the password value
            if (matched)
            {
                // BCrypt verification compared the trimmed input with the trimmed stored hash, so
                // leading or trailing spaces in the typed password are ignored. On a match the
                // hash is masked before the view model leaves the method.
                newUVM.user.webPassword = "*****";

                // reset increment count if success
                settings.loginAttemptCount = 0;
                if (settings != null)
                {
                    string json = JsonConvert.SerializeObject(settings);
                    lawPersist.json = json;
                };

                // Second save persists the counter reset to 0 for this record.
                manageLawPersist.SaveLawPersist(uvm, lawPersist.pk, lawPersist, jsr);
                ErrorMsg = "";

                return newUVM;
            }
            else
            {
                // The message reports the count including this attempt.
                ErrorMsg = $"Error: Incorrect password for account {newUVM.user.webUserID}. Attempt {settings.loginAttemptCount}.  Account will lock out after 5 failed attempts. ";
                return null;
            }
        }

        /// <summary>
        /// Gets and Checks password
        /// </summary>
        /// <param name="webUserId"></param>
        /// <param name="password"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public UserViewModel CheckPassword(UserViewModel uvm, CompanyInfo companyInfo, string password, out string ErrorMsg)
        {
            // Password check for database users and client-portal logins. It first writes this
            // company's connection strings into uvm.userCompany, then finds the login through
            // GetUserViewModelByWebUserId_NoRestrictionList, where a user row wins over a client
            // login. Wiped, disabled or unknown-type accounts are rejected, the attempt is
            // counted, the five-attempt lockout is enforced and the BCrypt hash is verified. The
            // result is the found view model with a masked password and uvm's company data, or
            // null with ErrorMsg set.
            Logger log = Logger.Instance;
            AppSettingsStore appSettingsStore = AppSettingsStore.Instance;

            IManageUserClients manageUserClients = new ManageUserClients();
            IManageUsers manageUsers = new ManageUsers();

            // The ExpandoObject is the dynamic payload passed to both SaveUserPwdAttempts methods;
            // only its pwdFailCount member is ever set.
            dynamic models = new System.Dynamic.ExpandoObject();

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "CheckPassword"
                , username = uvm.user.webUserID
            });

            // ErrorMsg starts empty so a successful check returns with "".
            ErrorMsg = "";

            //  CONNECTION STRING LOGIC

            AppSettingsStoreByCompany asfc = AppSettingsStoreByCompany.Instance; // create the connx info.
            // uvm.userCompany must be non-null; the strings for the given CompanyInfo are set on
            // it before the lookup below, which receives uvm.
            string connString = asfc.AddSettingConnxString(companyInfo);
            uvm.userCompany.connectionString = connString;
            string connString_FreeFile = asfc.AddSettingConnxString_FreeFile(companyInfo);
            uvm.userCompany.connectionString_FreeFiles = connString_FreeFile;

            // Will take the userViewModel and update the timeout
            //
            ManageDomain manageDomain = new ManageDomain();

            string s = "Check Password using these UVM params: " +
                manageDomain.WhatToLog(uvm);
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = s
                , username = uvm.user.webUserID
            });

            // Takes the first candidate. The list holds the user row before any client-portal
            // entry, so a login that exists in both is checked as the user.
            UserViewModel foundUserVM = GetUserViewModelByWebUserId_NoRestrictionList(uvm).FirstOrDefault();

            // USER CHECK
            if (foundUserVM == null)
            {
                ErrorMsg = "Error: User not found " + uvm.user.webUserID + ".";
                return null;
            }

            // Wiped and disabled accounts are rejected before the attempt is counted, so these
            // failures never raise the lockout counter.
            if (foundUserVM != null && foundUserVM.user.webRemoteWipe == true)
            {
                ErrorMsg = "Authorization Denied.  Remote wipe requested for user " + uvm.user.webUserID + ".";
                return null;
            }
            if (foundUserVM != null && foundUserVM.user.webEnabled == false)
            {
                ErrorMsg = "Error: User not webEnabled " + uvm.user.webUserID + ".";
                return null;
            }

            // Gives the found view model this request's company data, which the
            // SaveUserPwdAttempts calls below receive as their context.
            foundUserVM.userCompany = uvm.userCompany;


            if (foundUserVM?.user != null)
            {
                // Count the failed attempt
                int? pwdFailCount = foundUserVM.user.pwdFailCount ?? 0;
                // A null stored count is taken as 0, so the first recorded failure is 1. The
                // lockout test sees the stored count plus this attempt: a stored 4 becomes 5 and
                // the account is locked before the password is examined.
                pwdFailCount += 1;
                // The incremented count is saved before verification, through ManageUserClients or
                // ManageUsers depending on calcUserType; any other calcUserType, including null,
                // returns an error without saving anything.
                if (foundUserVM.user.calcUserType == "UserClient")
                {
                    models.pwdFailCount = pwdFailCount;
                    manageUserClients.SaveUserPwdAttempts(foundUserVM, foundUserVM.user.pk, models, null);
                }
                else if (foundUserVM.user.calcUserType == "User")
                {
                    models.pwdFailCount = pwdFailCount;
                    manageUsers.SaveUserPwdAttempts(foundUserVM, foundUserVM.user.pk, models, null);
                }
                else
                {
                    ErrorMsg = "Error: Could not determine the user type for " + foundUserVM.user.webUserID + ".";
                    return null;
                }
                s = "Check Password found this attempt count: " + pwdFailCount.ToString();
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.API_INFO, logLevelOfLogger = uvm.logLevel, message = s, username = uvm.user.webUserID });

                // TEST - check password attempt count is too high
                if (pwdFailCount >= 5)
                {
                    // The saved count is not reset here, so each later attempt raises it further
                    // and the account stays locked.
                    ErrorMsg = "Error: Account " + foundUserVM.user.webUserID + " is locked out due to invalid password attempts.";
                    return null;
                }


                // WHAT
                // Verify password
                bool matched = TelbeFenDLL.BCrypt_Verify(password.Trim(), foundUserVM.user.webPassword.Trim());
                // mask the password value
                if (matched)
                {
                    // Only a matching password masks the hash and saves the count back to 0, using
                    // the same calcUserType dispatch as the increment above.
                    foundUserVM.user.webPassword = "*****";

                    // reset increment count if success
                    models.pwdFailCount = 0;
                    if (foundUserVM.user.calcUserType == "UserClient")
                    {
                        manageUserClients.SaveUserPwdAttempts(foundUserVM, foundUserVM.user.pk, models, null);
                    }
                    else if (foundUserVM.user.calcUserType == "User")
                    {
                        manageUsers.SaveUserPwdAttempts(foundUserVM, foundUserVM.user.pk, models, null);
                    }

                    return foundUserVM;
                }
                else
                {
                    // Example: with 2 failures already stored this attempt is counted as 3 and the
                    // message reads "Attempt 3".
                    ErrorMsg = $"Error: Incorrect password for account {foundUserVM.user.webUserID}. Attempt {pwdFailCount}.  Account will lock out after 5 failed attempts. ";
                    return null;
                }

            }

            // account not found
            ErrorMsg = "Error: Account " + uvm.user.webUserID + " is not valid.";
            // Reached only when the found view model has a null user.
            return null;
        }

        /// <summary>
        /// This function checks the hostname is correct by comparing the claim to the database.  
        /// Adds protection from sending claim to wrong company.
        /// </summary>
        /// <param name="webUser"></param>
        /// <param name="connectionString"></param>
        /// <param name="hostname"></param>
        /// <param name="ErrorMsg"></param>
        /// <returns></returns>
        public bool CheckHostName(UserViewModel uvm, out string ErrorMsg)
        {
            // Compares the host name in settingData of the WEBAPI / DNS / ClientSetupSettings
            // option with uvm.userCompany.companyHostName. Case is ignored because ToUpper is
            // applied to both sides: "Abc" and "ABC" match. A missing option returns false with
            // the expected name in ErrorMsg. A null settingData or companyHostName throws
            // NullReferenceException.
            ErrorMsg = "";

            IManageUserOption manageUserOption = new ManageUserOption();
            UserOptionModel model = manageUserOption.GetApplicationSettingAppSettingAndSection(uvm, "WEBAPI", "DNS", "ClientSetupSettings");

            if (model == null)
            {
                ErrorMsg = "Error: Hostname not found in database.  Expected: " + uvm.userCompany.companyHostName.ToUpper();
                return false;
            }

            // The host name is read from settingData, whereas CheckCustomerId reads settingValue.
            string saveHostname = model.settingData;

            if (saveHostname.ToUpper() == uvm.userCompany.companyHostName.ToUpper())
            {
                return true;
            }
            else
            {
                ErrorMsg = "Error: Hostname does not match database.  Expected: " + saveHostname.ToUpper() +
                    ", Received: " + uvm.userCompany.companyHostName.ToUpper();
                return false;
            }
        }


        /// <summary>
        /// This function checks the customer id is correct by comparing the claim to the database.  
        /// Adds protection from sending claim to wrong company.
        /// </summary>
        /// <param name="webUser"></param>
        /// <param name="connectionString"></param>
        /// <param name="hostname"></param>
        /// <param name="ErrorMsg"></param>
        /// <returns></returns>
        public bool CheckCustomerId(UserViewModel uvm, out string ErrorMsg)
        {
            // Same pattern as CheckHostName for the SYSTEM / CustomerID / Main option. Its
            // settingValue must equal uvm.userCompany.companyID once both are uppercased. A
            // missing option returns false with the expected company ID in the message.
            ErrorMsg = "";

            IManageUserOption manageUserOption = new ManageUserOption();
            UserOptionModel model = manageUserOption.GetApplicationSettingAppSettingAndSection(uvm, "SYSTEM", "CustomerID", "Main");

            if (model == null)
            {
                ErrorMsg = "Error: CustomerID not found in database.  Expected: " + uvm.userCompany.companyID.ToUpper();
                return false;
            }

            string saveCustomerId = model.settingValue;

            if (saveCustomerId.ToUpper() == uvm.userCompany.companyID.ToUpper())
            {
                return true;
            }
            else
            {
                ErrorMsg = "Error: CustomerID does not match database.  Expected: " + saveCustomerId.ToUpper() +
                    ", Received: " + uvm.userCompany.companyID.ToUpper();
                return false;
            }
        }

        /// <summary>
        /// This function will check if mobile is enabled for this company.
        /// </summary>
        /// <param name="webUser"></param>
        /// <param name="connectionString"></param>
        /// <param name="hostname"></param>
        /// <param name="ErrorMsg"></param>
        /// <returns></returns>
        public bool CheckMobileAccess(UserViewModel uvm, out string ErrorMsg)
        {
            // allowMobileAccess is read as three states: null returns false with a "not found"
            // message, true returns true, and false returns false with "Not Allowed". LawSys is
            // read afresh through uvm on every call.
            ErrorMsg = "";

            IManageLawSys manageLawSys = new ManageLawSys();
            LawSysModel model = manageLawSys.GetSettingsFromLawSys(uvm);


            // Check for empty
            bool? allow = model.allowMobileAccess;
            if (allow == null)
            {
                ErrorMsg = "Error: Mobile Access Flag not found in database.";
                return false;
            }

            // check for not allowed
            if (allow == true)
            {
                return true;
            }
            else
            {
                ErrorMsg = "Error: Mobile Access is Not Allowed.";
                return false;
            }
        }

        /// <summary>
        /// This function will check if client portal is enabled for this company.
        /// </summary>
        /// <param name="webUser"></param>
        /// <param name="connectionString"></param>
        /// <param name="hostname"></param>
        /// <param name="ErrorMsg"></param>
        /// <returns></returns>
        public bool CheckClientPortalAccess(UserViewModel uvm, out string ErrorMsg)
        {
            // Same three-state reading as CheckMobileAccess, applied to allowClientPortalAccess;
            // ProcessCompanyInfo stores the result in userCompany.hasClientPortalAccess.
            ErrorMsg = "";
            IManageLawSys manageLawSys = new ManageLawSys();
            LawSysModel model = manageLawSys.GetSettingsFromLawSys(uvm);

            // Check for empty
            bool? allow = model.allowClientPortalAccess;
            if (allow == null)
            {
                ErrorMsg = "Error: Client Portal Access Flag not found in database.";
                return false;
            }

            // check for not allowed
            if (allow == true)
            {
                return true;
            }
            else
            {
                ErrorMsg = "Error: Client Portal Access is Not Allowed. Client Portal may be disabled in ZalsaLix. ";
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="webUserId"></param>
        /// <returns></returns>
        public List<UserViewModel> GetUserViewModelByWebUserId_NoRestrictionList(UserViewModel uvm)
        {
            // Builds zero, one or two candidates for uvm.user.webUserID with no query
            // restrictions, ethical wall or permissions. A user row comes first, then a
            // client-portal login matching the same context. restrictions is null on every entry.
            // CheckPassword takes the first entry.
            Logger log = Logger.Instance;

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.API_INFO
                , logLevelOfLogger = uvm.logLevel
                , message = "GetUserViewModelByWebUserId_NoRestrictionList"
                , username = uvm.user.webUserID
            });

            List<UserViewModel> uvmList = new List<UserViewModel>();
            // 
            // USERS 

            IManageUsers manageUsers = new ManageUsers();
            // Same GetUserByWebUserId call as the non-OL path of GetUserViewModelByWebUserId;
            // there is no app-operator lookup here.
            UserModel user = manageUsers.GetUserByWebUserId(uvm, false);
            if (user != null)
            {
                UserViewModel UVM = new UserViewModel
                {
                    // WebUser
                    user = new WebUser { webUserID = user.webUserID },
                    // Restrictions - filtering restrictions on every call, used for user management
                    restrictions = null,  // refresh query restrictions
                    userCompany = new WebUserCompany()
                };

                // Create New User
                UVM.user.pk = user.pk;
                // Copies the fields CheckPassword needs: pwdFailCount for the lockout counter,
                // webPassword for the hash, and webEnabled and webRemoteWipe for the rejection
                // tests.
                UVM.user.webUserID = user.webUserID;
                UVM.user.webPassword = user.webPassword;
                UVM.user.username = user.username;
                UVM.user.firstname = user.firstname;
                UVM.user.lastname = user.lastname;
                UVM.user.appOperator = user.appOperator;
                UVM.user.active = user.active;
                UVM.user.pwdFailCount = user.pwdFailCount;
                UVM.user.webEnabled = user.webEnabled;
                UVM.user.webRemoteWipe = user.webRemoteWipe;

                uvmList.Add(UVM);
            }

            // USER CLIENTS - if we don't find a matching user then check to see if its a user client
            IManageUserClients manageUserClients = new ManageUserClients();
            UserClientModel userClient = manageUserClients.GetUserClientByLogin(uvm);

            if (userClient != null)
            {
                UserViewModel UVM = new UserViewModel();
                UVM.user = new WebUser();
                UVM.user.pk = userClient.pk;
                UVM.user.webUserID = userClient.email;
                UVM.user.webPassword = userClient.webPassword;
                UVM.user.username = userClient.firstName + " " + userClient.lastName;
                UVM.user.firstname = userClient.firstName;
                UVM.user.lastname = userClient.lastName;
                UVM.user.email = userClient.email;
                // This entry copies pwdFailCount so CheckPassword can count attempts; the
                // client-portal entry built in GetUserViewModelByWebUserId does not.
                UVM.user.pwdFailCount = userClient.pwdFailCount;
                UVM.user.active = true;
                UVM.user.appOperator = "@CP"; // Client portal user
                UVM.user.calcUserType = "UserClient";

                uvmList.Add( new UserViewModel { user = UVM.user });

            }

            return uvmList;
        }
        /// <summary>
        /// Resets the User View Model in static collection
        /// </summary>
        /// <param name="webUserId"></param>
        /// <param name="companyId"></param>
        /// <param name="jsr"></param>
        /// <returns></returns>
        public bool ResetUserViewModel(UserViewModel CallerUVM, string webUserId, string companyId, JSResponse<string> jsr, WebUserCompany passedInWebUserCompany=null)
        {
            // Asks MemoryCache.resetCache to clear the cached view model for webUserId and
            // companyId; CallerUVM only names the requester in the log entries. On failure jsr is
            // marked unsuccessful with the message under "Error Reseting User View Model", and
            // ArgumentException is then thrown, so the caller sees both. On success jsr.model
            // carries the confirmation. The method never returns false.
            Logger log = Logger.Instance;

            // Initialize memory cache
            MemoryCache mc = MemoryCache.Instance;

            //  RESET USER VM LIST
            List<UserViewModel> UserVMList = new List<UserViewModel>();

            string msg = "ResetUserViewModel " + webUserId + " " + companyId;
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.API_INFO, message = msg, username = CallerUVM.user.webUserID });

            bool status = mc.resetCache(webUserId, companyId);
            if (status == false)
            {
                msg = "ResetUserViewModel Error.  User: " + webUserId + " CompanyId: " + companyId;
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.API_INFO, message = msg, username = CallerUVM.user.webUserID});
                jsr.success = false;
                jsr.error["Error Reseting User View Model"] = new List<string> { msg };
                throw new ArgumentException( msg );
            }

            msg = "User View Model was reset successfully for user " + webUserId + " at " + companyId;
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.API_INFO, message = msg, username = CallerUVM.user.webUserID });
            jsr.success = true;
            jsr.model = msg;
            return true;
        }

        public bool SetLogLevel(UserViewModel uvm, string username, string companyid, LogLevel logLevel, JSResponse<string> jsr)
        {
            // Updates the log level on the cached view model for username and companyid through
            // MemoryCache, passing the caller's company data. A null result returns false and
            // leaves jsr as it was.
            MemoryCache mc = MemoryCache.Instance;

            UserViewModel userViewModel = mc.getUserViewModelByWebUserId_updateLogLevel(username, companyid, logLevel, uvm.userCompany);
            if(userViewModel!=null)
            {
                jsr.success = true;
                jsr.model = "Updated "+ username +" log level to " + logLevel.ToString() ;
                return true;
            }
            return false;
        }

        private UserViewModel ProcessRestriction(UserViewModel uvm, UserModel user)
        {
            // Copies the UserModel into a fresh view model and chooses its restriction IDs. For
            // the OL client they come from LawWinIni settings; otherwise they are the user's own
            // web restriction IDs. ProcessLawQuery and ProcessEthicalWall then add the SQL
            // fragments. The new view model gets an empty WebUserCompany and no calcUserType, so
            // the ethical-wall step depends on the context's calcUserType.
            UserViewModel vm = new UserViewModel
            {
                // WebUser
                user = new WebUser { webUserID = user.webUserID },
                // Restrictions - filtering restrictions on every call, used for user management
                restrictions = new Restrictions { contactRestrictionID = user.webContactRestrictionID  },
                userCompany = new WebUserCompany()
            };

            vm.user.pk = user.pk;
            vm.user.webUserID = user.webUserID;
            vm.user.webPassword = user.webPassword;
            vm.user.username = user.username;
            vm.user.firstname = user.firstname;
            vm.user.lastname = user.lastname;
            vm.user.appOperator = user.appOperator;            
            vm.user.active = user.active;
            vm.user.pwdFailCount = user.pwdFailCount ;            
            vm.user.webRemoteWipe = user.webRemoteWipe ;
            vm.user.webEnabled = user.webEnabled;

            // uvm.application must be an Application or the cast throws InvalidCastException; a
            // blank ClientId takes the else branch.
            if (!String.IsNullOrWhiteSpace(((Application)uvm.application).ClientId) && ((Application)uvm.application).ClientId == App.OL.ClientId)
            {
                ManageLawWinIni manageLawWinIni = new ManageLawWinIni();
                List<LawWinIniModel> lawWinIni = manageLawWinIni.GetSettings(uvm);

                // Reads the Names and Matters keys of the Queries section; a missing key gives
                // null through FirstOrDefault. The event ID is set to "", so ProcessLawQuery looks
                // events up with an empty ID.
                vm.restrictions.contactRestrictionID = lawWinIni.Where( x=> x.section == "Queries" && x.key =="Names").Select( x=> x.value).FirstOrDefault();
                vm.restrictions.matterRestrictionID = lawWinIni.Where(x => x.section == "Queries" && x.key == "Matters").Select(x => x.value).FirstOrDefault();
                vm.restrictions.eventRestrictionID = "";
            }
            else
            {
                // Sets the contact ID again (already set in the initializer) and adds the event
                // and matter IDs from the user row.
                vm.restrictions.contactRestrictionID = user.webContactRestrictionID;
                vm.restrictions.eventRestrictionID = user.webEventRestrictionID;
                vm.restrictions.matterRestrictionID = user.webMatterRestrictionID;
            }
            // The two steps write separate fields: ProcessLawQuery fills the three query SQL
            // strings and ProcessEthicalWall the matter wall clause.
            vm = ProcessLawQuery(uvm, vm);
            vm = ProcessEthicalWall(uvm, vm);

            return vm;
        }

        private UserViewModel ProcessEthicalWall(UserViewModel uvm, UserViewModel vm)
        {
            // Runs when the context user is a "User" or the target is "LOPI", and the target has a
            // non-blank appOperator; otherwise vm is returned unchanged. When enabled, it builds
            // one SQL condition over MATTERS.EWAXS, treated as space-separated tokens. The
            // condition is true if the column holds one of the user's groups as "G" plus who_uid,
            // the user as "U" plus pk, or the token "<>", or if U_ID is blank.
            if ((uvm.user.calcUserType == "User" || vm.user.calcUserType == "LOPI") && !String.IsNullOrWhiteSpace(vm.user.appOperator))
            {
                IManageEthicalWall manageEthicalWall = new ManageEthicalWall();
                EthicalWallModel model = manageEthicalWall.GetSettingsForEthicalWall(uvm);
                // Settings are read through the context uvm; only an explicit true enables the
                // clause.
                if (model.enabled == true)
                {
                    IManageUserGroupClientPortalViewModel manageUserGroupClientPortalViewModel = new ManageUserGroupClientPortalViewModel();
                    // Groups are fetched for the target's appOperator. Each dictionary must
                    // contain "who_uid" or the indexer throws KeyNotFoundException; a null value
                    // is allowed and becomes "".
                    List<Dictionary<string, string>> UserGroups = manageUserGroupClientPortalViewModel.GetUserGroupCPVMByOperator(uvm, vm.user.appOperator);

                    string s = " (";
                    foreach (Dictionary<string, string> userGroup in UserGroups)
                    {
                        // Padding both the token and the column with spaces makes POSITION match
                        // whole tokens only: ' G5 ' is found in ' G5 G12 ' but not in ' G55 '.
                        // Single quotes in who_uid are doubled so the value stays inside the SQL
                        // string literal.
                        s = s + "POSITION( ' G" + (userGroup["who_uid"] ?? "").Replace("'", "''") + " ' IN CONCAT(' ' , MATTERS.EWAXS , ' ') ) > 0  OR ";
                    }
                    // Example: groups with who_uid "5" and "12" and pk 42 give one parenthesized
                    // OR of the G5, G12, U42 and "<>" tests plus the blank U_ID test. With no
                    // groups the clause still holds the U, "<>" and U_ID tests.
                    s = s + String.Format(" POSITION( ' U{0} ' IN CONCAT(' ' , MATTERS.EWAXS , ' ') ) > 0 OR ", vm.user.pk);

                    s = s + " POSITION( ' <> ' IN CONCAT(' ' , MATTERS.EWAXS , ' ') ) > 0  ";

                    // A matter whose U_ID is null or empty passes regardless of EWAXS.
                    s = s + " OR COALESCE(MATTERS.U_ID, '')=''  ";

                    s = s + ") ";

                    // vm.restrictions must be non-null here; ProcessRestriction and the LOPI path
                    // both create it before calling.
                    vm.restrictions.ethicalWallMatterRestrictionSQL = s;
                }
            }
            return vm;
        }

        private UserViewModel ProcessLawQuery(UserViewModel uvm, UserViewModel vm)
        {
            // Add LAW MATTER query configured at company level ( was webUserMatterRestrictionID )
            IManageQueryRestriction manageQueryRestriction = new ManageQueryRestriction();
            // Each of the three restriction IDs is looked up with its alias (MATTERS, NAMES,
            // EVENTS), and only the first match is used. A match keeps its stored xSQL and
            // converts it with xSQLUtilities.ConvertXsqlToSql, wrapped in parentheses: a converted
            // text T is stored as "(T)". Blank or whitespace xSQL gives "". With no match, that
            // restriction's fields keep whatever they held.
            QueryRestrictionModel lqm_matter = manageQueryRestriction.GetQueryRestrictionsByIDAndAlias(uvm, vm.restrictions.matterRestrictionID, "MATTERS").FirstOrDefault();
            if (lqm_matter != null)
            {
                vm.restrictions.matterRestriction_xSQL = lqm_matter.queryString;
                vm.restrictions.matterRestrictionSQL = !String.IsNullOrWhiteSpace(vm.restrictions.matterRestriction_xSQL) ? "(" + xSQLUtilities.ConvertXsqlToSql(vm.restrictions.matterRestriction_xSQL) + ")" : "";
            }

            // Add LAW CONTACT query configured at user level ( was webUserContactRestrictionID )
            QueryRestrictionModel lqm_names = manageQueryRestriction.GetQueryRestrictionsByIDAndAlias(uvm, vm.restrictions.contactRestrictionID, "NAMES").FirstOrDefault();
            if (lqm_names != null)
            {
                vm.restrictions.contactRestriction_xSQL = lqm_names.queryString;
                vm.restrictions.contactRestrictionSQL = !String.IsNullOrWhiteSpace(vm.restrictions.contactRestriction_xSQL) ? "(" + xSQLUtilities.ConvertXsqlToSql(vm.restrictions.contactRestriction_xSQL) + ")" : "";
            }

            // Add LAW EVENT query configured at user level ( was webUserEventRestrictionID )

            QueryRestrictionModel lqm_events = manageQueryRestriction.GetQueryRestrictionsByIDAndAlias(uvm, vm.restrictions.eventRestrictionID, "EVENTS").FirstOrDefault();
            if (lqm_events != null)
            {
                vm.restrictions.eventRestriction_xSQL = lqm_events.queryString;
                vm.restrictions.eventRestrictionSQL = !String.IsNullOrWhiteSpace(vm.restrictions.eventRestriction_xSQL) ? "(" + xSQLUtilities.ConvertXsqlToSql(vm.restrictions.eventRestriction_xSQL) + ")" : "";
            }
            return vm;
        }

        /// <summary>
        /// Adds permissions for a LOPI login from the ag_ flags in the stored settings; any other
        /// calcUserType adds nothing. Unlike the one-argument overload it does not reset
        /// whoami.userAuthorization, so that table must already exist and it is extended, not
        /// replaced.
        /// </summary>
        private void ProcessUserAuth(UserViewModel whoami, RestApiSettingsModel restApiSettingsModel)
        {
            switch (whoami.user.calcUserType)
            {
                case "LOPI":
                    // Either flag grants Matter view, insert and update but not delete; ag_matters
                    // false with ag_extradbs true still grants Matter.
                    if (restApiSettingsModel.ag_matters || restApiSettingsModel.ag_extradbs)
                    {
                        UserAuthorizationModel userAuthorizationModel = new UserAuthorizationModel
                        {
                            Domain = "Matter",
                            isView = true,
                            isInsert = true,
                            isUpdate = true,
                            isDelete = false
                        };
                        // Keys equal the Domain strings, the same keys the one-argument overload
                        // uses and ProcessZalsaLixSecurity reads.
                        whoami.userAuthorization.Add(userAuthorizationModel.Domain, userAuthorizationModel);
                    }
                    // Contact gets full rights including delete; Event, Document and LawNote below
                    // get view and insert only.
                    if (restApiSettingsModel.ag_names)
                    {
                        UserAuthorizationModel userAuthorizationModel = new UserAuthorizationModel
                        {
                            Domain = "Contact",
                            isView = true,
                            isInsert = true,
                            isUpdate = true,
                            isDelete = true
                        };
                        whoami.userAuthorization.Add(userAuthorizationModel.Domain, userAuthorizationModel);
                    }
                    if (restApiSettingsModel.ag_events)
                    {
                        UserAuthorizationModel userAuthorizationModel = new UserAuthorizationModel
                        {
                            Domain = "Event",
                            isView = true,
                            isInsert = true,
                            isUpdate = false,
                            isDelete = false
                        };
                        whoami.userAuthorization.Add(userAuthorizationModel.Domain, userAuthorizationModel);
                    }
                    if (restApiSettingsModel.ag_documents)
                    {
                        UserAuthorizationModel userAuthorizationModel = new UserAuthorizationModel
                        {
                            Domain = "Document",
                            isView = true,
                            isInsert = true,
                            isUpdate = false,
                            isDelete = false
                        };
                        whoami.userAuthorization.Add(userAuthorizationModel.Domain, userAuthorizationModel);
                    }
                    if (restApiSettingsModel.ag_notes)
                    {
                        UserAuthorizationModel userAuthorizationModel = new UserAuthorizationModel
                        {
                            Domain = "LawNote",
                            isView = true,
                            isInsert = true,
                            isUpdate = false,
                            isDelete = false
                        };
                        whoami.userAuthorization.Add(userAuthorizationModel.Domain, userAuthorizationModel);
                    }
                    // ag_other grants full rights on eighteen further domains. None of them
                    // repeats the five keys added above, so the Add calls in this method cannot
                    // collide with one another.
                    if (restApiSettingsModel.ag_other)
                    {
                        List<string> others = new List<string> { "Dashboard", "Invoice", "MatterToContactxRef", "LawEmail", "TimeTicket", "MatterExt", "LawCode", "LawCourt", "TimeTicketCategory", "TimeTicketCode", "TimeKeeper", "Setting", "User", "UserClient", "Zip", "Company", "Delta", "AbacusEmail" };
                        foreach (string other in others)
                        {
                            UserAuthorizationModel userAuthorizationModel = new UserAuthorizationModel
                            {
                                Domain = other,
                                isView = true,
                                isInsert = true,
                                isUpdate = true,
                                isDelete = true
                            };
                            whoami.userAuthorization.Add(userAuthorizationModel.Domain, userAuthorizationModel);
                        }
                    }
                    break;
                default: // no special code for Aurthentication
                    break;
            }
        }

        private void ProcessUserAuth(UserViewModel whoami)
        {
            // A null view model throws ArgumentNullException; GetUserViewModelByWebUserId reaches
            // this when neither a user nor a client-portal login matched.
            if (whoami == null)
            {
                throw new ArgumentNullException("UserViewModel", "Could not process user authorization because the view model was empty.  Make sure user is valid.  Make sure the token was issued for this user's company.");
            }

            // refresh the authorization
            whoami.userAuthorization = new Dictionary<string, UserAuthorizationModel>();

            // The table is rebuilt from scratch, so a second call discards earlier entries. Keys
            // equal the Domain strings and are looked up with the default case-sensitive comparer.
            // Any calcUserType without a case, including the ProServe, SELRATEC and JALNOBEX
            // built-ins, leaves the table empty.
            switch (whoami.user.calcUserType)
            {
                // Client-portal users get 23 domains. Insert is allowed on Event, Invoice, Matter,
                // MatterToContactxRef, Document, LawNote and AbacusEmail. Update is allowed on
                // Contact, Matter and MatterToContactxRef, and MatterToContactxRef is the only
                // domain with delete. LawEmail, TimeTicket and Company are present with every flag
                // false. ProcessZalsaLixSecurity may later narrow several of these from firm
                // settings.
                case "UserClient": {
                    // Dashboard
                    UserAuthorizationModel userAuthorizationModel_d = new UserAuthorizationModel
                    {
                        Domain = "Dashboard",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_d.Domain, userAuthorizationModel_d);
                    // Contact
                    UserAuthorizationModel userAuthorizationModel_c = new UserAuthorizationModel
                    {
                        Domain = "Contact",
                        isView = true,
                        isInsert = false,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_c.Domain, userAuthorizationModel_c);
                    // Calendar
                    UserAuthorizationModel userAuthorizationModel_cal = new UserAuthorizationModel
                    {
                        Domain = "Event",
                        isView = true,
                        isInsert = true,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_cal.Domain, userAuthorizationModel_cal);
                    // Invoice
                    UserAuthorizationModel userAuthorizationModel_inv = new UserAuthorizationModel
                    {
                        Domain = "Invoice",
                        isView = true,
                        isInsert = true,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_inv.Domain, userAuthorizationModel_inv);
                    // Matter
                    UserAuthorizationModel userAuthorizationModel_m = new UserAuthorizationModel
                    {
                        Domain = "Matter",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_m.Domain, userAuthorizationModel_m);
                    // MatterToContactxRef
                    UserAuthorizationModel userAuthorizationModel_mtc = new UserAuthorizationModel
                    {
                        Domain = "MatterToContactxRef",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = true
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_mtc.Domain, userAuthorizationModel_mtc);
                    // Mail Room
                    UserAuthorizationModel userAuthorizationModel_doc = new UserAuthorizationModel
                    {
                        Domain = "Document",
                        isView = true,
                        isInsert = true,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_doc.Domain, userAuthorizationModel_doc);
                    // No email interface for client portal mail room
                    UserAuthorizationModel userAuthorizationModel_email = new UserAuthorizationModel
                    {
                        Domain = "LawEmail",
                        isView = false,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_email.Domain, userAuthorizationModel_email);
                    // TimeTicket
                    UserAuthorizationModel userAuthorizationModel_tim = new UserAuthorizationModel
                    {
                        Domain = "TimeTicket",
                        isView = false, // UI drives this, if toggle is false dont allow time ticket activity in main app, so trying it in CP
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_tim.Domain, userAuthorizationModel_tim);

                    // Notes
                    UserAuthorizationModel userAuthorizationModel_note = new UserAuthorizationModel
                    {
                        Domain = "LawNote",
                        isView = true, // UI drives this
                        isInsert = true,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_note.Domain, userAuthorizationModel_note);

                    // Matter Ext
                    UserAuthorizationModel userAuthorizationModel_ext = new UserAuthorizationModel
                    {
                        Domain = "MatterExt",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_ext.Domain, userAuthorizationModel_ext);

                    // Law Code
                    UserAuthorizationModel userAuthorizationModel_code = new UserAuthorizationModel
                    {
                        Domain = "LawCode",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_code.Domain, userAuthorizationModel_code);

                    // Law Court
                    UserAuthorizationModel userAuthorizationModel_court = new UserAuthorizationModel
                    {
                        Domain = "LawCourt",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_court.Domain, userAuthorizationModel_court);

                    // Time Ticket Metadata
                    UserAuthorizationModel userAuthorizationModel_ttcategory = new UserAuthorizationModel
                    {
                        Domain = "TimeTicketCategory",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_ttcategory.Domain, userAuthorizationModel_ttcategory);

                    UserAuthorizationModel userAuthorizationModel_ttcode = new UserAuthorizationModel
                    {
                        Domain = "TimeTicketCode",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_ttcode.Domain, userAuthorizationModel_ttcode);

                    UserAuthorizationModel userAuthorizationModel_ttkeeper = new UserAuthorizationModel
                    {
                        Domain = "TimeKeeper",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_ttkeeper.Domain, userAuthorizationModel_ttkeeper);

                    // Setting
                    UserAuthorizationModel userAuthorizationModel_option = new UserAuthorizationModel
                    {
                        Domain = "Setting",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_option.Domain, userAuthorizationModel_option);
                    // Users
                    UserAuthorizationModel userAuthorizationModel_user = new UserAuthorizationModel
                    {
                        Domain = "User",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_user.Domain, userAuthorizationModel_user);

                    // Userclients
                    UserAuthorizationModel userAuthorizationModel_userClient = new UserAuthorizationModel
                    {
                        Domain = "UserClient",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_userClient.Domain, userAuthorizationModel_userClient);

                    // Zip
                    UserAuthorizationModel userAuthorizationModel_Zip = new UserAuthorizationModel
                    {
                        Domain = "Zip",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_Zip.Domain, userAuthorizationModel_Zip);

                    // Company
                    UserAuthorizationModel userAuthorizationModel_company = new UserAuthorizationModel
                    {
                        Domain = "Company",
                        isView = false,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_company.Domain, userAuthorizationModel_company);

                    // Delta
                    UserAuthorizationModel userAuthorizationModel_delta = new UserAuthorizationModel
                    {
                        Domain = "Delta",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_delta.Domain, userAuthorizationModel_delta);

                    // AbacusEmail
                    UserAuthorizationModel userAuthorizationModel_ae = new UserAuthorizationModel
                    {
                        Domain = "AbacusEmail",
                        isView = true,
                        isInsert = true,
                        isUpdate = false,
                        isDelete = false,
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_ae.Domain, userAuthorizationModel_ae);

                    } break;
                // Database users get the same 23 domains with wider rights. Contact gains insert
                // and Document and LawEmail gain update. Event, MatterToContactxRef, TimeTicket
                // and LawNote allow delete. User allows insert and update. AbacusEmail and Company
                // are present with every flag false.
                case "User": {
                    // Dashboard
                    UserAuthorizationModel userAuthorizationModelu_d = new UserAuthorizationModel
                    {
                        Domain = "Dashboard",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_d.Domain, userAuthorizationModelu_d);
                    // Contact
                    UserAuthorizationModel userAuthorizationModelu_c = new UserAuthorizationModel
                    {
                        Domain = "Contact",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_c.Domain, userAuthorizationModelu_c);
                    // Calendar
                    UserAuthorizationModel userAuthorizationModelu_cal = new UserAuthorizationModel
                    {
                        Domain = "Event",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = true
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_cal.Domain, userAuthorizationModelu_cal);
                    // Invoice
                    UserAuthorizationModel userAuthorizationModelu_inv = new UserAuthorizationModel
                    {
                        Domain = "Invoice",
                        isView = true,
                        isInsert = true,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_inv.Domain, userAuthorizationModelu_inv);
                    // Matter
                    UserAuthorizationModel userAuthorizationModelu_m = new UserAuthorizationModel
                    {
                        Domain = "Matter",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_m.Domain, userAuthorizationModelu_m);
                    // MatterToContactxRef
                    UserAuthorizationModel userAuthorizationModelu_mtc = new UserAuthorizationModel
                    {
                        Domain = "MatterToContactxRef",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = true
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_mtc.Domain, userAuthorizationModelu_mtc);
                    // Mail Room
                    UserAuthorizationModel userAuthorizationModelu_doc = new UserAuthorizationModel
                    {
                        Domain = "Document",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_doc.Domain, userAuthorizationModelu_doc);
                    // Law Email
                    UserAuthorizationModel userAuthorizationModelu_email = new UserAuthorizationModel
                    {
                        Domain = "LawEmail",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_email.Domain, userAuthorizationModelu_email);
                    // TimeTicket
                    UserAuthorizationModel userAuthorizationModelu_tim = new UserAuthorizationModel
                    {
                        Domain = "TimeTicket",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = true
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_tim.Domain, userAuthorizationModelu_tim);

                    // Notes
                    UserAuthorizationModel userAuthorizationModelu_note = new UserAuthorizationModel
                    {
                        Domain = "LawNote",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = true
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_note.Domain, userAuthorizationModelu_note);

                    // Matter Ext
                    UserAuthorizationModel userAuthorizationModelu_ext = new UserAuthorizationModel
                    {
                        Domain = "MatterExt",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_ext.Domain, userAuthorizationModelu_ext);

                    // Law Code
                    UserAuthorizationModel userAuthorizationModelu_code = new UserAuthorizationModel
                    {
                        Domain = "LawCode",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_code.Domain, userAuthorizationModelu_code);

                    // Law Court
                    UserAuthorizationModel userAuthorizationModelu_court = new UserAuthorizationModel
                    {
                        Domain = "LawCourt",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_court.Domain, userAuthorizationModelu_court);

                    // Time Ticket Metadata
                    UserAuthorizationModel userAuthorizationModelu_ttcategory = new UserAuthorizationModel
                    {
                        Domain = "TimeTicketCategory",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_ttcategory.Domain, userAuthorizationModelu_ttcategory);

                    UserAuthorizationModel userAuthorizationModelu_ttcode = new UserAuthorizationModel
                    {
                        Domain = "TimeTicketCode",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_ttcode.Domain, userAuthorizationModelu_ttcode);

                    UserAuthorizationModel userAuthorizationModelu_ttkeeper = new UserAuthorizationModel
                    {
                        Domain = "TimeKeeper",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModelu_ttkeeper.Domain, userAuthorizationModelu_ttkeeper);

                    // Setting
                    UserAuthorizationModel userAuthorizationModel_setting = new UserAuthorizationModel
                    {
                        Domain = "Setting",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_setting.Domain, userAuthorizationModel_setting);

                    // Users
                    UserAuthorizationModel userAuthorizationModel_user = new UserAuthorizationModel
                    {
                        Domain = "User",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_user.Domain, userAuthorizationModel_user);

                    // Userclients
                    UserAuthorizationModel userAuthorizationModel_userClient = new UserAuthorizationModel
                    {
                        Domain = "UserClient",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_userClient.Domain, userAuthorizationModel_userClient);

                    // Zip
                    UserAuthorizationModel userAuthorizationModel_Zip = new UserAuthorizationModel
                    {
                        Domain = "Zip",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_Zip.Domain, userAuthorizationModel_Zip);

                    // Company
                    UserAuthorizationModel userAuthorizationModel_company = new UserAuthorizationModel
                    {
                        Domain = "Company",
                        isView = false,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_company.Domain, userAuthorizationModel_company);

                    // Delta
                    UserAuthorizationModel userAuthorizationModel_delta = new UserAuthorizationModel
                    {
                        Domain = "Delta",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_delta.Domain, userAuthorizationModel_delta);

                    //AbacusEmail
                    UserAuthorizationModel userAuthorizationModel_ae = new UserAuthorizationModel
                    {
                        Domain = "AbacusEmail",
                        isView = false,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false,
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_ae.Domain, userAuthorizationModel_ae);
                    } break;
                // The built-in administrator gets four domains: User, Company and Document with
                // view, insert and update, and Delta view only; every other domain has no entry.
                case "ZalsaLixAdmin": {
                    // Users
                    UserAuthorizationModel userAuthorizationModel_s = new UserAuthorizationModel
                    {
                        Domain = "User",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_s.Domain, userAuthorizationModel_s);

                    // Company
                    UserAuthorizationModel userAuthorizationModel_u = new UserAuthorizationModel
                    {
                        Domain = "Company",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_u.Domain, userAuthorizationModel_u);

                    // Document
                    UserAuthorizationModel userAuthorizationModel_doc = new UserAuthorizationModel
                    {
                        Domain = "Document",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_doc.Domain, userAuthorizationModel_doc);

                    // Delta
                    UserAuthorizationModel userAuthorizationModel_delta = new UserAuthorizationModel
                    {
                        Domain = "Delta",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_delta.Domain, userAuthorizationModel_delta);
                    } break;
                default: // no special code for Aurthentication
                    break;
            }
        }

        /// <summary>
        /// This is the table returned to the WhoAmI caller. Its entries are set apart from
        /// ProcessUserAuth and differ from it for "User": User is view-only here, Company is
        /// absent, and ZalsaLixAdmin has only User.
        /// </summary>
        private void ProcessUserAuth_whoami(WhoAmIViewModel whoami)
        {
            // refresh the authorization
            whoami.userAuthorization = new Dictionary<string, UserAuthorizationModel>();

            // The Add calls use literal keys equal to each entry's Domain, so lookups match those
            // in ProcessUserAuth.
            switch (whoami.webuser.calcUserType)
            {
                // Entries and flags match the UserClient case of ProcessUserAuth, except that
                // Company has no entry.
                case "UserClient": {
                    // Dashboard
                    UserAuthorizationModel userAuthorizationModel_d = new UserAuthorizationModel
                    {
                        Domain = "Dashboard",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Dashboard", userAuthorizationModel_d);
                    // Contact
                    UserAuthorizationModel userAuthorizationModel_c = new UserAuthorizationModel
                    {
                        Domain = "Contact",
                        isView = true,
                        isInsert = false,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Contact", userAuthorizationModel_c);
                    // Calendar
                    UserAuthorizationModel userAuthorizationModel_cal = new UserAuthorizationModel
                    {
                        Domain = "Event",
                        isView = true,
                        isInsert = true,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Event", userAuthorizationModel_cal);
                    // Invoice
                    UserAuthorizationModel userAuthorizationModel_inv = new UserAuthorizationModel
                    {
                        Domain = "Invoice",
                        isView = true,
                        isInsert = true,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Invoice", userAuthorizationModel_inv);
                    // Matter
                    UserAuthorizationModel userAuthorizationModel_m = new UserAuthorizationModel
                    {
                        Domain = "Matter",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Matter", userAuthorizationModel_m);
                    // MatterToContactxRef
                    UserAuthorizationModel userAuthorizationModel_mtc = new UserAuthorizationModel
                    {
                        Domain = "MatterToContactxRef",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = true
                    };
                    whoami.userAuthorization.Add("MatterToContactxRef", userAuthorizationModel_mtc);
                    // Mail Room
                    UserAuthorizationModel userAuthorizationModel_doc = new UserAuthorizationModel
                    {
                        Domain = "Document",
                        isView = true,
                        isInsert = true,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Document", userAuthorizationModel_doc);
                    // Mail Room
                    UserAuthorizationModel userAuthorizationModel_email = new UserAuthorizationModel
                    {
                        Domain = "LawEmail",
                        isView = false,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("LawEmail", userAuthorizationModel_email);
                    // TimeTicket
                    UserAuthorizationModel userAuthorizationModel_tim = new UserAuthorizationModel
                    {
                        Domain = "TimeTicket",
                        isView = false, // ui driven when true, false business rule here since mostly clients don't have this
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("TimeTicket", userAuthorizationModel_tim);

                    // Notes
                    UserAuthorizationModel userAuthorizationModel_note = new UserAuthorizationModel
                    {
                        Domain = "LawNote",
                        isView = true,
                        isInsert = true,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("LawNote", userAuthorizationModel_note);

                    // Matter Ext
                    UserAuthorizationModel userAuthorizationModel_ext = new UserAuthorizationModel
                    {
                        Domain = "MatterExt",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("MatterExt", userAuthorizationModel_ext);

                    // Law Code
                    UserAuthorizationModel userAuthorizationModel_code = new UserAuthorizationModel
                    {
                        Domain = "LawCode",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("LawCode", userAuthorizationModel_code);

                    // Law Court
                    UserAuthorizationModel userAuthorizationModel_court = new UserAuthorizationModel
                    {
                        Domain = "LawCourt",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("LawCourt", userAuthorizationModel_court);

                    // Time Ticket Metadata
                    UserAuthorizationModel userAuthorizationModel_ttcategory = new UserAuthorizationModel
                    {
                        Domain = "TimeTicketCategory",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("TimeTicketCategory", userAuthorizationModel_ttcategory);

                    UserAuthorizationModel userAuthorizationModel_ttcode = new UserAuthorizationModel
                    {
                        Domain = "TimeTicketCode",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("TimeTicketCode", userAuthorizationModel_ttcode);

                    UserAuthorizationModel userAuthorizationModel_ttkeeper = new UserAuthorizationModel
                    {
                        Domain = "TimeKeeper",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("TimeKeeper", userAuthorizationModel_ttkeeper);

                    // Setting
                    UserAuthorizationModel userAuthorizationModel_option = new UserAuthorizationModel
                    {
                        Domain = "Setting",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Setting", userAuthorizationModel_option);

                    // Users
                    UserAuthorizationModel userAuthorizationModel_user = new UserAuthorizationModel
                    {
                        Domain = "User",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("User", userAuthorizationModel_user);

                    // Userclients
                    UserAuthorizationModel userAuthorizationModel_userClient = new UserAuthorizationModel
                    {
                        Domain = "UserClient",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("UserClient", userAuthorizationModel_userClient);

                    // Zip
                    UserAuthorizationModel userAuthorizationModel_Zip = new UserAuthorizationModel
                    {
                        Domain = "Zip",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Zip", userAuthorizationModel_Zip);

                    // Delta
                    UserAuthorizationModel userAuthorizationModel_delta = new UserAuthorizationModel
                    {
                        Domain = "Delta",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Delta", userAuthorizationModel_delta);

                    //AbacusEmail
                    UserAuthorizationModel userAuthorizationModel_ae = new UserAuthorizationModel
                    {
                        Domain = "AbacusEmail",
                        isView = true,
                        isInsert = true,
                        isUpdate = false,
                        isDelete = false,
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_ae.Domain, userAuthorizationModel_ae);
                    } break;
                // Apart from User and Company, every flag here matches the User case of
                // ProcessUserAuth.
                case "User": {
                    // Dashboard
                    UserAuthorizationModel userAuthorizationModelu_d = new UserAuthorizationModel
                    {
                        Domain = "Dashboard",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Dashboard", userAuthorizationModelu_d);
                    // Contact
                    UserAuthorizationModel userAuthorizationModelu_c = new UserAuthorizationModel
                    {
                        Domain = "Contact",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Contact", userAuthorizationModelu_c);
                    // Calendar
                    UserAuthorizationModel userAuthorizationModelu_cal = new UserAuthorizationModel
                    {
                        Domain = "Event",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = true
                    };
                    whoami.userAuthorization.Add("Event", userAuthorizationModelu_cal);
                    // Invoice
                    UserAuthorizationModel userAuthorizationModelu_inv = new UserAuthorizationModel
                    {
                        Domain = "Invoice",
                        isView = true,
                        isInsert = true,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Invoice", userAuthorizationModelu_inv);
                    // Matter
                    UserAuthorizationModel userAuthorizationModelu_m = new UserAuthorizationModel
                    {
                        Domain = "Matter",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Matter", userAuthorizationModelu_m);
                    // MatterToContactxRef
                    UserAuthorizationModel userAuthorizationModelu_mtc = new UserAuthorizationModel
                    {
                        Domain = "MatterToContactxRef",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = true
                    };
                    whoami.userAuthorization.Add("MatterToContactxRef", userAuthorizationModelu_mtc);
                    // Mail Room
                    UserAuthorizationModel userAuthorizationModelu_doc = new UserAuthorizationModel
                    {
                        Domain = "Document",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Document", userAuthorizationModelu_doc);
                    // Email
                    UserAuthorizationModel userAuthorizationModelu_email = new UserAuthorizationModel
                    {
                        Domain = "LawEmail",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("LawEmail", userAuthorizationModelu_email);
                    // TimeTicket
                    UserAuthorizationModel userAuthorizationModelu_tim = new UserAuthorizationModel
                    {
                        Domain = "TimeTicket",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = true
                    };
                    whoami.userAuthorization.Add("TimeTicket", userAuthorizationModelu_tim);
                    // Notes
                    UserAuthorizationModel userAuthorizationModelu_note = new UserAuthorizationModel
                    {
                        Domain = "LawNote",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = true
                    };
                    whoami.userAuthorization.Add("LawNote", userAuthorizationModelu_note);

                    // Matter Ext
                    UserAuthorizationModel userAuthorizationModelu_ext = new UserAuthorizationModel
                    {
                        Domain = "MatterExt",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("MatterExt", userAuthorizationModelu_ext);

                    // Law Code
                    UserAuthorizationModel userAuthorizationModelu_code = new UserAuthorizationModel
                    {
                        Domain = "LawCode",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("LawCode", userAuthorizationModelu_code);

                    // Law Court
                    UserAuthorizationModel userAuthorizationModelu_court = new UserAuthorizationModel
                    {
                        Domain = "LawCourt",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("LawCourt", userAuthorizationModelu_court);

                    // Time Ticket Metadata
                    UserAuthorizationModel userAuthorizationModelu_ttcategory = new UserAuthorizationModel
                    {
                        Domain = "TimeTicketCategory",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("TimeTicketCategory", userAuthorizationModelu_ttcategory);

                    UserAuthorizationModel userAuthorizationModelu_ttcode = new UserAuthorizationModel
                    {
                        Domain = "TimeTicketCode",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("TimeTicketCode", userAuthorizationModelu_ttcode);

                    UserAuthorizationModel userAuthorizationModelu_ttkeeper = new UserAuthorizationModel
                    {
                        Domain = "TimeKeeper",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("TimeKeeper", userAuthorizationModelu_ttkeeper);

                    // Setting
                    UserAuthorizationModel userAuthorizationModel_setting = new UserAuthorizationModel
                    {
                        Domain = "Setting",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Setting", userAuthorizationModel_setting);

                    // Users
                    UserAuthorizationModel userAuthorizationModel_user = new UserAuthorizationModel
                    {
                        Domain = "User",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("User", userAuthorizationModel_user);

                    // Userclients
                    UserAuthorizationModel userAuthorizationModel_userClient = new UserAuthorizationModel
                    {
                        Domain = "UserClient",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("UserClient", userAuthorizationModel_userClient);

                    // Zip
                    UserAuthorizationModel userAuthorizationModel_Zip = new UserAuthorizationModel
                    {
                        Domain = "Zip",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Zip", userAuthorizationModel_Zip);

                    //AbacusEmail
                    UserAuthorizationModel userAuthorizationModel_ae = new UserAuthorizationModel
                    {
                        Domain = "AbacusEmail",
                        isView = false,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false,
                    };
                    whoami.userAuthorization.Add(userAuthorizationModel_ae.Domain, userAuthorizationModel_ae);

                    // Delta
                    UserAuthorizationModel userAuthorizationModel_delta = new UserAuthorizationModel
                    {
                        Domain = "Delta",
                        isView = true,
                        isInsert = false,
                        isUpdate = false,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("Delta", userAuthorizationModel_delta);

                    } break;
                case "ZalsaLixAdmin": {
                    // Users
                    UserAuthorizationModel userAuthorizationModel_s = new UserAuthorizationModel
                    {
                        Domain = "User",
                        isView = true,
                        isInsert = true,
                        isUpdate = true,
                        isDelete = false
                    };
                    whoami.userAuthorization.Add("User", userAuthorizationModel_s);
                    } break;
                default: // no special code for Aurthentication
                    break;
            }
        }
        /// <summary>
        /// Applies per-firm client-portal switches from the WEBAPI / ClientSetupSettings options to
        /// a "UserClient" permission table; other user types are left untouched. Each switch is
        /// read by settingName with the first match winning. A present value sets its flag true
        /// only when it is exactly "1" and false for anything else; an absent setting keeps the
        /// ProcessUserAuth default. The table must already hold Matter, Event, LawNote, Document,
        /// Invoice and Contact, or the indexer throws KeyNotFoundException.
        /// </summary>
        public void ProcessZalsaLixSecurity(UserViewModel uvm)
        {
            if (uvm.user.calcUserType == "UserClient")
            {
                IManageUserOption managezalsalixSecurity = new ManageUserOption();

                List<UserOptionModel> recordZalsaLixSecurity = managezalsalixSecurity.GetApplicationSettingsByAppAndSection(uvm, "WEBAPI", "ClientSetupSettings");

                string s = recordZalsaLixSecurity.Where(y => y.settingName == "ViewMatters").Select(y => y.settingValue).FirstOrDefault();
                // Example: ViewMatters "0" turns Matter.isView off, while a missing ViewMatters
                // keeps the default true.
                if (s != null) uvm.userAuthorization["Matter"].isView = s == "1";

                s = recordZalsaLixSecurity.Where(y => y.settingName == "ViewEvents").Select(y => y.settingValue).FirstOrDefault();
                if (s != null) uvm.userAuthorization["Event"].isView = s == "1";

                // The Edit switches control isInsert, not isUpdate, for events, notes and
                // documents.
                s = recordZalsaLixSecurity.Where(y => y.settingName == "EditEvents").Select(y => y.settingValue).FirstOrDefault();
                if (s != null) uvm.userAuthorization["Event"].isInsert = s == "1";

                s = recordZalsaLixSecurity.Where(y => y.settingName == "ViewNotes").Select(y => y.settingValue).FirstOrDefault();
                if (s != null) uvm.userAuthorization["LawNote"].isView = s == "1";

                s = recordZalsaLixSecurity.Where(y => y.settingName == "EditNotes").Select(y => y.settingValue).FirstOrDefault();
                if (s != null) uvm.userAuthorization["LawNote"].isInsert = s == "1";

                s = recordZalsaLixSecurity.Where(y => y.settingName == "ViewDocs").Select(y => y.settingValue).FirstOrDefault();
                if (s != null) uvm.userAuthorization["Document"].isView = s == "1";

                s = recordZalsaLixSecurity.Where(y => y.settingName == "EditDocs").Select(y => y.settingValue).FirstOrDefault();
                if (s != null) uvm.userAuthorization["Document"].isInsert = s == "1";

                s = recordZalsaLixSecurity.Where(y => y.settingName == "ViewBills").Select(y => y.settingValue).FirstOrDefault();
                if (s != null) uvm.userAuthorization["Invoice"].isView = s == "1";

                s = recordZalsaLixSecurity.Where(y => y.settingName == "UsersUpdateContactInfo").Select(y => y.settingValue).FirstOrDefault();
                // UsersUpdateContactInfo is the only switch that sets an isUpdate flag.
                if (s != null) uvm.userAuthorization["Contact"].isUpdate = s == "1";
            }
        }
    }
}
