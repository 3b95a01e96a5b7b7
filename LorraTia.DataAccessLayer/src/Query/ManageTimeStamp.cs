/*
 * Reads the database server's clock as local time, UTC and an offset in minutes. The result is
 * either a TimeStampModel or a SELECT-list fragment for other queries to append. PostgreSQL and
 * Advantage variants build different SQL for the same three columns. The model-returning methods
 * run through Query.Common.QueryAbacusDB and take the first mapped row, or null when no row comes
 * back.
 */
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Models;


namespace LorraTia.DataAccessLayer.Query
{
    public class ManageTimeStamp
    {
        #region current_user
        //gets the Abacus timestamp and returns a Timestamp model
        public TimeStampModel GetDatabaseTimeStamp(ConnectionInfo connectionInfo)
        {
            // Extracting the timezone gives seconds east of UTC; dividing by 60 and negating gives
            // minutes. A session at UTC+2 yields 7200, then 120, then -120.
            string _SQL = "select LOCALTIMESTAMP as Local, " + 
                " current_timestamp(0) at time zone 'UTC' UTC, " + 
                "((extract( timezone from now() ) /60 )*-1)::double precision as Offset;";

            Query.Common com = new Common(connectionInfo);

            List<Dictionary<string, string>> list = com.QueryAbacusDB(_SQL);

            return TimeStampModelMap.mapDBToTimeStampModel(list).FirstOrDefault<TimeStampModel>();
        }
       

        /// <summary>
        /// Starts with a comma so it can follow the last column of another SELECT list, adding an
        /// Offset column computed as above.
        /// </summary>
        public static string GetDatabaseTimeStampForSQLSelect()
        {

            return ", ((extract( timezone from now() ) /60 )*-1)::double precision as Offset ";

        }


        //gets the Abacus timestamp and returns a Timestamp model
        public TimeStampModel GetDatabaseTimeStamp_AdvantageDB(ConnectionInfo connectionInfo)
        {


            // TIMESTAMPDIFF counts minutes from local time to UTC. At UTC+2 this is -120, the same
            // sign as the PostgreSQL query.
            string _SQL = "select CURRENT_TIMESTAMP() Local, CURRENT_TIMESTAMP_UTC() UTC, TIMESTAMPDIFF( SQL_TSI_MINUTE, CURRENT_TIMESTAMP(), CURRENT_TIMESTAMP_UTC()) Offset ;";

            Query.Common com = new Common(connectionInfo);

            List<Dictionary<string, string>> list = com.QueryAbacusDB(_SQL);

            return TimeStampModelMap.mapDBToTimeStampModel(list).FirstOrDefault<TimeStampModel>();
        }


        public static string GetDatabaseTimeStampForSQLSelect_AdvantageDB()
        {

            return ", TIMESTAMPDIFF(SQL_TSI_MINUTE, CURRENT_TIMESTAMP(), CURRENT_TIMESTAMP_UTC()) Offset ";

        }


        //gets the Abacus timestamp as a string

        public static string GetDatabaseTimeStamp_Time4Stamps(ConnectionInfo connectionInfo)
        {


            // Returned as a string through ScalarQueryAbacusDB, so a NULL or blank result comes
            // back as null.
            string _SQL = "select time4stamps();";

            Query.Common com = new Common(connectionInfo);
            return com.ScalarQueryAbacusDB<string>(_SQL);


        }

        #endregion current_user

    }

}
