/*
 * Declares insert and update checks for rows of a table named at call time. The update check also
 * receives the existing row as a string dictionary.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.CustomTable.Validate
{
    public interface IValidateCustomTable
    {
        bool ValidateCustomTableSaveUpdate<T>(UserViewModel uvm, object model, Dictionary<string,string> oldModel, string tableName, JSResponse<T> jsResponse);

        bool ValidateCustomTableSaveInsert<T>(UserViewModel uvm, object model, string tableName, JSResponse<T> jsResponse);

    }
}
