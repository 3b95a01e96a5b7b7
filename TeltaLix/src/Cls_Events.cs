/*
 * Maps rows of table law2 onto LawEvents objects and reads, inserts and updates them through
 * PostgresDML. Reads select the fixed column list fldList, either the whole table or one row by
 * pk. Insert writes five columns, applies schema defaults, asks a stored procedure for the event's
 * record number and re-reads the row into the caller's reference. Update writes a wider column set
 * on the row matched by U_Id, applies defaults and re-reads by Pk. Both writes pass their
 * parameters through ParameterTruncate with the LawEvents type before the SQL runs.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;


using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Data.SqlTypes;


namespace TeltaLix
{
    /// <summary>
    /// Ties the class to law2. The type itself is what ParameterTruncate and UpdateFieldsToDefaults
    /// receive below.
    /// </summary>
    [DBTable("law2")]
    public class LawEvents
    {
        public string Who { get; set; }
        public string What { get; set; }
        public DateTime? AbWhen { get; set; }
        public string AbWhere { get; set; }
        public string CaseNum { get; set; }
        public string Id { get; set; }
        public string Time { get; set; }
        public decimal? Duration { get; set; }
        public decimal? Remind1 { get; set; }
        public decimal? Remind2 { get; set; }
        public string Type { get; set; }
        public string Priority { get; set; }
        public string Status { get; set; }
        public string Note { get; set; }
        public decimal? Parent { get; set; }
        public decimal? EventNo { get; set; }
        public decimal? Rno { get; set; }
        public string Rule { get; set; }
        public DateTime? Entry { get; set; }
        public string Operator { get; set; }
        public string Axs { get; set; }
        public decimal? Banner { get; set; }
        public string BillStatus { get; set; }
        /// <summary>
        /// Update matches its row on this string, but the refresh after it reads by Pk, so on an
        /// updated object both must name the same row.
        /// </summary>
        public string U_Id { get; set; }
        public string U_Id1 { get; set; }
        public string U_Id3 { get; set; }
        public bool? PrvtAxs { get; set; }
        public decimal? AlarmMins { get; set; }
        public string Time_Stamp { get; set; }
        public decimal? SndNameRem { get; set; }
        public string ArchivRule { get; set; }
        public string EWAxs { get; set; }
        public long Pk { get; set; }
        public bool? CPShare { get; set; }
    }
    public static class LawEventsManager
    {
        /// <summary>
        /// One lower-case column for each of the 34 LawEvents properties. A property added to the
        /// class must also be added here, or no read will select it.
        /// </summary>
        private static string fldList = "who, what, abwhen, abwhere, casenum, id, time, duration, remind1, remind2, type, priority, status, note, parent, eventno, rno, rule, entry, operator, axs, banner, billstatus, u_id, u_id1, u_id3, prvtaxs, alarmmins, time_stamp, sndnamerem, archivrule, ewaxs, pk, cpshare";

        public static List<LawEvents> GetAll(PostgresDML postgresDML)
        {
            List<LawEvents> retVal = null;
            retVal = postgresDML.Query<LawEvents>("Select " + fldList + " from law2;");

            return retVal;
        }
        /// <summary>
        /// Looks the row up through a pk parameter. FirstOrDefault gives null when no row has that
        /// key.
        /// </summary>
        public static LawEvents Get(PostgresDML postgresDML, long pk)
        {
            Parameters parms = new Parameters();
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "pk", parameterValue = pk });

            LawEvents retVal = postgresDML.Query<LawEvents>("Select " + fldList + " from law2 where pk = @pk;", parms).FirstOrDefault();

            return retVal;
        }
        /// <summary>
        /// Creates the row from Operator, Entry, Status and Time_Stamp only, leaving other columns
        /// to the database and to UpdateFieldsToDefaults. Returns the string from
        /// InsertAbacusDBAndSetUid, which is also what the record-number step receives.
        /// </summary>
        public static string Insert(PostgresDML postgresDML, PostgresDML_Schema postgresDML_Schema, ref LawEvents lawevent)
        {
            Parameters parms = new Parameters();
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "operator", parameterValue = lawevent.Operator });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "entry", parameterValue = lawevent.Entry });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "status", parameterValue = lawevent.Status });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "time_stamp", parameterValue = lawevent.Time_Stamp });
            // u_id is written as an empty string. The insert helper below is given the name
            // "u_id2", and its string result is what the record-number step uses as the event's
            // uid.
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = "" });

            // Runs after every parameter has been added and before the SQL is built, so any
            // parameter added after this line would not pass through it.
            postgresDML.ParameterTruncate(parms, typeof(LawEvents), postgresDML_Schema);
            string fields = "";
            string fieldvalues = "";

            fields += "operator, entry, status, time_stamp, u_id";
            fieldvalues += "@operator, @entry, @status, @time_stamp, @u_id";
            // The returning pk clause hands the new key back, and it comes out through the pk out
            // argument.
            string sql = "insert into law2 (" + fields + ") values (" + fieldvalues + ") returning pk; ";
            string retval = postgresDML.InsertAbacusDBAndSetUid(sql, parms, "u_id2", out long pk);
            bool defVal = postgresDML_Schema.UpdateFieldsToDefaults(typeof(LawEvents), pk);
            // Runs only after the insert has succeeded. If no number can be assigned, the
            // exception reaches the caller with the row already saved and lawevent not refreshed.
            decimal recordNo = UpdateRecordNumber(postgresDML, retval);
            // Reloads by the new pk so the caller sees columns filled by the database and by the
            // defaults step. If the row cannot be read, lawevent becomes null.
            lawevent = Get(postgresDML, pk);
            return retval;
        }
        /// <summary>
        /// Overwrites nineteen columns of the row whose u_id equals lawevent.U_Id. Columns not
        /// listed, such as type, remind1 and rno, keep their stored values.
        /// </summary>
        public static int Update(PostgresDML postgresDML, PostgresDML_Schema postgresDML_Schema, ref LawEvents lawevent)
        {
            Parameters parms = new Parameters();
            // u_id appears only in the WHERE clause and is never among the columns being set.
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = lawevent.U_Id });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "operator", parameterValue = lawevent.Operator });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "status", parameterValue = lawevent.Status });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "time", parameterValue = lawevent.Time });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "duration", parameterValue = lawevent.Duration });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "time_stamp", parameterValue = lawevent.Time_Stamp });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "axs", parameterValue = lawevent.Axs });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "prvtaxs", parameterValue = lawevent.PrvtAxs });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "alarmmins", parameterValue = lawevent.AlarmMins });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "priority", parameterValue = lawevent.Priority });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "note", parameterValue = lawevent.Note });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "what", parameterValue = lawevent.What });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "billstatus", parameterValue = lawevent.BillStatus });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "abwhere", parameterValue = lawevent.AbWhere });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "abwhen", parameterValue = lawevent.AbWhen });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "casenum", parameterValue = lawevent.CaseNum });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "u_id3", parameterValue = lawevent.U_Id3 });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "id", parameterValue = lawevent.Id });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "u_id1", parameterValue = lawevent.U_Id1 });
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "who", parameterValue = lawevent.Who });

            postgresDML.ParameterTruncate(parms, typeof(LawEvents), postgresDML_Schema);

            string fields = "";
            string fieldvalues = "";
            fields += "operator, status, time, duration, time_stamp, axs, prvtaxs, alarmmins, priority, note, what, billstatus, abwhere, abwhen, casenum, u_id3, id, u_id1, who";
            fieldvalues += "@operator, @status, @time, @duration, @time_stamp, @axs, @prvtaxs, @alarmmins, @priority, @note, @what, @billstatus, @abwhere, @abwhen, @casenum, @u_id3, @id, @u_id1, @who";
            // PostgreSQL's row form set (a, b) = (@a, @b) pairs columns with values by position,
            // so fields and fieldvalues must keep the same order and length.
            string sql = "update law2 set (" + fields + ") = (" + fieldvalues + ")  where u_id = @u_id";
            int retval = postgresDML.ExecuteNonQuery(sql, parms);
            bool defVal = postgresDML_Schema.UpdateFieldsToDefaults(typeof(LawEvents), lawevent.Pk);
            // Re-reads by Pk rather than U_Id. The caller's reference is replaced by that row, or
            // by null if no row has that key.
            lawevent = Get(postgresDML, lawevent.Pk);
            return retval;
        }
        /// <summary>
        /// Calls sp_WebAPI_AssignEventRecordNumber with the event's uid and returns the vttnum
        /// column of its first row. Example: a first row with vttnum 1042 gives the text "1042",
        /// which parses to 1042 and widens to decimal 1042.
        /// </summary>
        private static decimal UpdateRecordNumber(PostgresDML postgresDML, string eventUid)
        {
            Parameters parms1 = new Parameters();
            parms1.parameter.Add(new Parameters.Parameter() { parameterName = "EventUid", parameterValue = eventUid });

            Dictionary<string, object> results = postgresDML.QuerySP("sp_WebAPI_AssignEventRecordNumber", parms1).FirstOrDefault();
            
            // Throws when the procedure returns no rows, or when vttnum is null or not a whole
            // number. A first row that lacks a vttnum key throws KeyNotFoundException from the
            // indexer instead.
            if (results == null || !Int64.TryParse(results["vttnum"]?.ToString(), out Int64 vttnum))
            {
                throw new ArgumentException("Record Saved, but Event Record Number (RNO) could not be assigned.");
            }
             
            return vttnum;
        }        
    }
}
