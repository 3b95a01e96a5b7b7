/*
 * Manages client-user records on behalf of the user described by each call's UserViewModel. Every
 * operation first resolves that user's connection info, builds SQL through UserClientModelMap and
 * runs it through the data-access classes. Reads map result rows back to UserClientModel, while
 * saves fill defaults, validate, BCrypt-hash the password and, on insert, encrypt and hex-encode
 * the access level. Updates compare a new model with the stored one, so each reads the current
 * record first, and every write is followed by FillNulls keyed on the record's primary key. The
 * password flows find the record by the login email held in uvm.user.webUserID.
 */
using LorraTia.Domain.Common.Service;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.UserClient.Model;
using LorraTia.Domain.UserClient.Validate;
using System;
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Query;
using System.Linq;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using System.Web;

namespace LorraTia.Domain.UserClient.Service
{
    public class ManageUserClients : IManageUserClients
    {
        /// <summary>
        /// Supplies the connection info each method hands to the query and command classes, so
        /// records are read and written under the calling user's connection.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        private Logger log = Logger.Instance;

        /// <summary>
        /// Passes no filter parameters to the SQL map, then decodes every returned model in place
        /// through removeBlanks before returning the list.
        /// </summary>
        public List<UserClientModel> GetUserClients(UserViewModel uvm)
        {

            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var mapSql = UserClientModelMap.mapUserClientModelToDB(null);

            var result = new RunSQLQuery().GetAll(mapSql, connectionInfo);

            var ccm = UserClientModelMap.mapDBToUserClientModel(result);

            

            foreach (var item in ccm)
            {
                removeBlanks(item);
            }

            return ccm;

        }

        /// <summary>
        /// Compares the email column with uvm.user.webUserID, case-insensitively and inside
        /// parentheses. Returns null when no row matches and the first row when several do.
        /// </summary>
        public UserClientModel GetUserClientByLogin(UserViewModel uvm)
        {

            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            Dictionary<string, string> UserClientMap = UserClientModelMap.UserClientModelMapToLorraTiaDB;

            var sqlParams = new List<LorraTia.DataAccessLayer.Commands.SqlParams>
            {
                new SqlParams
                {
                    paramName = UserClientMap["email"],
                    paramValue = uvm.user.webUserID,
                    operation = "=",
                    openParen = true,
                    closeParen = true,
                    CaseSensitive = false
                }
            };

            var mapSql = UserClientModelMap.mapUserClientModelToDB(sqlParams);

            var result = new RunSQLQuery().GetAll(mapSql, connectionInfo, sqlParams);

            var ccm = UserClientModelMap.mapDBToUserClientModel(result).FirstOrDefault();
         

            return ccm;

        }

        /// <summary>
        /// The key parameter is typed Int64, so uid must convert to a long. Returns null when no
        /// record has that key.
        /// </summary>
        public UserClientModel GetUserClientByUid(UserViewModel uvm, object uid)
        {

            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            Dictionary<string, string> UserClientMap = UserClientModelMap.UserClientModelMapToLorraTiaDB;

            var sqlParams = new List<LorraTia.DataAccessLayer.Commands.SqlParams>
            {
                new SqlParams
                {
                    paramName = UserClientMap["pk"],
                    paramValue = uid,
                    operation = "=",
                    openParen = true,
                    closeParen = true,
                    Type = System.Data.DbType.Int64
                }
            };

            var mapSql = UserClientModelMap.mapUserClientModelToDB(sqlParams);

            var result = new RunSQLQuery().GetAll(mapSql, connectionInfo, sqlParams);

            var ccm = UserClientModelMap.mapDBToUserClientModel(result).FirstOrDefault();  // You must select the first one.….  You should never have 2 records.


            return ccm;

        }

        /// <summary>
        /// Replaces the password and access level with asterisks, so the password flows return the
        /// record without either value.
        /// </summary>
        public UserClientModel GetUserClientByUid_HidePwdAndAccess(UserViewModel uvm, object uid)
        {
            var model = GetUserClientByUid(uvm, uid);

            model.webPassword = "*****";
            model.accessLevel = "*****";

            return model;

        }

        /// <summary>
        /// Builds an unsaved model holding only the defaults that MapUserClientDefaults assigns for
        /// this user, and writes nothing.
        /// </summary>
        public UserClientModel CreateDefaultUserClient(UserViewModel uvm)
        {
            var model = new UserClientModel();

            UserClientModelMap.MapUserClientDefaults(uvm, model);

            return model;
        }

