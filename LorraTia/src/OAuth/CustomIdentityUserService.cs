/*
 * Handles IdentityServer3 local (username and password) sign-in and the profile and active checks
 * that follow it. AuthenticateLocalAsync turns the sign-in message's acr values into a dictionary.
 * It then either checks one of four fixed API client accounts directly or, for every other client,
 * takes a general path: validate the database and company acr values, resolve a company by the
 * deploymentMethod setting, check the password and any client-specific access rules. It stores the
 * outcome in context.AuthenticateResult. Each success attaches claims built by one of the
 * GetClaimsFor methods, every value passed through Null2String and Enc. GetProfileDataAsync later
 * issues those same subject claims, and IsActiveAsync reports a subject active whenever it has a
 * subject id.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Common.Models.UserInfo;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.UserClient.Service;
using IdentityServer3.Core;
using IdentityServer3.Core.Extensions;
using IdentityServer3.Core.Models;
using IdentityServer3.Core.Services;
using IdentityServer3.Core.Services.Default;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
namespace LorraTia.OAuth
{
    /// <summary>
    /// User service whose overrides the identity server calls: AuthenticateLocalAsync for each
    /// username and password sign-in, then GetProfileDataAsync and IsActiveAsync for the subject
    /// that sign-in produced.
    /// </summary>
    public class CustomIdentityUserService : UserServiceBase
    {
        /// <summary>
        /// Shared logger singleton; nearly every step of authentication writes a Debug entry
        /// through it, tagged with the user name being authenticated or with the fixed name used
        /// for system messages.
        /// </summary>
        LorraTia.Common.Logger log = LorraTia.Common.Logger.Instance;
        private IManageUsers manageUsers = new ManageUsers();
        private IManageUserClientClientPortalViewModel manageUserClientClientPortalViewModel = new ManageUserClientClientPortalViewModel();
        /// <summary>
        /// Settings singleton; only its deploymentMethod entry is read here, once per general-path
        /// sign-in.
        /// </summary>
        private LorraTia.Common.AppSettingsStore store = LorraTia.Common.AppSettingsStore.Instance;
        
        public CustomIdentityUserService()
        {
        }

        /// <summary>
        /// Always completes synchronously and reports its outcome only through
        /// context.AuthenticateResult: an error-message result on failure, a subject, name and
        /// claims result on success. Clients are routed by exact, case-sensitive comparison of the
        /// client id. The four fixed API client branches return before any database or company
        /// validation, and every other client id, including an unknown one, takes the general path.
        /// </summary>
        public override Task AuthenticateLocalAsync(LocalAuthenticationContext context)
        {
            // Inside this method this local hides the manageUsers field of the same name, so every
            // manageUsers call below goes to this ManageUserViewModels instance, not to the
            // ManageUsers field.
            IManageUserViewModels manageUsers = new ManageUserViewModels();
            // Starts as an empty object so that, when deploymentMethod is neither 0 nor 1, the
            // user view model still gets a non-null company; the deployment branches replace it.
            WebUserCompany webUserCompany = new WebUserCompany();
            // Filled only inside the deployment branches and handed to the password check; for any
            // other deployment value it stays empty.
            CompanyInfo companyInfo = new CompanyInfo();
            // Any exception inside, such as a missing acr key or an unparsable number, is logged,
            // turned into a generic error result and then rethrown.
            try
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth Attempting to Authenticate User async"), username = context.UserName });

                //  convert the acr values coming over from the client into KVP
                Dictionary<string, string> acrValues = GetAcrValues(context.SignInMessage.AcrValues);

                //  get the clientId off the context
                string clientId = context.SignInMessage.ClientId;

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth Client Id {0}", clientId), username = context.UserName });
                // The client id alone selects this branch; the user name is checked inside
                // IsZalsaLixClientAuthenticated, so a wrong name yields an error result here
                // rather than falling through to the general path.
                if (clientId == "zalsalixapiclient")
                {
                    string errmsg = "";

                    // On failure errmsg holds the reason built by the checker, and it is carried
                    // into the error result below.
                    if (!IsZalsaLixClientAuthenticated(context, out errmsg))
                    {
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth found hostname was invalid. {0}", errmsg), username = context.UserName });
                        // The string-only AuthenticateResult constructor marks the sign-in as
                        // failed and carries this message back to the client.
                        context.AuthenticateResult = new AuthenticateResult(string.Format("Authentication Error. {0}", errmsg));
                        return Task.FromResult(0);
                    }

                    // The claims below index acrValues directly, so this client must still send
                    // enviro, connxto, path, companyid, company and the db keys; a missing one
                    // throws KeyNotFoundException and ends in the catch block. Success uses the
                    // user name as both subject id and display name.
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth Authenticated!"), username = context.UserName });


                    //  get the claims for an zalsalix client
                    List<Claim> claims = GetClaimsForZalsaLix(acrValues);

                    //  set the claims into the authenticate result
                    context.AuthenticateResult = new AuthenticateResult(context.UserName, context.UserName, claims);

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Security checked!", username = "OAUTH System" });
                    return Task.FromResult(0);
                }
                else if (clientId == "professionalservicesapiclient" && context.UserName == "ProServe")
                {
                    // Reached only when the client id matches and the user name is exactly
                    // ProServe; with the same client id but any other user name, control falls to
                    // the general path and is authenticated like an ordinary user.
                    string errmsg = "";

                    // The user name test inside the checker cannot fail here because the routing
                    // already matched it, so only the password decides.
                    if (!IsProServeClientAuthenticated(context, out errmsg))
                    {
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth found hostname was invalid. {0}", errmsg), username = context.UserName });
                        context.AuthenticateResult = new AuthenticateResult(string.Format("Authentication Error. {0}", errmsg));
                        return Task.FromResult(0);
                    }

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth Authenticated!"), username = context.UserName });


                    //  get the claims for this client
                    List<Claim> claims = GetClaimsForProServe(acrValues);

                    //  set the claims into the authenticate result
                    context.AuthenticateResult = new AuthenticateResult(context.UserName, context.UserName, claims);

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Security checked!", username = "OAUTH System" });
                    return Task.FromResult(0);
                }
                else if (clientId == "officeoftheattorneygeneralapiclient")
                {
                    // Unlike the ProServe and JALNOBEX branches, the user name is not part of the
                    // routing condition; IsOfficeOfTheAttorneyGeneralClientAuthenticated requires
                    // it to be SELRATEC and refuses any other name.
                    string errmsg = "";

                    if (!IsOfficeOfTheAttorneyGeneralClientAuthenticated(context, out errmsg))
                    {
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth found hostname was invalid. {0}", errmsg), username = context.UserName });
                        context.AuthenticateResult = new AuthenticateResult(string.Format("Authentication Error. {0}", errmsg));
                        return Task.FromResult(0);
                    }

                    // Claims come from GetClaimsForSELRATEC, which fixes the identity claims and
                    // copies the connection claims from acrValues under the same must-exist rule.
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth Authenticated!"), username = context.UserName });


                    //  get the claims for this client
                    List<Claim> claims = GetClaimsForSELRATEC(acrValues);

                    //  set the claims into the authenticate result
                    context.AuthenticateResult = new AuthenticateResult(context.UserName, context.UserName, claims);

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Security checked!", username = "OAUTH System" });
                    return Task.FromResult(0);
                }
                else if (clientId == "departmentofconsumerandregulatoryaffairsapiclient" && context.UserName == "JALNOBEX")
                {
                    // As with ProServe, a different user name under this client id drops into the
                    // general path instead of failing here.
                    string errmsg = "";

                    if (!IsDepartmentOfConsumerAndRegulatoryAffairsClientAuthenticated(context, out errmsg))
                    {
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth found hostname was invalid. {0}", errmsg), username = context.UserName });
                        context.AuthenticateResult = new AuthenticateResult(string.Format("Authentication Error. {0}", errmsg));
                        return Task.FromResult(0);
                    }

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth Authenticated!"), username = context.UserName });


                    //  get the claims for this client
                    List<Claim> claims = GetClaimsForJALNOBEX(acrValues);

                    //  set the claims into the authenticate result
                    context.AuthenticateResult = new AuthenticateResult(context.UserName, context.UserName, claims);

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Security checked!", username = "OAUTH System" });
                    return Task.FromResult(0);
                }
                else
                {
                    // General path: ordinary users, plus every client id not matched above.
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Check acrValues (Postgres)", username = context.UserName });


                    // All five db keys must be present even for non-Postgres databases; the first
                    // missing one ends the request with its own message, checked in the order
                    // ispostgres, dbname, dbhost, dbschema, dbport.
                    if (!acrValues.ContainsKey("ispostgres"))
                    {
                        context.AuthenticateResult = new AuthenticateResult("Authentication Error. IsPostgres flag is missing.  For on prem, it is in the ixtevex.client config, for APC, it is in the AL Relay. ");
                        return Task.FromResult(0);
                    }
                    if (!acrValues.ContainsKey("dbname"))
                    {
                        context.AuthenticateResult = new AuthenticateResult("Authentication Error. DB Name is missing.  For on prem, it is in the ixtevex.client config, for APC, it is in the AL Relay. ");
                        return Task.FromResult(0);
                    }
                    if (!acrValues.ContainsKey("dbhost"))
                    {
                        context.AuthenticateResult = new AuthenticateResult("Authentication Error. DB Host is missing.  For on prem, it is in the ixtevex.client config, for APC, it is in the AL Relay. ");
                        return Task.FromResult(0);
                    }
                    if (!acrValues.ContainsKey("dbschema"))
                    {
                        context.AuthenticateResult = new AuthenticateResult("Authentication Error. DB Schema is missing.  For on prem, it is in the ixtevex.client config, for APC, it is in the AL Relay. ");
                        return Task.FromResult(0);
                    }
                    if (!acrValues.ContainsKey("dbport"))
                    {
                        context.AuthenticateResult = new AuthenticateResult("Authentication Error. DB Port is missing.  For on prem, it is in the ixtevex.client config, for APC, it is in the AL Relay. ");
                        return Task.FromResult(0);
                    }

                    // Convert.ToBoolean accepts only true or false, ignoring case; a value such as
                    // 1 or yes throws FormatException, which the catch block logs and rethrows.
                    // The blank checks below run only when the flag is true.
                    if (Convert.ToBoolean(acrValues["ispostgres"]))
                    {
                        // A value of only spaces counts as blank, so for example dbport sent as a
                        // single space is refused; with ispostgres false the same four values may
                        // be blank, since only their presence was checked above.
                        if (string.IsNullOrWhiteSpace(acrValues["dbname"]))
                        {
                            context.AuthenticateResult = new AuthenticateResult("Authentication Error. DB set as Postgres, but DB Name is blank.  For on prem, it is in the ixtevex.client config, for APC, it is in the AL Relay. ");
                            return Task.FromResult(0);
                        }
                        if (string.IsNullOrWhiteSpace(acrValues["dbhost"]))
                        {
                            context.AuthenticateResult = new AuthenticateResult("Authentication Error.  DB set as Postgres, but DB Host is blank.  For on prem, it is in the ixtevex.client config, for APC, it is in the AL Relay. ");
                            return Task.FromResult(0);
                        }
                        if (string.IsNullOrWhiteSpace(acrValues["dbschema"]))
                        {
                            context.AuthenticateResult = new AuthenticateResult("Authentication Error.  DB set as Postgres, but DB Schema is blank.  For on prem, it is in the ixtevex.client config, for APC, it is in the AL Relay. ");
                            return Task.FromResult(0);
                        }
                        if (string.IsNullOrWhiteSpace(acrValues["dbport"]))
                        {
                            context.AuthenticateResult = new AuthenticateResult("Authentication Error.  DB set as Postgres, but DB Port is blank.  For on prem, it is in the ixtevex.client config, for APC, it is in the AL Relay. ");
                            return Task.FromResult(0);
                        }
                    }

                    // Without a company key the request fails in the else branch below with the
                    // Company Info not sent message.
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Check acrValues (Company)", username = context.UserName });
                    //  if the acr values are valid (that is have a company)
                    if (acrValues.ContainsKey("company"))
                    {
                        // Only an exactly empty company is refused here; a value made of spaces
                        // passes and is used as the lookup key.
                        if (acrValues["company"] == "")
                        {
                            context.AuthenticateResult = new AuthenticateResult("Authentication Error. Company Info is invalid. ");
                            return Task.FromResult(0);
                        }

                        int deployment;
                        // TryParse leaves deployment at 0 when the setting is missing or not a
                        // number, so for example an unset value or abc takes the company mapping
                        // branch; values other than 0 and 1 take neither branch.
                        bool isInt = Int32.TryParse(store.GetSetting("deploymentMethod"), out deployment);
                        // Logs the parsed value, which reads 0 both for a setting of 0 and for an
                        // unreadable one.
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth deploymentMethod {0}", deployment), username = context.UserName });
                        if (deployment == 0)
                        {
                            // Deployment 0 resolves the company through ManageUserCompanyPathMap
                            // from the company name alone, and a null result ends the request with
                            // the name that was sent.
                            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Attempting to pull company mapping.", username = context.UserName });
                            //  get the db path for the company
                            webUserCompany = ManageUserCompanyPathMap.GetCompanyPath(acrValues["company"]);

                            //  if the db path is null then tell teh client
                            if (webUserCompany == null)
                            {
                                context.AuthenticateResult = new AuthenticateResult(string.Format("Authentication Error. No company mapping found. {0}", acrValues["company"]));
                                return Task.FromResult(0);
                            }

                            //  otherwise set it up
                            companyInfo.CompanyId = webUserCompany.companyID;
                            // Only id, host name and database path are copied in this branch; the
                            // Postgres connection fields of companyInfo stay unset.
                            companyInfo.CompanyName = webUserCompany.companyHostName;
                            companyInfo.dbPath = webUserCompany.dbPath;
                        }
                        else if (deployment == 1)
                        {
                            // Deployment 1 builds the company entirely from acr values and passes
                            // it to the two-argument GetCompanyPath, whose result replaces
                            // webUserCompany.
                            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth following DeploymentMethod.APC code path", username = context.UserName });
                            // Serialize the acrValues, log it
                            string acrValuesJson = JsonConvert.SerializeObject(acrValues);
                            // The serialized dictionary holds every acr value the client sent, and
                            // all of it is written to the debug log.
                            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth acr values: {0}", acrValuesJson), username = context.UserName });
                            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth required acr values: company,companyid,connxto,path,dbname,dbhost,dbport,dbschema,ispostgres"), username = context.UserName });

                            // set up webusercompany from acr values
                            WebUserCompany webUsrCompany = new WebUserCompany();
                            // companyid, connxto and path were not checked earlier, so a missing
                            // key here throws KeyNotFoundException into the catch block.
                            webUsrCompany.companyHostName = acrValues["company"];
                            webUsrCompany.companyID = acrValues["companyid"];
                            // Int32.Parse throws FormatException for a non-numeric timeout and
                            // OverflowException for one outside the int range, for example
                            // 3000000000.
                            webUsrCompany.connectionTimeout = Int32.Parse(acrValues["connxto"]);
                            webUsrCompany.dbPath = acrValues["path"];
                            webUsrCompany.dbname = acrValues["dbname"];
                            webUsrCompany.dbhost = acrValues["dbhost"];
                            webUsrCompany.dbport = acrValues["dbport"];
                            webUsrCompany.dbschema = acrValues["dbschema"];
                            // This conversion cannot fail here, since the same string already
                            // passed Convert.ToBoolean above.
                            webUsrCompany.ispostgres = Convert.ToBoolean(acrValues["ispostgres"]);

                            //  get the db path for the company
                            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth following DeploymentMethod.APC code path, GetCompanyPath", username = context.UserName });
                            webUserCompany = ManageUserCompanyPathMap.GetCompanyPath(acrValues["company"], webUsrCompany);

                            // Unlike the deployment 0 branch, all Postgres connection fields are
                            // copied, taken from the object GetCompanyPath returned rather than
                            // from acrValues directly.
                            companyInfo.CompanyId = webUserCompany.companyID;
                            companyInfo.CompanyName = webUserCompany.companyHostName;
                            companyInfo.dbPath = webUserCompany.dbPath;
                            companyInfo.dbname = webUserCompany.dbname;
                            companyInfo.dbhost = webUserCompany.dbhost;
                            companyInfo.dbport = webUserCompany.dbport;
                            companyInfo.dbschema = webUserCompany.dbschema;
                            companyInfo.ispostgres = webUserCompany.ispostgres;
                        }
                    }
                    else
                    {
                        // Reached when no company key was sent at all.
                        context.AuthenticateResult = new AuthenticateResult("Authentication Error. Company Info not sent. ");
                        return Task.FromResult(0);
                    }

                    // Request model carrying only the user id and the resolved company; the
                    // password checks below receive it and return the model used from then on.
                    var uvm = new UserViewModel();
                    var user = new WebUser();
                    user.webUserID = context.UserName;
                    uvm.user = user;
                    uvm.userCompany = webUserCompany;
                    // requestUvm keeps a reference to this first object, so the portal and mobile
                    // access checks below see it even after uvm is reassigned to whatever the
                    // password check returns.
                    UserViewModel requestUvm = uvm;


                    // Holds the reason from the last check that reported one, and supplies the
                    // final error message when the password check returns null.
                    string error = "";

                    //  Look for a special user
                    if (uvm.user.webUserID == "mailer@vendor.example")
                    {
                        // The special mailer account id is accepted when the password equals a
                        // fixed value; with any other password it is not refused here but
                        // continues to the normal password check below.
                        if (context.Password == "<MAILER_USER_PASSWORD>")
                        {
                            // emailUser is the same object as uvm and requestUvm, so marking it
                            // active changes all three. This account skips the database password
                            // check, the access checks and the customer id check.
                            UserViewModel emailUser = uvm;
                            emailUser.user.active = true;
                            // The claims below read the acr values and user fields, not
                            // userCompany.
                            emailUser.userCompany = webUserCompany;

                            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Authenticated Email User!", username = context.UserName });

                            //  get the claims for this user
                            List<Claim> emailUserClaims = GetClaimsForUser(emailUser, acrValues);

                            //  set the claims into the authenticate result
                            context.AuthenticateResult = new AuthenticateResult(emailUser.user.webUserID, emailUser.user.webUserID, emailUserClaims);

                            return Task.FromResult(0);
                        }
                    }

                    //  if it is an api client, just get the user
                    if (clientId == "localonpreminstallotxapiclient")
                    {
                        // Client localonpreminstallotxapiclient validates through
                        // CheckPassword_FromConfig instead of CheckPassword; a null result means
                        // the credentials failed, and control then reaches the final else branch
                        // with the reason in error.
                        uvm = manageUsers.CheckPassword_FromConfig(uvm, companyInfo, context.Password, out error);

                        if (uvm != null)
                        {
                            // An inactive user is refused here with its own message, before the
                            // combined test below.
                            if (uvm.user.active == false)
                            {
                                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth found user is flagged inactive. ", username = context.UserName });
                                context.AuthenticateResult = new AuthenticateResult(string.Format("Authentication Error. OAuth found user is flagged inactive. "));
                                return Task.FromResult(0);
                            }
                        }
                    }
                    else
                    {
                        //  get me the user and check the password
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth check password.", username = context.UserName });
                        // Every other client id takes this check, including the fixed API client
                        // ids that fell through on a different user name, using the companyInfo
                        // resolved above.
                        uvm = manageUsers.CheckPassword(uvm, companyInfo, context.Password, out error);

                        if (uvm != null)
                        {
                            if (uvm.user.active == false)
                            {
                                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth found user is flagged inactive. ", username = context.UserName });
                                context.AuthenticateResult = new AuthenticateResult(string.Format("Authentication Error. OAuth found user is flagged inactive. "));
                                return Task.FromResult(0);
                            }
                        }

                    }

                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth check user is valid.", username = context.UserName });

                    // After the checks above uvm is either null or active, so this test in effect
                    // separates a failed password check from a success.
                    if (uvm != null && uvm.user.active == true)
                    {
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth authenticated user name and password", username = context.UserName });

                        // The next step puts the company back on the object returned by the
                        // password check, which may differ from the request object, so
                        // CheckHostName and CheckCustomerId receive it.
                        error = "";

                        //  set the userCompany
                        uvm.userCompany = webUserCompany;

                        // if we got the user, check the client portal access
                        if (clientId == "angularwebapiclient")
                        {
                            // Web portal clients must first pass client portal access, checked on
                            // the original request object, and then the host name check, run on
                            // the returned object; the first refusal ends the request with the
                            // checker's reason.
                            bool allowAccess = manageUsers.CheckClientPortalAccess(requestUvm, out error);

                            if (allowAccess == false)
                            {
                                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth found Client Portal Access was denied. {0}", error), username = context.UserName });
                                context.AuthenticateResult = new AuthenticateResult(string.Format("Authentication Error. {0}", error));
                                return Task.FromResult(0);
                            }

                            bool hostNameAllowed = manageUsers.CheckHostName(uvm, out error);

                            if (hostNameAllowed == false)
                            {
                                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth found hostname was invalid. {0}", error), username = context.UserName });
                                context.AuthenticateResult = new AuthenticateResult(string.Format("Authentication Error. {0}", error));
                                return Task.FromResult(0);
                            }

                        } 
                        
                        //if it is mobile, check mobile portal access
                        else if (clientId == "mobileclient")
                        {

                            // Mobile clients need mobile access instead; any other client id skips
                            // both access checks and goes straight to the customer id check.
                            bool allowAccess = manageUsers.CheckMobileAccess(requestUvm, out error);

                            if (allowAccess == false)
                            {
                                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth found Mobile Access was denied. {0}", error), username = context.UserName });
                                context.AuthenticateResult = new AuthenticateResult(string.Format("Authentication Error. {0}", error));
                                return Task.FromResult(0);
                            }
                        }

                        //check the customer id, if it isn't valid, error out

                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth CheckCustomerId.", username = context.UserName });
                        // Applies to every client that reached this point with a successful
                        // password check, whatever its client id.
                        bool allowCustomerIDAccess = manageUsers.CheckCustomerId(uvm, out error);
                        if (allowCustomerIDAccess == false)
                        {
                            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("OAuth found customer id was invalid. {0}", error), username = context.UserName });
                            context.AuthenticateResult = new AuthenticateResult(string.Format("Authentication Error. {0}", error));
                            return Task.FromResult(0);
                        }

                        //  seems we are ok so, finish up
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Authenticated!", username = context.UserName });


                        //  get the claims for this user
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "Checking claims", username = context.UserName });
                        // Claims combine the user's own profile fields with the acr values; enviro
                        // is read there without any earlier presence check, so a request lacking
                        // it throws and ends in the catch block.
                        List<Claim> claims = GetClaimsForUser(uvm, acrValues);

                        //  set the claims into the authenticate result
                        context.AuthenticateResult = new AuthenticateResult(uvm.user.webUserID, uvm.user.webUserID, claims);
                    }
                    else
                    {
                        // A null result from the password check lands here, and the message
                        // carries the reason that check returned.
                        log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = string.Format("Authentication Error. {0}", error), username = context.UserName });
                        context.AuthenticateResult = new AuthenticateResult(string.Format("Authentication Error. {0} ", error));
                        return Task.FromResult(0);
                    }

                }

            }
            catch (Exception ex)
            {
                // Logged at Error level with the exception attached, under the system user name
                // rather than the user being authenticated.
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, message = string.Format("ERROR: OAuth could not get the user info!"), username = "OAUTH System", ex = ex });
                // Generic message; the exception details go only to the log.
                context.AuthenticateResult = new AuthenticateResult("Authentication Error. Could not retrieve user info. ");
                // The rethrow happens before any Task is returned, so the exception reaches the
                // caller directly instead of as a faulted task, and the error result set just
                // above stays on the context.
                throw;
            }

            // Reached only after a successful general-path sign-in; every other outcome returned
            // earlier.
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Security checked!", username = "OAUTH System" });
            return Task.FromResult(0);

        }

        /// <summary>
        /// Tests the user name first, so a wrong name gets the name-specific message and the
        /// password is compared only for the expected name. Both comparisons are exact and
        /// case-sensitive, and errmsg is empty on success.
        /// </summary>
        private bool IsZalsaLixClientAuthenticated(LocalAuthenticationContext context, out string errmsg)
        {
            errmsg = "";

            if (context.UserName != "ZalsaLix")
            {
                errmsg = string.Format("Error: OAuth could not authenticate {0} application.  User name is invalid.", context.UserName);
                return false;
            }

            if (context.Password != "<LAW_API_CLIENT_PASSWORD>")
            {
                errmsg = string.Format("Error: OAuth could not authenticate {0} application.  User name or password is invalid.", context.UserName);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Same two-step check for the ProServe account; when called from the routing above the
        /// name already matches, so only the password test can fail.
        /// </summary>
        private bool IsProServeClientAuthenticated(LocalAuthenticationContext context, out string errmsg)
        {
            errmsg = "";

            if (context.UserName != "ProServe")
            {
                errmsg = string.Format("Error: OAuth could not authenticate {0} application.  User name is invalid.", context.UserName);
                return false;
            }

            if (context.Password != "<PROSERVE_API_CLIENT_PASSWORD>")
            {
                errmsg = string.Format("Error: OAuth could not authenticate {0} application.  User name or password is invalid.", context.UserName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same two-step check, expecting the user name SELRATEC; here the name test can fail,
        /// because the routing condition does not include the name.
        /// </summary>
        private bool IsOfficeOfTheAttorneyGeneralClientAuthenticated(LocalAuthenticationContext context, out string errmsg)
        {
            errmsg = "";

            if (context.UserName != "SELRATEC")
            {
                errmsg = string.Format("Error: OAuth could not authenticate {0} application.  User name is invalid.", context.UserName);
                return false;
            }

            if (context.Password != "<AGENCY_A_API_CLIENT_PASSWORD>")
            {
                errmsg = string.Format("Error: OAuth could not authenticate {0} application.  User name or password is invalid.", context.UserName);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Same two-step check for JALNOBEX; as with ProServe, the routing has already matched the
        /// name.
        /// </summary>
        private bool IsDepartmentOfConsumerAndRegulatoryAffairsClientAuthenticated(LocalAuthenticationContext context, out string errmsg)
        {
            errmsg = "";

            if (context.UserName != "JALNOBEX")
            {
                errmsg = string.Format("Error: OAuth could not authenticate {0} application.  User name is invalid.", context.UserName);
                return false;
            }

            if (context.Password != "<AGENCY_B_API_CLIENT_PASSWORD>")
            {
                errmsg = string.Format("Error: OAuth could not authenticate {0} application.  User name or password is invalid.", context.UserName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds fifteen claims for an authenticated database user: four from the user record and
        /// eleven copied from the acr values. Every acr key listed must exist, otherwise the
        /// indexer throws KeyNotFoundException. company supplies both company_name and hostName,
        /// and each value is first turned from null into an empty string, then passed through Enc.
        /// </summary>
        private List<Claim> GetClaimsForUser(UserViewModel uvm, Dictionary<string, string> acrValues)
        {

            // Only this claims builder passes the user's own logLevel to the logger.
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, logLevelOfLogger = uvm.logLevel, message = "OAuth Setting Claims", username = "OAUTH System" });

            //  set some claims
            return new List<Claim> {
                                new Claim("email", Enc(Null2String(uvm.user.email))),
                                new Claim("given_name", Enc(Null2String(uvm.user.firstname))),
                                new Claim("family_name", Enc(Null2String(uvm.user.lastname))),
                                new Claim("role", Enc(Null2String(uvm.user.calcUserType))),
                                new Claim("company_name", Enc(Null2String(acrValues["company"]))),
                                new Claim("environment",Enc(Null2String(acrValues["enviro"]))),
                                new Claim("connectionTimeout",Enc(Null2String(acrValues["connxto"]))),
                                new Claim("dbPath",Enc(Null2String(acrValues["path"]))),
                                new Claim("companyId", Enc(Null2String(acrValues["companyid"]))),
                                new Claim("hostName", Enc(Null2String(acrValues["company"]))),
                                new Claim("dbname", Enc(Null2String(acrValues["dbname"]))),
                                new Claim("dbhost", Enc(Null2String(acrValues["dbhost"]))),
                                new Claim("dbport", Enc(Null2String(acrValues["dbport"]))),
                                new Claim("dbschema", Enc(Null2String(acrValues["dbschema"]))),
                                new Claim("ispostgres", Enc(Null2String(acrValues["ispostgres"]))),
                            };

        }

        /// <summary>
        /// Same fifteen claim types as GetClaimsForUser, but email, both names, role and company
        /// name are fixed values for the ZalsaLix account with the ZalsaLixAdmin role; the other
        /// ten come from acrValues under the same must-exist rule.
        /// </summary>
        private List<Claim> GetClaimsForZalsaLix(Dictionary<string, string> acrValues)
        {

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Setting Claims", username = "OAUTH System" });

            //  set some claims
            return new List<Claim> {
                                new Claim("email", Enc(Null2String("support@vendor.example"))),
                                new Claim("given_name", Enc(Null2String("ZalsaLix"))),
                                new Claim("family_name", Enc(Null2String("LorraTia"))),
                                new Claim("role", Enc(Null2String("ZalsaLixAdmin"))),
                                new Claim("company_name", Enc(Null2String("Northwind Software"))),
                                new Claim("environment",Enc(Null2String(acrValues["enviro"]))),
                                new Claim("connectionTimeout",Enc(Null2String(acrValues["connxto"]))),
                                new Claim("dbPath",Enc(Null2String(acrValues["path"]))),
                                new Claim("companyId", Enc(Null2String(acrValues["companyid"]))),
                                new Claim("hostName", Enc(Null2String(acrValues["company"]))),
                                new Claim("dbname", Enc(Null2String(acrValues["dbname"]))),
                                new Claim("dbhost", Enc(Null2String(acrValues["dbhost"]))),
                                new Claim("dbport", Enc(Null2String(acrValues["dbport"]))),
                                new Claim("dbschema", Enc(Null2String(acrValues["dbschema"]))),
                                new Claim("ispostgres", Enc(Null2String(acrValues["ispostgres"]))),
                            };

        }

        /// <summary>
        /// Same layout as the ZalsaLix claims, with fixed identity values and the ProServeAdmin
        /// role.
        /// </summary>
        private List<Claim> GetClaimsForProServe(Dictionary<string, string> acrValues)
        {

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Setting Claims", username = "OAUTH System" });

            //  set some claims
            return new List<Claim> {
                                new Claim("email", Enc(Null2String("support@vendor.example"))),
                                new Claim("given_name", Enc(Null2String("Professional Services"))),
                                new Claim("family_name", Enc(Null2String("LorraTia"))),
                                new Claim("role", Enc(Null2String("ProServeAdmin"))),
                                new Claim("company_name", Enc(Null2String("Northwind Software"))),
                                new Claim("environment",Enc(Null2String(acrValues["enviro"]))),
                                new Claim("connectionTimeout",Enc(Null2String(acrValues["connxto"]))),
                                new Claim("dbPath",Enc(Null2String(acrValues["path"]))),
                                new Claim("companyId", Enc(Null2String(acrValues["companyid"]))),
                                new Claim("hostName", Enc(Null2String(acrValues["company"]))),
                                new Claim("dbname", Enc(Null2String(acrValues["dbname"]))),
                                new Claim("dbhost", Enc(Null2String(acrValues["dbhost"]))),
                                new Claim("dbport", Enc(Null2String(acrValues["dbport"]))),
                                new Claim("dbschema", Enc(Null2String(acrValues["dbschema"]))),
                                new Claim("ispostgres", Enc(Null2String(acrValues["ispostgres"]))),
                            };

        }

        /// <summary>
        /// Same layout, with the OfficeOfTheAttorneyGeneralAdmin role, issued for the SELRATEC
        /// account.
        /// </summary>
        private List<Claim> GetClaimsForSELRATEC(Dictionary<string, string> acrValues)
        {

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Setting Claims", username = "OAUTH System" });

            //  set some claims
            return new List<Claim> {
                                new Claim("email", Enc(Null2String("support@vendor.example"))),
                                new Claim("given_name", Enc(Null2String("Agency Client A"))),
                                new Claim("family_name", Enc(Null2String("State Client"))),
                                new Claim("role", Enc(Null2String("OfficeOfTheAttorneyGeneralAdmin"))),
                                new Claim("company_name", Enc(Null2String("Northwind Software"))),
                                new Claim("environment",Enc(Null2String(acrValues["enviro"]))),
                                new Claim("connectionTimeout",Enc(Null2String(acrValues["connxto"]))),
                                new Claim("dbPath",Enc(Null2String(acrValues["path"]))),
                                new Claim("companyId", Enc(Null2String(acrValues["companyid"]))),
                                new Claim("hostName", Enc(Null2String(acrValues["company"]))),
                                new Claim("dbname", Enc(Null2String(acrValues["dbname"]))),
                                new Claim("dbhost", Enc(Null2String(acrValues["dbhost"]))),
                                new Claim("dbport", Enc(Null2String(acrValues["dbport"]))),
                                new Claim("dbschema", Enc(Null2String(acrValues["dbschema"]))),
                                new Claim("ispostgres", Enc(Null2String(acrValues["ispostgres"]))),
                            };

        }

        /// <summary>
        /// Same layout, with the DepartmentOfConsumerAndRegulatoryAffairsAdmin role, issued for the
        /// JALNOBEX account.
        /// </summary>
        private List<Claim> GetClaimsForJALNOBEX(Dictionary<string, string> acrValues)
        {

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth Setting Claims", username = "OAUTH System" });

            //  set some claims
            return new List<Claim> {
                                new Claim("email", Enc(Null2String("support@vendor.example"))),
                                new Claim("given_name", Enc(Null2String("Agency Client B"))),
                                new Claim("family_name", Enc(Null2String("JALNOBEX"))),
                                new Claim("role", Enc(Null2String("DepartmentOfConsumerAndRegulatoryAffairsAdmin"))),
                                new Claim("company_name", Enc(Null2String("Northwind Software"))),
                                new Claim("environment",Enc(Null2String(acrValues["enviro"]))),
                                new Claim("connectionTimeout",Enc(Null2String(acrValues["connxto"]))),
                                new Claim("dbPath",Enc(Null2String(acrValues["path"]))),
                                new Claim("companyId", Enc(Null2String(acrValues["companyid"]))),
                                new Claim("hostName", Enc(Null2String(acrValues["company"]))),
                                new Claim("dbname", Enc(Null2String(acrValues["dbname"]))),
                                new Claim("dbhost", Enc(Null2String(acrValues["dbhost"]))),
                                new Claim("dbport", Enc(Null2String(acrValues["dbport"]))),
                                new Claim("dbschema", Enc(Null2String(acrValues["dbschema"]))),
                                new Claim("ispostgres", Enc(Null2String(acrValues["ispostgres"]))),
                            };
        }


        /// <summary>
        /// Turns each key:value entry into one dictionary entry, URL-decoding only the value:
        /// dbport:5432 gives key dbport and value 5432, path:C%3A%5Cdata gives value C:\data, and
        /// dbport: gives an empty value. Keys are matched case-sensitively later. An entry without
        /// a colon throws IndexOutOfRangeException and a repeated key makes ToDictionary throw
        /// ArgumentException; either ends in the caller's catch block.
        /// </summary>
        private Dictionary<string, string> GetAcrValues(IEnumerable<string> msg)
        {
            // Split at the first ':' only, so values such as "C:\path" or "host:port" stay whole.
            return msg.ToDictionary(v => v.Split(new[] { ':' }, 2).GetValue(0).ToString(), v => HttpUtility.UrlDecode(v.Split(new[] { ':' }, 2).GetValue(1).ToString()));
        }

        /// <summary>
        /// Ensures each claim gets a string even when the source field or acr value is null, so Enc
        /// is never handed null.
        /// </summary>
        private string Null2String(string item)
        {
            return (item == null) ? "" : item;
        }

        /// <summary>
        /// Every claim value passes through the AddBlankSpaces extension before it is stored in a
        /// claim.
        /// </summary>
        private string Enc(string item)
        {
            return item.AddBlankSpaces();
        }

        /// <summary>
        /// Issues every claim on the subject, which are the claims set during authentication,
        /// without filtering by requested claim type; a subject with no subject id is handed to the
        /// base implementation instead.
        /// </summary>
        public override Task GetProfileDataAsync(ProfileDataRequestContext context)
        {
            IManageUserViewModels manageUsers = new ManageUserViewModels();

            if (context.Subject.GetSubjectId() != null)
            {
                string subjectId = context.Subject.GetSubjectId();

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth GetProfileDataAsync", username = "OAUTH System" });

                //  issue the claims of the subject
                context.IssuedClaims = context.Subject.Claims;
                return Task.FromResult(0);
            }
            else
            {
                return base.GetProfileDataAsync(context);
            }
        }

        /// <summary>
        /// Marks a subject active whenever it carries a subject id, without looking the user up
        /// again.
        /// </summary>
        public override Task IsActiveAsync(IsActiveContext context)
        {
            IManageUserViewModels manageUsers = new ManageUserViewModels();

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.Debug, message = "OAuth IsActiveContext", username = "OAUTH System" });

            // Starts false so a subject without an id is reported inactive.
            context.IsActive = false;
            if (context.Subject.GetSubjectId() != null)
            {
                string subjectId = context.Subject.GetSubjectId();
                context.IsActive = true;
            }

            return Task.FromResult(0);

        }

        /// <summary>
        /// Plain property bag for a user record: id, first and last name, login id, active flag and
        /// a password hash.
        /// </summary>
        public class User
        {
            public string Id { get; set; }
            public string Firstname { get; set; }
            public string Lastname { get; set; }
            public string LoginId { get; set; }
            public bool IsActive { get; set; }
            public string PasswordHash { get; set; }
        }

    }
}
