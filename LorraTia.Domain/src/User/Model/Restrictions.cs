namespace LorraTia.Domain.User.Model
{

    /// <summary>
    /// This model contains the fields needed in order to authenticate which matter records a user can select or insert.
    /// </summary>
    public class Restrictions
    {
        /// <summary>
        /// The ID fields have no default and stay null, while every SQL fragment below starts
        /// empty.
        /// </summary>
        public string matterRestrictionID { get; set; }
        public string contactRestrictionID { get; set; }
        public string eventRestrictionID { get; set; }
        public string matterRestriction_xSQL { get; set; }
        public string contactRestriction_xSQL { get; set; }
        public string eventRestriction_xSQL { get; set; }
        public string matterRestrictionSQL { get; set; }
        public string matterToContactxRefRestrictionSQL { get; set; }
        public string contactRestrictionSQL { get; set; }
        public string eventRestrictionSQL { get; set; }
        public string ethicalWallMatterRestrictionSQL { get; set; }
		/// <summary>
        /// Constructor
        /// </summary>
        public Restrictions()
        {
            // Empty strings let restriction fragments be joined into queries without null checks;
            // matterToContactxRefRestrictionSQL is not set here and stays null.
            matterRestriction_xSQL = "";
            contactRestriction_xSQL = "";
            eventRestriction_xSQL = "";
            matterRestrictionSQL = "";
            contactRestrictionSQL = "";
            eventRestrictionSQL = "";
            ethicalWallMatterRestrictionSQL = "";
        }
    }

    /// <summary>
    /// The class implements a model for the user company which has database path, connection, and other system elements, but not individual user
    /// information such as passwords and who. It is another mandatory piece used in login for loading table maps.
    /// </summary>
    public class WebUserCompany
    {
        /// <summary>
        /// Company-level connection and feature settings, shared by every user of the company and
        /// used to reach its database.
        /// </summary>
        public string loginClientId { get; set; }
        /// <summary>
        /// Company ID
        /// </summary>
        public string companyID { get; set; }
        /// <summary>
        /// Host Name
        /// </summary>
        public string companyHostName { get; set; }
        /// <summary>
        /// The connection String
        /// </summary>
        public string connectionString { get; set; }
        /// <summary>
        /// The FreeFiles connection String
        /// </summary>
        public string connectionString_FreeFiles { get; set; }
        public string dbPath { get; set; }
        public string TimeZone { get; set; }
        /// <summary>
        /// Whole-number offset between database time and UTC.
        /// </summary>
        public int TimeZoneOffset_DbToUTC { get; set; }
        public int connectionTimeout { get; set; }
        public bool hasAccountingAccess { get; set; }
        public string ALVersion { get; set; }
        public bool autoIncrementContactNumber { get; set; }
        public bool autoIncrementMatterNumber { get; set; }
        public bool hasMobileAccess { get; set; }
        public bool hasClientPortalAccess { get; set; }
        /// <summary>
        /// Postgres host
        /// </summary>
        public string dbhost { get; set; }

        /// <summary>
        /// Postgres port
        /// </summary>
        public string dbport { get; set; }

        /// <summary>
        /// Postgres name
        /// </summary>
        public string dbname { get; set; }

        /// <summary>
        /// Postgres schema
        /// </summary>
        public string dbschema { get; set; }
        /// <summary>
        /// Marks whether the dbhost, dbport, dbname and dbschema settings describe the connection.
        /// </summary>
        public bool ispostgres { get; set; }



    }
}