        /// <summary>
        /// Insert path, where order matters. Defaults are filled before validation so values
        /// supplied by defaults count toward required checks. Hashing comes after validation so the
        /// rules see the typed password and not its hash. A failed validation throws
        /// ArgumentException before anything is written.
        /// </summary>
        public UserClientModel SaveUserClient(UserViewModel uvm, UserClientModel model, JSResponse<UserClientModel> jsr)
        {

            var appSettings = AppSettingsStore.Instance; ;

            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            UserClientModelMap.MapUserClientDefaults(uvm, model);

            IValidateUserClient validateUserClient = new ValidateUserClient();
            if (!validateUserClient.ValidateUserClientSave(uvm, model, jsr))
            {
                throw new ArgumentException("UserClient failed validation. ");
            }

            var salt = appSettings.GetSetting("salt");   // the secret sauce!
            int encode = 1252;


            model.webPassword = TelbeFenDLL.BCrypt(model.webPassword, 12);
            // The access level is right-padded with spaces to 20 characters before encryption, so
            // Admin becomes Admin followed by 15 spaces. removeBlanks trims those spaces after
            // decrypting.
            var encrypt = model.accessLevel.PadRight(20);
            model.accessLevel = new TelbeFen.Common.ConvertToHex().StrToHex(HBCrypt.HB_Crypt(encrypt, salt, encode));   // hb_crypt


            var insert = UserClientModelMap.mapInsert(model);

            


            var commonDBProcessing = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);


            // The insert returns the generated value of the PK column, which is stored on the
            // model so the caller receives the new key.
            var newUid = commonDBProcessing.InsertAbacusDB(insert.GetSQL(), insert.paramList, UserClientModelMap.currentTable, "PK");
            model.pk = Convert.ToInt64(newUid);

            IManageCommon mainCommon = new ManageCommon();
            // Runs only after the insert because it needs the key that the insert returned.
            var saveSuccessfulNulls = mainCommon.FillNulls(uvm, UserClientModelMap.currentTable, UserClientModelMap.UserClientModelMapToLorraTiaDB["pk"], newUid);

            return model;

        }
        
        /// <summary>
        /// Update path. The stored record is read before validation so that mapUpdate has something
        /// to compare against. The method returns a fresh read, so the caller sees the values as
        /// stored.
        /// </summary>
        public UserClientModel SaveUserClient(UserViewModel uvm, object uid , UserClientModel model, JSResponse<UserClientModel> jsr)
        {

            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var appSettings = AppSettingsStore.Instance;

            var modelOriginal = GetUserClientByUid(uvm, uid);

            UserClientModelMap.MapUserClientDefaults(uvm, model);
            IValidateUserClient validateUserClient = new ValidateUserClient();
            if (!validateUserClient.ValidateUserClientSave(uvm, model, jsr))
            {
                throw new ArgumentException("UserClient failed validation. ");
            }


            
            var salt = appSettings.GetSetting("salt");   // the secret sauce!
            int encode = 1252;


            // The hash is taken from the submitted model before model is reassigned on the next
            // line.
            var webPasswordEncrypted = TelbeFenDLL.BCrypt(model.webPassword, 12);
            model = ObjectUtils.DeepCopy<UserClientModel>(modelOriginal);
            model.webPassword = webPasswordEncrypted;

            var update = UserClientModelMap.mapUpdate(model, modelOriginal);


           

            var commonSqlProcessing = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);


            var saveSuccessful = commonSqlProcessing.UpdateAbacusDBwParams(update.GetSQL(), update.paramList, UserClientModelMap.currentTable);


            IManageCommon mainCommon = new ManageCommon();
            var saveSuccessfulNulls = mainCommon.FillNulls(uvm, UserClientModelMap.currentTable, UserClientModelMap.UserClientModelMapToLorraTiaDB["pk"], uid);
            

