using LorraTia.Domain.LawDict.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawDict.Service
{
    /// <summary>
    /// IManageLawDicts interface: Defines the functions used to retrieve LawDictModels for a user described by a UserViewModel.
    /// </summary>
    public interface IManageLawDicts
    {
        //This allows the public to access the list of 'LawDictModels' for the specific user and grab all available user info.
        List<LawDictModel> GetLawDicts(UserViewModel uvm);

        //This allows the public to access the LawDictModel and get the specific table name and field name from the said model and grab the associated user info.
        LawDictModel GetLawDictByTableAndField(UserViewModel uvm, string fieldName, string tableName);

        //This allows the public to access the LawDictModel and get the specific uid from the said model  and grab the associated user info.
        LawDictModel GetLawDictByUid(UserViewModel uvm, long uid);

        //This allows the public to access the LawDictModel and get the specific table name and the specific field name from the said model and grab the associated user info.
        LawDictModel GetLawDictByTableAndFieldLists(UserViewModel uvm, string fieldName, string tableName);

        //Gets a list of user defined fields for the table specified
        List<LawDictModel> GetLawDictByTableAndFieldListforUserDefinedFields(UserViewModel uvm, string tableName);

        /// <summary>
        /// Overload that takes a single field name as well as the table. With two string arguments
        /// it is picked over the table-only version.
        /// </summary>
        List<LawDictModel> GetLawDictByTableAndFieldListforUserDefinedFields(UserViewModel uvm, string tableName, string fieldName);

        /// <summary>
        /// Takes several field names at once and returns string-keyed dictionaries of string rows
        /// rather than LawDictModels, so callers read values by key.
        /// </summary>
        Dictionary<string, List<Dictionary<string, string>>> GetLawDictByTableAndFieldListforUserDefinedFields(UserViewModel uvm, string tableName, List<string> fieldNames);
    }
}
