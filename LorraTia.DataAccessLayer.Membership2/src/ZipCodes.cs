/*
 * Reads ZIP code rows (ZIPCODE, CITY, STATE) from membership.zipcodes, either all of them or the
 * one matching a given code. CommandConnx opens its own Npgsql connection for each call and reads
 * the columns into Zipcode objects by hand rather than through PostgresDML. ZipCodes offers static
 * shortcuts that create a CommandConnx for each call.
 */
using LorraTia.Common;
using Npgsql;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.DataAccessLayer.Membership2
{
    public class Zipcode
    {
        public string ZIPCODE { get; set; }
        public string CITY { get; set; }
        public string STATE { get; set; }
    }

    public class CommandConnx
    {
        /// <summary>Setting "dbconn_zipcodes"; the connection string written here is the default.</summary>
        static string ZipConnectionString => AppSettingsStore.Instance.GetSetting("dbconn_zipcodes")
            ?? "Host=127.0.0.1;Username=<username>;Password=<password>;Database=lorratiaapi;Persist Security Info=True";

        /// <summary>
        /// Returns every row of membership.zipcodes. This uses its own connection string
        /// rather than PostgresConnx.
        /// </summary>
        public List<Zipcode> GetZip()
        {
            List<Zipcode> zips = new List<Zipcode>();

            using (NpgsqlConnection conn = new NpgsqlConnection(ZipConnectionString))
            {
                conn.Open();
                NpgsqlCommand cmd = new NpgsqlCommand("Select ZIPCODE, CITY, STATE From membership.zipcodes", conn);

                NpgsqlDataReader myReader = cmd.ExecuteReader();

                while (myReader.Read())
                {

                            // ToString turns a database NULL into an empty string, so a missing
                            // city or state arrives as "" rather than null.
                            zips.Add(
                                new Zipcode()
                                {
                                     CITY = myReader["CITY"].ToString()
                                    , STATE = myReader["STATE"].ToString()
                                    , ZIPCODE = myReader["ZIPCODE"].ToString()
                                });

                }

                // The using block also disposes the connection when it ends; if an exception
                // occurs before this line, that cleanup is left to the using.
                cmd.Dispose();
                conn.Dispose();
            }

            return zips;
        }

        public Zipcode GetZip(string zip )
        {
            List<Zipcode> zips = new List<Zipcode>();

            using (NpgsqlConnection conn = new NpgsqlConnection(ZipConnectionString))
            {
                conn.Open();
                NpgsqlCommand cmd = new NpgsqlCommand("Select ZIPCODE, CITY, STATE From membership.zipcodes where ZIPCODE = @zip", conn);
                // A null argument is sent as an empty string, so the query compares against '' and
                // returns null unless some row has an empty ZIPCODE.
                cmd.Parameters.AddWithValue("zip", zip ?? string.Empty);

                NpgsqlDataReader myReader = cmd.ExecuteReader();

                while (myReader.Read())
                {

                    zips.Add(
                        new Zipcode()
                        {
                            CITY = myReader["CITY"].ToString()
                            ,
                            STATE = myReader["STATE"].ToString()
                            ,
                            ZIPCODE = myReader["ZIPCODE"].ToString()
                        });

                }

                cmd.Dispose();
                conn.Dispose();
            }

            // Every matching row is read, but only the first is returned, and null comes back when
            // there are none.
            return zips.FirstOrDefault();
        }


    }


    public class ZipCodes
    {
        public static List<Zipcode> GetZipCodes()
        {
            // CommandConnx holds no instance state, so creating a new one per call costs only the
            // allocation.
            CommandConnx commandConnx = new CommandConnx();

            return commandConnx.GetZip();
            
        }

        public static Zipcode GetOneZipCode(string zip)
        {
            CommandConnx commandConnx = new CommandConnx();
            return commandConnx.GetZip(zip);
        }
    }
}
