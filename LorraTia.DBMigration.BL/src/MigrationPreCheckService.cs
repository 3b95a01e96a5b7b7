/*
 * Checks, before any migration work, that the process and the source data can be migrated.
 * PreCheck runs the process-architecture check first, then the AbacusCOM version check. Only for
 * silent installs onto an existing database does it then scan for unsupported features. Each
 * feature check reads either the source database through an ADS connection or an abacus.ini file
 * found relative to the source database path. Each failure is reported to the progress subscriber
 * and the log; the COM check and the feature scan then throw, which ends PreCheck.
 */
using LorraTia.AdvantageProvider;
using System;
using System.Collections.Generic;
using System.IO;
using LorraTia.DBMigration.BL.Util;
using System.Linq;
using LorraTia.DBMigration.BL.Services;
using System.Runtime.InteropServices;

namespace LorraTia.DBMigration.BL
{
	public class MigrationPreCheckService
	{
		private SettingsMigration _settingsMigration;
		private IProgressEventSubscribe _progressEventSubscribe;
        private ILog log;
        /// <summary>
        /// Full path of abacus.ini, read by the INI-based feature checks.
        /// </summary>
        private string _abacusIni;

		public MigrationPreCheckService(SettingsMigration settingsMigration, IProgressEventSubscribe progressEventSubscribe, ILog _log)
		{
			_settingsMigration = settingsMigration;
			_progressEventSubscribe = progressEventSubscribe;
            log = _log;


            // Goes two folders above the source database path, then into Settings: a source path
            // of root\app\data gives root\Settings\abacus.ini. GetFullPath collapses the '..'
            // parts.
            _abacusIni = Path.Combine(Path.GetFullPath(Path.Combine(_settingsMigration.SourceDBFilePath, "..", "..")), "Settings", "abacus.ini");
		}

        public void PreCheck()
        {

			_progressEventSubscribe.SendUpdateMessage("Start Pre Check.");
			log.Write("Start Pre Check Service.  *******************************************************************************************************");

			Check32Bit();
			CheckAbacusCOMVersion();

			// The feature scan is skipped for new-database installs and for installs that are not
			// silent.
			if (!_settingsMigration.IsNewDBInstallation && _settingsMigration.IsSilentInstallation)  { 
				CheckUnsupportedFeatures();
			}


			_progressEventSubscribe.SendUpdateMessage("Pre Check Completed.");
			log.Write("Pre Check Completed.");
		}

		private void CheckUnsupportedFeatures()
		{
			_progressEventSubscribe.SendUpdateMessage("Checking for unsupported features.");


			//Setup freefile connection as well
			_settingsMigration.AddSettingConnxString_FreeFile(_settingsMigration.SourceDBFilePath);


			// The free-file connection registered above is what CheckEncryptionEnabled queries
			// through, so it must exist before this loop. Every enabled, unsupported feature is
			// collected as a bulleted line first, so a single exception lists them all.
			var errMsg = "";
			foreach (Feature feature in this.FeaturesToCheck())
			{
                if (!feature.Supported && feature.Enabled)
                {
                    errMsg += System.Environment.NewLine + "     •  " + feature.Description;
                    log.Write("PreCheck Service Error: " + feature.Description + " not supported.");
                }
			}

            if(errMsg.Length > 0)
            {
				// If, for example, both encryption and InfusionSoft sync are on, the message holds
				// two bullets. The exception propagates out of PreCheck and out of both workflows
				// that call it.
				throw new UnsupportedFeatureException("We detected the following feature(s) enabled in ZalsaLix:" + errMsg + System.Environment.NewLine + System.Environment.NewLine + "In order to prevent loss of functionality, the installer has stopped since this update to ZalsaLix does not currently support the capabilities." + System.Environment.NewLine + System.Environment.NewLine + "Please contact technical support for further assistance.");
            }

  
		}

        /// <summary>
        /// Every entry is marked unsupported, so any feature whose Enabled is true stops the
        /// install. The check delegates query either the source database or abacus.ini.
        /// </summary>
        private List<Feature> FeaturesToCheck()
        {
			return new List<Feature>()
			{
				new Feature(() => CheckEncryptionEnabled()){Description = "AES256 Encryption", Supported = false},
				new Feature( () => CheckMoreThan1600Fields()){Description = "Tables with more than 1600 fields", Supported = false},
				new Feature( () => CheckProspectDBEnabled()){Description = "Prospects Database", Supported = false},
				new Feature( () => CheckInfusionSyncEnabled()){Description = "InfusionSoft Sync", Supported = false}
			};
        }

		private bool CheckEncryptionEnabled()
        {
			// Reads the AES Enabled value from lawsysini, trims it and converts it to an integer
			// and then to bool: '1' gives true, '0' gives false.
			return Convert.ToBoolean(Convert.ToInt32(new QueryFreeFile(_settingsMigration.ADSConnectionInfo_FreeFile).SingleResultQuery("select Trim([VALUE]) from lawsysini where [SECTION] = 'AES' and [KEY] = 'Enabled'")));
		}

