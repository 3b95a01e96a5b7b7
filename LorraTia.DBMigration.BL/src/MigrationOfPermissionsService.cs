/*
 * Runs three steps against the destination database: roles, then permissions, then object
 * ownership. Each step uses a fresh DestinationDB built from the shared settings. Each step
 * reports its start and end to both the progress subscriber and the log. A failure inside a step
 * is caught, reported with its inner exception text and not rethrown, so the caller goes on to the
 * next step and the completion messages are still sent.
 */
using System;

namespace LorraTia.DBMigration.BL
{
	public class MigrationOfPermissionsService
	{
		private SettingsMigration settingsMigration;
		private IProgressEventSubscribe progressEventSubscribe;
		private ILog log;

		public MigrationOfPermissionsService(SettingsMigration _settingsMigration, IProgressEventSubscribe _progressEventSubscribe, ILog _log)
		{
			settingsMigration = _settingsMigration;
			progressEventSubscribe = _progressEventSubscribe;
			log = _log;
		}
		public void MigrateRoles()
		{
			progressEventSubscribe.SendUpdateMessage("Start Migration of Role Service.");
			log.Write("Start Migration of Role Service.");

			try
			{
				DestinationDB destinationDB = new DestinationDB(settingsMigration);

				destinationDB.AddRoles(log);
			}
			catch (Exception e)
			{
				// The inner message is appended directly after the outer one with no separator;
				// when there is no inner exception nothing is added.
				var errorMsg = "Migration of Role Error. " + e.Message + (e.InnerException == null ? "" : e.InnerException.Message);
				progressEventSubscribe.SendUpdateMessage(errorMsg);
				log.Write(errorMsg);
			}




			progressEventSubscribe.SendUpdateMessage("Migration of Roles Completed.");
			log.Write("Migration of Roles Completed.");
		}


		public void MigratePermissions()
		{
			progressEventSubscribe.SendUpdateMessage("Start Migration of Permissions Service.");
			log.Write("Start Migration of Permissions Service.");

			try
			{
				DestinationDB destinationDB = new DestinationDB(settingsMigration);

				destinationDB.AddPermissions(log);
			}
			catch (Exception e)
			{
				var errorMsg = "Migration of Permissions Error. " + e.Message + (e.InnerException == null ? "" : e.InnerException.Message);
				progressEventSubscribe.SendUpdateMessage(errorMsg);
				log.Write(errorMsg);
			}




			progressEventSubscribe.SendUpdateMessage("Migration of Permissions Completed.");
			log.Write("Migration of Permissions Completed.");
		}

		public void MigrateOwnership()
		{
			progressEventSubscribe.SendUpdateMessage("Start Migration of Permissions Service.");
			log.Write("Start Migration of Permissions Service.");

			try
			{
				DestinationDB destinationDB = new DestinationDB(settingsMigration);

				destinationDB.AddOwnershipToObjects(log);

			}
			catch (Exception e)
			{
				var errorMsg = "Migration of Permissions Error. " + e.Message + (e.InnerException == null ? "" : e.InnerException.Message);
				progressEventSubscribe.SendUpdateMessage(errorMsg);
				log.Write(errorMsg);
			}




			progressEventSubscribe.SendUpdateMessage("Migration of Permissions Completed.");
			log.Write("Migration of Permissions Completed.");

			// This overall completion message comes from this method, which is the last step the
			// existing-database workflow calls.
			progressEventSubscribe.SendUpdateMessage("Migration Completed.");
			log.Write("Migration Completed.");
		}

	}

}
