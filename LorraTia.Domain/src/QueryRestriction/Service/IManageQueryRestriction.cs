/*
 * Declares reads of QueryRestrictionModel lists, either all of them or filtered by restriction id
 * and table alias. It also declares a call that returns SQL text as a string for a given table
 * alias.
 */
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.QueryRestriction.Service
{
    public interface IManageQueryRestriction
    {
        List<LorraTia.Domain.QueryRestriction.Model.QueryRestrictionModel> GetQueryRestrictions(UserViewModel uvm);
        List<LorraTia.Domain.QueryRestriction.Model.QueryRestrictionModel> GetQueryRestrictionsByIDAndAlias(UserViewModel uvm, string restrictionID, string tableAlias);
        string GetConvertedSQL(UserViewModel uvm, string DBTableAlias);
    }
}
