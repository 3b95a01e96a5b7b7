/*
 * Checks paging input before a view query runs. When the caller asks for specific fields, they are
 * validated as user-defined fields against the alias of the view's main table, with errors written
 * into the response. Null paging, or paging with no fields to select, passes.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.LawDict.Model;
using LorraTia.Domain.LawDict.Validate;
using LorraTia.Domain.User.Model;
using System;
using System.Linq;

namespace LorraTia.Domain.Common.Validate
{
    public class ValidatePaging : IValidatePaging
    {
        LorraTia.Common.Logger log = LorraTia.Common.Logger.Instance;

        string message = "";
        Domain.LawDict.Validate.IValidateLawDict validateLawDict = new LawDict.Validate.ValidateLawDict();

        public bool ValidatePagingInput<T>(UserViewModel uvm, ViewSql viewSql, Paging paging, JSResponse<T> jsResponse) {
            bool validPaging = true;
            if (paging != null) {
                if (paging.fieldsToSelect != null && paging.fieldsToSelect.Count() != 0) {
                    // The main table is the one flagged isMainTable by GetModelMap_ForModel. If
                    // there is none, mainTable is null and reading its alias throws.
                    TableProperties mainTable = viewSql.Tables.Where(x=>x.isMainTable == true).Select(x=>x.CurrentTable).FirstOrDefault();
                    validPaging = validateLawDict.LawDictUserDefinedFieldsAreValid3<T>(uvm, mainTable.DBTableAlias, paging.fieldsToSelect, jsResponse);
                }
            }
            return validPaging;
        }
    }
}