            return GetUserClientByUid(uvm, uid);

        }

        public Boolean DeleteUserClient(UserViewModel uvm, object uid)
        {


            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // This read confirms the record exists under the caller's connection before anything
            // is deleted. A null result stops the delete with an ArgumentException.
            var model = GetUserClientByUid(uvm, uid);

            if (model == null)
            {
                throw new ArgumentException("UserClient failed validation.  No UserClient was found with the supplied ID.  You may not have permission to delete this item.");
            }

            var delete = UserClientModelMap.mapDelete(uid);
            delete.paramList[0].Type = System.Data.DbType.Int64; // the key, typed as the read above types it
            var commonSqlProcessing = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);


            var saveSuccessful = commonSqlProcessing.DeleteFromAbacusDBwParams(delete.GetSQL(), delete.paramList, UserClientModelMap.currentTable);

            // Returns whatever result the delete command reports.
            return saveSuccessful;

        }

        /// <summary>
        /// Changes the logged-in user's password. It finds the record by login email, validates a
        /// copy holding the new password, hashes it, and checks oldWebPassword against the stored
        /// hash before any update is written. Both the not-found case and a wrong old password
        /// throw ArgumentException, and only the not-found case sets jsr.success to false here.
        /// </summary>
        public UserClientModel SaveUserClientPassword(UserViewModel uvm, string payload, string oldWebPassword, JSResponse<UserClientModel> jsr)
        {
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var appSettings = AppSettingsStore.Instance;

            var model = GetUserClientByLogin(uvm);

            if (model == null)
            {
                jsr.success = false;
                throw new ArgumentException("Client ID not found. ");
            }


            // The deep copy leaves model unchanged, so mapUpdate can use it as the baseline to
            // compare against.
            var modelNew = ObjectUtils.DeepCopy<UserClientModel>(model);
            // Read before webPassword is replaced, so it holds the stored hash that BCrypt_Verify
            // needs below.
            var oldPassword = modelNew.webPassword;

            modelNew.webPassword = payload;

            IValidateUserClient validateUserClient = new ValidateUserClient();
            if (!validateUserClient.ValidateUserClientSave(uvm, modelNew, jsr))   // This was already modified in fron end for Regular User.  Need to validate the password for Forgot Password only.
            {
                throw new ArgumentException("UserClient failed validation. ");
            }



            modelNew.webPassword = TelbeFenDLL.BCrypt(modelNew.webPassword, 12);

            // This check runs before the update is built, so a wrong old password leaves the
            // record untouched.
            if (!TelbeFenDLL.BCrypt_Verify(oldWebPassword, oldPassword))
            {
                throw new ArgumentException("Invalid old password!");
            }

            var update = UserClientModelMap.mapUpdate(modelNew, model);

            var commonSqlProcessing = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);

           

            var saveSuccessful = commonSqlProcessing.UpdateAbacusDBwParams(update.GetSQL(), update.paramList, UserClientModelMap.currentTable);

            IManageCommon mainCommon = new ManageCommon();
            var saveSuccessfulNulls = mainCommon.FillNulls(uvm, UserClientModelMap.currentTable, UserClientModelMap.UserClientModelMapToLorraTiaDB["pk"], modelNew.pk);

            // Returns a masked re-read instead of modelNew, so the new hash is not handed back to
            // the caller.
            return GetUserClientByUid_HidePwdAndAccess(uvm, modelNew.pk);
        }



        /// <summary>
        /// Sets a new password from a forgot-password link. It checks the link's age, finds the
        /// record by the email carried in the link, and validates only the password. It then resets
        /// pwdFailCount to 0 and writes the hashed password.
        /// </summary>
        public UserClientModel SaveUserClientPasswordforForgotPassword(UserViewModel uvm, string webuserid, string newpasssword, string timestampUTC, JSResponse<UserClientModel> jsr)
        {


            var str = timestampUTC.RemoveBlankSpaces();
            // If parsing fails, dtCreated stays at DateTime.MinValue, and 120 minutes after that
            // is long past, so an unreadable timestamp is rejected as expired.
            bool success = DateTime.TryParse(str, out DateTime dtCreated);

            var timeNowUTC = DateTime.UtcNow;

            // The link stays valid for 120 minutes after its timestamp, so a link stamped 10:00
            // UTC passes at 11:59 and is rejected at 12:01.
            var datePlus2 = dtCreated.AddMinutes(120);
            if(datePlus2 < timeNowUTC)
            {
                jsr.success = false;
                // Create ErrorStr 
                jsr.error.Add("ExpirationError", new List<string> { " Link has expired.  Link is only valid for 2 hours. " });
                jsr.paging = null;
                // The expiry message travels in jsr.error, and the thrown Exception carries no
                // message of its own.
                throw new Exception();
            }



            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            var appSettings = AppSettingsStore.Instance;


            // One AUTH user could be more than 1 CLIENT....  So it will be up to the user to change the Forgot Password and email based on their browser URL.  Webuserid = email

            uvm.user.webUserID = HttpUtility.UrlDecode(StringExtensions.RemoveBlankSpaces(webuserid));


            // GetUserClientByLogin reads uvm.user.webUserID, which was just overwritten with the
            // blank-stripped, URL-decoded link value, so this method changes the caller's uvm.
            var model = GetUserClientByLogin(uvm);

            if (model == null)
            {
                jsr.success = false;
                throw new ArgumentException("Client ID not found. ");
            }

            var modelNew = ObjectUtils.DeepCopy<UserClientModel>(model);
           



            // The email is set to the same decoded value that was used for the lookup.
            modelNew.email = HttpUtility.UrlDecode(StringExtensions.RemoveBlankSpaces(webuserid));
            modelNew.webPassword = newpasssword;
            
            // Primary Key is important here
            modelNew.pk = model.pk;

            // Clears any recorded failed attempts along with the password change.
            modelNew.pwdFailCount = 0;

            IValidateUserClient validateUserClient = new ValidateUserClient();
            // Only ValidatePassword runs here, not the full save validation used by the other save
            // paths.
            if (!validateUserClient.ValidatePassword(uvm, modelNew, jsr))   // This was already modified in fron end for Regular User.  Need to validate the password for Forgot Password only.
            {
                throw new ArgumentException("Password failed validation. ");
            }


            modelNew.webPassword = TelbeFenDLL.BCrypt(modelNew.webPassword, 12);

            var update = UserClientModelMap.mapUpdate(modelNew, model);

            var commonSqlProcessing = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);



            var saveSuccessful = commonSqlProcessing.UpdateAbacusDBwParams(update.GetSQL(), update.paramList, UserClientModelMap.currentTable);

            IManageCommon mainCommon = new ManageCommon();
            var saveSuccessfulNulls = mainCommon.FillNulls(uvm, UserClientModelMap.currentTable, UserClientModelMap.UserClientModelMapToLorraTiaDB["pk"], modelNew.pk);

            return GetUserClientByUid_HidePwdAndAccess(uvm, modelNew.pk);
        }



       

        /// <summary>
        /// Takes a dynamic model, so any object exposing the properties mapUpdate reads can be
        /// passed. Because pk is assigned from uid first, the object must allow pk to be set, or
        /// the runtime binder throws.
        /// </summary>
        public bool SaveUserPwdAttempts(UserViewModel uvm, object uid, dynamic model, JSResponse<UserClientModel> jsr)
        {
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            model.pk = uid;
            // This mapUpdate overload takes the connection info and logger instead of an original
            // model to compare against.
            UpdateStmt update = UserClientModelMap.mapUpdate(model, connectionInfo, log);

            var commonSqlProcessing = new LorraTia.DataAccessLayer.Commands.Common(connectionInfo);



            var saveSuccessful = commonSqlProcessing.UpdateAbacusDBwParams(update.GetSQL(), update.paramList, UserClientModelMap.currentTable);

            IManageCommon mainCommon = new ManageCommon();
            var saveSuccessfulNulls = mainCommon.FillNulls(uvm, UserClientModelMap.currentTable, UserClientModelMap.UserClientModelMapToLorraTiaDB["pk"], model.pk);

            return true;
        }

        /// <summary>
        /// Decodes accessLevel and webPassword in place, using the same salt setting and encoding
        /// value that the insert path passes to HB_Crypt. It then trims trailing spaces, such as
        /// the padding added to accessLevel on insert. A null model is left alone.
        /// </summary>
        private void removeBlanks(UserClientModel model)
        {
            var appSettings = AppSettingsStore.Instance;
            var salt = appSettings.GetSetting("salt");
            int encode = 1252;

            

            if (model != null)
            {
                model.accessLevel = HBCrypt.HB_Decrypt(model.accessLevel, salt, encode).TrimEnd();   // hb_crypt
                model.webPassword = HBCrypt.HB_Decrypt(model.webPassword, salt, encode).TrimEnd();   // hb_crypt
            }
        }

    }
}
