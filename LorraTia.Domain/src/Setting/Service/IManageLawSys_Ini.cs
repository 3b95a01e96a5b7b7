/*
 * Declares a read of settings given a file path and name, and a save of one section, key and value
 * under the same path and name, returning bool.
 */
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Setting.Service
{
    public interface IManageLawSys_Ini
    {
        List<LawSys_IniModel> GetSettings(UserViewModel uvm, string filePath, string fileName);
        bool SaveSettings(UserViewModel uvm, string filePath, string fileName, string section, string key, string value);
    }
}
