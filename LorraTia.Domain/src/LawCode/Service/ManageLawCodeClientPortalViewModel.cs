/*
 * Serves law-code rows to the client portal as lists of column-name-to-string dictionaries, not
 * typed models. Each query builds its SQL from LawCodeClientPortalViewModelMap in a fixed order on
 * one SelectStmt: select list, FROM, the user's restrictions keyed on "pk", then filters and
 * paging. It then runs the SQL on the connection resolved for the calling user. The code-type
 * lookups put their criteria as complexFilter entries on a fresh Paging and share one private
 * query path. Every result passes through processCalcField, which adds local and UTC timestamp
 * strings derived from each row's timeStamp.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Setting.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace LorraTia.Domain.LawCode.Service
{
	public class ManageLawCodeClientPortalViewModel : IManageLawCodeClientPortalViewModel
	{

        /// <summary>
        /// Used by both query paths to resolve which database connection the calling user's queries
        /// run against.
        /// </summary>
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

		/// <summary>
		/// Paged listing. The paging object carries filters and page bounds into GeneratePaging
		/// and, when it is not null, gets totalRecordCount back. Each SelectGenerateWithPaging call
		/// works on the same SelectStmt, so the order of the calls below matters.
		/// </summary>
		public List<Dictionary<string, string>> GetLawCodeViewModel(UserViewModel uvm, Paging paging)
		{
			//build to select pk
			SelectStmt selectStmt = new SelectStmt();
			ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

			//build the model maps
			ViewSql modelMap = LawCodeClientPortalViewModelMap.GetModelMap(uvm);

			//FROM
			SelectGenerateWithPaging.GenerateSelect(selectStmt, modelMap);
			SelectGenerateWithPaging.GenerateFrom(selectStmt, modelMap);

			//restrictions
			DomainCommon.CreateRestrictions(uvm, modelMap, selectStmt, "pk");

            //filters based on calculated fields in controller.  Cannot be done by straight sql
            SelectStmt calcFiltersStmt = LawCodeModelMap.processFiltersOnCalcFields(uvm, paging);
            // Paging is applied last, after the restrictions. It receives both the main statement
            // and the separately built calculated-field filter statement.
            SelectGenerateWithPaging.GeneratePaging(selectStmt, modelMap, calcFiltersStmt, paging);

			//run sql
			LorraTia.DataAccessLayer.Query.Common cmd = new LorraTia.DataAccessLayer.Query.Common(ci);

			string sql = selectStmt.GetSQL();
            List<Dictionary<string, string>> tableMap = cmd.QueryAbacusDB(sql, selectStmt.paramList); //parameters from from restrictions
            processCalcField(uvm, tableMap);
            //get record count back
            if (paging != null)
            {
                // The count is taken only after the rows have been read, because GetRecordCount
                // works on this same statement. Its SQL is then run as a scalar count with the
                // same parameters. With a null paging no count query runs.
                SelectGenerateWithPaging.GetRecordCount(selectStmt);
                int count = cmd.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = count;
            }
            return tableMap;
		}

        /// <summary>
        /// Single code type: one case-insensitive filter that opens and closes its own parenthesis
        /// and has no connector. It goes through the private path, so totalRecordCount is never
        /// set.
        /// </summary>
        public List<Dictionary<string, string>> GetLawCodeViewModelByCodeType(UserViewModel uvm, string codeType)
        {
            Paging paging = new Paging();
            complexFilter cf = new complexFilter
            {
                fieldName = "codeType",
                operation = "=",
                filterValue = codeType,
                openParen = true,
                closeParen = true,
                connector = "",
                caseSensitive = false
            };
            if (paging.complexFilters == null)
                paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(cf);
            return GetLawCodeCPViewModelByCodeType(uvm, paging);
        }

        /// <summary>
        /// Builds one parenthesised OR group over all code types. For ["A","B","C"] the filters
        /// read (codeType = A OR codeType = B OR codeType = C): the first opens the parenthesis,
        /// middle ones only connect with OR, and the last closes it with no connector. A single
        /// type opens and closes in one filter. An empty list adds no codeType filter at all.
        /// </summary>
        public List<Dictionary<string, string>> GetLawCodeViewModelByCodeType(UserViewModel uvm, List<string> codeTypes)
        {
            Paging paging = new Paging();
            int counter = 1;
            complexFilter cf = new complexFilter();
            if (paging.complexFilters == null)
                paging.complexFilters = new List<complexFilter>();
            foreach (string codeType in codeTypes)
            {
                if (counter == 1)
                {
                    cf = new complexFilter
                    {
                        fieldName = "codeType",
                        operation = "=",
                        filterValue = codeType,
                        openParen = true,
                        closeParen = codeTypes.Count == 1,
                        connector = codeTypes.Count == 1 ? "" : "OR",
                        caseSensitive = false
                    };
                }
                else if (counter > 1 && counter < codeTypes.Count)
                {
                    // Reached only for positions strictly between the first and the last. With two
                    // types, the second one falls to the closing branch instead.
                    cf = new complexFilter
                    {
                        fieldName = "codeType",
                        operation = "=",
                        filterValue = codeType,
                        openParen = false,
                        closeParen = false,
                        connector = "OR",
                        caseSensitive = false
                    };
                }
                else
                {
                    // The last entry closes the group, and its empty connector ends the filter
                    // chain.
                    cf = new complexFilter
                    {
                        fieldName = "codeType",
                        operation = "=",
                        filterValue = codeType,
                        openParen = false,
                        closeParen = true,
                        connector = "",
                        caseSensitive = false
                    };
                }
                paging.complexFilters.Add(cf);
                counter++;
            }
            return GetLawCodeCPViewModelByCodeType(uvm, paging);
        }

        /// <summary>
        /// Matches (codeType = codeType AND code = code), both compared case-insensitively. Returns
        /// the first row, or null when none matches.
        /// </summary>
        public Dictionary<string,string> GetLawCodeViewModelByCodeTypeAndCode(UserViewModel uvm, string codeType, string code)
        {
            Paging paging = new Paging();
            complexFilter cf = new complexFilter
            {
                fieldName = "codeType",
                operation = "=",
                filterValue = codeType,
                openParen = true,
                closeParen = false,
                connector = "AND",
                caseSensitive = false
            };
            complexFilter cf2 = new complexFilter
            {
                fieldName = "code",
                operation = "=",
                filterValue = code,
                openParen = false,
                closeParen = true,
                caseSensitive = false
            };
            if (paging.complexFilters == null)
                paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(cf);
            paging.complexFilters.Add(cf2);
            return GetLawCodeCPViewModelByCodeType(uvm, paging).FirstOrDefault();
        }

        /// <summary>
        /// Shared path for the code-type lookups. It mirrors GetLawCodeViewModel but never runs a
        /// record count.
        /// </summary>
        private List<Dictionary<string, string>> GetLawCodeCPViewModelByCodeType(UserViewModel uvm, Paging paging)
        {
            //build to select pk
            SelectStmt selectStmt = new SelectStmt();
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            //build the model maps
            ViewSql modelMap = LawCodeClientPortalViewModelMap.GetModelMap(uvm);
            //FROM
            SelectGenerateWithPaging.GenerateSelect(selectStmt, modelMap);
            IManageLawSys manage_law_sys = new ManageLawSys();
            // The extra columns must be added after GenerateSelect and before GenerateFrom so that
            // they land in the select list. When the check returns neither "LT" nor an empty
            // string, empty calcTimeStampLocal and calcTimeStampUTC columns are selected, and
            // processCalcField overwrites them for rows that carry timeStamp.
            string cv = manage_law_sys.CheckVersion(uvm, uvm.userCompany.ALVersion, "23.30");
            if (cv == "LT" || cv == "")
            {
            }
            else
            {
                selectStmt.Select += ", '' as calcTimeStampLocal, '' as calcTimeStampUTC ";
            }
            SelectGenerateWithPaging.GenerateFrom(selectStmt, modelMap);
            //restrictions
            DomainCommon.CreateRestrictions(uvm, modelMap, selectStmt, "pk");
            //filters based on calculated fields in controller.  Cannot be done by straight sql
            SelectStmt calcFiltersStmt = LawCodeModelMap.processFiltersOnCalcFields(uvm, paging);
            SelectGenerateWithPaging.GeneratePaging(selectStmt, modelMap, calcFiltersStmt, paging);
            //run sql
            LorraTia.DataAccessLayer.Query.Common cmd = new LorraTia.DataAccessLayer.Query.Common(ci);
            string sql = selectStmt.GetSQL();
            List<Dictionary<string, string>> tableMap = cmd.QueryAbacusDB(sql, selectStmt.paramList); //parameters from from restrictions
            processCalcField(uvm, tableMap);
            return tableMap;
        }

        /// <summary>
        /// Fills calcTimeStampLocal and calcTimeStampUTC in each row dictionary in place; rows
        /// without a timeStamp key are left as they are. The UTC value is parsed back from the
        /// local string just written, then shifted by the company's TimeZoneOffset_DbToUTC minutes.
        /// For example, with an offset of 300, a local 10:00 becomes 15:00 UTC. Both values are
        /// stored as DateTime.ToString text in the current culture.
        /// </summary>
        private void processCalcField(UserViewModel uvm, List<Dictionary<string, string>> tableList)
        {
            foreach (Dictionary<string, string> tableMap in tableList)
            {
                if (tableMap.ContainsKey("timeStamp"))
                {
                    tableMap["calcTimeStampLocal"] = DateUtils.ConvertCurrentTimestampToDate(tableMap["timeStamp"], 3).ToString();
                    tableMap["calcTimeStampUTC"] = DateTime.Parse(tableMap["calcTimeStampLocal"]).AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC).ToString();
                }
            }
        }
    }
}
