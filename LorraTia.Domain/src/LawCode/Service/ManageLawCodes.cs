/*
 * Reads, creates, updates and deletes law codes as LawCodeModel objects, using LawCodeModelMap to
 * build the SQL and to map rows to models. Reads resolve the user's connection, run the select and
 * then fill calcTimeStampLocal and calcTimeStampUTC from timeStamp. Saves apply defaults, stamp
 * timeStamp with the current database time, validate, write, fill nulls on the row and then
 * re-read it by uid. What a save returns is therefore what the database holds. Updates and deletes
 * first look the record up by uid and throw ArgumentException when it is absent.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.LawCode.Validate;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace LorraTia.Domain.LawCode.Service
{
	public class ManageLawCodes : IManageLawCodes
	{
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        /// <summary>
        /// Paged list of typed models. The count query runs only when paging is given. The
        /// calculated timestamps are filled after counting, on the final list.
        /// </summary>
        public List<LawCodeModel> GetLawCodes(UserViewModel uvm, Paging paging)
		{
			//manual connection setup
			ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
			//build the select
			SelectStmt selectStmt = LawCodeModelMap.mapLawCodeModelToDB(uvm, "", paging);
			LorraTia.DataAccessLayer.Query.Common cmd = new LorraTia.DataAccessLayer.Query.Common(ci);
			//run the sql to get results
			List<Dictionary<string, string>> myList = new RunSQLQuery().GetAll(selectStmt, ci, null);
			//map to list of LawCodeModel
			List<LawCodeModel> lawCodes = LawCodeModelMap.mapDBToLawCodeModel(myList);
			// Copies the references into a new list; the models themselves are the same objects.
			List<LawCodeModel> newLawCodeList = lawCodes.Select(e => e).ToList();
			//get record count back
			if (paging != null)
			{
				// GetRecordCount works on the select that has already run, and its SQL is then
				// executed as a scalar. cmd is used only for this count query.
				LawCodeModelMap.GetRecordCount(selectStmt);
				int count = cmd.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
				paging.totalRecordCount = count;
			}
            //add the calculated fields
            processCalcFields(uvm, newLawCodeList);
			return newLawCodeList;
		}

		/// <summary>
		/// Both the column name and the value are upper-cased, and the same sqlParams go to the
		/// statement builder and to GetAll. A null codeType throws NullReferenceException at
		/// ToUpper.
		/// </summary>
		public List<LawCodeModel> GetLawCodesByCodeType(UserViewModel uvm, string codeType)
		{
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            Dictionary<string, string> modelDBmap = LawCodeModelMap.LawCodeModelMapToLorraTiaDB;
            List<SqlParams> sqlParams = new List<SqlParams>();
            SqlParams sp = new SqlParams();
            sp.paramName = modelDBmap["codeType"].ToUpper();
            sp.paramValue = codeType.ToUpper();
            sp.operation = "=";
            sp.openParen = true;
            sp.closeParen = true;
            sqlParams.Add(sp);
            SelectStmt selectStmt = LawCodeModelMap.mapLawCodeModelToDB(uvm, sqlParams);
            List<Dictionary<string, string>> myList = new RunSQLQuery().GetAll(selectStmt, ci, sqlParams);
            List<LawCodeModel> newLawCodeList = LawCodeModelMap.mapDBToLawCodeModel(myList);
            //add the calculated fields
            processCalcFields(uvm, newLawCodeList);
            return newLawCodeList;
		}

		public LawCodeModel GetLawCodeByUid(UserViewModel uvm, string uid)
		{
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            Dictionary<string, string> modelDBmap = LawCodeModelMap.LawCodeModelMapToLorraTiaDB;
            List<SqlParams> sqlParams = new List<SqlParams>();
            SqlParams sp = new SqlParams();
            sp.paramName = modelDBmap["uid"];
            sp.paramValue = uid;
            sp.operation = "=";
            sp.openParen = true;
            sp.closeParen = true;
            // Uid matching is exact, unlike the case-insensitive code lookups in this class.
            sp.CaseSensitive = true;
            sqlParams.Add(sp);
            SelectStmt selectStmt = LawCodeModelMap.mapLawCodeModelToDB(uvm, sqlParams);
            List<Dictionary<string, string>> myList = new RunSQLQuery().GetAll(selectStmt, ci, sqlParams);
            // When no row matches, the result is null. processCalcField skips null, so the update
            // and delete paths can test the result for null.
            LawCodeModel newLawCodeList = LawCodeModelMap.mapDBToLawCodeModel(myList).FirstOrDefault();
            //add the calculated fields
            processCalcField(uvm, newLawCodeList);
            return newLawCodeList;
		}

        //compares code case-insensitively to the codes in the db
		public LawCodeModel GetLawCodeByCodeTypeAndCode(UserViewModel uvm, string codeType, string code)
		{
			ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            // A null code is treated as an empty string, so the ToUpper comparison below does not
            // fail on it.
            if (code == null)
            {
                code = "";
            }
            // Reads every law code with no filter or paging, then matches codeType and code in
            // memory by upper-casing both sides. The first match wins, and null is returned when
            // nothing matches.
            SelectStmt selectStmt = LawCodeModelMap.mapLawCodeModelToDB(uvm, "", (Paging)null);
			List<Dictionary<string, string>> myList = new RunSQLQuery().GetAll(selectStmt, ci, null);
			List<LawCodeModel> newLawCodeList = LawCodeModelMap.mapDBToLawCodeModel(myList);
			LawCodeModel newLawCodeModel = newLawCodeList.Where(e => e.code.ToUpper() == code.ToUpper() && e.codeType.ToUpper() == codeType.ToUpper()).FirstOrDefault();
            processCalcField(uvm, newLawCodeModel);
			return newLawCodeModel;
		}

        /// <summary>
        /// Builds an unsaved model from the LawCodeModelMap defaults. Its calculated fields are
        /// derived from whatever timeStamp the defaults leave.
        /// </summary>
        public LawCodeModel CreateDefaultLawCode(UserViewModel uvm)
		{
			LawCodeModel newLawCodeModel = new LawCodeModel();
			LawCodeModelMap.MapLawCodeDefaults(uvm, newLawCodeModel);
            processCalcField(uvm, newLawCodeModel);
            return newLawCodeModel;
		}

		/// <summary>
		/// Insert path. The order is defaults, then a fresh database-time timeStamp, then
		/// validation, so validation sees the stamped model. A failed check throws
		/// ArgumentException after jsr has been passed to the validator.
		/// </summary>
		public LawCodeModel SaveLawCode(UserViewModel uvm, LawCodeModel model, JSResponse<LawCodeModel> jsr)
		{
            //manual connection setup
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

            //set defaults
            LawCodeModelMap.MapLawCodeDefaults(uvm, model);
            unProcessCalcField(uvm, model);

            //validate
            IValidateLawCode validateLawCode = new ValidateLawCode();    //validates response
			if (!validateLawCode.ValidateLawCodeSave(uvm, model, jsr))
			{
				throw new ArgumentException("Law Code failed validation. ");
			}

            //map
            InsertStmt insStmt = LawCodeModelMap.mapInsert(model);

            //run sql
            LorraTia.DataAccessLayer.Commands.Common cmd = new LorraTia.DataAccessLayer.Commands.Common(ci);
            // The insert returns the new row's uid. That uid keys both FillNulls and the re-read
            // that produces the returned model.
            string uid = cmd.InsertAbacusDBAndSetUid(insStmt.GetSQL(), insStmt.paramList, "U_ID7", LawCodeModelMap.currentTable);
            IManageCommon manage_common = new ManageCommon();
            bool res = manage_common.FillNulls(uvm, LawCodeModelMap.currentTable, LawCodeModelMap.LawCodeModelMapToLorraTiaDB["uid"], uid.ToString());

			//return
            return GetLawCodeByUid(uvm, uid);
		}

        /// <summary>
        /// Update path for the record named by uid. The stored model is read first, both to confirm
        /// it exists and to pass its values to mapUpdate alongside the new ones.
        /// </summary>
        public LawCodeModel SaveLawCode(UserViewModel uvm, string uid, LawCodeModel model, JSResponse<LawCodeModel> jsr)
        {
            //manual connection setup
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

            LawCodeModel oldModel = GetLawCodeByUid(uvm, uid);
            // The uid argument overrides any uid carried in the incoming model.
            model.uid = uid;
            //set defaults
            LawCodeModelMap.MapLawCodeDefaults(uvm, model);
            unProcessCalcField(uvm, model);
            //validate
            if (oldModel == null)
            {
                // Raised before validation and before any write, so a missing record never reaches
                // mapUpdate.
                throw new ArgumentException("LawCode Update failed validation.  No LawCode was found with the supplied ID.  You may not have permission to update this item.");
            }
            IValidateLawCode validateLawCode = new ValidateLawCode();    //validates response
            if (!validateLawCode.ValidateLawCodeSave(uvm, model, jsr))
            {
                throw new ArgumentException("Law Code failed validation. ");
            }
            //map
            UpdateStmt updStatment = LawCodeModelMap.mapUpdate(model, oldModel);
            //run sql
            LorraTia.DataAccessLayer.Commands.Common cmd = new LorraTia.DataAccessLayer.Commands.Common(ci);
            // The returned model is re-read by uid after the update and FillNulls, so it reflects
            // what the database now holds.
            bool res = cmd.UpdateAbacusDBwParams(updStatment.GetSQL(), updStatment.paramList, LawCodeModelMap.currentTable);
            IManageCommon manage_common = new ManageCommon();
            bool res2 = manage_common.FillNulls(uvm, LawCodeModelMap.currentTable, LawCodeModelMap.LawCodeModelMapToLorraTiaDB["uid"], uid);
            return GetLawCodeByUid(uvm, uid);
        }

		/// <summary>
		/// Deletes only after GetLawCodeByUid finds the row; otherwise ArgumentException is thrown.
		/// Returns the data layer's boolean result for the delete.
		/// </summary>
		public bool DeleteLawCode(UserViewModel uvm, string uid)
		{
			//manual connection setup
			ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            //validate
            if (GetLawCodeByUid(uvm, uid) == null)
            {
                throw new ArgumentException("LawCode Delete failed validation.  No LawCode was found with the supplied ID.  You may not have permission to delete this item.");
            }
            //map
            DeleteStmt delStatement = LawCodeModelMap.mapDelete(uid);
            //run sql
            LorraTia.DataAccessLayer.Commands.Common cmd = new LorraTia.DataAccessLayer.Commands.Common(ci);
			return cmd.DeleteFromAbacusDBwParams(delStatement.GetSQL(), delStatement.paramList, LawCodeModelMap.currentTable);
		}

        private void processCalcFields(UserViewModel uvm, List<LawCodeModel> newLawCodeList)
        {
            foreach (LawCodeModel model in newLawCodeList)
            {
                processCalcField(uvm, model);
            }
        }

        /// <summary>
        /// Null models are skipped. calcTimeStampLocal is timeStamp converted with the same
        /// argument 3 as used in unProcessCalcField. calcTimeStampUTC adds TimeZoneOffset_DbToUTC
        /// minutes to it: a local 10:00 with an offset of -60 gives 09:00 UTC.
        /// </summary>
        private void processCalcField(UserViewModel uvm, LawCodeModel model)
        {
            if (model != null)
            {
                model.calcTimeStampLocal = DateUtils.ConvertCurrentTimestampToDate(model.timeStamp, 3);
                model.calcTimeStampUTC = model.calcTimeStampLocal.Value.AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC);
            }
        }

        /// <summary>
        /// Replaces timeStamp with the current database time, so any timeStamp sent by the client
        /// is discarded on save. The calculated fields are left as they were sent.
        /// </summary>
        private void unProcessCalcField(UserViewModel uvm, LawCodeModel model)
        {
            if (model != null)
            {
                model.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
            }
        }
    }
}
