using LorraTia.Domain.LawDictCustomTable.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawDictCustomTable.Service
{
    /// <summary>
    /// IManageLawDictCustomTables interface: Defines the functions used to retrieve
    /// LawDictCustomTableModels for a user described by a UserViewModel.
    /// </summary>
    public interface IManageLawDictCustomTables
    {
        //This allows the public to access the list of 'LawDictCustomTables' for the specific user and grab all available user info.
        List<LawDictCustomTableModel> GetLawDictCustomTables(UserViewModel uvm);

        //This allows the public to access the LawDictCustomTableModel for the specific table name and grab the associated user info.
        LawDictCustomTableModel GetLawDictCustomTableByTable(UserViewModel uvm, string tableName);

        //This allows the public to access the LawDictCustomTableModel for the specific uid and grab the associated user info.
        LawDictCustomTableModel GetLawDictCustomTableByUid(UserViewModel uvm, long uid);
    }
}
