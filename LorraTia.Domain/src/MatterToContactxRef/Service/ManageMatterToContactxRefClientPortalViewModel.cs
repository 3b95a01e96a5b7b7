using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common.Validate;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.MatterToContactxRef.Model;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Domain.Common;

namespace LorraTia.Domain.MatterToContactxRef.Service {

    public class ManageMatterToContactxRefClientPortalViewModel : IManageMatterToContactxRefClientPortalViewModel {
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        IValidatePaging validatePaging = new ValidatePaging();

        /// <summary>
        /// Will return multiple rows from the databse
        /// </summary>
        /// <param name="uvm">The UserVeiwModel supplied by the API consumer / caller</param>
        /// <param name="paging">The paging model.  This method uses paging.filters</param>
        /// <param name="jsr">The API return passed back to the consumer, with records and the error message</param>
        /// <returns></returns>
        public List<Dictionary<string, string>> GetMatterToContactxRefClientPortalViewModel(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr) {
            // Domain         <<== viewmodel        <<== SelectStmt == Query >> rows of datatable
            //   \   DataLayer <<== DAL.SelectStmt  <<== SelectGenerate      
            //   \ 

            SelectStmt selStmt = new SelectStmt();
            // Connection details come from the user, so each query runs against that user's
            // database.
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            // The view model to acess the database's tables and fields
            var viewSql = Model.MatterToContactxRefClientPortalViewModelMap.GetModelMap();

            // A failed paging check throws MissingFieldException after it fills jsr, so callers
            // must catch it and still read jsr for the details.
            if (!validatePaging.ValidatePagingInput(uvm, viewSql, paging, jsr)) {
                throw new MissingFieldException();
            }

            // Generate select with explicitly named fields instead of * in case the database changes.
            SelectGenerateWithPaging.GenerateSelect(selStmt, viewSql);

            // Generate select with explicitly named fields for calc fields.
            SelectGenerateWithPaging.GenerateSelectForUserDefinedFields(selStmt, viewSql, paging, jsr, ci);

            // Generate the from clause by searching for field.table
            SelectGenerateWithPaging.GenerateFrom(selStmt, viewSql);

            // When restricting via an office, only return records for the libary high limit access referenced within   
            DomainCommon.CreateRestrictions(uvm, viewSql, selStmt, "pk");

            // Handle filtering on calc fields
            SelectStmt selCalcStmt = MatterToContactxRefModelMap.processFiltersOnCalcFields(uvm, paging);

            // Generate everything that precedes the select 
            SelectGenerateWithPaging.GeneratePaging(selStmt, viewSql, selCalcStmt, paging);

            // query to get the data
            var sqlData = new LorraTia.DataAccessLayer.Query.Common(ci);
            // The order of the generate calls above matters: select, user-defined fields, from,
            // restrictions, then paging, which wraps what came before.
            var sqlSelect = selStmt.GetSQL();
            // Values stay in the paramList, not in the SQL text.
            List<Dictionary<string, string>> tableList = sqlData.QueryAbacusDB(sqlSelect, selStmt.paramList);
            // Calc fields are filled in after the query, so they cannot affect which rows or page
            // come back.
            processCalcField(uvm, tableList);

            // rely on .net lib to fill in paging values
            if (paging != null) {
                // execute the sql to get a return count
                SelectGenerateWithPaging.GetRecordCount(selStmt);
                // GetRecordCount changes selStmt in place into a count query, so the page query
                // must be read from selStmt first, as it is above.
                var count = sqlData.ScalarQueryAbacusDB<int>(selStmt.GetSQL(), selStmt.paramList);
                // With null paging no count is taken and the whole list is returned.
                paging.totalRecordCount = count;
            }

            return tableList;
        }


