/*
 * Reads, creates, updates and deletes LawPersist setting rows in the database whose connection is
 * resolved from the caller's UserViewModel. Each read builds an optional list of SqlParams
 * filters, turns it into a select through LawPersistModelMap, runs it with RunSQLQuery and maps
 * the returned rows back into LawPersistModel objects. Both save paths apply MapLawPersistDefaults
 * and then check the name and json through ValidateLawPersist before writing through the
 * DataAccessLayer Common commands and calling FillNulls on the affected key. Update and delete
 * first look the row up by uid, so an id the select does not return is rejected with
 * ArgumentException before anything is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using Newtonsoft.Json;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Domain.Setting.Model;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Common.Model;
using LorraTia.Domain.LawPersist;
using LorraTia.Domain.LawPersist.Validate;


namespace LorraTia.Domain.Setting.Service
{
	public class ManageLawPersist : IManageLawPersist
	{
		private IManageUsers manageUsers = new ManageUsers();
		/// <summary>
		/// Supplies the ConnectionInfo that every method in this class resolves from the
		/// UserViewModel before building its statement.
		/// </summary>
		private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<LawPersistModel> GetSettingsFromLawPersist(UserViewModel uvm)
        {

            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

            // Passing null instead of a filter list means neither the select builder nor GetAll
            // receives any parameters.
            SelectStmt selectStmt = LawPersistModelMap.mapLawPersistModelToDB(null);
            List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(selectStmt, ci, null);
            List<LawPersistModel> lp = LawPersistModelMap.mapDBToLawPersistModel(results);

            return lp;
        }

        public List<LawPersistModel> GetSettingsFromLawPersistByWebUserID(UserViewModel uvm)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

            // Translates model property names into database column names; the lookups below use it
            // for the appOperator, pk and settingName columns.
            Dictionary<string, string> map = LawPersistModelMap.LawPersistModelMapToLorraTiaDB;
            // A single case-sensitive equality filter, wrapped in parentheses, that ties the
            // results to the current user's appOperator value.
            List<SqlParams> paramList = new List<SqlParams>()
				{ 	new SqlParams() { paramName = map["appOperator"], paramValue = uvm.user.appOperator, operation = "=", openParen = true, closeParen = true, CaseSensitive = true }
				};
            SelectStmt selectStmt = LawPersistModelMap.mapLawPersistModelToDB(paramList);
            // The same paramList goes to both the statement builder and GetAll, so the filters
            // named in the select and the values supplied with it come from one list.
            List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(selectStmt, ci, paramList);
            List<LawPersistModel> lp = LawPersistModelMap.mapDBToLawPersistModel(results);

            return lp;
        }

		public LawPersistModel GetLawPersistByUid(UserViewModel uvm, object uid)
		{
			ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
			
			Dictionary<string,string> map = LawPersistModelMap.LawPersistModelMapToLorraTiaDB;
			List<SqlParams> paramList = new List<SqlParams>()
				{ 	new SqlParams() { paramName = map["pk"], paramValue = uid, operation = "=", openParen = true, closeParen = true, CaseSensitive = true }
				};
			SelectStmt selectStmt = LawPersistModelMap.mapLawPersistModelToDB(paramList);
			List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(selectStmt, ci, paramList);
			// FirstOrDefault yields null when no row matches, and the update and delete methods
			// rely on that null to reject unknown ids.
			LawPersistModel lp = LawPersistModelMap.mapDBToLawPersistModel(results).FirstOrDefault();
			
			return lp;
		}

		public LawPersistModel GetLawPersistBySettingName(UserViewModel uvm, string settingName)
        {
			// Unlike the other lookups, this one checks for a missing UserViewModel or user and
			// throws ArgumentException before resolving the connection.
			if (uvm == null || uvm.user == null)
			{
				throw new ArgumentException("User not found.  Account used to create token does not exist. ");
			};
			ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

			Logger logr = Logger.Instance;
			Dictionary<string, string> map = LawPersistModelMap.LawPersistModelMapToLorraTiaDB;
			// No paren or case-sensitivity flags are set here, unlike the pk and appOperator
			// filters, so SqlParams defaults apply; if several rows share the name, only the first
			// one returned is used.
			List<SqlParams> paramList = new List<SqlParams>()
				{ 	new SqlParams() { paramName = map["settingName"], paramValue = settingName, operation = "=" }
				};
			SelectStmt selectStmt = LawPersistModelMap.mapLawPersistModelToDB(paramList);
			List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(selectStmt, ci, paramList);
			LawPersistModel lp = LawPersistModelMap.mapDBToLawPersistModel(results).FirstOrDefault();

			return lp;
		}

		public LawPersistModel CreateDefaultLawPersist(UserViewModel uvm)
		{
			LawPersistModel model = new LawPersistModel();
			LawPersistModelMap.MapLawPersistDefaults(uvm, model);

			return model;
		}

		public LawPersistModel SaveLawPersist<T>(UserViewModel uvm, LawPersistModel model, JSResponse<T> jsr)
		{
			ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

			// Defaults are applied before validation, so the validator sees the model as it will
			// be inserted.
			LawPersistModelMap.MapLawPersistDefaults(uvm, model);

			IValidateLawPersist validator = new ValidateLawPersist();
			// Because of the short-circuit, the json check runs only when the name check passes;
			// either failure throws and nothing is inserted.
			if( !validator.LawPersistNameSupplied(uvm, model.settingName, jsr) || !validator.LawPersistValueSupplied(uvm, model.json, jsr) )
			{
				throw new ArgumentException("Setting failed validation. ");
			}

			InsertStmt stmt = LawPersistModelMap.mapInsert(model);
			DataAccessLayer.Commands.Common common = new DataAccessLayer.Commands.Common(ci);
			// The insert returns the value of the PK column for the new row; Convert.ToInt64 turns
			// a null result into 0.
			Object pkValue = common.InsertAbacusDB(stmt.GetSQL(), stmt.paramList, LawPersistModelMap.currentTable, "PK");
			model.pk = Convert.ToInt64(pkValue);
			IManageCommon manageCommon = new ManageCommon();
			// Runs only after the insert, keyed on the mapped pk column and the newly returned
			// key.
			bool fncReturn = manageCommon.FillNulls(uvm, LawPersistModelMap.currentTable, LawPersistModelMap.LawPersistModelMapToLorraTiaDB["pk"], pkValue);
			return model;

		}

		public LawPersistModel SaveLawPersist<T>(UserViewModel uvm, object uid, LawPersistModel model, JSResponse<T> jsr)
		{
			ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
			
            // The stored row is fetched before defaults are applied, and both versions are later
            // passed to mapUpdate.
            LawPersistModel currentModel = GetLawPersistByUid(uvm, uid);

            // Defaults are mapped onto the incoming model even when the lookup above found
            // nothing; the exception below still stops the update.
            LawPersistModelMap.MapLawPersistDefaults(uvm, model);


            if (currentModel == null)
            {
                throw new ArgumentException("LawPersist Update failed validation.  No LawPersist was found with the supplied ID.  You may not have permission to update this item.");
            }

			IValidateLawPersist validator = new ValidateLawPersist();
			if (!validator.LawPersistNameSupplied(uvm, model.settingName, jsr) || !validator.LawPersistValueSupplied(uvm, model.json, jsr))
			{
				throw new ArgumentException("Setting failed validation. ");
			}

			UpdateStmt stmt = LawPersistModelMap.mapUpdate(model, currentModel);
			DataAccessLayer.Commands.Common common = new DataAccessLayer.Commands.Common(ci);
			bool fncReturn = common.UpdateAbacusDBwParams(stmt.GetSQL(), stmt.paramList, LawPersistModelMap.currentTable);
			IManageCommon manageCommon = new ManageCommon();
			manageCommon.FillNulls(uvm, LawPersistModelMap.currentTable, LawPersistModelMap.LawPersistModelMapToLorraTiaDB["pk"], uid);
			// Re-reads the row so the caller gets what the database holds after the update and
			// FillNulls, not the incoming model.
			return GetLawPersistByUid(uvm, uid);
		}

        public bool DeleteLawPersist(UserViewModel uvm, object uid)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
			
			// Uses the same lookup as reads, so a row the select cannot return is treated as
			// missing and never deleted.
			LawPersistModel currentModel = GetLawPersistByUid(uvm, uid);

			if (currentModel == null)
			{
				throw new ArgumentException("LawPersist Delete failed validation.  No LawPersist was found with the supplied ID.  You may not have permission to delete this item.");
			}

			DeleteStmt stmt = LawPersistModelMap.mapDelete(uid);
			DataAccessLayer.Commands.Common common = new DataAccessLayer.Commands.Common(ci);

            // The caller receives the delete command's own success flag.
            return common.DeleteFromAbacusDBwParams(stmt.GetSQL(), stmt.paramList, LawPersistModelMap.currentTable);

        }

    }
}
