/*
 * Reads, creates, updates and deletes user option rows, and runs the session and authorization
 * checks that report their failures through a JSResponse. Each data method gets a ConnectionInfo
 * from the UserViewModel and builds SqlParams whose column names come from UserOptionModelMap's
 * column map. The map then builds the SelectStmt, RunSQLQuery runs it, and the returned string
 * dictionaries are mapped back to UserOptionModel objects. Writes go through the DataAccessLayer
 * Common command object and then ManageCommon.FillNulls on the same row. CheckSession keeps a
 * WEBAPI/Login/SessionId option per operator and compares it with the session the caller sent,
 * while CheckAuthorization walks a fixed chain of checks and stops at the first denial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.UserOption.Validate;
using LorraTia.Domain.Common.Service;

namespace LorraTia.Domain.Setting.Service
{
    /// <summary>
    /// The only state is the two helper services created per instance. Every query builds its own
    /// RunSQLQuery and every write its own command object, so no rows are cached between calls.
    /// </summary>
    public class ManageUserOption : IManageUserOption
    {
        /// <summary>
        /// Used only by GetSettingsFromUserOption, to resolve each row's appOperator to a user.
        /// </summary>
        IManageUsers manageUsers = new ManageUsers();
        /// <summary>
        /// Supplies the ConnectionInfo that every database call in this class runs against.
        /// </summary>
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        /// <summary>
        /// Returns every user option row, unfiltered, because the select is built with no
        /// parameters. For each row it looks up the user owning that row's appOperator and copies
        /// the user's webUserID into calcWebUserID, which costs one user lookup per returned row.
        /// </summary>
        public List<UserOptionModel> GetSettingsFromUserOption(UserViewModel uvm)
        {
            ConnectionInfo uci = manageUserViewModels.getUserConnectionInfo(uvm);
            SelectStmt select = UserOptionModelMap.mapUserOptionModelToDB();
            List<Dictionary<string, string>> rows = (new RunSQLQuery().GetAll(select, uci));
            List<UserOptionModel> models = UserOptionModelMap.mapDBToUserOptionModel(rows);
            foreach (UserOptionModel d in models)
            {
                UserModel user = manageUsers.GetUserByAppOperator(uvm, d.appOperator, true);

                // A row whose operator has no matching user gets an empty string in calcWebUserID,
                // not null.
                d.calcWebUserID = user == null ? "" : user.webUserID;
            }

            return models.Select(e => e).ToList();
        }

        /// <summary>
        /// Filters on the calling user's appOperator; the single condition sits in its own
        /// parentheses and is marked case sensitive. calcWebUserID is not filled in here, unlike in
        /// GetSettingsFromUserOption.
        /// </summary>
        public List<UserOptionModel> GetSettingsFromUserOptionByWebUserID(UserViewModel uvm)
        {
            ConnectionInfo uci = manageUserViewModels.getUserConnectionInfo(uvm);
            var uomm = UserOptionModelMap.UserOptionModelMapToLorraTiaDB;
            List<SqlParams> colParams = new List<SqlParams>() {
                new SqlParams() { paramName = uomm["appOperator"], paramValue = uvm.user.appOperator, operation = "=", openParen = true, closeParen = true, CaseSensitive = true }
            };

            // The same colParams list goes to the statement builder and to GetAll, so the query
            // text and the values passed with it come from one list.
            SelectStmt select = UserOptionModelMap.mapUserOptionModelToDB(colParams);
            List<Dictionary<string, string>> rows = (new RunSQLQuery().GetAll(select, uci, colParams));
            return UserOptionModelMap.mapDBToUserOptionModel(rows);
        }

        /// <summary>
        /// Fetches the row whose uid equals the given value, or null when none matches; if several
        /// matched, only the first in returned order is used. The uid stays an object, so its type
        /// is whatever the caller passes. Update and delete both use this to load the stored row
        /// before checking who owns it.
        /// </summary>
        public UserOptionModel GetUserOptionByUid(UserViewModel uvm, object uid)
        {
            ConnectionInfo uci = manageUserViewModels.getUserConnectionInfo(uvm);
            var uomm = UserOptionModelMap.UserOptionModelMapToLorraTiaDB;
            List<SqlParams> colParams = new List<SqlParams>() {
                new SqlParams() { paramName = uomm["uid"], paramValue = uid, operation = "=", openParen = true, closeParen = true, CaseSensitive = true }
            };

            SelectStmt select = UserOptionModelMap.mapUserOptionModelToDB(colParams);
            List<Dictionary<string, string>> rows = (new RunSQLQuery().GetAll(select, uci, colParams));
            return UserOptionModelMap.mapDBToUserOptionModel(rows).FirstOrDefault();
        }

        /// <summary>
        /// Looks up the caller's own option by application, setting name and section. Section
        /// defaults to an empty string, which is still compared with "=" like any other value
        /// rather than dropped, so a row stored under a non-empty section will not match a call
        /// that omits it.
        /// </summary>
        public UserOptionModel GetUserOptionByAppSettingAndSection(UserViewModel uvm, string application, string settingName, string section = "")
        {
            // A null view model or user is reported as a missing account, since appOperator is
            // read from the user below.
            if (uvm == null || uvm.user == null)
            {
                throw new ArgumentException(
                    "User not found.  Account used to create token does not exist. ");
            }

            ConnectionInfo uci = manageUserViewModels.getUserConnectionInfo(uvm);
            Logger logger = Logger.Instance;

            string appOperator = uvm.user.appOperator;
            var uomm = UserOptionModelMap.UserOptionModelMapToLorraTiaDB;
            // The connector is set on every parameter but the last, and the parentheses open on
            // the first parameter and close on the last, so all four conditions form one group;
            // the other multi-condition lookups here follow the same pattern.
            List<SqlParams> colParams = new List<SqlParams>() {
                new SqlParams() { paramName = uomm["appOperator"], paramValue = appOperator, operation = "=", connector = "AND", openParen = true },
                new SqlParams() { paramName = uomm["application"], paramValue = application, operation = "=", connector = "AND" },
                new SqlParams() { paramName = uomm["settingName"], paramValue = settingName, operation = "=", connector = "AND" },
                new SqlParams() { paramName = uomm["section"], paramValue = section, operation = "=", closeParen = true }
            };

            SelectStmt select = UserOptionModelMap.mapUserOptionModelToDB(colParams);
            List<Dictionary<string, string>> rows = (new RunSQLQuery().GetAll(select, uci, colParams));
            UserOptionModel model = UserOptionModelMap.mapDBToUserOptionModel(rows).FirstOrDefault();

            if (model != null)
            {
                // The row matched the caller's appOperator, so the caller's own webUserID is
                // copied in rather than looked up.
                model.calcWebUserID = uvm.user.webUserID;
            }

            return model;
        }

        /// <summary>
        /// Same lookup as GetUserOptionByAppSettingAndSection but without the appOperator
        /// condition, so it can match an option row of any operator. It returns the first in
        /// returned order and leaves calcWebUserID unset. The null check on uvm and its user still
        /// throws, even though no user field enters the query.
        /// </summary>
        public UserOptionModel GetApplicationSettingAppSettingAndSection(UserViewModel uvm, string application, string settingName, string section = "")
        {
            if (uvm == null || uvm.user == null)
            {
                throw new ArgumentException(
                    "User not found.  Account used to create token does not exist. ");
            }

            ConnectionInfo uci = manageUserViewModels.getUserConnectionInfo(uvm);
            Logger logger = Logger.Instance;

            var uomm = UserOptionModelMap.UserOptionModelMapToLorraTiaDB;
            List<SqlParams> colParams = new List<SqlParams>() {
                new SqlParams() { paramName = uomm["application"], paramValue = application, operation = "=", connector = "AND", openParen = true },
                new SqlParams() { paramName = uomm["settingName"], paramValue = settingName, operation = "=", connector = "AND" },
                new SqlParams() { paramName = uomm["section"], paramValue = section, operation = "=", closeParen = true }
            };

            SelectStmt select = UserOptionModelMap.mapUserOptionModelToDB(colParams);
            List<Dictionary<string, string>> rows = (new RunSQLQuery().GetAll(select, uci, colParams));
            List<UserOptionModel> model = UserOptionModelMap.mapDBToUserOptionModel(rows);

            return model.FirstOrDefault();
        }

        /// <summary>
        /// Returns all option rows, of any operator, for one application and section, or an empty
        /// list when none match. Unlike the single-row lookups, section has no default here.
        /// </summary>
        public List<UserOptionModel> GetApplicationSettingsByAppAndSection(UserViewModel uvm, string application, string section)
        {
            if (uvm == null || uvm.user == null)
            {
                throw new ArgumentException(
                    "User not found.  Account used to create token does not exist. ");
            }

            ConnectionInfo uci = manageUserViewModels.getUserConnectionInfo(uvm);
            Logger logger = Logger.Instance;
            
            var uomm = UserOptionModelMap.UserOptionModelMapToLorraTiaDB;
            List<SqlParams> colParams = new List<SqlParams>() {
                new SqlParams() { paramName = uomm["application"], paramValue = application, operation = "=", connector = "AND", openParen = true },
                new SqlParams() { paramName = uomm["section"], paramValue = section, operation = "=", closeParen = true }
            };

            SelectStmt select = UserOptionModelMap.mapUserOptionModelToDB(colParams);
            List<Dictionary<string, string>> rows = (new RunSQLQuery().GetAll(select, uci, colParams));
            List<UserOptionModel> model = UserOptionModelMap.mapDBToUserOptionModel(rows);

            return model;
        }

        /// <summary>
        /// Builds a model filled only by MapUserOptionDefaults for the caller; nothing is written
        /// to the database.
        /// </summary>
        public UserOptionModel CreateDefaultUserOption(UserViewModel uvm)
        {
            UserOptionModel model = new UserOptionModel();
            UserOptionModelMap.MapUserOptionDefaults(uvm, model);
            return model;
        }

        /// <summary>
        /// Inserts a new option row. Defaults for the caller are applied before validation and
        /// before the insert is mapped. Validation receives jsr, and a failing check throws
        /// ArgumentException. The key returned by the insert is stored on the model and FillNulls
        /// runs on the new row. The model handed back is the in-memory one, not a reread of the
        /// row, so values FillNulls writes are not reflected in it.
        /// </summary>
        public UserOptionModel SaveUserOption<T>(UserViewModel uvm, UserOptionModel model, JSResponse<T> jsr)
        {
            ConnectionInfo uci = manageUserViewModels.getUserConnectionInfo(uvm);
            UserOptionModelMap.MapUserOptionDefaults(uvm, model);

            IValidateUserOption validate = new ValidateUserOption();
            // The || stops at the first failure, so a missing name means the value check never
            // runs.
            if (!validate.UserOptionNameSupplied(uvm, model.settingName, jsr) || !validate.UserOptionValueSupplied(uvm, model.settingValue, jsr))
            {
                throw new ArgumentException("Setting failed validation. ");
            }

            InsertStmt insert = UserOptionModelMap.mapInsert(model);
            LorraTia.DataAccessLayer.Commands.Common cmd = new LorraTia.DataAccessLayer.Commands.Common(uci);
            object uid = cmd.InsertAbacusDB(insert.GetSQL(), insert.paramList, UserOptionModelMap.currentTable, UserOptionModelMap.UserOptionModelMapToLorraTiaDB["uid"]);
            // Convert.ToInt64 gives 0 for a null key and throws if the returned value cannot be
            // converted to a number.
            model.uid = Convert.ToInt64(uid);

            IManageCommon manageCommon = new ManageCommon();
            // FillNulls addresses the row by table, key column and uid, so it can only run once
            // the insert has returned the key.
            var x = manageCommon.FillNulls(uvm, UserOptionModelMap.currentTable, UserOptionModelMap.UserOptionModelMapToLorraTiaDB["uid"], uid);

            return model;
        }

        /// <summary>
        /// Updates an existing row identified by uid. The stored row is loaded first, and the
        /// update is refused if it is missing or its appOperator differs from the caller's, so
        /// through this method callers can change only their own rows. The incoming model is
        /// validated like an insert, and the UpdateStmt is built from both the new and the stored
        /// model. After the update and FillNulls, the row is read again, so the result reflects
        /// what the database holds after both steps.
        /// </summary>
        public UserOptionModel SaveUserOption<T>(UserViewModel uvm, object uid, UserOptionModel model, JSResponse<T> jsr)
        {
            ConnectionInfo uci = manageUserViewModels.getUserConnectionInfo(uvm);
            // Here uomm holds the stored row, not the column map that the same name holds in the
            // other methods.
            var uomm = this.GetUserOptionByUid(uvm, uid);
            UserOptionModelMap.MapUserOptionDefaults(uvm, model);

            if (uomm == null || uomm.appOperator != uvm.user.appOperator)
            {
                throw new ArgumentException("UserOption Update failed validation.  No UserOption was found with the supplied ID.  You may not have permission to update this item.");
            }
            // The stored uid replaces whatever uid the incoming model carries.
            model.uid = uomm.uid;

            IValidateUserOption validate = new ValidateUserOption();
            if (!validate.UserOptionNameSupplied(uvm, model.settingName, jsr) || !validate.UserOptionValueSupplied(uvm, model.settingValue, jsr))
            {
                throw new ArgumentException("Setting failed validation. ");
            }

            UpdateStmt update = UserOptionModelMap.mapUpdate(model, uomm);
            LorraTia.DataAccessLayer.Commands.Common cmd = new LorraTia.DataAccessLayer.Commands.Common(uci);
            Boolean b = cmd.UpdateAbacusDBwParams(update.GetSQL(), update.paramList, UserOptionModelMap.currentTable);

            IManageCommon manageCommon = new ManageCommon();
            var x = manageCommon.FillNulls(uvm, UserOptionModelMap.currentTable, UserOptionModelMap.UserOptionModelMapToLorraTiaDB["uid"], uid);

            return this.GetUserOptionByUid(uvm, uid);
        }

        /// <summary>
        /// Deletes one row after the same load-and-owner check that the update uses, and returns
        /// the command's Boolean result. A uid with no row and a row owned by another operator both
        /// raise the same exception.
        /// </summary>
        public Boolean DeleteUserOption(UserViewModel uvm, object uid)
        {
            ConnectionInfo uci = manageUserViewModels.getUserConnectionInfo(uvm);
            UserOptionModel userOptionModel;

            userOptionModel = this.GetUserOptionByUid(uvm, uid);
            if (userOptionModel == null || userOptionModel.appOperator != uvm.user.appOperator)
            {
                throw new ArgumentException("UserOption Delete failed validation.  No UserOption was found with the supplied ID.  You may not have permission to delete this item.");
            }

            // The delete is built from the uid argument, the same value the ownership check above
            // loaded the row by.
            DeleteStmt delete = UserOptionModelMap.mapDelete(uid);
            LorraTia.DataAccessLayer.Commands.Common cmd = new LorraTia.DataAccessLayer.Commands.Common(uci);
            Boolean b = cmd.DeleteFromAbacusDBwParams(delete.GetSQL(), delete.paramList, UserOptionModelMap.currentTable);

            return b;
        }

        /// <summary>
        /// Compares the session id the client sent with the one stored in the caller's
        /// WEBAPI/Login/SessionId option. On a mismatch it sets jsr.success to false and adds a
        /// message under the CheckSession key rather than throwing. The check is skipped when the
        /// debugcodes setting contains NoCheckSession or when the user's calcUserType is
        /// UserClient.
        /// </summary>
        public void CheckSession<T>(UserViewModel uvm, string appSessionId, JSResponse<T> jsr)
        {
            AppSettingsStore appSettings = AppSettingsStore.Instance;
            Logger logger = Logger.Instance;

            string debugCodes = appSettings.GetSetting("debugcodes");
            // Contains is a substring test, so the code may sit anywhere inside a longer
            // debugcodes value.
            if (debugCodes.Contains("NoCheckSession"))
            {
                logger.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.DEBUG3,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Session Check disabled",
                    username = uvm.user.webUserID
                });
                return;
            }

            if (uvm.user.calcUserType == "UserClient")
            {
                logger.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.DEBUG3,
                    logLevelOfLogger = uvm.logLevel,
                    message = "Session Check disabled for User Clients",
                    username = uvm.user.webUserID
                });

                return;
            }

            // With no stored row yet, the sent id is saved as a new option through the insert
            // path, and the model returned from that save is what gets compared below.
            UserOptionModel uosModel = this.GetUserOptionByAppSettingAndSection(uvm, "WEBAPI", "SessionId", "Login");
            if (uosModel == null)
            {
                var uos = new UserOptionModel();
                uos.application = "WEBAPI";
                uos.section = "Login";
                uos.settingName = "SessionId";
                uos.settingValue = appSessionId;
                uosModel = this.SaveUserOption(uvm, uos, jsr);
            }

            // Equal ids return with no error, even when both are empty. Otherwise the branches are
            // tried in order: an empty or whitespace sent id first, then an empty stored id, then
            // any other difference. For example, stored "abc" against sent "xyz" gives the
            // another-device message.
            string userServerSessionId = uosModel.settingValue;
            if (userServerSessionId == appSessionId)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(appSessionId))
            {
                jsr.success = false;
                // The list under the key is created on first use, so later checks can append to
                // the same key in one response.
                if (!jsr.error.ContainsKey("CheckSession")) jsr.error.Add("CheckSession", new List<string>());
                jsr.error["CheckSession"].Add("Account is not logged in properly.  No session was sent.  Please Login again.");
            }
            else if (string.IsNullOrWhiteSpace(userServerSessionId))
            {
                jsr.success = false;
                if (!jsr.error.ContainsKey("CheckSession")) jsr.error.Add("CheckSession", new List<string>());
                jsr.error["CheckSession"].Add("Account is not logged in properly.  Please Login again.");
            }
            else if (userServerSessionId != appSessionId)
            {
                jsr.success = false;
                if (!jsr.error.ContainsKey("CheckSession")) jsr.error.Add("CheckSession", new List<string>());
                jsr.error["CheckSession"].Add("Another device is already using this account.  Please use another account.");
            }
        }

        /// <summary>
        /// Runs the access checks in a fixed order and stops at the first denial. A denial sets
        /// jsr.success to false and records a message under authorizationCheck, or under wipeCheck
        /// for remote wipe; passing every check leaves jsr untouched. Any exception inside the
        /// checks is caught and turned into a denial, so a failure during checking does not reach
        /// the caller as an exception.
        /// </summary>
        public void CheckAuthorization<T>(UserViewModel uvm, AuthDomain domain, AuthLevel authorizationRequired, List<string> authApp, JSResponse<T> jsr)
        {
            try
            {
                Logger logger = Logger.Instance;
                AppSettingsStore appSettings = AppSettingsStore.Instance;

                string debugCodes = appSettings.GetSetting("debugcodes");
                // A debugcodes value containing NoCheckAuthorization skips every check below.
                if (debugCodes.Contains("NoCheckAuthorization"))
                {
                    logger.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.DEBUG3,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Write Authorization Check disabled",
                        username = uvm.user.webUserID
                    });
                    return;
                }

                // Calls whose ClientId matches App.PS return here, before the permission flags and
                // remote wipe are checked.
                if (uvm.application.ClientId == App.PS.ClientId)
                {
                    logger.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.DEBUG3,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Write Authorization Check disabled for Professional Services.",
                        username = uvm.user.webUserID
                    });
                    return;
                }

                // Missing authorization data denies the request before any per-domain permission
                // is read.
                if (uvm.userAuthorization == null || uvm == null)
                {
                    logger.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.DEBUG3,
                        logLevelOfLogger = uvm.logLevel,
                        message = authorizationRequired.Value + " Authorization Denied.  No Authorization Information was found for this user " + uvm.user.webUserID + ".",
                        username = uvm.user.webUserID
                    });
                    jsr.success = false;
                    if (!jsr.error.ContainsKey("authorizationCheck")) jsr.error.Add("authorizationCheck", new List<string>());
                    jsr.error["authorizationCheck"].Add(authorizationRequired.Value + " Authorization Denied.  No Authorization Information was found for this user " + uvm.user.webUserID + ".");
                    return;
                }

                // App.LOPI skips the application list. Any other client must find its ClientId in
                // authApp by exact string equality, or this domain is denied to it.
                if (uvm.application.ClientId != App.LOPI.ClientId)
                {
                    var foundApp = authApp.Where(app => app == uvm.application.ClientId);
                    logger.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.DEBUG3,
                        logLevelOfLogger = uvm.logLevel,
                        message = "Domain " + domain.Value + "; CallingAppClientID " + uvm.application.ClientId + "; AnyCallingAppFoundinAuthList " + String.Join(",", foundApp.ToArray()) + "; AuthorizedApps " + String.Join(",", authApp.ToArray()),
                        username = uvm.user.webUserID
                    });

                    if (foundApp == null || foundApp.Count() == 0)
                    {
                        logger.Log(new LogValue()
                        {
                            logLevelOfMsg = LogLevel.DEBUG3,
                            logLevelOfLogger = uvm.logLevel,
                            message = "Authorization Denied.  " + uvm.application.Name + " application does not have access to this " + domain.Value + " endpoint.",
                            username = uvm.user.webUserID
                        });

                        jsr.success = false;
                        if (!jsr.error.ContainsKey("authorizationCheck")) jsr.error.Add("authorizationCheck", new List<string>());
                        jsr.error["authorizationCheck"].Add("Authorization Denied.  " + uvm.application.Name + " application does not have access to this " + domain.Value + " endpoint.");
                        return;
                    }
                }

                // Only the flag for the requested level is checked; for example, a request at
                // Update with isView true and isUpdate false is denied. Levels are compared
                // through their Value strings, because each AuthLevel property returns a new
                // instance and two instances are never the same reference.
                if ((authorizationRequired.Value == AuthLevel.View.Value && !uvm.userAuthorization[domain.Value].isView) ||
                    (authorizationRequired.Value == AuthLevel.Insert.Value && !uvm.userAuthorization[domain.Value].isInsert) ||
                    (authorizationRequired.Value == AuthLevel.Update.Value && !uvm.userAuthorization[domain.Value].isUpdate) ||
                    (authorizationRequired.Value == AuthLevel.Delete.Value && !uvm.userAuthorization[domain.Value].isDelete))
                {
                    logger.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.DEBUG3,
                        logLevelOfLogger = uvm.logLevel,
                        message = authorizationRequired.Value + " Authorization Denied.  User " + uvm.user.webUserID + " does not have access to " + authorizationRequired.Value + " " + domain.Value + " records.",
                        username = uvm.user.webUserID
                    });
                    jsr.success = false;
                    if (!jsr.error.ContainsKey("authorizationCheck")) jsr.error.Add("authorizationCheck", new List<string>());
                    jsr.error["authorizationCheck"].Add(authorizationRequired.Value + " Authorization Denied.  User " + uvm.user.webUserID + " does not have access to " + authorizationRequired.Value + " " + domain.Value + " records.");
                    return;
                }

                // Remote wipe is checked after permissions, so a user who lacks the permission
                // gets the permission message rather than the wipe one.
                if (uvm.user.webRemoteWipe == true)
                {
                    logger.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.DEBUG3,
                        logLevelOfLogger = uvm.logLevel,
                        message = authorizationRequired.Value + " Authorization Denied.  Remote wipe requested for user " + uvm.user.webUserID + ".",
                        username = uvm.user.webUserID
                    });
                    jsr.success = false;
                    if (!jsr.error.ContainsKey("wipeCheck")) jsr.error.Add("wipeCheck", new List<string>());
                    jsr.error["wipeCheck"].Add(authorizationRequired.Value + " Authorization Denied.  Remote wipe requested for user " + uvm.user.webUserID + ".");
                    return;
                }

                // Runs only when the application's HasAccess is not already true. A null HasAccess
                // is filled from the user company's flag for App.M or App.CP, and that value stays
                // on uvm.application for any later use of the same view model. Other clients pass
                // this step whatever HasAccess holds, since only App.M and App.CP are denied
                // below.
                if (uvm.application.HasAccess != true)
                {
                    //if no hasAccess specified, default to userCompany's value for the specific app
                    if (uvm.application.HasAccess == null)
                    {
                        if (uvm.application.ClientId == App.M.ClientId)
                        {
                            uvm.application.HasAccess = uvm.userCompany.hasMobileAccess;
                        }
                        else if (uvm.application.ClientId == App.CP.ClientId)
                        {
                            uvm.application.HasAccess = uvm.userCompany.hasClientPortalAccess;
                        }
                    }

                    // For example, App.M with HasAccess null and a company hasMobileAccess that is
                    // not true is denied here.
                    if (uvm.application.ClientId == App.M.ClientId && uvm.application.HasAccess != true)
                    {
                        logger.Log(new LogValue()
                        {
                            logLevelOfMsg = LogLevel.DEBUG3,
                            logLevelOfLogger = uvm.logLevel,
                            message = App.M.Name + " Authorization Denied.  Mobile access is disabled.",
                            username = uvm.user.webUserID
                        });
                        jsr.success = false;
                        if (!jsr.error.ContainsKey("authorizationCheck")) jsr.error.Add("authorizationCheck", new List<string>());
                        jsr.error["authorizationCheck"].Add(App.M.Name + " Authorization Denied.  Mobile access is disabled.");
                        return;
                    }

                    if (uvm.application.ClientId == App.CP.ClientId && uvm.application.HasAccess != true)
                    {
                        logger.Log(new LogValue()
                        {
                            logLevelOfMsg = LogLevel.DEBUG3,
                            logLevelOfLogger = uvm.logLevel,
                            message = App.CP.Name + " Authorization Denied.  Client Portal access is disabled.",
                            username = uvm.user.webUserID
                        });
                        jsr.success = false;
                        if (!jsr.error.ContainsKey("authorizationCheck")) jsr.error.Add("authorizationCheck", new List<string>());
                        jsr.error["authorizationCheck"].Add(App.CP.Name + " Authorization Denied.  Client Portal access is disabled.");
                        return;
                    }
                }
            }
            catch (Exception x)
            {
                // The denial message and the exception text, plus the inner exception's message
                // when there is one, are added under authorizationCheck.
                jsr.success = false;
                if (!jsr.error.ContainsKey("authorizationCheck")) jsr.error.Add("authorizationCheck", new List<string>());
                jsr.error["authorizationCheck"].Add(authorizationRequired.Value + " Authorization Denied.");
                jsr.error["authorizationCheck"].Add(x.Message + " " + ((x.InnerException == null) ? "" : x.InnerException.Message));
                return;
            }
        }
    }

    /// <summary>
    /// A closed set of four level names: the private constructor means only the static properties
    /// create instances. Each property builds a fresh object on every read, so instances only
    /// compare equal through their Value strings.
    /// </summary>
    public class AuthLevel
    {
        private AuthLevel(string value) { Value = value; }

        public string Value { get; set; }

        public static AuthLevel View { get { return new AuthLevel("View"); } }
        public static AuthLevel Insert { get { return new AuthLevel("Insert"); } }
        public static AuthLevel Update { get { return new AuthLevel("Update"); } }
        public static AuthLevel Delete { get { return new AuthLevel("Delete"); } }
    }

}
