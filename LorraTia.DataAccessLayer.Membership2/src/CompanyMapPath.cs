/*
 * Stores and reads rows of membership.companymappath, each linking a company host name to a
 * database path, a company id and a connection timeout. CompanyMapPath is the row shape, and
 * ManageCompanyMapPath builds parameterised SQL and hands it to a PostgresDML created from
 * PostgresConnx. PostgresDML maps the result columns back onto CompanyMapPath properties by name.
 * All reads filter on isactive = true, so inactive rows are never returned, and Save validates
 * first and then upserts keyed on the host name.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace LorraTia.DataAccessLayer.Membership2
{
    public class CompanyMapPath
    {
        public long pk { get; set; }

        public string companyhostname { get; set; }

        public string dbpath { get; set; }

        public string companyid { get; set; }

        public int connectiontimeout { get; set; }

        /// <summary>
        /// GetAll builds its query from this; Get and GetByCompanyHostName write the same table
        /// name literally, so renaming the table means changing all three.
        /// </summary>
        public static string dbTableName()
        {
            return "membership.companymappath";
        }
    }


  

    public class ManageCompanyMapPath
    {
        /// <summary>
        /// The connection string is read from settings once, when each manager instance is
        /// constructed.
        /// </summary>
        private PostgresDML postgresDML = new PostgresDML(PostgresConnx.GetConnectionString());

        public ManageCompanyMapPath()
        {
            
        }

        public List<CompanyMapPath> GetAll()
        {
            string sqlString = "Select * From " + CompanyMapPath.dbTableName() + " where isactive = (@isactive)";
            Parameters parameters = new Parameters();
            parameters.parameter.Add(new Parameters.Parameter { parameterName = "isactive", parameterValue = true });

            return postgresDML.Query<CompanyMapPath>(sqlString, parameters);
        }

        public CompanyMapPath Get(long pk)
        {
            string sqlString = @"Select * From membership.companymappath where isactive = (@isactive) and pk = (@pk)";
            Parameters parameters = new Parameters();
            parameters.parameter.Add(new Parameters.Parameter { parameterName = "isactive", parameterValue = true });
            parameters.parameter.Add(new Parameters.Parameter { parameterName = "pk", parameterValue = pk });

            // Returns null when no active row has this key.
            return postgresDML.Query<CompanyMapPath>(sqlString, parameters).FirstOrDefault();
        }

        public CompanyMapPath GetByCompanyHostName(String hostName)
        {
            // UPPER on both sides makes the match case-insensitive, so "Host.Example" finds a row
            // stored as "host.example"; if several active rows match, only the first is returned.
            string sqlString = @"Select * From membership.companymappath where isactive = (@isactive) and UPPER(companyhostname) = UPPER(@companyhostname)";
            Parameters parameters = new Parameters();
            parameters.parameter.Add(new Parameters.Parameter { parameterName = "isactive", parameterValue = true });
            parameters.parameter.Add(new Parameters.Parameter { parameterName = "companyhostname", parameterValue = hostName });

            return postgresDML.Query<CompanyMapPath>(sqlString, parameters).FirstOrDefault();
        }

        public bool Save(CompanyMapPath companyMapPath)
        {
            if (!IsValidForSave(companyMapPath))
            {
                return false;
            }

            // ON CONFLICT needs a unique constraint or index on companyhostname; saving an
            // existing host name overwrites the other three columns instead of adding a row.
            // isactive is not set here, so an update leaves it as it was.
            string sqlString = @"INSERT INTO membership.companymappath (companyhostname, dbpath, companyid, connectiontimeout)
                VALUES (@companyhostname, @dbpath, @companyid, @connectiontimeout)
                ON CONFLICT (companyhostname) DO 
                UPDATE SET companyhostname = EXCLUDED.companyhostname, dbpath = EXCLUDED.dbpath, companyid = EXCLUDED.companyid, connectiontimeout = EXCLUDED.connectiontimeout;";

            Parameters parameters = new Parameters();
            parameters.parameter.Add(new Parameters.Parameter { parameterName = "companyhostname", parameterValue = companyMapPath.companyhostname });
            parameters.parameter.Add(new Parameters.Parameter { parameterName = "dbpath", parameterValue = companyMapPath.dbpath });
            parameters.parameter.Add(new Parameters.Parameter { parameterName = "companyid", parameterValue = companyMapPath.companyid });
            parameters.parameter.Add(new Parameters.Parameter { parameterName = "connectiontimeout", parameterValue = companyMapPath.connectiontimeout });

            // Either an insert or an update reports one affected row, so both give true.
            return postgresDML.NonQuery(sqlString, parameters);
        }

        /// <summary>
        /// Returns true or throws; the errors are gathered so that one exception lists every blank
        /// field, e.g. a blank host name and dbpath yield both messages. connectiontimeout is not
        /// checked, so zero passes.
        /// </summary>
        private bool IsValidForSave(CompanyMapPath companyMapPath)
        {
            string retError = "";
            bool isValid = true;

            if (companyMapPath == null)
            {
                throw new ArgumentNullException("companyMapPath", "No data to insert/update was sent. ");
            }

            if (String.IsNullOrWhiteSpace(companyMapPath.companyhostname))
            {
                isValid = false;
                retError += "Company Host Name was empty and it is required.  ";
            }

            if (String.IsNullOrWhiteSpace(companyMapPath.companyid))
            {
                isValid = false;
                retError += "Company Id was empty and it is required.  ";
            }

            if (String.IsNullOrWhiteSpace(companyMapPath.dbpath))
            {
                isValid = false;
                retError += "Database Path was empty and it is required.  ";
            }

            if (!isValid )
            {
                throw new ArgumentNullException("companyMapPath", retError);
            }

            return isValid;
        }
    }
}
