/*
 * Resolves a host name to a WebUserCompany record holding the database path, connection timeout
 * and optional Postgres connection details. GetCompanyPath reads the deploymentMethod setting and
 * picks a source. Values 0 and 1 use the caller-supplied record through GetCompanyPath_Db. Other
 * values use that record only when it has a non-blank companyID, and otherwise scan a
 * comma-separated map file under the common application data folder. Both routes turn a zero or
 * negative timeout into GetGlobalTimeout's value. Every step writes a verbose log entry tagged
 * with the host name.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LorraTia.Common;
using LorraTia.Domain.User.Model;
using System.Linq;

namespace LorraTia.Domain.User.Service
{
    /* This class reads the COMPANY DB Map.  This maps the host name to the database path. */
    public class ManageUserCompanyPathMap
    {
        private Logger log = Logger.Instance;

        /// <summary>
        /// The host name picks a map-file line only on the file route; on the other routes it only
        /// labels log entries.
        /// </summary>
        public static WebUserCompany GetCompanyPath(string companyHostName,WebUserCompany passedInCreds = null)
        {


            AppSettingsStore appSettingStore = AppSettingsStore.Instance;

            int deploymentVAL;
            bool success = Int32.TryParse(appSettingStore.GetSetting("deploymentMethod"), out deploymentVAL);
            var log = Logger.Instance;
            log.Log(new global::LorraTia.Common.Models.LogValue()
            {
                logLevelOfMsg = LogLevel.verbose,
                message = string.Format("Within GetCompanyPath deploymentmethod {0} ", deploymentVAL),
                username = companyHostName
            });
            // A missing or non-numeric deploymentMethod leaves deploymentVAL at 0, so it is
            // handled like case 0.
            switch (deploymentVAL)
            {
                case 0:
                case 1:
                    {
                        log.Log(new global::LorraTia.Common.Models.LogValue()
                        {
                            logLevelOfMsg = LogLevel.verbose,
                            message = "Within GetCompanyPath.  Using passed in creds! ",
                            username = companyHostName
                        });
                        // passedInCreds is not checked on this route, so a null record reaches
                        // GetCompanyPath_Db and raises InvalidDataException there.
                        return GetCompanyPath_Db(passedInCreds);
                    }
                default:
                    {
                        // A supplied record is used here only if it names a company; a null record
                        // or a blank companyID sends the lookup to the map file.
                        if (passedInCreds != null && !String.IsNullOrWhiteSpace(passedInCreds.companyID))
                        {
                            log.Log(new global::LorraTia.Common.Models.LogValue()
                            {
                                logLevelOfMsg = LogLevel.verbose,
                                message = "Within GetCompanyPath.  Using passed in creds! ",
                                username = companyHostName
                            });                            
                            return GetCompanyPath_Db(passedInCreds);
                        }
                        else
                        {
                            log.Log(new global::LorraTia.Common.Models.LogValue()
                            {
                                logLevelOfMsg = LogLevel.verbose,
                                message = "Within GetCompanyPath.  Went to text file (BAD)! ",
                                username = companyHostName
                            });
                            // Blocks until the asynchronous file scan finishes and returns its
                            // result, which is null when no line matches.
                            return GetCompanyPath_TextFile(companyHostName).Result;
                        }
                    }

            }


        }

        /// <summary>
        /// Reads the map file line by line and returns the first line whose host field matches,
        /// ignoring case, or null if none does. Fields are host, dbPath, companyID and timeout,
        /// then an optional Postgres flag followed by dbname, dbhost, dbport and dbschema. For
        /// example, "shop1,D:\db\shop1,7,0" gives companyID "7" and the global timeout.
        /// </summary>
        public static async Task<WebUserCompany> GetCompanyPath_TextFile(string companyHostName)
        {
            Logger log = Logger.Instance;

            string folderLocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string myPath = Path.Combine(folderLocation, "Abacus", "WebAPI_CompanyMapPath.txt");
            log.Log(new global::LorraTia.Common.Models.LogValue()
            {
                logLevelOfMsg = LogLevel.verbose,
                message = "Attempting to retrieve the path of the database for this company " + companyHostName + " from a local file. ",
                username = companyHostName
            });

            using (StreamReader reader = File.OpenText(myPath))
            {
                while (!reader.EndOfStream)
                {
                    // A new record for each line keeps values from earlier, non-matching lines out
                    // of the result.
                    var webUserCompany = new WebUserCompany();
                    string companyLine = await reader.ReadLineAsync().ConfigureAwait(false);

                    string[] items = companyLine.Split(',');
                    webUserCompany.companyID = items[2];
                    webUserCompany.companyHostName = items[0];
                    webUserCompany.dbPath = items[1];
                    Int32 tmpConnxTimeout;
                    // A non-numeric timeout leaves connectionTimeout at its default value; a
                    // parsed 0 or negative number is replaced by the global timeout.
                    if (Int32.TryParse(items[3], out tmpConnxTimeout))
                        webUserCompany.connectionTimeout = (tmpConnxTimeout <= 0 ? GetGlobalTimeout() : tmpConnxTimeout) ;                    

                    // Every line, including ones for other hosts, must carry the timeout field, so
                    // one short line anywhere before the match aborts the whole lookup.
                    if (items.Count() < 4)
                    {
                        log.Log(new global::LorraTia.Common.Models.LogValue()
                        {
                            logLevelOfMsg = LogLevel.verbose,
                            message = "Error: Could not retrieve connection timeout property for this company " + companyHostName + " from local file. A timeout value is required in the Company Map Path file.  Set it to zero to use the global default.  ",
                            username = companyHostName
                        });
                        throw new InvalidDataException("Error: Could not retrieve connection timeout property for this company " + companyHostName + " from local file. A timeout value is required in the Company Map Path file.  Set it to zero to use the global default. ");
                    }
                    else
                    {
                        // When the flag is "1", the line must have at least nine fields, because
                        // indices 5 through 8 are read; a shorter line throws when indexed.
                        if (items.Count() > 4 && items[4] == "1")
                        {
                            webUserCompany.ispostgres = true;
                            webUserCompany.dbname = items[5];
                            webUserCompany.dbhost = items[6];
                            webUserCompany.dbport = items[7];
                            webUserCompany.dbschema = items[8];
                        }
                    }                    
                    // ToLower on both sides makes "Shop1" match a file entry "shop1".
                    if (webUserCompany.companyHostName.ToLower() == companyHostName.ToLower())
                    {
                        return webUserCompany;
                    }

                }
            }

            return null;

        }


        /// <summary>
        /// Throws InvalidDataException on a null record. It returns the same instance it was given,
        /// not a copy, and sets connectionTimeout on that instance, so the caller's object sees the
        /// change. For example, a record with timeout 0 comes back with timeout 30 when
        /// dbconntimeout is unset.
        /// </summary>
        public static WebUserCompany GetCompanyPath_Db(WebUserCompany passedInCreds)
        {

            // SET UP LOGGING
            Logger log = Logger.Instance;

          
            if (passedInCreds == null)
            {
                throw new InvalidDataException("Error: Credentials for determining db path mapping are missing. ");
            }
            log.Log(new global::LorraTia.Common.Models.LogValue()
            {
                logLevelOfMsg = LogLevel.verbose,
                message = "Attempting to retrieve the path of the database for this company " + passedInCreds.companyHostName + " from a Database. ",
                username = passedInCreds.companyHostName
            });

            var webUserCompany = passedInCreds;
            webUserCompany.connectionTimeout = (passedInCreds.connectionTimeout <= 0 ? GetGlobalTimeout() : passedInCreds.connectionTimeout);
         

            return webUserCompany;

        }
         /// <summary>
         /// Reads dbconntimeout on each call and uses 30 when the setting is missing or
         /// non-numeric; a parsed value is returned as is, even if it is zero or negative.
         /// </summary>
         public static int GetGlobalTimeout()
        {


            Logger log = Logger.Instance;
            log.Log(new global::LorraTia.Common.Models.LogValue()
            {
                logLevelOfMsg = LogLevel.verbose,
                message = "Get global timeout ",
                username = "system"
            });

            var appSettingStore = AppSettingsStore.Instance;
            int timeout;
            bool success = Int32.TryParse(appSettingStore.GetSetting("dbconntimeout"), out timeout);
            if (!success) timeout = 30;

            return timeout;
            
        }
    }
}
