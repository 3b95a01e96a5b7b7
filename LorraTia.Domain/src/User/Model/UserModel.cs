using System.Collections.Generic;
using System.Linq;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common.Service;

namespace LorraTia.Domain.User.Model {
  /// <summary>
  ///   A model that contains the authentication information for any given user.
  /// </summary>
  public class UserModel {
    /// <summary>
    ///   The user mapping to primary key
    /// </summary>
    public long? pk { get; set; }

    /// <summary>
    ///   All login Authentication is based on this field, it is the pk according client portal.
    /// </summary>
    public string webUserID { get; set; }

    /// <summary>
    ///   The password associated to the webUserID. As an option, the password can be encrypted in the database, and must be
    ///   decrypted
    ///   in the application layer before use.
    /// </summary>
    public string webPassword { get; set; }

    /// <summary>
    ///   The matter restriction id that is mapped to the matter context
    /// </summary>
    public string webMatterRestrictionID { get; set; }

    /// <summary>
    ///   The contact restriction id that is mapped to the contact context
    /// </summary>
    public string webContactRestrictionID { get; set; }

    /// <summary>
    ///   The event restriction id that is mapped to the event context
    /// </summary>
    public string webEventRestrictionID { get; set; }

    /// <summary>
    ///   Is the webuser enabled for use?
    /// </summary>
    public bool? webEnabled { get; set; }

    /// <summary>
    ///   Web Profile for current User
    /// </summary>
    public string webProfile { get; set; }

    /// <summary>
    ///   Not currently used, but will be used to disable a login.
    /// </summary>
    public bool? active { get; set; }

    /// <summary>
    ///   Each has a context for matter restriction by username.
    /// </summary>
    public string username { get; set; }

    /// <summary>
    ///   The display name with firstname
    /// </summary>
    public string firstname { get; set; }

    /// <summary>
    ///   The display name with lastname
    /// </summary>
    public string lastname { get; set; }

    /// <summary>
    ///   The email address
    /// </summary>
    public string email { get; set; }

    /// <summary>
    ///   The appOperator for this webuser
    /// </summary>
    public string appOperator { get; set; }

    /// <summary>
    ///   The illegal password count
    /// </summary>
    public int? pwdFailCount { get; set; }

    /// <summary>
    ///   Flag to supress remote sync
    /// </summary>
    public bool? webRemoteWipe { get; set; }

    /// <summary>
    ///   syncmode
    /// </summary>
    public double syncmode { get; set; }
  }

  /// <summary>
  /// The map does the following:
  /// 1 It maps the database field names to a usable Data transfer object such as UserModel
  /// 2 It maps the usable data transfer object model to the database for inserts and updates from server to database
  /// </summary>
  public static class UserModelMap {
    //The Map class use composition layer pattern to create a typed enumerable.
    private static Dictionary<string, string> userModelMapToLorraTiaDB = new Dictionary<string, string> {
                                                                                                             {"pk", "pk"},
                                                                                                             {"webUserID", "webuserid"},
                                                                                                             {"webPassword", "webpword"},
                                                                                                             {"webMatterRestrictionID", "webqryid3"},
                                                                                                             {"webContactRestrictionID", "webqryid1"},
                                                                                                             {"webEventRestrictionID", "webqryid2"},
                                                                                                             {"webEnabled", "webenabled"},
                                                                                                             {"webProfile", "webprofile"},
                                                                                                             {"active", "active"},
                                                                                                             {"username", "username"},
                                                                                                             {"firstname", "firstname"},
                                                                                                             {"lastname", "lastname"},
                                                                                                             {"email", "emailaddr"},
                                                                                                             {"appOperator", "operator"},
                                                                                                             {"pwdFailCount", "passfailcount"},
                                                                                                             {"webRemoteWipe", "webremotewipe"},
                                                                                                             {"syncmode", "syncmode"}
                                                                                                           };

    /// <summary>
    /// Keys are UserModel property names and values are lawusers column names, for example
    /// webMatterRestrictionID to webqryid3.
    /// </summary>
    public static Dictionary<string, string> UserModelMapToLorraTiaDB {
      get { return userModelMapToLorraTiaDB; }
    }

