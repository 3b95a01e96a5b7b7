/*
 * Builds an empty destination database from the PG creation scripts returned by Map, without
 * reading any source data. It creates the table space in PROD when missing, then runs the DB
 * script. It then points the shared settings at the new database and schema, recreates pgcrypto,
 * runs the TBL script and finally empties lawusers. A script failure is reported and the steps
 * continue, while a table space failure throws.
 */
using LorraTia.AdvantageProvider;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Claims;

namespace LorraTia.DBMigration.BL
{
	public class NewBlankDBCreationService
	{
		private SettingsMigration settingsMigration;
		private IProgressEventSubscribe progressEventSubscribe;
		private ILog log;

		public NewBlankDBCreationService(SettingsMigration _settingsMigration, IProgressEventSubscribe _progressEventSubscribe, ILog _log)
		{
			settingsMigration = _settingsMigration;
			progressEventSubscribe = _progressEventSubscribe;
			log = _log;
		}

		public void CreateNewBlankDB()
		{
			progressEventSubscribe.SendUpdateMessage("Start New Blank DB Creation.");
			log.Write("Start New Blank DB Creation.");

			var destinationDB = new DestinationDB(settingsMigration);

			//Get all New DB Scripts from assembly
			progressEventSubscribe.SendUpdateMessage("Getting New DB scripts.");
			log.Write("Getting New DB scripts.");
			// The dictionary must hold the keys DB and TBL; a missing key throws
			// KeyNotFoundException at its lookup below.
			Dictionary<string, string> newDBCreationScripts = LorraTia.DBMigration.BL.Map.GetDbCreationScripts_PG(settingsMigration);

			//create Table Space
			if (settingsMigration.Environment == Environment.PROD && !destinationDB.DoesTableSpaceExist())
			{
				log.Write("Creating table space '" + settingsMigration.TableSpaceName + "'");
				progressEventSubscribe.SendUpdateMessage("Create TableSpace.");
				try
				{
					destinationDB.CreateTableSpace();
				}
				catch (Exception e)
				{
					var errorMsg = "Create table space error: " + e.Message;
					progressEventSubscribe.SendUpdateMessage(errorMsg);
					log.Write(errorMsg);
					throw new Exception(errorMsg);
				}


			}

			//Database
			log.Write("Creating Databases");
			progressEventSubscribe.SendUpdateMessage("Creating Databases");
			// The DB script runs before the connection settings are switched to DestinationDBName,
			// and the TBL script runs after the switch.
			if (!destinationDB.WriteFunctions(newDBCreationScripts["DB"], log))
			{
				progressEventSubscribe.SendUpdateMessage("Error Creating Entities. DB");
				log.Write("Error Creating Entities.  DB ");
			}

			//Process others!

			settingsMigration.UpdatePGConnectionInfo_DatabaseName(settingsMigration.DestinationDBName);
			settingsMigration.UpdatePGConnectionInfo_ALSchema(settingsMigration.ALSchemaName);

			destinationDB.DropAndCreatePgcryptoInDB();


			log.Write("Creating Tables, etc");
			progressEventSubscribe.SendUpdateMessage("Creating Tables, etc");
			if (!destinationDB.WriteFunctions(newDBCreationScripts["TBL"], log))
			{
				progressEventSubscribe.SendUpdateMessage("Error Creating Entities. TBL");
				log.Write("Error Creating Entities.  TBL  ");
			}



			progressEventSubscribe.SendUpdateMessage("Deleting all from lawusers");
			log.Write("Deleting all from lawusers");
			// Any rows the scripts placed in lawusers are removed, so the new database starts with
			// no users.
			destinationDB.DeleteAllFromTable("lawusers", log);

			progressEventSubscribe.SendUpdateMessage("Creation of DB, tables, Functions, Views and Stored Procedures Completed.");
			log.Write("Creation of DB, tables, Functions, Views and Stored Procedures Completed.");



			
		}
	}
}
