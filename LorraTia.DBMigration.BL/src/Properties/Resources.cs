/*
 * Exposes each SQL script the migration runs as a string property whose getter reads the embedded
 * manifest resource of the same name. Nothing is cached, so every property access opens the
 * resource stream, reads it to the end and disposes it again. The resource name is the fixed
 * namespace prefix plus the property name, so a property works only while an embedded resource of
 * exactly that name exists. Otherwise the read throws FileNotFoundException when the property is
 * first used, not when the class loads.
 */
using System.IO;

namespace LorraTia.DBMigration.BL.Properties
{
    /// <summary>
    /// The SQL scripts the migration runs, one string resource per name: each is the file
    /// Resources/&lt;name&gt;.sql of this project, embedded in the assembly.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Each member is an expression-bodied getter, not a stored field. Reading table_lawsysini
        /// twice opens the resource twice and returns two separate strings with equal text.
        /// </summary>
        internal static string table_lawsysini => GetString("table_lawsysini");
        internal static string aramtandage => GetString("aramtandage");
        internal static string arinsyncwithunpaidinv => GetString("arinsyncwithunpaidinv");
        internal static string clientarbalance => GetString("clientarbalance");
        internal static string clientbalance => GetString("clientbalance");
        internal static string gettkprcodeforloggeduser => GetString("gettkprcodeforloggeduser");
        internal static string matterarbalance => GetString("matterarbalance");
        internal static string matterarbalanceforcp => GetString("matterarbalanceforcp");
        internal static string matterbalance => GetString("matterbalance");
        internal static string ratescheduleinuse => GetString("ratescheduleinuse");
        internal static string time4stamps => GetString("time4stamps");
        internal static string timekeeperrate => GetString("timekeeperrate");
        internal static string trustbalance => GetString("trustbalance");
        internal static string trustbalancebyglacct => GetString("trustbalancebyglacct");
        /// <summary>
        /// The text passed to GetString must match the embedded resource name exactly, including
        /// its case (vw_ARAging has capitals), because GetManifestResourceStream compares names
        /// case-sensitively.
        /// </summary>
        internal static string fn_changeowner => GetString("fn_changeowner");
        internal static string vw_ARAging => GetString("vw_ARAging");
        internal static string vw_billedhours => GetString("vw_billedhours");
        internal static string vw_feeswrittenoff => GetString("vw_feeswrittenoff");
        internal static string vw_fees_costs_pymts => GetString("vw_fees_costs_pymts");
        internal static string vw_mattercostdetails => GetString("vw_mattercostdetails");
        internal static string vw_matters => GetString("vw_matters");
        internal static string vw_mattersbrowse => GetString("vw_mattersbrowse");
        internal static string vw_postap => GetString("vw_postap");
        internal static string vw_rpt_ccdetail => GetString("vw_rpt_ccdetail");
        internal static string vw_sbfees => GetString("vw_sbfees");
        internal static string vw_timetickets => GetString("vw_timetickets");
        internal static string sp_getcostspymtsforbill => GetString("sp_getcostspymtsforbill");
        internal static string sp_getpriorbalanceforbill => GetString("sp_getpriorbalanceforbill");
        internal static string sp_gettkprhours => GetString("sp_gettkprhours");
        internal static string sp_gettrustbalanceforbill => GetString("sp_gettrustbalanceforbill");
        internal static string sp_webapi_araging => GetString("sp_webapi_araging");
        internal static string sp_webapi_assigneventrecordnumber => GetString("sp_webapi_assigneventrecordnumber");
        internal static string sp_webapi_assignticketnumber => GetString("sp_webapi_assignticketnumber");
        internal static string sp_webapi_billedtimetickets => GetString("sp_webapi_billedtimetickets");
        internal static string sp_webapi_lastclientpayment => GetString("sp_webapi_lastclientpayment");
        internal static string sp_webapi_mba => GetString("sp_webapi_mba");
        internal static string sp_webapi_unbilledtimetickets => GetString("sp_webapi_unbilledtimetickets");
        internal static string trg_ew_update => GetString("trg_ew_update");
        internal static string trg_ew_insert => GetString("trg_ew_insert");
        internal static string trg_ew_law3_update => GetString("trg_ew_law3_update");
        internal static string pg_audit_json => GetString("pg_audit_json");

        /// <summary>
        /// Opens the named resource, reads it whole and disposes both the reader and the stream
        /// before the text is returned.
        /// </summary>
        private static string GetString(string name)
        {
            // Example: for "vw_matters" the lookup name is
            // "LorraTia.DBMigration.BL.Resources.vw_matters". The name is exactly the prefix plus
            // the given name, with nothing appended after it.
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("LorraTia.DBMigration.BL.Resources." + name))
            {
                // A null stream means no resource has that name. Throwing here, with the name in
                // the exception, stops a missing script from coming back as null or empty text.
                if (stream == null) throw new FileNotFoundException("The script resource is missing.", name);
                // A StreamReader built without an explicit encoding reads UTF-8 and honours a byte
                // order mark, so a BOM at the start of a script is not part of the returned text.
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
    }
}
