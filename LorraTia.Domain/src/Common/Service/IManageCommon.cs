/*
 * Contract for generic table helpers driven by table and field names. It checks whether a field
 * exists, fills nulls in a row found by primary key, and lists a table's fields. It also returns
 * one row as a field-to-value dictionary and gives a timestamp string via Time4Stamps.
 */
using LorraTia.Domain.Contact.Model;

using LorraTia.Domain.User.Model;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using System.Collections.Generic;

namespace LorraTia.Domain.Common.Service
{
    public interface IManageCommon
    {

        bool CheckFieldExists(UserViewModel uvm, string field, string table);
        bool FillNulls(UserViewModel uvm, TableProperties tableProperties, string PKFieldName, object PKFieldValue);
        List<Dictionary<string, string>> FieldList(UserViewModel uvm, string tableName);

        Dictionary<string, string> GetAllById(UserViewModel uvm,  string tableName, string PKFieldName, object PKFieldValue);

        string Time4Stamps(UserViewModel uvm);
      
    }
}
