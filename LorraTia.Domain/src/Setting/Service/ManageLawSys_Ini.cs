/*
 * Reads and writes values in an INI file located by a directory and a file name, through IniFile.
 * GetSettings returns six fixed keys from the Scheduled_Shutdown section as section, key and value
 * records, and SaveSettings writes a single key to any section. Both methods check that the
 * directory and then the file exist and throw IOException otherwise, so a missing file is never
 * created here.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using Newtonsoft.Json;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Domain.Setting.Model;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Common.Model;
using LorraTia.Domain.LawPersist;
using LorraTia.Domain.LawPersist.Validate;
using System.IO;


namespace LorraTia.Domain.Setting.Service
{
public class ManageLawSys_Ini : IManageLawSys_Ini
{

		public List<LawSys_IniModel> GetSettings(UserViewModel uvm, string filePath, string fileName)
		{
            var model = new List<LawSys_IniModel>();

            // If fileName is an absolute path, Path.Combine returns it unchanged, while the
            // directory check below still tests filePath.
            string path = Path.Combine(filePath, fileName);

            if (!Directory.Exists(filePath))
                throw new IOException(fileName + " directory not found." + filePath);

            if (!File.Exists(path))
                throw new IOException(fileName + " file not found." + path);

            var iniFile = new IniFile(path);
            // The list order is fixed and every entry comes from the Scheduled_Shutdown section,
            // whatever other keys the file holds.
            model.Add(new LawSys_IniModel { section = "Scheduled_Shutdown", key = "Enabled", value = iniFile.Read("Enabled", "Scheduled_Shutdown") });
            model.Add(new LawSys_IniModel { section = "Scheduled_Shutdown", key = "AllowedIn", value = iniFile.Read("AllowedIn", "Scheduled_Shutdown") });
            model.Add(new LawSys_IniModel { section = "Scheduled_Shutdown", key = "ExitAt", value = iniFile.Read("ExitAt", "Scheduled_Shutdown") });
            model.Add(new LawSys_IniModel { section = "Scheduled_Shutdown", key = "ForcedAt", value = iniFile.Read("ForcedAt", "Scheduled_Shutdown") });
            model.Add(new LawSys_IniModel { section = "Scheduled_Shutdown", key = "CountdownInterval", value = iniFile.Read("CountdownInterval", "Scheduled_Shutdown") });
            model.Add(new LawSys_IniModel { section = "Scheduled_Shutdown", key = "ForceOut", value = iniFile.Read("ForceOut", "Scheduled_Shutdown") });

            return model;

		}

        public Boolean SaveSettings(UserViewModel uvm, string filePath, string fileName, string section, string key, string value)
        {
            var model = new List<LawSys_IniModel>();

            string path = Path.Combine(filePath, fileName);

            if (!Directory.Exists(filePath))
                throw new IOException(fileName + " directory not found." + filePath);

            if (!File.Exists(path))
                throw new IOException(fileName + " file not found." + path);

            var iniFile = new IniFile(path);
            // Only the write is guarded, so a missing directory or file still throws, while a
            // failure during the write returns false.
            try
            {
                iniFile.Write(key, value, section);
                return true;
            }
            catch
            {
                return false;
            }

        }
}
}
