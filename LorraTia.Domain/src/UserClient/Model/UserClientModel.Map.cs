/*
 * Maps user client models to and from the UserClient table. A static dictionary pairs model
 * property names with column names. It drives reading rows into models and building select,
 * update, insert and delete statements through the generator helpers. Every statement targets
 * currentTable and is keyed on pk. The update overloads can log the model as JSON with both
 * password properties removed, and one of them can add custom fields to a copy of the map without
 * changing the shared map.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.User.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.UserClient.Model
{
  [Serializable]
  public partial class UserClientModel
  {
    public string contactUid { get; set; }
    public string currentPassword { get; set; }
    public string calcUserType { get; set; }

		public UserClientModel()
    {
      // Each new instance carries the fixed type tag "UserClient".
      calcUserType = "UserClient";
    }
  }

  public static class UserClientModelMap
  {
    /// <summary>
    /// Keys are model property names and values are column names. For example, contactUid is read
    /// from and written to column u_id1, and webPassword goes to column id.
    /// </summary>
    static Dictionary<string, string> userClientModelMapToLorraTiaDB = new Dictionary<string, string>()
    {
      { "contactUid", "u_id1" },
			{ "pk", "pk" },
			{ "webPassword", "id" },
			{ "firstName", "first" },
			{ "lastName", "last" },
			{ "email", "email" },
			{ "accessLevel", "access" },
			{ "pwdFailCount", "passfailcount" }
		};

		/// <summary>
		/// Exposes the same dictionary instance that every mapping method in this class uses.
		/// </summary>
		public static Dictionary<string, string> UserClientModelMapToLorraTiaDB
    {
      get
      {
        return userClientModelMapToLorraTiaDB;
      }
    }

    /// <summary>
    /// Each row is a dictionary keyed by column name. A mapped column that is missing from a row
    /// throws KeyNotFoundException. pk and pwdFailCount are parsed, so "12" becomes 12, while an
    /// empty or non-numeric value becomes null instead of failing.
    /// </summary>
    public static List<UserClientModel> mapDBToUserClientModel(List<Dictionary<string, string>> dbFields)
    {
      List<UserClientModel> vmList = new List<UserClientModel>();
      Dictionary<string, string> tmtadb = UserClientModelMapToLorraTiaDB;

      foreach (var field in dbFields)
      {

        Int64 p; Int32 h;
        UserClientModel vm = new UserClientModel()
        {
          contactUid = field[tmtadb["contactUid"]],
					pk = Int64.TryParse(field[tmtadb["pk"]], out p) ? (Int64?)p : null,
					webPassword = field[tmtadb["webPassword"]],
					firstName = field[tmtadb["firstName"]],
					lastName = field[tmtadb["lastName"]],
					email = field[tmtadb["email"]],
					accessLevel = field[tmtadb["accessLevel"]],
					pwdFailCount = int.TryParse(field[tmtadb["pwdFailCount"]], out h) ? (Int32?)h : null
				};

        vmList.Add(vm);
      }
      return vmList;
    }

    public static SelectStmt mapUserClientModelToDB(List<SqlParams> sqlParams = null)
    {
      string where = "";
      // Without parameters the where clause stays empty, so the select covers the whole table.
      if (sqlParams != null)
      {
        where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
      }
      return SelectGenerate.mapSelect(userClientModelMapToLorraTiaDB, currentTable, where, sqlParams);
    }

    public static void MapUserClientDefaults(UserViewModel uvm, UserClientModel vm)
    {
    }

    public static UpdateStmt mapUpdate(UserClientModel vm, UserClientModel origVm)
    {
      return UpdateGenerate.mapUpdate(vm, origVm, userClientModelMapToLorraTiaDB, currentTable, vm.pk, "pk");
    }

		public static UpdateStmt mapUpdate(dynamic vm, ConnectionInfo connectionInfo, Logger log = null)
		{
			// Serialization happens only when a logger is supplied. The message is logged at DEBUG
			// with the logger level also forced to DEBUG.
			if (log != null)
			{
				dynamic vmJson = SerializeWithoutPasswords(vm);
				dynamic dbJson = JsonConvert.SerializeObject(userClientModelMapToLorraTiaDB);
				dynamic curJson = JsonConvert.SerializeObject(currentTable);
				log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = LogLevel.DEBUG, message = string.Format("UserClientModelMap.mapUpdate: ***vm {0} ***userClientModelMapToLorraTiaDB {1} ***currentTable {2} ***pk {3} pk ", vmJson, dbJson, curJson, vm.pk) });
			}
			// Because vm is dynamic, vm.pk binds at runtime, and an object without pk throws
			// RuntimeBinderException here.
			return UpdateGenerate.mapPatchUpdate(vm, userClientModelMapToLorraTiaDB, currentTable, connectionInfo, vm.pk, "pk");
		}

		public static UpdateStmt mapUpdate(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null, Logger log = null)
		{
			// The deep copy keeps custom fields out of the shared static map used by other calls.
			// Each custom field maps to a column of the same name, and its values are ignored. Add
			// throws ArgumentException when a custom key already exists in the map, for example
			// "email".
			Dictionary<string, string> useMap = ObjectUtils.DeepCopy<Dictionary<string, string>>(userClientModelMapToLorraTiaDB);

			if (customFields != null && customFields.Count() > 0)
			{
				foreach (var cf in customFields)
				{
					useMap.Add(cf.Key, cf.Key);
				}
			}

			if (log != null)
			{
				dynamic vmJson = SerializeWithoutPasswords(vm);
				dynamic dbJson = JsonConvert.SerializeObject(userClientModelMapToLorraTiaDB);
				dynamic curJson = JsonConvert.SerializeObject(currentTable);
				log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = LogLevel.DEBUG, message = string.Format("UserClientModelMap.mapUpdate: ***vm {0} ***userClientModelMapToLorraTiaDB {1} ***currentTable {2} ***uid {3} uid ", vmJson, dbJson, curJson, vm.pk) });
			}
			// Like the overload above, this update is keyed on pk.
			return UpdateGenerate.mapPatchUpdate(vm, useMap, currentTable, connectionInfo, vm.pk, "pk");
		}

		/// <summary>
		/// Only a JSON object has webPassword and currentPassword removed. Arrays and primitive
		/// values are returned unchanged. Removing a property that is absent does nothing. The
		/// result is compact JSON.
		/// </summary>
		private static string SerializeWithoutPasswords(object vm)
		{
			JToken token = JToken.FromObject(vm);
			JObject obj = token as JObject;
			if (obj != null)
			{
				obj.Remove("webPassword");
				obj.Remove("currentPassword");
			}
			return token.ToString(Formatting.None);
		}

    public static InsertStmt mapInsert(UserClientModel vm)
    {
      return InsertGenerate.mapInsert(vm, userClientModelMapToLorraTiaDB, currentTable, vm.pk, "pk");
    }

    /// <summary>
    /// uid is the key value matched against the pk column.
    /// </summary>
    public static DeleteStmt mapDelete(dynamic uid)
    {
      return DeleteGenerate.mapDelete(userClientModelMapToLorraTiaDB, currentTable, uid, "pk");
    }

    public static SelectStmt processFiltersOnCalcFields(UserViewModel uvm, Paging paging)
    {
      SelectStmt rstn = null;


      return rstn;
    }

    /// <summary>
    /// The table map is looked up once, when the class is first initialized, and every statement
    /// builder shares it.
    /// </summary>
    public static TableProperties currentTable = TableMap.GetTableMap("UserClient");
  }
}
