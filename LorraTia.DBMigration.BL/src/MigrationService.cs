/*
 * Drives the migration from the ADS source to the PostgreSQL destination. MigrationWorkflow picks
 * one of two paths. The new-database path runs the pre-check and roles, then builds a blank
 * database from scripts. The existing-database path runs the pre-check and table migration, then
 * the function, config, role, permission and ownership services, in that order. MigrateDB prepares
 * the database, schema and pgcrypto, then copies each source table. It splits tables that exceed
 * the field limit into linked partitions, moves rows in chunks sized by varbinary volume, and then
 * converts stored queries and the RemoteAPI password. Every service shares one settings object,
 * which is updated in place with the destination database and schema names.
 */
using LorraTia.AdvantageProvider;
using LorraTia.DBMigration.BL.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LorraTia.DBMigration.BL
{
	public class MigrationService
	{
		private SettingsMigration settingsMigration;
		private IProgressEventSubscribe progressEventSubscribe;
		private ILog log;

		public MigrationService(SettingsMigration _settingsMigration, IProgressEventSubscribe _progressEventSubscribe, ILog _log)
		{
			settingsMigration = _settingsMigration;
			progressEventSubscribe = _progressEventSubscribe;
			log = _log;
		}

		public void MigrationWorkflow()
		{

			//New DB Workflow
			if (settingsMigration.IsNewDBInstallation)
			{
				// Returning here keeps the existing-database steps from running after a new
				// database is built.
				this.NewDBWorkflow();
				return;
			}


			//Existing DB Migration Workflow
			this.ExistingDBWorkflow();
			 
		}

		public void ExistingDBWorkflow() {
			var preServices = new MigrationPreCheckService(settingsMigration, progressEventSubscribe, log);
				// A throw from PreCheck stops every step after it.
				preServices.PreCheck();

				// A separate MigrationService instance runs MigrateDB with the same settings,
				// subscriber and log as this one.
				var service = new MigrationService(settingsMigration, progressEventSubscribe, log);
				service.MigrateDB();

				var migrateFunctions = new MigrationOfFunctionsService(settingsMigration, progressEventSubscribe, log);
				migrateFunctions.MigrateFunctions();

				var migrateConfigs = new MigrationOfConfigsService(settingsMigration, progressEventSubscribe, log);
				migrateConfigs.MigrateConfigs();

				var migratePermissions = new MigrationOfPermissionsService(settingsMigration, progressEventSubscribe, log);
				// These three run in this order. Each catches its own errors, so a failure in one
				// does not stop the next.
				migratePermissions.MigrateRoles();
				migratePermissions.MigratePermissions();
				migratePermissions.MigrateOwnership();
		}

		public void NewDBWorkflow()
		{
			//Preservices
			var preServices = new MigrationPreCheckService(settingsMigration, progressEventSubscribe, log);
			preServices.PreCheck();

			//Migrate Roles
			var migratePermissions = new MigrationOfPermissionsService(settingsMigration, progressEventSubscribe, log);
			migratePermissions.MigrateRoles();

			//Create New Blank DB
			var newBlankDBService = new NewBlankDBCreationService(settingsMigration, progressEventSubscribe, log);
			// No source tables are read on this path; the blank database is built from the PG
			// creation scripts.
			newBlankDBService.CreateNewBlankDB();

		}

		public void MigrateDB()
		{


			progressEventSubscribe.SendUpdateMessage("Start Migration.");
			log.Write("Start Migration Service.  ");


			//Source
			var sourceDB = new SourceDB(settingsMigration);

			//Destination
			var destinationDB = new DestinationDB(settingsMigration);


			progressEventSubscribe.SendUpdateMessage("Get Table List.");
			log.Write("Get Table List.");
			// Table names are read before anything changes on the destination, so a source
			// connection failure throws here with nothing created.
			IEnumerable<string> tables = sourceDB.GetTables();


			// An existing database is reused only if its encoding matches the setting and neither
			// target schema exists yet. Either failure throws and stops the migration.
			if (destinationDB.DoesDBExist()) {

				log.Write("Check DB Encoding is correct: " + settingsMigration.DestinationDBEncoding + " ");
				progressEventSubscribe.SendUpdateMessage("Check DB Encoding is correct: " + settingsMigration.DestinationDBEncoding);
				var (isEncodingCorrect, EncodingName) = destinationDB.IsEncodingCorrect(settingsMigration);

				if (!isEncodingCorrect)
				{
					var errorMsg = "Create Schema Error. Existing DB Encoding is not correct. Required: " + settingsMigration.DestinationDBEncoding + "; but DB has " + EncodingName + ".  Database must have the required scehma";
					progressEventSubscribe.SendUpdateMessage(errorMsg);
					log.Write(errorMsg);
					throw new Exception(errorMsg);
				}

				log.Write("Check Schema exists: " + settingsMigration.ALSchemaName + "," + settingsMigration.AuditSchemaName + " ");
				progressEventSubscribe.SendUpdateMessage("Check Schema exists: " + settingsMigration.ALSchemaName + "," + settingsMigration.AuditSchemaName);
				try
				{
					if (destinationDB.DoALSchemasExist())
					{

						var errorMsg = "Create Schema Error. Schema(s) already exists: " + settingsMigration.ALSchemaName + "," + settingsMigration.AuditSchemaName + ".  Please manually remove schema(s) or chose a different schema name.";
						progressEventSubscribe.SendUpdateMessage(errorMsg);
						log.Write(errorMsg);
						throw new Exception(errorMsg);
					}
				}
				catch (Exception e)
				{
					log.Write("Create Schema Error " + e.Message);
					// The rethrow keeps the original exception, including the already-exists error
					// thrown just above.
					throw;
				}
			
			}

			// A table space is created only in PROD and only when missing. A creation failure is
			// rethrown with its message, logged again by the outer catch, and stops the migration.
			try
			{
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
			}
			catch (Exception e)
			{
				log.Write("Error checking TableSpace " + e.Message);
				throw;
			}

			//Create DB
			log.Write("Create DB " + settingsMigration.DestinationDBName);
			progressEventSubscribe.SendUpdateMessage("Create DB.");
			// Created only when missing; an existing database has already passed the encoding and
			// schema checks above.
			if (!destinationDB.DoesDBExist())
			{
				destinationDB.CreateDB();
			}

			//DB name may change.  Update config with new name.
			settingsMigration.UpdatePGConnectionInfo_DatabaseName(settingsMigration.DestinationDBName);

			//Create Schema and update config.
			destinationDB.CreateDBSchema();
			settingsMigration.UpdatePGConnectionInfo_ALSchema(settingsMigration.ALSchemaName);

			// pgcrypto is recreated after the switch to the new schema. The RemoteAPI password
			// conversion near the end relies on its bcrypt support.
			destinationDB.DropAndCreatePgcryptoInDB();




			foreach (string tableName_ADS in tables)
			{

				
				// Skipped tables are matched on the trimmed, lower-cased ADS name.
				if (Map.CheckTableIsToBeSkipped(tableName_ADS.Trim().ToLower()))
				{
					continue;
				}


				log.Write("Retrieving field list from : " + tableName_ADS.Trim());

				//get field list from from ads
				List<SystemColumns> listOfFields = sourceDB.GetFields(tableName_ADS);


				//split table?
				int maxFieldsPerTable = settingsMigration.PGDb_FieldMaxPerTable;
				int fieldCount = listOfFields.Count;
				// The partition count is the ceiling of fields over the limit: 3500 fields with a
				// limit of 1600 give 2 full tables plus 1 for the remaining 300, so 3. A table
				// with no fields gives 0 partitions and copies nothing. The limit must be above
				// zero or the division throws.
				int _tablecount = fieldCount / maxFieldsPerTable;
				int _tablecountPlusMod = fieldCount % maxFieldsPerTable == 0 ? 0 : 1;
				int tableCountPartitions = _tablecount + _tablecountPlusMod;

				var fieldCountMessage = $"Field count for {tableName_ADS.Trim()} : {fieldCount}. " + (tableCountPartitions == 1 ? "" : $"PG field limit is set to {maxFieldsPerTable}, so we will need {tableCountPartitions} tables. ");
				log.Write(fieldCountMessage);
				// Set from RecordCount after each partition's transfer.
				long destinationTableCount = 0;



				int listOfFields_SkipCount = 0;
				List<Dictionary<string, object>> data_results = new List<Dictionary<string, object>>();
				for (int tableCount = 1; tableCount <= tableCountPartitions; tableCount++)
				{
					// Each pass takes at most the limit, starting after the fields of the earlier
					// passes: with a limit of 1600, pass 1 takes fields 1-1600, pass 2 1601-3200.

					List<SystemColumns> tableFields;

					//Need to split tables and add key
					if (tableCountPartitions > 1)
					{
						//Split tales into more than one table.

						SystemColumns pkField = listOfFields.Where(sf => sf.Field_Type == AdvantageFieldTypes.ADSFieldType.autoinc).FirstOrDefault();

						// Splitting needs an autoinc column to link the partitions. Without one
						// the exception leaves MigrateDB and the migration stops.
						if (pkField == null)
						{
							throw new System.DataMisalignedException("Table " + tableName_ADS + " has no obvious auto incrementing primary key.  Since it has a large number of fields that needs to be split into multiple tables, it needs a key.");
						}

						// Skip uses the count from earlier partitions, which is updated at the end
						// of each pass. Take on the last pass returns only the remaining fields,
						// so 3500 fields give slices of 1600, 1600 and 300.
						tableFields = listOfFields.Skip(listOfFields_SkipCount).Take(maxFieldsPerTable).ToList();

						// When the autoinc field is not in this slice, two columns are put in
						// front. pk_ab(n-1) copies the autoinc column's type and settings, and
						// fk_ab(n-1) is an Integer; for partition 2 they are pk_ab1 and fk_ab1.
						// The partition that already holds the autoinc field gets neither.
						if (tableFields.Where(tf => tf.Name == pkField.Name).FirstOrDefault() == null)
						{ 
							//This table does not have the PK field so add it

							//Add PK and FK to pull data in consistently from the ADS table prespective
							var newPKField = new LorraTia.AdvantageProvider.SystemColumns { Field_Type = pkField.Field_Type, Field_Length = pkField.Field_Length, Field_Decimal = pkField.Field_Decimal, Field_Can_Be_Null = pkField.Field_Can_Be_Null, Field_Default_Value = pkField.Field_Default_Value, Parent = pkField.Parent };
							newPKField.Name = $"pk_ab{tableCount-1}";

							var newFKField = new LorraTia.AdvantageProvider.SystemColumns();
							newFKField.Name = $"fk_ab{tableCount - 1}";
							newFKField.Field_Type = AdvantageFieldTypes.ADSFieldType.Integer;
							newFKField.Parent = newPKField.Parent;

							// tableFields is a new list from ToList, so these inserts leave
							// listOfFields and the later skip counts unchanged.
							tableFields.Insert(0, newPKField);
							tableFields.Insert(1, newFKField);
						}
					}
					else
					{
						//No need to split tables.
						tableFields = listOfFields.ToList();
					}

					//Create Table in destination
					List<MapOfFields> tableAndFieldMaps = new List<MapOfFields>();
					// Partition 1 keeps the mapped table name, and partition n gets the suffix
					// _ab(n-1), so 3 partitions become name, name_ab1 and name_ab2.
					string tableName_PG = Map.GetTableName_ADS2PG(tableName_ADS) + (tableCount == 1 ? "" : $"_ab{tableCount - 1}");
					log.Write("Creating Table: " + tableName_PG.Trim());
					try
					{
						// The returned field maps drive the upsert and SERIAL reset below. If
						// creation fails, the error is reported, the maps stay empty and the loop
						// continues.
						tableAndFieldMaps = destinationDB.CreateTableWithNotNullAndDefaults(tableName_PG, tableFields);
					}
					catch (Exception e)
					{
						var errorMsg = "Create Table Error. " + tableName_PG.Trim() + ". " + e.Message + (e.InnerException == null ? "" : e.InnerException.Message);
						progressEventSubscribe.SendUpdateMessage(errorMsg);
						log.Write(errorMsg);
					}

					//Data
					long sourceTableCount = 0;
					// Total varbinary byte volume of the source table, filled in by
					// GetTableMetaData.
					long vbVarBinaryTotalByteLength = 0;

					// chunkRow is the 1-based first row of the next chunk. If the metadata call
					// fails, chunkCount stays 1 and the whole table is read in one call.
					long chunkRow = 1;
					long chunkRowCount = 1;

					long chunkCount = 1;
					long byteLimitWhenTransferringData = settingsMigration.PGDb_ByteLimitWhenTransferringData;


					//Calculate Chunks needed to transfer data
					try
					{
						sourceDB.GetTableMetaData(tableName_ADS, out sourceTableCount, out vbVarBinaryTotalByteLength);

						progressEventSubscribe.SendUpdateMessage($"{tableName_ADS} Row count: {sourceTableCount}");

						// For example, 1000 rows, 250 bytes of varbinary and a limit of 100 give
						// 250/100 + 1 = 3 chunks of 1000/3 + 1 = 334 rows, starting at rows 1, 335
						// and 669. Below the limit the integer division gives 0, so there is one
						// chunk holding all rows.
						chunkRowCount = vbVarBinaryTotalByteLength > byteLimitWhenTransferringData ? sourceTableCount / ((vbVarBinaryTotalByteLength / byteLimitWhenTransferringData) + 1) + 1 : sourceTableCount;
						chunkCount = (vbVarBinaryTotalByteLength / byteLimitWhenTransferringData) + 1;

					}
					catch (Exception e)
					{
						var errorMsg = "Chunking Error. Could not get data needed to calculate chunk size. " + tableName_ADS.Trim() + ". " + e.Message + (e.InnerException == null ? "" : e.InnerException.Message);
						progressEventSubscribe.SendUpdateMessage(errorMsg);
						log.Write(errorMsg);
					}



					//Transfer Data
					for (int chunk = 1; chunk <= chunkCount; chunk++)
					{
						//get data limit by byte (size of all varbinarary fields).  Need to loop through until it ends.

						try
						{
							// A single chunk reads the whole table without paging; otherwise
							// chunkRowCount rows are read starting at chunkRow.
							if (chunkCount == 1)
							{
								data_results = sourceDB.GetData(tableName_ADS);
							}
							else
							{
								data_results = sourceDB.GetData(tableName_ADS, chunkRowCount, chunkRow);
							}



							int resultCount = data_results != null ? data_results.Count() : 0;

							log.Write($"Retrieved data from {tableName_ADS.Trim()}.  Record Count: {resultCount};");
						}
						catch (Exception e)
						{
							var errorMsg = "Data Retrieval Error. " + tableName_ADS.Trim() + ". " + e.Message + (e.InnerException == null ? "" : e.InnerException.Message);
							progressEventSubscribe.SendUpdateMessage(errorMsg);
							log.Write(errorMsg);
						}



						try
						{
							var chunkText = chunkCount > 1 ? $" -- chunk: {chunk} of {chunkCount}" : "";
							progressEventSubscribe.SendUpdateMessage("Insert data " + tableName_PG.Trim() + ". " + chunkText);
							log.Write("Insert data " + tableName_PG.Trim() + ". " + chunkText);


							// Every chunk is written into the same partition table through the
							// maps returned by table creation.
							destinationDB.UpsertData(tableName_PG, tableAndFieldMaps, data_results, log);
							destinationTableCount = 0;

						}
						catch (Exception e)
						{
							var errorMsg = "Data Write Error. " + tableName_PG.Trim() + ". " + e.Message + (e.InnerException == null ? "" : e.InnerException.Message);
							progressEventSubscribe.SendUpdateMessage(errorMsg);
							log.Write(errorMsg);
						}

						// Advances even when a read or write fails, so a failed chunk is not
						// retried.
						chunkRow = chunkRow + chunkRowCount;

					}



					//Handle SERIAL type primary keys
					try
					{
						// Runs once per partition, after all of its chunks are written.
						destinationDB.ResetAutoIncInSerialFields(tableName_PG, tableAndFieldMaps, log);
					}
					catch (Exception e)
					{
						var errorMsg = "Reset Auto Inc Error. " + tableName_PG.Trim() + ". " + e.Message + (e.InnerException == null ? "" : e.InnerException.Message);
						progressEventSubscribe.SendUpdateMessage(errorMsg);
						log.Write(errorMsg);
					}


					// Sets where the next partition's slice starts: after pass 2 with a limit of
					// 1600, the next Skip is 3200.
					listOfFields_SkipCount = maxFieldsPerTable * tableCount;

					//Record Count
					destinationTableCount = destinationDB.RecordCount(tableName_PG.Trim());
					var recordCountMessage = $"Final Record Count:: ADS: {tableName_ADS.Trim()} {sourceTableCount} >> PG: {tableName_PG.Trim()} {destinationTableCount}";
					log.Write(recordCountMessage);
					// Each partition is compared with the full source row count. A mismatch is
					// reported but does not stop the migration.
					if (sourceTableCount != destinationTableCount)
					{
						log.Write("Error: Record Count mismatch! ********************");
						progressEventSubscribe.SendUpdateMessage(recordCountMessage);
						progressEventSubscribe.SendUpdateMessage("Error: Record Count mismatch! ********************");
					}
				}





			}


			//Update Law Query
			try
			{
				progressEventSubscribe.SendUpdateMessage("Convert LawQuery Data from xSQL to PGSql");
				log.Write("Convert LawQuery Data from xSQL to PGSql");
				// Runs after every table is copied, because it converts data already in the
				// destination.
				destinationDB.ConvertLawQuery(log);
			}
			catch (Exception e)
			{
				var errorMsg = "LawQuery Conversion Error. " + e.Message + (e.InnerException == null ? "" : e.InnerException.Message);
				progressEventSubscribe.SendUpdateMessage(errorMsg);
				log.Write(errorMsg);
			}

			//Update LawPersist RemoteAPI
			try
			{
				progressEventSubscribe.SendUpdateMessage("Convert LawPersist RemoteAPI pwd to pgcrypto.bcrypt");
				log.Write("Convert LawPersist RemoteAPI pwd to pgcrypto.bcrypt");
				// Reads the RemoteAPI setting from the source. A null setting is treated as the
				// field being absent, and the conversion is skipped.
				var (lawPersist, remoteAPISetting) = sourceDB.GetRemoteApiSettings();

				if (remoteAPISetting != null)
				{
					destinationDB.ConvertRemoteApiPwd(lawPersist, remoteAPISetting, log);
				}
				else
				{
					progressEventSubscribe.SendUpdateMessage("Convert LawPersist RemoteAPI pwd to pgcrypto.bcrypt skipped.  Field doesn't exist.  RemoteAPI may not be provisioned.");
					log.Write("Convert LawPersist RemoteAPI pwd to pgcrypto.bcrypt skipped.  Field doesn't exist.  RemoteAPI may not be provisioned.");
				}

			}
			catch (Exception e)
			{
				var errorMsg = "LawPersist RemoteAPI pwd Conversion Error. " + e.Message + (e.InnerException == null ? "" : e.InnerException.Message);
				progressEventSubscribe.SendUpdateMessage(errorMsg);
				log.Write(errorMsg);
			}


			

			progressEventSubscribe.SendUpdateMessage("Table Migration Completed.");
			log.Write("Table Migration Completed.");
		}

		public ResponseObject<string> MigrateDB_TestConnx()
		{
			//Source
			var sourceDB = new SourceDB(settingsMigration);

			//Destination
			var destinationDB = new DestinationDB(settingsMigration);

			ResponseObject<string> returnData = new ResponseObject<string>();
			returnData.success = false;

			// A new-database install has no source to reach, so only the destination connection is
			// tried.
			if(!settingsMigration.IsNewDBInstallation){
				try
				{
					IEnumerable<string> tables = sourceDB.GetTables();

				}
				catch (Exception e)
				{
					returnData.success = false;
					returnData.message = "Unable to connect to source database. " + e.Message + " " + (e.InnerException == null ? "" : e.InnerException.Message);
					log.Write(returnData.message);
					return returnData;
				}
			}

			
			

			try
			{

				// Only reaching the server matters here; the returned exists flag is discarded.
				destinationDB.DoesDBExist();

			}
			catch (Exception e)
			{
				returnData.success = false;
				returnData.message = "Unable to connect to destination database. " + e.Message + " " + (e.InnerException == null ? "" : e.InnerException.Message);
				log.Write(returnData.message);
				return returnData;
			}



			
			// Success is set only after both connections pass. Each failure returns early with
			// success false and the exception text.
			returnData.success = true;
			returnData.message = "Success";

			return returnData;
			

		}
				
		public void MigrateDB_Batch()
		{
			


			//Source
			var sourceDB = new SourceDB(settingsMigration);

			//Destination
			var destinationDB = new DestinationDB(settingsMigration);
			


			IEnumerable<string> tables = sourceDB.GetTables();



			if (destinationDB.DoesDBExist())
			{
				// This path drops an existing destination database and creates a fresh one,
				// whereas MigrateDB reuses it after its checks.
				destinationDB.DropDBIfExists();
			}

			destinationDB.CreateDB();


			settingsMigration.UpdatePGConnectionInfo_DatabaseName(settingsMigration.DestinationDBName);
			// As in MigrateDB: the schema is made before the connection is pointed at it, and the
			// hashing functions of pgcrypto are installed.
			destinationDB.CreateDBSchema();
			settingsMigration.UpdatePGConnectionInfo_ALSchema(settingsMigration.ALSchemaName);
			destinationDB.DropAndCreatePgcryptoInDB();

			List<SystemColumns> systemColumns = sourceDB.GetAllFields();
			// All tables are created at once from the full source column list. CreateTables
			// returns one list of field maps per table, keyed by string, which the upserts below
			// receive.
			Dictionary<string, List<MapOfFields>> destinationtableAndFieldMapList = destinationDB.CreateTables(tables, systemColumns);

			foreach (string tableName in tables)
			{
				// Each table is read whole, with no field-limit split and no byte-size chunking.
				// An exception here leaves the method.
				List<Dictionary<string, object>> data_results = sourceDB.GetData(tableName);

				destinationDB.UpsertData_Batch(tableName, destinationtableAndFieldMapList, data_results, log);

			}


		}


		public async Task MigrateDB_BatchAsync()
		{



			//Source
			var sourceDB = new SourceDB(settingsMigration);

			//Destination
			var destinationDB = new DestinationDB(settingsMigration);



			IEnumerable<string> tables = sourceDB.GetTables();



			if (destinationDB.DoesDBExist())
			{
				destinationDB.DropDBIfExists();
			}

			destinationDB.CreateDB();


			settingsMigration.UpdatePGConnectionInfo_DatabaseName(settingsMigration.DestinationDBName);
			// As in MigrateDB: the schema is made before the connection is pointed at it, and the
			// hashing functions of pgcrypto are installed.
			destinationDB.CreateDBSchema();
			settingsMigration.UpdatePGConnectionInfo_ALSchema(settingsMigration.ALSchemaName);
			destinationDB.DropAndCreatePgcryptoInDB();

			List<SystemColumns> systemColumns = sourceDB.GetAllFields();
			Dictionary<string, List<MapOfFields>> destinationtableAndFieldMapList = destinationDB.CreateTables(tables, systemColumns);

			foreach (string tableName in tables)
			{
				List<Dictionary<string, object>> data_results = sourceDB.GetData(tableName);

				// Tables are awaited one at a time, so writes never overlap; only the destination
				// upsert is asynchronous, and the source read blocks.
				await destinationDB.UpsertData_BatchAsync(tableName, destinationtableAndFieldMapList, data_results, log);

			}


		}



	}
}