        /// <summary>
        /// Helper method to get the data from the database and return it to the calling method.
        /// Uid is part of a uniqueness constraint, so it should only return one record
        /// </summary>
        /// <param name="uvm">The UserVeiwModel supplied by the API consumer / caller</param>
        /// <param name="uid">The value for the unique identifier</param>
        /// <param name="jsr">The API return passed back to the consumer, with records and the error message</param>
        /// <returns></returns>
        public Dictionary<string, string> GetMatterToContactxRefClientPortalViewModelByUid(UserViewModel uvm, string uid, JSResponse<Dictionary<string, string>> jsr) {
            var pg = new Paging();

            // Exact, case-sensitive match on uid inside its own parentheses, so it cannot merge
            // with other filters.
            complexFilter cfUid = new complexFilter()
            {
                fieldName = "uid",
                operation = "=",
                filterValue = uid,
                openParen = true,
                closeParen = true,
                caseSensitive = true
            };
            // Add the clauses to a complexFilter
            if (pg.complexFilters == null) pg.complexFilters = new List<complexFilter>();
            // The Paging is new, so uid is the only filter here.
            pg.complexFilters.Add(cfUid);

            // A separate response is used because the detail query needs the list type; its error,
            // paging and success are copied across afterwards.
            JSResponse<List<Dictionary<string, string>>> jsrs = new JSResponse<List<Dictionary<string, string>>>();
            // Returns null when no row matches or the access limits hide the record; if more than
            // one row matches, only the first is kept.
            Dictionary<string, string> cu = GetMatterToContactxRefClientPortalViewModelDetail(uvm, pg, jsrs).FirstOrDefault();

            jsr.error = jsrs.error;
            jsr.paging = jsrs.paging;
            jsr.success = jsrs.success;

            return cu;
        }



        /// <summary>
        /// Will return multiple rows from the database using the detail view model
        /// </summary>
        /// <param name="uvm">The UserVeiwModel supplied by the API consumer / caller</param>
        /// <param name="paging">The paging model.  This method uses paging.filters</param>
        /// <param name="jsr">The API return passed back to the consumer, with records and the error message</param>
        /// <returns></returns>
        private List<Dictionary<string, string>> GetMatterToContactxRefClientPortalViewModelDetail(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr) {
            // Domain         <<== viewmodel        <<== SelectStmt == Query >> rows of datatable
            //   \   DataLayer <<== DAL.SelectStmt  <<== SelectGenerate      
            //   \ 

            SelectStmt selStmt = new SelectStmt();
            // Same steps as the list query, but with the detail model map and no total-count
            // query.
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            // The view model to acess the database's tables and fields
            var viewSql = Model.MatterToContactxRefClientPortalViewModelMap.GetModelMap_ForDetail();

            if (!validatePaging.ValidatePagingInput(uvm, viewSql, paging, jsr)) {
                throw new MissingFieldException();
            }

            // Generate select with explicitly named fields instead of * in case the database changes.
            SelectGenerateWithPaging.GenerateSelect(selStmt, viewSql);

            // Generate select with explicitly named fields for calc fields.
            SelectGenerateWithPaging.GenerateSelectForUserDefinedFields(selStmt, viewSql, paging, jsr, ci);

            // Generate the from clause by searching for field.table
            SelectGenerateWithPaging.GenerateFrom(selStmt, viewSql);

            // When restricting via an office, only return records for the libary high limit access referenced within   
            DomainCommon.CreateRestrictions(uvm, viewSql, selStmt, "pk");

            // Handle filtering on calc fields
            SelectStmt selCalcStmt = MatterToContactxRefModelMap.processFiltersOnCalcFields(uvm, paging);

            // Generate everything that precedes the select 
            SelectGenerateWithPaging.GeneratePaging(selStmt, viewSql, selCalcStmt, paging);

            // query to get the data
            var sqlData = new LorraTia.DataAccessLayer.Query.Common(ci);
            var sqlSelect = selStmt.GetSQL();
            List<Dictionary<string, string>> tableList = sqlData.QueryAbacusDB(sqlSelect, selStmt.paramList);
            processCalcField(uvm, tableList);
            return tableList;
        }

        /// <summary>
        /// Hook to process calc field
        /// </summary>
        private void processCalcField(UserViewModel uvm, List<Dictionary<string, string>> tableList) {
        }
    }
}
