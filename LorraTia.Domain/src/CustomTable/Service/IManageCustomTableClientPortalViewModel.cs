/*
 * Declares reads and patches of rows in a table chosen at call time by name, with rows returned as
 * string-keyed dictionaries. The model and uid parameters are typed object, so callers can pass
 * any shape.
 */
using LorraTia.Domain.User.Model;
using LorraTia.Common.Models;
using System.Collections.Generic;

namespace LorraTia.Domain.CustomTable.Service
{
    public interface IManageCustomTableClientPortalViewModel
    {
        List<Dictionary<string, string>> GetCustomTableClientPortalViewModel(UserViewModel uvm, string tableName, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr);

        Dictionary<string, string> PatchCustomTable(UserViewModel uvm, object insertModel, string tblName, JSResponse<Dictionary<string, string>> jsr);
        /// <summary>
        /// Adds a uid and places the table name before the update model, unlike the overload above,
        /// where the table name comes last.
        /// </summary>
        Dictionary<string, string> PatchCustomTable(UserViewModel uvm, object uid, string tblName, object updateModel, JSResponse<Dictionary<string, string>> jsr);

        /// <summary>
        /// The uid is typed object here as well, and the table name comes first.
        /// </summary>
        Dictionary<string, string> GetCustomTableClientPortalViewModelByUid(UserViewModel uvm, string tableName, object Uid, JSResponse<Dictionary<string, string>> jsr);


    }
}
