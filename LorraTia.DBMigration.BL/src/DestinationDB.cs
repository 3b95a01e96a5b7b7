/*
 * Builds and fills a PostgreSQL destination database for a migration from an Advantage source. It
 * creates the tablespace, database, schemas, pgcrypto extension, tables, roles, grants and
 * ownership, checks the server catalogs for objects that already exist, and inserts mapped rows.
 * Every method opens its own PostgresDML from settingsMigration.PGConnectionInfo, so the server
 * database each call reaches depends on what those shared settings hold at that moment. The
 * table-creation methods return MapOfFields lists that pair each source column with its
 * destination column metadata. The insert methods take those lists back to build column lists,
 * named parameters and Map value conversions. DDL and existence checks let errors reach the
 * caller, while most insert, reset and conversion helpers log errors and carry on or return false.
 */
using LorraTia.AdvantageProvider;
using LorraTia.DBMigration.BL.Util;
using LorraTia.PostgresProvider;
using Newtonsoft.Json;
using Npgsql;
using NpgsqlTypes;
using Parameters = LorraTia.PostgresProvider.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LorraTia.DBMigration.BL
{
    public class DestinationDB
    {
        /// <summary>
        /// Every method reads its connection info, object names and customer id from this settings
        /// object. DoALSchemasExist changes its connection string for the length of that call and
        /// puts it back in a finally block.
        /// </summary>
        SettingsMigration settingsMigration { get; set; }
        public DestinationDB( SettingsMigration _settingsMigration)
        {
            settingsMigration = _settingsMigration;
        }
        /// <summary>
        /// No existence check is made. PostgreSQL rejects CREATE TABLESPACE for a name that already
        /// exists, so DoesTableSpaceExist is the matching check.
        /// </summary>
        public void CreateTableSpace()
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            // The tablespace directory is built per customer id under the configured path on the database
            // server. That directory must already exist and be writable by the server for the
            // command to succeed.
            string sql = "CREATE TABLESPACE " + settingsMigration.TableSpaceName + " LOCATION '" + settingsMigration.TableSpaceLocation + settingsMigration.CustomerId+"';";
            postgresDML.NonQuery(sql, new Parameters());
        }
        public void CreateDB()
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            string sql ="";
            // With no encoding configured, the database gets the server's default template and
            // encoding, and no TABLESPACE clause is added even in the LawSys_Unknown environment.
            if (string.IsNullOrWhiteSpace(settingsMigration.DestinationDBEncoding) )
            {
                sql = "CREATE DATABASE " + settingsMigration.DestinationDBName;
            }
            else
            {
                // PostgreSQL only lets a database use an encoding other than the default
                // template's when it is cloned from template0, which is why the encoding branch
                // names it. For example, with name lawdb, encoding UTF8, environment
                // LawSys_Unknown and tablespace ts1, the text becomes "CREATE DATABASE lawdb
                // ENCODING UTF8 TEMPLATE template0 TABLESPACE ts1".
                sql = "CREATE DATABASE " + settingsMigration.DestinationDBName + " ENCODING " + settingsMigration.DestinationDBEncoding + " TEMPLATE template0 " + ((settingsMigration.Environment == Environment.LawSys_Unknown) ? "TABLESPACE "+ settingsMigration.TableSpaceName : "");
            }
            Parameters parameters = new Parameters();
            postgresDML.NonQuery(sql, parameters);
        }
        /// <summary>
        /// The schema is created in whatever database the connection info names when this runs, so
        /// the connection must already point at the new database. Without IF NOT EXISTS, a second
        /// call fails once the schema exists.
        /// </summary>
        public void CreateDBSchema()
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            string sql = "";
            sql = "CREATE SCHEMA "+ settingsMigration.ALSchemaName + ";";
            Parameters parameters = new Parameters();
            postgresDML.NonQuery(sql, parameters);
        }
        public void CreatePgcryptoInDBSchema()
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            string sql = "";
            // IF NOT EXISTS makes a repeated call do nothing. When the extension is new, its
            // functions are placed in the AL schema rather than in public.
            sql = "CREATE EXTENSION IF NOT EXISTS pgcrypto SCHEMA " + settingsMigration.ALSchemaName + ";";
            Parameters parameters = new Parameters();
            postgresDML.NonQuery(sql, parameters);
        }
        /// <summary>
        /// PGCrypto_BCrypt calls public.crypt and public.gen_salt, so it needs the extension in the
        /// public schema. This method removes pgcrypto from wherever it is installed and installs
        /// it there.
        /// </summary>
        public void DropAndCreatePgcryptoInDB()
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            Parameters parameters = new Parameters();
            string sql = "";
            // Without CASCADE, PostgreSQL refuses to drop the extension while other objects depend
            // on it, and the exception reaches the caller before the create runs.
            sql = "DROP EXTENSION IF EXISTS pgcrypto;";            
            postgresDML.NonQuery(sql, parameters);
            sql = "CREATE EXTENSION pgcrypto schema public;";
            postgresDML.NonQuery(sql, parameters);
        }
        /// <summary>
        /// Row shape for the tablespace lookup. The query aliases spcname to name so that
        /// Query&lt;Tablespace&gt; can fill this property.
        /// </summary>
        public class Tablespace
        {
            public string name { get; set; }
        }
        public bool DoesTableSpaceExist()
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            // Only the configured name is lowercased, and the catalog value is compared as stored.
            // A setting of TS_A therefore matches a stored ts_a, which is the form PostgreSQL
            // gives an unquoted name in CreateTableSpace.
            string sql = "SELECT spcname as name FROM pg_tablespace WHERE spcname=lower(:tablespacename);";
            Parameters parameters = new Parameters();
            parameters.parameter.Add(new Parameters.Parameter()
            {
                parameterName = "tablespacename",
                parameterValue = settingsMigration.TableSpaceName,
                parameterDbType = NpgsqlDbType.Varchar
            });
            // Any returned row counts as existing. The method returns false only when the catalog
            // has no match.
            List<Tablespace> tablespaces = postgresDML.Query<Tablespace>(sql, parameters);
            if (tablespaces.Count < 1)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Row shape shared by the pg_database queries. encodingname carries the alias given to
        /// pg_encoding_to_char(encoding).
        /// </summary>
        public class DBCatalog
        {
            public string datname { get; set; }

            public string encodingname { get; set; }
            

        }
        public bool DoesDBExist()
        {
            
            // Both sides are lowercased, so LawDB and lawdb count as the same name. pg_database is
            // a server-wide catalog, so this check works from a connection to any database on the
            // server.
            string sql = "SELECT datname, pg_encoding_to_char(encoding) as encodingname FROM pg_catalog.pg_database WHERE lower(datname) = lower(:dbname)";
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            Parameters parameters = new Parameters();
            parameters.parameter.Add(new Parameters.Parameter()
            {
                parameterName = "dbname",
                parameterValue = settingsMigration.DestinationDBName,
                parameterDbType = NpgsqlDbType.Varchar
            });
            List<DBCatalog> datnames = postgresDML.Query<DBCatalog>(sql, parameters);
            if (datnames.Count >= 1)
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// Uses its own settingsMigration argument, not the field, for both the connection and the
        /// names. When the database is missing, it returns (false, "Unknown"). Otherwise it returns
        /// whether the encodings match, together with the current encoding in upper case.
        /// </summary>
        public (bool iscorrect, string curentEncoding) IsEncodingCorrect(SettingsMigration settingsMigration)
        {

            string sql = "SELECT datname, pg_encoding_to_char(encoding) as encodingname FROM pg_catalog.pg_database WHERE lower(datname) = lower(:dbname)";
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            Parameters parameters = new Parameters();
            parameters.parameter.Add(new Parameters.Parameter()
            {
                parameterName = "dbname",
                parameterValue = settingsMigration.DestinationDBName,
                parameterDbType = NpgsqlDbType.Varchar
            });
            string newDBEncoding = settingsMigration.DestinationDBEncoding;
            List<DBCatalog> datnames = postgresDML.Query<DBCatalog>(sql, parameters);
            if (datnames.Count < 1)
            {
                return (false, "Unknown");
            }
            // Both encodings are upper-cased before comparing. A database in UTF8 with a setting
            // of utf8 gives (true, "UTF8"), and one in WIN1252 gives (false, "WIN1252").
            if (datnames.FirstOrDefault().encodingname.ToUpper() == newDBEncoding.ToUpper() )
            {
                return (true, datnames.FirstOrDefault().encodingname.ToUpper());
            }
            else
            {
                return (false, datnames.FirstOrDefault().encodingname.ToUpper());                
            }

        }
        /// <summary>
        /// information_schema describes only the database a session is connected to, so the check
        /// first redirects the shared connection to the destination database. It returns true if
        /// either the AL schema or the audit schema is found, checking the AL schema first, and
        /// false only when neither exists.
        /// </summary>
        public bool DoALSchemasExist()
        {
            // Saved so the finally block can put the shared connection string back on every path,
            // including exceptions.
            string tempConnectionString = settingsMigration.PGConnectionInfo.connectionString;

            try
            {
                // This call receives the destination database name. Because the finally block
                // restores connectionString, any change it makes to the connection lasts only for
                // this method.
                settingsMigration.UpdatePGConnectionInfo_DatabaseName(settingsMigration.DestinationDBName);
                // PostgreSQL accepts a database-qualified name only when it names the current
                // database, so this three-part name works only because the connection was just
                // redirected there.
                string sql = "SELECT catalog_name, schema_name, schema_owner FROM " + settingsMigration.DestinationDBName + ".information_schema.schemata WHERE lower(schema_name) = lower(:schemaname)";
                PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
                Parameters parameters = new Parameters();
                parameters.parameter.Add(new Parameters.Parameter()
                {
                    parameterName = "schemaname",
                    parameterValue = settingsMigration.ALSchemaName,
                    parameterDbType = NpgsqlDbType.Varchar
                });
                List<InformationSchemaSchemata> informationSchemaSchemata = postgresDML.Query<InformationSchemaSchemata>(sql, parameters);
                if (informationSchemaSchemata.Count >= 1)
                {
                    return true;
                }
                // The query text is the same as the first one; only the bound schema name changes,
                // to the audit schema.
                sql = "SELECT catalog_name, schema_name, schema_owner FROM " + settingsMigration.DestinationDBName + ".information_schema.schemata WHERE lower(schema_name) = lower(:schemaname)";
                parameters = new Parameters();
                parameters.parameter.Add(new Parameters.Parameter()
                {
                    parameterName = "schemaname",
                    parameterValue = settingsMigration.AuditSchemaName,
                    parameterDbType = NpgsqlDbType.Varchar
                });
                informationSchemaSchemata = postgresDML.Query<InformationSchemaSchemata>(sql, parameters);

                if (informationSchemaSchemata.Count >= 1)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {

                // Callers receive a plain Exception that carries only the message text. The
                // finally block still runs first.
                throw new Exception(ex.Message??"");
            }
            finally
            {
                settingsMigration.PGConnectionInfo.connectionString = tempConnectionString;
                
            }
            
            // Reached only when both queries return no rows.
            return false;

        }
        /// <summary>
        /// The role name is compared exactly, with no case folding. AddRoles lowercases the
        /// customer id before building the names it checks here.
        /// </summary>
        public bool DoesRoleExist(string rolename)
        {

            string sql = "SELECT rolname FROM pg_roles WHERE rolname=:rolename";
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            Parameters parameters = new Parameters();
            parameters.parameter.Add(new Parameters.Parameter()
            {
                parameterName = "rolename",
                parameterValue = rolename,
                parameterDbType = NpgsqlDbType.Varchar
            });
            List<PostgresRoles> postgresRoles = postgresDML.Query<PostgresRoles>(sql, parameters);
            if (postgresRoles.Count >= 1)
            {
                return true;
            }
            return false;

        }
        public string PGCrypto_BCrypt(string hashTarget)
        {
            // gen_salt('bf', 12) makes a new random Blowfish salt with cost 12 on each call.
            // Hashing the same input twice gives different strings, and both verify against it
            // through crypt.
            string sql = "select public.crypt(:tobehashed, public.gen_salt('bf',12)) as hash";
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            Parameters parameters = new Parameters();
            parameters.parameter.Add(new Parameters.Parameter()
            {
                parameterName = "tobehashed",
                parameterValue = hashTarget,
                parameterDbType = NpgsqlDbType.Varchar
            });


            // The untyped Query returns each row as a column-to-string dictionary. The key "hash"
            // comes from the alias in the SELECT.
            Dictionary<string, string> hashRow = postgresDML.Query(sql, parameters).FirstOrDefault();
            // A first row with no columns gives an empty string instead of a hash.
            if (hashRow.Count() < 1)
            {
                return "";
            }
            return hashRow["hash"];

        }
        /// <summary>
        /// tableName goes straight into the SQL, so it must already be a name the current
        /// connection can resolve, schema-qualified if needed.
        /// </summary>
        public long RecordCount(string tableName)
        {
            string sql = "select count(*) reccnt from " + tableName;
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            Parameters parameters = new Parameters();


            // count(*) always returns exactly one row. The count comes back as text under the
            // alias reccnt.
            Dictionary<string, string> reccnt = postgresDML.Query(sql, parameters).FirstOrDefault();
            if (reccnt.Count() < 1)
            {
                return 0;
            }
            // The text is parsed as a 64-bit integer. An empty row or text that does not parse
            // gives 0, so 0 cannot tell an empty table from a failed read.
            if(Int64.TryParse(reccnt["reccnt"], out long lreccnt))
            {
                return lreccnt;
            }
            return 0;

        }
        /// <summary>
        /// Writes each source row as one INSERT into tablename, with up to three attempts per row.
        /// Each attempt rebuilds the column list, placeholders and parameters from the row and
        /// mapOfFieldsList. A failure that is not a string-too-long error, or a third failed
        /// attempt, is logged and the method moves on to the next row, so a bad row never stops the
        /// whole list.
        /// </summary>
        internal void UpsertData( string tablename, List<MapOfFields> mapOfFieldsList, List<Dictionary<string, object>> datalist, ILog log)
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);            

            foreach (Dictionary<string, object> row in datalist)
            {
                // Set by the catch block below after PostgreSQL reports SQLSTATE 22001 (value too
                // long). The next attempt then shortens string values to each column's
                // maximum_length.
                bool trimText = false;

                for (int j = 1, jmax = 3; j <= jmax; j++)
                {

                    string cols = "";
                    string vals = "";
                    string parmValList = "";
                    // Fresh on every attempt, because the trimmed values of a retry must replace
                    // those of the attempt that failed.
                    Parameters parameters = new Parameters();

                    foreach (MapOfFields mapOfFields in mapOfFieldsList)
                    {
                        object val = null;
                        try
                        {
                            (int action, object value) sisterCheck = Map.SisterTableKeyColCheck(mapOfFields, log, settingsMigration, row);
                            // Action 1 takes the value supplied by the sister-table check. Action
                            // 2 leaves the column out of the INSERT entirely, and any other action
                            // converts the source value normally.
                            if (sisterCheck.action == 1)
                            {
                                val = sisterCheck.value;
                            }
                            else
                            {
                                if (sisterCheck.action == 2)
                                {
                                    continue;
                                }
                                val = Map.GetFieldValue_ADS2PG(row[mapOfFields.ADSColumnData.Name.Trim()], mapOfFields, log, settingsMigration, row);
                                // A DBNull value drops the column from the INSERT, so the database
                                // applies its own default or NULL instead of an explicit value.
                                if (val is DBNull || val == DBNull.Value)
                                {
                                    continue;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in either lookup is only logged. val is still null, so the
                            // column is added below with a null parameter.
                            string exceptionMsg = ex.Message + (ex.InnerException == null ? "" : ex.InnerException.Message);
                            log.Write(exceptionMsg??"");
                            log.Write(tablename??"");
                            log.Write(cols + mapOfFields.PGColumnData.column_name);
                            log.Write(JsonConvert.SerializeObject(row)??"");
                        }

                        // The column name and an "@" placeholder of the same name are appended
                        // together, so the two lists stay in the same order as the parameters.
                        cols += mapOfFields.PGColumnData.column_name + ", ";
                        vals += "@" + mapOfFields.PGColumnData.column_name + ", ";

                        if (val is String)
                        {
                            

                            // Trimming is attempted only on a retry after a 22001 error. The first
                            // attempt sends strings unchanged.
                            if (trimText)
                            {
                                
                                // The length measured by the server is used instead of the .NET
                                // length. A result of -1 means the server could not measure it,
                                // and the value is then sent untrimmed.
                                int len = CheckWin1252Length(val.ToString()??"", log);
                                if(len == -1)
                                {
                                    log.Write("Field Resize failed.  Field length not determinable or other error: " + val.ToString());
                                }
                                else
                                {
                                    string preResize = val.ToString();
                                    // chopLen is how far len exceeds the column's maximum length,
                                    // and that many characters are then removed from the end. For
                                    // example, with len 12 and a column length of 10, chopLen is 2.
                                    // Columns without a length, and values within it, are left as
                                    // they are; chopLen never exceeds the string length.
                                    int maxLen = Convert.ToInt32(mapOfFields.PGColumnData.maximum_length);
                                    int chopLen = maxLen > 0 ? Math.Min(Math.Max(0, len - maxLen), val.ToString().Length) : 0;
                                    val = val.ToString().Substring(0, val.ToString().Length - chopLen);
                                    
                                    log.Write($"Field Resize. DB len:{len}; obj Len: {val.ToString().Length}; chop: {chopLen}; new value: '{val.ToString()}'; old:'{preResize}' " );
                                }
                            }

                            // NUL and each of the other listed code points are replaced one for
                            // one by a space, so the string length stays the same. PostgreSQL text
                            // cannot hold a NUL character.
                            char[] fromChars = new char[] { (char)0x00, (char)129, (char)141, (char)143, (char)144, (char)157 };
                            char[] toChars = new char[] { ' ', ' ', ' ', ' ', ' ', ' ' };
                            string ret = val.ToString()??""; 

                            // The replacement pass runs only when at least one listed character is
                            // present. Other strings keep their original object.
                            if(ret.IndexOfAny(fromChars) >= 0 )
                            {
                                for(int findchar = 0; findchar < fromChars.Length; findchar++)
                                {
                                    char Fchar = fromChars[findchar];
                                    if( ret.IndexOf(Fchar) >= 0 )
                                    {
                                        // found character to replace
                                        ret = ret.Replace(Fchar, toChars[findchar]);
                                        
                                    }
                                }
                                
                                val = ret;
                            }
                        }

                        // Parameter names match the "@" placeholders without the prefix. The
                        // PostgreSQL type comes from the column metadata built by the CreateTable
                        // methods.
                        parameters.parameter.Add(new Parameters.Parameter()
                        {
                            parameterName = mapOfFields.PGColumnData.column_name,
                            parameterValue = val,
                            parameterDbType = mapOfFields.PGColumnData.SytemDBType_data_type
                        });
                        // Built only for the log lines written when the INSERT fails; it is never
                        // sent to the database.
                        parmValList += string.Format("'{0}', ", val);
                    }

                    // Cutting at the last comma removes the trailing ", ". At least one column
                    // must remain, because with none LastIndexOf returns -1 and Substring throws
                    // outside any try block.
                    cols = cols.Substring(0, cols.LastIndexOf(','));
                    vals = vals.Substring(0, vals.LastIndexOf(','));

                    string sql = "INSERT INTO " + tablename + "(" + cols + ")\r\n                        VALUES (" + vals + ") ";

                    try
                    {
                        // Cleared before executing, so a retry trims only if this attempt also
                        // fails with 22001 and sets it again.
                        trimText = false;
                        // A successful insert leaves the retry loop, and the method goes on to the
                        // next row.
                        postgresDML.NonQuery(sql, parameters);
                        break;
                    }
                    catch (Exception ex)
                    {
                        log.Write(string.Format("Retry Count: {0} of {1}", j, jmax));
                        string exceptionMsg = ex.Message + (ex.InnerException == null ? "" : ex.InnerException.Message);
                        log.Write(exceptionMsg??"");
                        log.Write(sql??"");
                        log.Write(parmValList??"");
                        // Only a PostgresException inner exception whose message holds the 22001
                        // code leads to another attempt. For example, a 12-character value bound
                        // for a varchar(10) fails once, then succeeds on attempt 2 with 2
                        // characters cut off.
                        if (ex.InnerException != null && ex.InnerException is PostgresException)
                        {
                            log.Write("Reprocess SQL and Re-Run SQL");
                            if(ex.InnerException.Message.Contains("22001:"))
                            {
                                trimText = true;
                                continue;
                            }
                        }
                        break;
                    }
                }
            }            

        }
        /// <summary>
        /// Round-trips the text through Windows-1252. Characters with no mapping in code page 1252
        /// come back as the encoder's replacement character. On .NET Core and later, code page 1252
        /// is available only after CodePagesEncodingProvider has been registered.
        /// </summary>
        public string ConvertUTF8ToWin1252(string source)
        {
            //original string encoded as UTF-8
            byte[] utf8Bytes = StringHelper.ToUTF8ByteArray(source);

            //convert bytes from UTF-8 to Windows-1252
            byte[] win1252Bytes = Encoding.Convert(new UTF8Encoding(), Encoding.GetEncoding(1252), utf8Bytes);

            return Encoding.GetEncoding(1252).GetString(win1252Bytes);
        }

        /// <summary>
        /// The server casts the value to bytea, reads those bytes as WIN1252 and counts the
        /// resulting characters. UpsertData compares this count with the column's maximum_length.
        /// It returns -1 when no row or length column comes back, or after logging a server error,
        /// and callers treat -1 as "length unknown".
        /// </summary>
        public int CheckWin1252Length(string val , ILog log)
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            Parameters parameters = new Parameters();           
            parameters.parameter.Add(new Parameters.Parameter()
            {
                parameterName = "val",
                parameterValue = val,
                parameterDbType = NpgsqlDbType.Varchar
            });
           
            // The second column has no alias, so PostgreSQL names it after the function, length,
            // which is the key read below.
            string sql = "select convert_from(CAST(:val AS bytea), 'WIN1252' ), length(convert_from(CAST(:val AS bytea), 'WIN1252' ))";
            try
            {

                // encoding to win1252 doesn't work, when chars are out of range for win1252.
                var data = postgresDML.Query(sql, parameters).FirstOrDefault();
                if(data != null && data.ContainsKey("length"))
                {
                    return Convert.ToInt32(data["length"]);
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                string exceptionMsg = ex.Message + (ex.InnerException == null ? "" : ex.InnerException.Message);
                log.Write(exceptionMsg??"");
                log.Write(sql??"");
            }
            return -1;
        }
        /// <summary>
        /// Inserts each LawSysIni row into the six fixed columns with named parameters. Blank or
        /// whitespace-only comment, value and data are stored as empty strings, while section, key
        /// and pk are bound as they are. A failed row is logged and skipped, and the remaining rows
        /// are still inserted.
        /// </summary>
        internal void InsertFreeFile(string tablename, List<string> FieldsList, List<LawSysIni> datalist, ILog log)
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);

            foreach (LawSysIni row in datalist)
            {

                string cols = ""; 
                string vals = ""; 
                string parmValList = "";
                Parameters parameters = new Parameters();

                parameters.parameter.Add(new Parameters.Parameter()
                {
                    parameterName = "section",
                    parameterValue = row.section
                });
                parameters.parameter.Add(new Parameters.Parameter()
                {
                    parameterName = "key",
                    parameterValue = row.key
                });
                parameters.parameter.Add(new Parameters.Parameter()
                {
                    parameterName = "comment",
                    parameterValue = string.IsNullOrWhiteSpace(row.comment)?"": row.comment
                });
                parameters.parameter.Add(new Parameters.Parameter()
                {
                    parameterName = "value",
                    parameterValue = string.IsNullOrWhiteSpace(row.value) ? "" : row.value
                });
                parameters.parameter.Add(new Parameters.Parameter()
                {
                    parameterName = "data",
                    parameterValue = string.IsNullOrWhiteSpace(row.data) ? "" : row.data
                });
                parameters.parameter.Add(new Parameters.Parameter()
                {
                    parameterName = "pk",
                    parameterValue = row.pk
                });
                // The column list and the ":" placeholders are fixed and in the same order, so
                // parameter names must stay in step with them.
                cols = "section, key, comment, value, data, pk";
                vals = ":section, :key, :comment, :value, :data, :pk";



                string sql = "INSERT INTO " + tablename + "(" + cols + ")\r\n                VALUES (" + vals + ")";

                try
                {
                    postgresDML.NonQuery(sql, parameters);
                }
                catch (Exception ex)
                {
                    string exceptionMsg = ex.Message + (ex.InnerException == null ? "" : ex.InnerException.Message);
                    log.Write(exceptionMsg??"");
                    log.Write(sql??"");
                    log.Write(parmValList??"");
                }
            }


            //reset id counter to the max value in the table.
            string sql_idreset = "";
            try
            {
                // Moves the pk column's serial sequence to the highest inserted pk, so later
                // inserts without an explicit pk do not collide. With pks 1 to 40 inserted, setval
                // sets it to 40 and the next generated value is 41. A failure here is logged, not
                // thrown.
                sql_idreset = "SELECT setval((select pg_get_serial_sequence('" + tablename + "', 'pk'))::regclass, (SELECT MAX(pk) FROM " + tablename + "));";
                Parameters parameters = new Parameters();                
                postgresDML.NonQuery(sql_idreset, parameters);
            }
            catch (Exception ex)
            {
                string exceptionMsg = ex.Message + (ex.InnerException == null ? "" : ex.InnerException.Message);
                log.Write(exceptionMsg??"");
                log.Write(sql_idreset??"");                
            }



        }
        /// <summary>
        /// Removes every row with one unfiltered DELETE. Sequences keep their current values, and
        /// an error is logged instead of thrown.
        /// </summary>
        internal void DeleteAllFromTable(string tablename, ILog log)
        {
            string del_sql = "";
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            try
            {              
                del_sql = "Delete from " + tablename + ";";
                Parameters parameters = new Parameters();
                postgresDML.NonQuery(del_sql, parameters);
            }
            catch (Exception ex)
            {
                string exceptionMsg = ex.Message + (ex.InnerException == null ? "" : ex.InnerException.Message);
                log.Write(exceptionMsg??"");
                log.Write(del_sql??"");                
            }            
        }
        /// <summary>
        /// For each mapped column whose source type is AutoInc, moves that column's serial sequence
        /// to the column's current maximum. Each column runs in its own try block, so one failure
        /// is logged and the other columns are still reset.
        /// </summary>
        internal void ResetAutoIncInSerialFields(string tablename, List<MapOfFields> mapOfFieldsList, ILog log)
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);            

            //reset id counter to the max value in the table.            
            foreach(var row in mapOfFieldsList
                .Where(x=>x.ADSColumnData.Field_Type == AdvantageFieldTypes.ADSFieldType.AutoInc)
                .Select(x => x.PGColumnData))
            {
                Parameters parameters = new Parameters();

                // For example, with table matter and column id holding at most 250, the sequence
                // is set to 250 and the next default id is 251.
                string sql_idreset = "SELECT setval((select pg_get_serial_sequence('" + tablename + "', '"+ row.column_name +"'))::regclass, (SELECT MAX(" + row.column_name + ") FROM " + tablename + "));";
                try
                {
                    postgresDML.NonQuery(sql_idreset, parameters);
                }
                catch (Exception ex)
                {
                    string exceptionMsg = ex.Message + (ex.InnerException == null ? "" : ex.InnerException.Message);
                    log.Write(exceptionMsg??"");
                    log.Write(sql_idreset??"");                    
                }
            }            
        }
        /// <summary>
        /// Runs the given text as a whole SQL statement. Returns false after logging on any error.
        /// </summary>
        internal bool WriteFunctions(string sql, ILog log)
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            
            Parameters parameters = new Parameters();


            try
            {
                // The text is passed with an empty parameter list, so it is executed exactly as
                // given.
                postgresDML.NonQuery(sql, parameters);
                return true;
            }
            catch (Exception ex)
            {
                string exceptionMsg = ex.Message + (ex.InnerException == null ? "" : ex.InnerException.Message);
                log.Write(exceptionMsg??"");
                log.Write(sql??"");
                return false;
            }
        
        }
        /// <summary>
        /// Reads every lawquery row, converts its string column with Map.ConvertXsqlToSql and
        /// stores the trimmed result in sqlstring for the same pk. The first failure stops the
        /// loop, logs the read and update text and returns false. Rows already updated keep their
        /// new value.
        /// </summary>
        internal bool ConvertLawQuery( ILog log)
        {
          
            string upsql = "";
            string sql = "";

            Parameters parameters = new Parameters();

            try
            {
                PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
                // The aliases XSql and Pk match the LawQuery properties that Query<LawQuery>
                // fills.
                sql = "Select string as XSql, pk as Pk from lawquery;";
                List<LawQuery> lawQueries = postgresDML.Query<LawQuery>(sql, parameters);
                foreach (LawQuery lawQuery in lawQueries)
                {
                    string convertedSql = Map.ConvertXsqlToSql(lawQuery.XSql);
                    convertedSql = convertedSql.Trim();
                    // The converted text is placed inside a single-quoted SQL literal, so each
                    // quote is doubled. For example, O'Brien becomes O''Brien.
                    convertedSql = convertedSql.Replace("'", "''");

                    // The pk is formatted straight into the statement text, and the empty
                    // parameter list is reused for each update.
                    upsql = string.Format("update lawquery SET sqlstring = '{0}' where pk = {1};", convertedSql, lawQuery.Pk);
                    postgresDML.NonQuery(upsql, parameters);
                }

                return true;
            }
            catch (Exception ex)
            {
                string exceptionMsg = ex.Message + (ex.InnerException == null ? "" : ex.InnerException.Message);
                log.Write(exceptionMsg??"");
                log.Write(sql??"");
                log.Write(upsql??"");
                return false;
            }

        }
        /// <summary>
        /// Replaces the password in restApiSettingsModel with a bcrypt hash made on the server,
        /// serializes the whole model into lawPersistModel.json and writes that json to the
        /// lawpersist row with the same pk. Returns false after logging on any error.
        /// </summary>
        internal bool ConvertRemoteApiPwd(LawPersistModel lawPersistModel, RestApiSettingsModel restApiSettingsModel, ILog log)
        {

            string upsql = "";
            string sql = "";

            Parameters parameters = new Parameters();

            try
            {
                var hash = PGCrypto_BCrypt(restApiSettingsModel.pwd);
                // Both models are changed before the update runs. If the update then fails, the
                // objects passed in still hold the hash, not the plain password.
                restApiSettingsModel.pwd = hash;
                lawPersistModel.json = JsonConvert.SerializeObject(restApiSettingsModel);
                
                PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
                parameters.parameter.Add(new Parameters.Parameter()
                {
                    parameterName = "json",
                    parameterValue = lawPersistModel.json
                });
                parameters.parameter.Add(new Parameters.Parameter()
                {
                    parameterName = "pk",
                    parameterValue = lawPersistModel.pk
                });

                // sql stays empty in this method, so only upsql carries statement text into the
                // log.
                upsql = "update lawpersist SET json = :json where pk = :pk;";                
                postgresDML.NonQuery(upsql, parameters);
               

                return true;
            }
            catch (Exception ex)
            {
                string exceptionMsg = ex.Message + (ex.InnerException == null ? "" : ex.InnerException.Message);
                log.Write(exceptionMsg??"");
                log.Write(sql??"");
                log.Write(upsql??"");
                return false;
            }

        }
        /// <summary>
        /// Builds one INSERT per source row for the destination name of tablename and sends them
        /// all in one NonQuery_Batch call. tablename is the source name used as the dictionary key,
        /// such as the keys CreateTables returns. Every mapped column is always included: there is
        /// no sister-table check, no DBNull skipping, no retry and no trimming here.
        /// </summary>
        internal void UpsertData_Batch(string tablename, Dictionary<string, List<MapOfFields>> mapOfTablesAndFieldsList, List<Dictionary<string, object>> datalist, ILog log)
        {

            List<SqlAndParamsBatch> sqlAndParamsBatches = new List<SqlAndParamsBatch>();
            foreach (Dictionary<string, object> row in datalist)
            {

                string cols = "";
                string vals = "";
                string parmValList = "";
                Parameters parameters = new Parameters();
                // A tablename missing from the dictionary, or a row without one of the mapped
                // source columns, throws KeyNotFoundException before anything is sent.
                foreach (MapOfFields mapOfFields in mapOfTablesAndFieldsList[tablename])
                {

                    cols += mapOfFields.PGColumnData.column_name + ", ";
                    vals += "@" + mapOfFields.PGColumnData.column_name + ", ";

                    var val = Map.GetFieldValue_ADS2PG(row[mapOfFields.ADSColumnData.Name.Trim()], mapOfFields, log, settingsMigration, row);
                  
                    parameters.parameter.Add(new Parameters.Parameter()
                    {
                        parameterName = mapOfFields.PGColumnData.column_name,
                        parameterValue = val,
                        parameterDbType = mapOfFields.PGColumnData.SytemDBType_data_type
                    });
                    parmValList += string.Format("'{0}', ", val);
                }

                cols = cols.Substring(0, cols.LastIndexOf(','));
                vals = vals.Substring(0, vals.LastIndexOf(','));

                // The SQL uses the mapped destination table name, while the dictionary lookup
                // above uses the source name.
                string localTableName = Map.GetTableName_ADS2PG(tablename);
                string sql = "INSERT INTO " + localTableName + "(" + cols + ")\r\n                        VALUES (" + vals + ")";

                sqlAndParamsBatches.Add( new SqlAndParamsBatch { TableName = localTableName, Sql = sql, Parameters = parameters } );
            }

            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);            
            // All statements go through one PostgresDML. Nothing is sent until every row has been
            // converted.
            postgresDML.NonQuery_Batch(sqlAndParamsBatches);

        }
        /// <summary>
        /// Builds the same per-row INSERTs as UpsertData_Batch, but starts each one at once on its
        /// own PostgresDML instead of collecting them. The inserts can therefore run at the same
        /// time and finish in any order.
        /// </summary>
        internal async Task UpsertData_BatchAsync(string tablename, Dictionary<string, List<MapOfFields>> mapOfTablesAndFieldsList, List<Dictionary<string, object>> datalist, ILog log)
        {

            List<Task> tasks = new List<Task>();
            foreach (Dictionary<string, object> row in datalist)
            {

                string cols = "";
                string vals = "";
                string parmValList = "";
                Parameters parameters = new Parameters();
                foreach (MapOfFields mapOfFields in mapOfTablesAndFieldsList[tablename])
                {

                    cols += mapOfFields.PGColumnData.column_name + ", ";
                    vals += "@" + mapOfFields.PGColumnData.column_name + ", ";

                    var val = Map.GetFieldValue_ADS2PG(row[mapOfFields.ADSColumnData.Name.Trim()], mapOfFields, log, settingsMigration, row);

                    parameters.parameter.Add(new Parameters.Parameter()
                    {
                        parameterName = mapOfFields.PGColumnData.column_name,
                        parameterValue = val,
                        parameterDbType = mapOfFields.PGColumnData.SytemDBType_data_type
                    });
                    parmValList += string.Format("'{0}', ", val);
                }

                cols = cols.Substring(0, cols.LastIndexOf(','));
                vals = vals.Substring(0, vals.LastIndexOf(','));

                string localTableName = Map.GetTableName_ADS2PG(tablename);
                string sql = "INSERT INTO " + localTableName + "(" + cols + ")\r\n                        VALUES (" + vals + ")";

                PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
                // The task is started as soon as it is added, so conversion of the next row
                // overlaps with this insert.
                tasks.Add(postgresDML.NonQueryAsync(sql, parameters));
            }

            // Waits for every insert. If any fail, the await rethrows the first failure, and rows
            // whose inserts succeeded stay inserted.
            await Task.WhenAll(tasks);


        }
        /// <summary>
        /// The first entry of mapOfFieldsList acts as the key. Each row is first inserted with only
        /// that column, then every mapped column is written by its own UPDATE matched on that key
        /// value. The key value must therefore identify one row. No errors are caught, so a failing
        /// statement ends the method and leaves that row partly filled.
        /// </summary>
        internal void InsertData_OneFieldAtATime(string tablename, List<MapOfFields> mapOfFieldsList, List<Dictionary<string, object>> datalist, ILog log)
        {

            //strip primarykeyfield, insertfields
            //insert record based on primarykey of insertfields.
            //perform 1 field at a time, update record where primarykey = x insertfields


            foreach (Dictionary<string, object> row in datalist)
            {
               

                PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);


                tablename = Map.GetTableName_ADS2PG(tablename);

                // The key's source value is converted once here. Each UPDATE below reuses it to
                // find the row.
                MapOfFields primaryMapOfFields = mapOfFieldsList
                    .FirstOrDefault();

                string cols = primaryMapOfFields.PGColumnData.column_name ?? "";
                string vals = "@" + primaryMapOfFields.PGColumnData.column_name;

                var val = Map.GetFieldValue_ADS2PG(row[primaryMapOfFields.ADSColumnData.Name.Trim()], primaryMapOfFields, log, settingsMigration, row);
                Parameters parametersHeaderInsert = new Parameters();
                parametersHeaderInsert.parameter.Add(new Parameters.Parameter()
                {
                    parameterName = primaryMapOfFields.PGColumnData.column_name,
                    parameterValue = val,
                    parameterDbType = primaryMapOfFields.PGColumnData.SytemDBType_data_type
                });


                string sql = "INSERT INTO " + tablename + "(" + cols + ")\r\n                VALUES (" + vals + ")";
                // This creates the row with only the key column set. Other columns start with
                // their defaults until the updates fill them.
                postgresDML.NonQuery(sql, parametersHeaderInsert);

                string primaryVals = vals;



                string parmValList = "";

                // The loop also visits the key mapping itself, which sets the key column to the
                // value it already holds.
                foreach (MapOfFields mapOfFields in mapOfFieldsList)
                {

                    cols = mapOfFields.PGColumnData.column_name ?? "";
                    vals = "@" + mapOfFields.PGColumnData.column_name;

                    var colVal = Map.GetFieldValue_ADS2PG(row[mapOfFields.ADSColumnData.Name.Trim()], mapOfFields, log, settingsMigration, row);

                    // create new parameters object for each parameter along with the key.
                    Parameters parametersColUpdate = new Parameters();
                    parametersColUpdate.parameter.Add(new Parameters.Parameter()
                    {
                        parameterName = mapOfFields.PGColumnData.column_name,
                        parameterValue = colVal,
                        parameterDbType = mapOfFields.PGColumnData.SytemDBType_data_type
                    });

                    parametersColUpdate.parameter.Add(new Parameters.Parameter()
                    {
                        parameterName = primaryMapOfFields.PGColumnData.column_name,
                        parameterValue = val,
                        parameterDbType = primaryMapOfFields.PGColumnData.SytemDBType_data_type
                    });

                    parmValList += string.Format("'{0}', ", colVal);

                    // The SET placeholder and the WHERE placeholder refer to the two parameters
                    // bound just above, so each update changes exactly one column.
                    string upsert_sql = "UPDATE " + tablename + " SET " + cols + " = " + vals + " WHERE " + primaryMapOfFields.PGColumnData.column_name + " = " + primaryVals;
                    postgresDML.NonQuery(upsert_sql, parametersColUpdate);
                }

            }

        }
        /// <summary>
        /// Maps each source column to a PostgreSQL name and type through Map, creates the table in
        /// one statement and returns the mappings in source column order. Field_Length is stored as
        /// both maximum_length and numeric_precision, and UpsertData reads maximum_length when it
        /// trims strings. ADSFieldlist must hold at least one column, or the Substring on the
        /// column list throws before any SQL is sent.
        /// </summary>
        internal List<MapOfFields> CreateTable(string tableName, List<SystemColumns> ADSFieldlist, bool multiTable =false )
        {
            string cols = ""; 
            List<MapOfFields> mapOfFieldsList = new List<MapOfFields>();
            foreach (var row in ADSFieldlist)
            {
                PGFieldTypeMetaData pgFieldTypeMetaData = Map.GetFieldType_ADS2PG(row);
                string columnName = Map.GetFieldName_ADS2PG(row);
                
                cols += columnName + " " + pgFieldTypeMetaData.DataType + ", ";

                mapOfFieldsList.Add(new MapOfFields { PGColumnData = new InformationSchemaColumns { column_name = columnName, maximum_length = row.Field_Length, numeric_precision = row.Field_Length, numeric_scale = row.Field_Decimal, SytemDBType_data_type = pgFieldTypeMetaData.SystemDbType }, ADSColumnData = row });
            }
            cols = cols.Substring(0, cols.LastIndexOf(','));

            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            string sql = "CREATE TABLE "+ tableName+" (" + cols + ") ";
            Parameters parameters = new Parameters();
            postgresDML.NonQuery(sql, parameters);

            return mapOfFieldsList;
        }
        /// <summary>
        /// Same as CreateTable, but each column definition also carries the null and default text
        /// from the type mapping. The returned mappings are built the same way.
        /// </summary>
        internal List<MapOfFields> CreateTableWithNotNullAndDefaults(string tableName, List<SystemColumns> ADSFieldlist)
        {
            string cols = "";
            List<MapOfFields> mapOfFieldsList = new List<MapOfFields>();
            foreach (var row in ADSFieldlist)
            {
                PGFieldTypeMetaData pgFieldTypeMetaData = Map.GetFieldType_ADS2PG(row);
                string columnName = Map.GetFieldName_ADS2PG(row);
                string nullcol = pgFieldTypeMetaData.NullSupport + " " + pgFieldTypeMetaData.NullDefault;
                // "[nnn]" is replaced by as many spaces as the source field is long. For a length
                // of 5, a default text holding '[nnn]' becomes a literal of five spaces.
                nullcol = nullcol.Replace("[nnn]", new string(' ', row.Field_Length));

                cols += columnName + " " + pgFieldTypeMetaData.DataType + " " + nullcol + ", ";

                mapOfFieldsList.Add(new MapOfFields { PGColumnData = new InformationSchemaColumns { column_name = columnName, maximum_length = row.Field_Length, numeric_precision = row.Field_Length, numeric_scale = row.Field_Decimal, SytemDBType_data_type = pgFieldTypeMetaData.SystemDbType }, ADSColumnData = row });
            }
            cols = cols.Substring(0, cols.LastIndexOf(','));

            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            string sql = "CREATE TABLE " + tableName + " (" + cols + ") ";
            Parameters parameters = new Parameters();
            postgresDML.NonQuery(sql, parameters);

            return mapOfFieldsList;
        }
        /// <summary>
        /// Lists the base tables of the AL schema by name, excluding views. information_schema
        /// covers only the connected database, and the schema name must match exactly because it is
        /// not lowercased.
        /// </summary>
        public IEnumerable<string> GetTables()
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            
            string sql = "SELECT table_catalog, table_schema,  table_name, table_type FROM information_schema.tables WHERE table_schema=:schemaname AND table_type='BASE TABLE' ORDER BY table_name;";

            Parameters parameters = new Parameters();
            parameters.parameter.Add(new Parameters.Parameter()
            {
                parameterName = "schemaname",
                parameterValue = settingsMigration.ALSchemaName,
                parameterDbType = NpgsqlDbType.Varchar
            });

            List<InformationSchemaTables> tables = postgresDML.Query<InformationSchemaTables>(sql, parameters);

            return (tables.Select(x => x.table_name).ToList());
        }
        /// <summary>
        /// Calls the audit schema's audit_table function with the table name as a string literal.
        /// The statement is a SELECT, so it runs through Query, and the result is ignored.
        /// </summary>
        public void AddTablesToAuditTrail(string tableName)
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            string sql = " SELECT " + settingsMigration.AuditSchemaName + ".audit_table('" + tableName + "');";
            Parameters parameters = new Parameters();            
            postgresDML.Query(sql, parameters);
        }
        /// <summary>
        /// Builds one script with a CREATE TABLE for each source table, using the columns whose
        /// Parent is that table, and sends it in a single NonQuery. It returns the mappings keyed
        /// by source table name, which the batch insert methods look up. A duplicate table name
        /// makes Dictionary.Add throw, and a table with no columns makes Substring throw, both
        /// before any SQL is sent.
        /// </summary>
        internal Dictionary<string, List<MapOfFields>> CreateTables(IEnumerable<string> tableList, List<SystemColumns> ADSFieldlist)
        {
            Dictionary<string, List<MapOfFields>> adsTableFields = new Dictionary<string, List<MapOfFields>>();
            string txtsql = "";
            foreach(var table in tableList)
            {
                string cols = "";
                List<MapOfFields> mapOfFieldsList = new List<MapOfFields>();
                string tableName = Map.GetTableName_ADS2PG(table);
                foreach (var row in ADSFieldlist.Where(x=>x.Parent == table))
                {
                    PGFieldTypeMetaData pgFieldTypeMetaData = Map.GetFieldType_ADS2PG(row);
                    string columnName = Map.GetFieldName_ADS2PG(row);

                    cols += columnName + " " + pgFieldTypeMetaData.DataType + ", ";

                    mapOfFieldsList.Add(new MapOfFields { PGColumnData = new InformationSchemaColumns { column_name = columnName, maximum_length = row.Field_Length, numeric_precision = row.Field_Length, numeric_scale = row.Field_Decimal, SytemDBType_data_type = pgFieldTypeMetaData.SystemDbType }, ADSColumnData = row });
                }
                cols = cols.Substring(0, cols.LastIndexOf(','));
                txtsql += "CREATE TABLE " + tableName + " (" + cols + ") ; ";

                adsTableFields.Add( table, mapOfFieldsList);
            }

            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            
            Parameters parameters = new Parameters();
            postgresDML.NonQuery(txtsql, parameters);

            return adsTableFields;
        }
        /// <summary>
        /// PostgreSQL refuses to drop a database that has other sessions open, so those sessions
        /// are ended first. The connection used here must not itself be to the destination
        /// database, because PostgreSQL cannot drop the database a session is connected to.
        /// </summary>
        public void DropDBIfExists()
        {
            
            KillDBConnections();

            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            string sql = "DROP DATABASE IF EXISTS " + settingsMigration.DestinationDBName;
            Parameters parameters = new Parameters();
            postgresDML.NonQuery(sql, parameters);
        }
        public void DropSchemaIfExists(string schemaName)
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            // CASCADE also drops every object inside the schema and any object elsewhere that
            // depends on them.
            string sql = "DROP SCHEMA IF EXISTS " + schemaName + " CASCADE;";
            Parameters parameters = new Parameters();
            postgresDML.NonQuery(sql, parameters);

        }
        /// <summary>
        /// Ends every session connected to the destination database. pg_terminate_backend needs
        /// superuser rights or the privilege to signal those backends, and the one result row per
        /// session is discarded.
        /// </summary>
        public void KillDBConnections()
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            string sql = "SELECT pg_terminate_backend(pg_stat_activity.pid) FROM pg_stat_activity WHERE pg_stat_activity.datname = :dbname ";
            Parameters parameters = new Parameters();
            parameters.parameter.Add(new Parameters.Parameter()
            {
                parameterName = "dbname",
                parameterValue = settingsMigration.DestinationDBName,
                parameterDbType = NpgsqlDbType.Varchar
            });
            postgresDML.NonQuery(sql, parameters);

        }
        /// <summary>
        /// Callers pass the source table name, which is converted to the destination name before
        /// the drop.
        /// </summary>
        public void DropTableIfExists(string tablename)
        {
            tablename = Map.GetTableName_ADS2PG(tablename);

            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);
            string sql = "DROP TABLE IF EXISTS "+tablename ;
            Parameters parameters = new Parameters();
            postgresDML.NonQuery(sql, parameters);
        }
        /// <summary>
        /// Ensures the five customer-specific roles exist, creating only those that are missing.
        /// Each role is named prefix_customerid, and its password is taken from the tuple item with
        /// the same prefix.
        /// </summary>
        public void AddRoles(ILog log)        
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);

            (string alrw, string alro, string alrwc, string alcserw, string alpsrwc) passwords = settingsMigration.GetALDBPwdsForPG();

            // The customer id is lowercased, so an id of AB12 produces role names such as
            // alrw_ab12, which DoesRoleExist then matches exactly.
            string customerId = settingsMigration.GetCustomerId().ToLower();

            if (!this.DoesRoleExist("alrw_" + customerId))
            {
                Security.CreateRole(postgresDML, log, "alrw_" + customerId, passwords.alrw);
            }
            if (!this.DoesRoleExist("alro_" + customerId))
            {
                Security.CreateRole(postgresDML, log, "alro_" + customerId, passwords.alro);
            }
            if (!this.DoesRoleExist("alrwc_" + customerId))
            {
                Security.CreateRole(postgresDML, log, "alrwc_" + customerId, passwords.alrwc);
            }
            if (!this.DoesRoleExist("alcserw_" + customerId))
            {
                Security.CreateRole(postgresDML, log, "alcserw_" + customerId, passwords.alcserw);
            }
            if (!this.DoesRoleExist("alpsrwc_" + customerId))
            {
                Security.CreateRole(postgresDML, log, "alpsrwc_" + customerId, passwords.alpsrwc);
            }





        }
        /// <summary>
        /// Grants each customer role its rights on the destination database and the AL schema
        /// through Security.CreatePermissions, and additionally on the audit schema for the two
        /// roles given both flags as true. The roles must already exist, so AddRoles runs first.
        /// </summary>
        public void AddPermissions(ILog log)
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);


            (string alrw, string alro, string alrwc, string alcserw, string alpsrwc) passwords = settingsMigration.GetALDBPwdsForPG();

            string customerId = settingsMigration.GetCustomerId();
            
            // alrw and alcserw receive the same pair of flags (true, false), and alro alone
            // receives (false, false).
            Security.CreatePermissions(settingsMigration, postgresDML, log, "alrw_" + customerId, settingsMigration.DestinationDBName, settingsMigration.ALSchemaName, true, false);
            Security.CreatePermissions(settingsMigration, postgresDML, log, "alro_" + customerId, settingsMigration.DestinationDBName, settingsMigration.ALSchemaName, false, false);
            Security.CreatePermissions(settingsMigration, postgresDML, log, "alcserw_" + customerId, settingsMigration.DestinationDBName, settingsMigration.ALSchemaName, true, false);
            Security.CreatePermissions(settingsMigration, postgresDML, log, "alpsrwc_" + customerId, settingsMigration.DestinationDBName, settingsMigration.ALSchemaName, true, true);
            Security.CreatePermissions(settingsMigration, postgresDML, log, "alpsrwc_" + customerId, settingsMigration.DestinationDBName, settingsMigration.AuditSchemaName, true, true);

            // alrwc receives the same flags and schemas as alpsrwc.
            Security.CreatePermissions(settingsMigration, postgresDML, log, "alrwc_" + customerId, settingsMigration.DestinationDBName, settingsMigration.ALSchemaName, true, true);
            Security.CreatePermissions(settingsMigration, postgresDML, log, "alrwc_" + customerId, settingsMigration.DestinationDBName, settingsMigration.AuditSchemaName, true, true);




        }
        /// <summary>
        /// Makes the alrwc role the owner of the objects in both the AL and audit schemas.
        /// PostgreSQL cannot assign ownership to a role that does not exist, so AddRoles must run
        /// first.
        /// </summary>
        public void AddOwnershipToObjects(ILog log)            
        {
            PostgresDML postgresDML = new PostgresDML(settingsMigration.PGConnectionInfo);

            (string alrw, string alro, string alrwc, string alcserw, string alpsrwc) passwords = settingsMigration.GetALDBPwdsForPG();

            string customerId = settingsMigration.GetCustomerId();
            
            Security.ChangeOwnerOfAllObjects(settingsMigration.ALSchemaName, "alrwc_" + customerId, postgresDML, log);
            Security.ChangeOwnerOfAllObjects(settingsMigration.AuditSchemaName, "alrwc_" + customerId, postgresDML, log);

        }
    }
}