    /// <summary>
    /// mapDBToUserModel performs the mapping from database to transfer object UserModel
    /// </summary>
    public static List<UserModel> mapDBToUserModel(List<Dictionary<string, string>> dbFields) {
      // Each record must hold every mapped column except webremotewipe, or the indexer throws
      // KeyNotFoundException.
      var userModels = new List<UserModel>();
      var abacusMap = UserModelMapToLorraTiaDB;
      foreach (var record in dbFields) {
        
        var userModel                     = new UserModel();
        long pk;
        // Blank or non-numeric text gives null rather than zero.
        userModel.pk =long.TryParse(record[abacusMap["pk"]], out pk) ? pk : (long?)null;
        userModel.webUserID               = record[abacusMap["webUserID"]];
        userModel.webPassword             = record[abacusMap["webPassword"]];
        userModel.webMatterRestrictionID  = record[abacusMap["webMatterRestrictionID"]];
        userModel.webContactRestrictionID = record[abacusMap["webContactRestrictionID"]];
        userModel.webEventRestrictionID   = record[abacusMap["webEventRestrictionID"]];
        bool b; double d;
        // bool.TryParse accepts only "true" or "false" in any case, so "1" or "Y" gives null.
        userModel.webEnabled              = bool.TryParse(record[abacusMap["webEnabled"]],out b)?  b: (bool?) null;
        userModel.webProfile              = record[abacusMap["webProfile"]];
        userModel.active                  = bool.TryParse(record[abacusMap["active"]],out b)? b : (bool?) null;
        userModel.username                = record[abacusMap["username"]];
        userModel.firstname               = record[abacusMap["firstname"]];
        userModel.lastname                = record[abacusMap["lastname"]];
        userModel.email                   = record[abacusMap["email"]];
        userModel.appOperator             = record[abacusMap["appOperator"]];
        int i;
        userModel.pwdFailCount            = int.TryParse(record[abacusMap["pwdFailCount"]], out i) ? i : (int?) null;
        // The webremotewipe column may be absent; a missing or unparsable value gives false, not
        // null.
        userModel.webRemoteWipe           = record.ContainsKey(abacusMap["webRemoteWipe"]) ? bool.TryParse(record[abacusMap["webRemoteWipe"]], out b) ? b : false : false;
        // Unparsable text gives 0; parsing follows the current culture, so "1.5" may fail under a
        // comma-decimal culture.
        userModel.syncmode = double.TryParse(record[abacusMap["syncmode"]], out d) ? d : 0d;
        userModels.Add(userModel);
      }
      return userModels;

    }

    /// <summary>
    /// Resolved once when the class is first used and shared by all calls.
    /// </summary>
    public static TableProperties currentTable = TableMap.GetTableMap("User");

    /// <summary>
    /// mapToDB - To perform mapping, read and examine the "set" for fields that have been changed and append to the mapped select
    /// </summary>
    public static SelectStmt mapUserModelToDB(UserViewModel uvm,List<SqlParams> sqlParams = null) {
      // An empty where clause is passed on when no parameters are given.
      var sqlWhere = "";
      IManageCommon manageCommon = new ManageCommon();
      var startingMap = UserModelMapToLorraTiaDB;
      var abacusMap = new Dictionary<string,string>();
      // Some databases lack the WEBREMOTEWIPE column, so it is left out of the select there.
      bool userFlag = manageCommon.CheckFieldExists(uvm, "WEBREMOTEWIPE", "LAWUSERS");
         if (!userFlag)
         {
             // Copies the map so the shared static dictionary is never changed; removing a missing
             // key inside the loop is harmless.
             foreach (var i in startingMap)
             {
                 abacusMap.Add(i.Key, i.Value);
                 abacusMap.Remove("webRemoteWipe");
             }
         }
         else
         {
             // Shares the static map; it must not be changed after this point.
             abacusMap = startingMap;
         }
        if (sqlParams != null) {
        sqlWhere = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
        }
      return SelectGenerate.mapSelect(abacusMap, currentTable, sqlWhere, sqlParams);
    }

    /// <summary>
    /// Map update statement for future use.
    /// </summary>
    public static UpdateStmt mapUpdate(dynamic vm, ConnectionInfo connectionInfo) {

      // Patches by the pk property of the dynamic model, using the full map including
      // webRemoteWipe.
      return UpdateGenerate.mapPatchUpdate(vm, userModelMapToLorraTiaDB, currentTable, connectionInfo, vm.pk, "pk");

    }
  }
}
