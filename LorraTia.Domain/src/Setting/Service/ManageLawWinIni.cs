/*
 * Locates lawwin.ini and returns seven fixed keys from its Main, SearchBar and Queries sections as
 * section, key and value records. The first candidate depends on the OS major version: above 5 it
 * is the VirtualStore\Windows folder under LocalAppData, otherwise the user profile folder. If no
 * file exists there, the SystemRoot folder is used instead. The chosen directory and file are then
 * checked, and either one missing throws IOException.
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
	public class ManageLawWinIni : IManageLawWinIni
	{

		public List<LawWinIniModel> GetSettings(UserViewModel uvm)
		{
            var model = new List<LawWinIniModel>();

            string resolvedPath = "";
            string resolvedPathBottomOut = "";

            CheckOSVersion checkos = new CheckOSVersion();
            OperatingSystem envOS = checkos.EnviroOS_Method();

            // For example, a major version of 6 or higher takes the VirtualStore branch, while 5
            // or lower takes the profile branch.
            if (envOS.Version.Major > 5)
            {
                // If the variable is unset, it is null and Path.Combine throws
                // ArgumentNullException.
                var localAppData = System.Environment.GetEnvironmentVariable("LocalAppData");
                resolvedPath = Path.Combine(localAppData, @"VirtualStore\Windows");
                resolvedPathBottomOut = Path.Combine(resolvedPath, @"lawwin.ini");

            }
            else
            {
                var userProfile = System.Environment.GetEnvironmentVariable("UserProfile");
                resolvedPath = userProfile;
                resolvedPathBottomOut = Path.Combine(resolvedPath, @"lawwin.ini");
            }

            // The fallback replaces both the directory and the file path, so the checks below test
            // only the SystemRoot location.
            if (!File.Exists(resolvedPathBottomOut))
            {
                var envWinDir = System.Environment.GetEnvironmentVariable("SystemRoot");
                resolvedPath = envWinDir;
                resolvedPathBottomOut = Path.Combine(resolvedPath, @"lawwin.ini");
            }


            // The directory is checked before the file so the exception message tells the two
            // cases apart.
            if (!Directory.Exists(resolvedPath))
                throw new IOException("LawWin.INI directory not found." + resolvedPath);

            if (!File.Exists(resolvedPathBottomOut))
                throw new IOException("LawWin.INI file not found." + resolvedPathBottomOut);

            var iniFile = new IniFile(resolvedPathBottomOut);
            // Values are returned as IniFile reads them, as strings, with no parsing of numbers or
            // colors.
            model.Add(new LawWinIniModel { section = "Main", key = "FocusOnSearchBar", value= iniFile.Read("FocusOnSearchBar", "Main") });
            model.Add(new LawWinIniModel { section = "SearchBar", key = "SearchBarDelay", value= iniFile.Read("SearchBarDelay", "SearchBar") });
            model.Add(new LawWinIniModel { section = "SearchBar", key = "DoneExtraSecs", value= iniFile.Read("DoneExtraSecs", "SearchBar") });
            model.Add(new LawWinIniModel { section = "SearchBar", key = "SearchBarStartColor", value= iniFile.Read("SearchBarStartColor", "SearchBar") });
            model.Add(new LawWinIniModel { section = "SearchBar", key = "SearchBarFailColor", value= iniFile.Read("SearchBarFailColor", "SearchBar") });
            model.Add(new LawWinIniModel { section = "Queries", key = "Names", value = iniFile.Read("Names", "Queries") });
            model.Add(new LawWinIniModel { section = "Queries", key = "Matters", value = iniFile.Read("Matters", "Queries") });

            return model;
		}
	}
}
