/*
 * Declares the query restriction operations for a user: list restrictions, look them up by id and
 * table alias, and return the restriction SQL already held on the user for a table alias.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.QueryRestriction.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Zip.Model;
using System;
using System.Collections.Generic;

namespace LorraTia.Domain.QueryRestriction.Service
{
    interface IManageQueryRestriction
    {
        List<QueryRestrictionModel> GetQueryRestrictions(UserViewModel uvm);

        List<QueryRestrictionModel> GetQueryRestrictionsByIDAndAlias(UserViewModel uvm, string restrictionID, string tableAlias);

        String GetConvertedSQL(UserViewModel uvm, string DBTableAlias);
    }
}