		private bool CheckDocumentManagerEnabled()
        {
			var connectionInfo = _settingsMigration.ADSConnectionInfo;
			var queryService = new QueryDB(connectionInfo);

			List<Dictionary<string, object>> result = queryService.ExecuteReader("select docservice from lawsys");

			return Convert.ToInt32(result.ElementAt(0)["docservice"]) > 0;
		}

		private bool CheckMoreThan1600Fields()
		{
			var connectionInfo = _settingsMigration.ADSConnectionInfo;
			var queryService = new QueryDB(connectionInfo);

			// Counts the columns of the law1 and law3 tables in the ADS system catalogue. Each
			// query returns one row holding FIELD_COUNT.
			List<Dictionary<string, object>> result = queryService.ExecuteReader("select count(*) as FIELD_COUNT from System.columns where Parent = 'law1'");
			List<Dictionary<string, object>> result2 = queryService.ExecuteReader("select count(*) as FIELD_COUNT from System.columns where Parent = 'law3'");

			// True when either table has more than 1600 columns; exactly 1600 still passes.
			return Convert.ToInt32(result.ElementAt(0)["FIELD_COUNT"]) > 1600 || Convert.ToInt32(result2.ElementAt(0)["FIELD_COUNT"]) > 1600;
		}

		private bool CheckProspectDBEnabled()
		{
			var connectionInfo = _settingsMigration.ADSConnectionInfo;
			var queryService = new QueryDB(connectionInfo);

			//table lawflow exists and there are records in it.
			List<Dictionary<string, object>> result2 = queryService.ExecuteReader("select count(*) as TABLE_COUNT from System.tables where Name = 'lawflow'");
			// The && stops evaluation when lawflow is absent, so the record count is queried only
			// against a table that exists.
			return Convert.ToInt32(result2.ElementAt(0)["TABLE_COUNT"]) > 0 && Convert.ToInt32(queryService.ExecuteReader("select count(*) as RECORD_COUNT from lawflow").ElementAt(0)["RECORD_COUNT"]) > 0;

		}

		private bool CheckNotificationsEnabled()
		{
            var lawSettingIni = IniUtil.ReadValue(_abacusIni, "Notifications", "SysEnabled");
            if (string.IsNullOrWhiteSpace(lawSettingIni))
            {
                return false;
            }
            return Convert.ToInt32(lawSettingIni) > 0 ? true : false;
        }

		private bool CheckInfusionSyncEnabled()
		{
            // A missing or blank SysEnabled entry counts as off. Any integer above zero counts as
            // on, and non-numeric text makes Convert.ToInt32 throw.
            var lawSettingIni = IniUtil.ReadValue(_abacusIni, "Infusionsoft", "SysEnabled");
            if (string.IsNullOrWhiteSpace(lawSettingIni))
            {
                return false;
            }
            return Convert.ToInt32(lawSettingIni) > 0 ? true : false;
		}


		private void CheckAbacusCOMVersion()
        {
            try
            {

                var abaCom = new AbacusCOMLib("", "", log);

                var comVersion = abaCom.RunCOMVersionCheck("");
                // The installed COM version must match this string exactly; any other version,
                // older or newer, fails.
                var requiredVersion = "23.35.10";


                if (comVersion != requiredVersion)
                {
                    var errorMsg = "PreCheck Service Error. This application must use version " + requiredVersion + " of AbacusCOM.DLL.  Current version is " + comVersion + ".";
                    _progressEventSubscribe.SendUpdateMessage(errorMsg);
                    log.Write(errorMsg);
                    // This exception is caught just below and rethrown with the check's prefix, so
                    // a mismatch is reported twice.
                    throw new Exception(errorMsg);
                }

                


            }
            catch (Exception e)
            {

                var extraMessage = "";
                // This exact message is mapped to a hint that the COM component is missing or not
                // registered.
                if (e.Message.Trim() == "Value cannot be null. (Parameter 'type')") {
                    extraMessage = "AbacusCOM is missing or not registered. ";
                }

                var errorMsg = "PreCheck Service Error during AbacusCOM check. " + extraMessage + e.Message + (e.InnerException == null ? "" : e.InnerException.Message);
                _progressEventSubscribe.SendUpdateMessage(errorMsg);
                log.Write(errorMsg);
                // Always rethrown, so a failed COM check ends PreCheck before any feature scan.
                throw new Exception(errorMsg);
            }


        }

        private void Check32Bit()
        {
            try
            {
                // Only a 32-bit x86 process passes; x64 and Arm processes fail.
                if (RuntimeInformation.ProcessArchitecture != Architecture.X86)
                {

                    var errorMsg = "PreCheck Service Error. This Application must be compiled as x86.  Current Architecture selected will not work with AbacusCOM.DLL.";
                    _progressEventSubscribe.SendUpdateMessage(errorMsg);
                    log.Write(errorMsg);
                    throw new Exception(errorMsg);
                }
            }
            catch (Exception e)
            {
                // This catch reports the failure but does not rethrow, so PreCheck goes on to the
                // COM check.
                var errorMsg = "PreCheck Service Error during 32 bit check. " + e.Message + (e.InnerException == null ? "" : e.InnerException.Message);
                _progressEventSubscribe.SendUpdateMessage(errorMsg);
                log.Write(errorMsg);
            }

        }
    }
}
