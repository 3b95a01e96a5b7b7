/*
 * Holds data classes and small helpers: an ethical wall configuration read from a JSON template,
 * and a status object with per-item checkpoints and an error log. It also has connection settings
 * that build an Npgsql connection string, and row classes for several tables. LawLinksManager and
 * LawNotesManager read, insert and delete rows through PostgresDML, using named parameters. Both
 * inserts follow the same order. They fill the parameter list, pass it with the row type to
 * ParameterTruncate and run the insert to get the new pk. They then call UpdateFieldsToDefaults
 * for that pk and read the row back by pk.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace TeltaLix
{
    /// <summary>
    /// The constructor fills only Attorneys and CaseCodes. hGroups, lEnabled, nMode, hConfig and
    /// cEWExpression keep their default values, and cUserPK starts as "U0".
    /// </summary>
    public class EthicalWallConfig
    {
        public Hashtable hGroups;
        /// <summary>
        /// Json.NET writes members in ascending Order and treats members without one as -1, so -2
        /// puts lEnabled first when this object is serialized.
        /// </summary>
        [JsonProperty(Order = -2)]
        public bool lEnabled;
        public int nMode;
        public Hashtable hConfig;

        public string cEWExpression;

        public Dictionary<string, List<string>> Attorneys;

        public Dictionary<string, List<string>> CaseCodes;

        public string cUserPK = "U0";

        public EthicalWallConfig(string jsonTpl)
        {
            // The template is parsed into EthicallWallJsonTpl and only its two dictionaries are
            // kept. A key missing from the JSON leaves the matching dictionary null.
            EthicallWallJsonTpl e_j = JsonConvert.DeserializeObject<EthicallWallJsonTpl>(jsonTpl);
            this.Attorneys = e_j.Attorneys;
            this.CaseCodes = e_j.CaseCodes;
            e_j = null;

        }



    }


    /// <summary>
    /// Declares only the two keys the constructor reads; by default the deserializer skips any
    /// other keys in the template.
    /// </summary>
    public class EthicallWallJsonTpl
    {
        public Dictionary<string, List<string>> Attorneys;
        public Dictionary<string, List<string>> CaseCodes;
    }


    /// <summary>
    /// Each kind of item (contacts, calendars, tasks, and finished calendars and tasks) has its own
    /// last timestamp and pk, which the matching setter writes as a pair. The three audit
    /// timestamps have no setter here.
    /// </summary>
    public class SyncExch365Status
    {
        public bool invalidCredentials;
        public string ContactsLastTSProcessed;
        public int ContactsLastPKProcessed;
        public string CalendarsLastTSProcessed;
        public int CalendarsLastPKProcessed;
        public string TasksLastTSProcessed;
        public int TasksLastPKProcessed;
        public string CalendarsDoneLastTSProcessed;
        public int CalendarsDoneLastPKProcessed;
        public string TasksDoneLastTSProcessed;
        public int TasksDoneLastPKProcessed;
        public string ContactsLastAuditTSProcessed;
        public string CalendarsLastAuditTSProcessed;
        public string TasksLastAuditTSProcessed;
        /// <summary>
        /// Order 2 places the error log and the three sync-state strings after every member that
        /// has no explicit order in the JSON.
        /// </summary>
        [JsonProperty(Order = 2)]
        public string LastSyncError;
        [JsonProperty(Order = 2)]
        public string CalendarsSyncState;

        [JsonProperty(Order = 2)]
        public string ContactsSyncState;
        [JsonProperty(Order = 2)]
        public string TasksSyncState;

        /// <summary>
        /// JsonIgnore keeps these flags out of the JSON, so a status read back from JSON starts
        /// with all four set to false.
        /// </summary>
        [JsonIgnore]
        public Boolean IgnoreFurtherLastContactProcessed { get; set; } = false;

        [JsonIgnore]
        public Boolean IgnoreFurtherLastCalendarProcessed { get; set; } = false;

        [JsonIgnore]
        public Boolean IgnoreFurtherLastTaskProcessed { get; set; } = false;

        [JsonIgnore]
        public bool TrackSyncErrors { get; set; } = false;

        public void SetLastContactProcessed(string lastTS, int lastPK)
        {
            // Once the flag is set, later calls leave the stored pair unchanged, so the checkpoint
            // stays at the last values written before that.
            if (!IgnoreFurtherLastContactProcessed)
            {
                ContactsLastTSProcessed = lastTS;
                ContactsLastPKProcessed = lastPK;
            }
        }

        public void SetLastCalendarProcessed(string lastTS, int lastPK)
        {
            if (!IgnoreFurtherLastCalendarProcessed)
            {
                CalendarsLastTSProcessed = lastTS;
                CalendarsLastPKProcessed = lastPK;
            }
        }

        public void SetLastTaskProcessed(string lastTS, int lastPK)
        {
            if (!IgnoreFurtherLastTaskProcessed)
            {
                TasksLastTSProcessed = lastTS;
                TasksLastPKProcessed = lastPK;
            }

        }

        public void SetLastCalendarDoneProcessed(string lastTS, int lastPK)
        {
            // Unlike the contact, calendar and task setters, the two finished-item setters have no
            // ignore flag and always overwrite their pair.
            CalendarsDoneLastTSProcessed = lastTS;
            CalendarsDoneLastPKProcessed = lastPK;
        }

        public void SetLastTaskDoneProcessed(string lastTS, int lastPK)
        {
            TasksDoneLastTSProcessed = lastTS;
            TasksDoneLastPKProcessed = lastPK;
        }

        public void SetLastSyncError(string errorMsg)
        {
            // Nothing is recorded unless TrackSyncErrors is true.
            if (TrackSyncErrors)
            {
                // Entries are appended, never replaced. Each starts with the local time in the
                // current culture's format, then a line of equals signs and the message. Every
                // entry after the first is preceded by a blank line. Appending to a null
                // LastSyncError yields just the new text.
                LastSyncError += (string.IsNullOrWhiteSpace(LastSyncError) ? "" : "\r\n\r\n") + DateTime.Now.ToString() + "\r\n" + "====================" + "\r\n" + errorMsg;
            }
        }
    }

    public class Connx
    {
        /// <summary>
        /// All settings are strings, Port and Interval included, and the ones used go into the
        /// connection string exactly as stored.
        /// </summary>
        public string Host { get; set; }

        public string Port { get; set; }

        public string Database { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Prefix { get; set; }

        public string Schema { get; set; }

        public string Interval { get; set; }

        public string Guid { get; set; }

        public string PMDataDir { get; set; }

        /// <summary>
        /// Parses the JSON into a temporary Connx and copies every property onto this instance. A
        /// key missing from the JSON sets its property to null rather than keeping the old value.
        /// </summary>
        public void DeserializeConnxData(string connxData)
        {
            Connx config_json = JsonConvert.DeserializeObject<Connx>(connxData);
            this.Host = config_json.Host;
            this.Port = config_json.Port;
            this.Database = config_json.Database;
            this.Username = config_json.Username;
            this.Password = config_json.Password;
            this.Schema = config_json.Schema;
            this.Prefix = config_json.Prefix;
            this.Interval = config_json.Interval;
            this.Guid = config_json.Guid;
            this.PMDataDir = config_json.PMDataDir;
        }

        /// <summary>
        /// Only Host, Port, Username, Password, Database and Schema go into the string, with Schema
        /// used as the search path. Prefix, Interval, Guid and PMDataDir take no part in it.
        /// </summary>
        public string GetConnxStr()
        {
            return $"Host={Host};" +
            $"Port={Port};" +
            $"Username={Username};" +
            $"Password={Password};" +
            $"Database={Database};" +
            $"Persist Security Info=True;" +
            $"SearchPath={Schema};" +
            $"Client Encoding=utf8;";
        }

    }

    [DBTable("lawlinks")]
    public class LawLinks
    {
        public long Pk { get; set; }
        public string App { get; set; }
        public string Dbf_Alias { get; set; }
        public string Rno { get; set; }
        public string Id { get; set; }
    }

    public static class LawLinksManager
    {
        /// <summary>
        /// Returns null when no row has that pk.
        /// </summary>
        public static LawLinks Get(PostgresDML postgresDML, long pk)
        {
            Parameters parameters = new Parameters();

            parameters.parameter.Add(new Parameters.Parameter() { parameterName = "pk", parameterValue = pk });
            var nRetValue = postgresDML.Query<LawLinks>("Select * from lawlinks where pk = @pk;",
                                              parameters).FirstOrDefault();

            return nRetValue;
        }

        /// <summary>
        /// Deletes by pk alone; a pk with no matching row runs the same statement and removes
        /// nothing.
        /// </summary>
        public static Int32 Delete(PostgresDML postgresDML, long pk)
        {
            //Borra el registro.
            Parameters parameters = new Parameters();

            parameters.parameter.Add(new Parameters.Parameter() { parameterName = "pk", parameterValue = pk });
            var nRetValue = postgresDML.ExecuteNonQuery("Delete from lawlinks where pk = @pk;",
                                                 parameters);

            return nRetValue;
        }

        public static LawLinks Insert(PostgresDML postgresDML, PostgresDML_Schema postgresDML_Schema, ref LawLinks lawlink)
        {
            Parameters sqlParams = new Parameters();

            // Pk is not among the parameters: the database assigns it and the insert returns it.
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "app", parameterValue = lawlink.App });
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "dbf_alias", parameterValue = lawlink.Dbf_Alias });
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "rno", parameterValue = lawlink.Rno });
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "id", parameterValue = lawlink.Id });

            // ParameterTruncate gets the finished parameter list and the row type before any SQL
            // runs, so the values it leaves in the list are the ones inserted.
            postgresDML.ParameterTruncate(sqlParams, typeof(LawLinks), postgresDML_Schema);

            string insertColumns = "";
            string insertParams = "";
            insertColumns += "app, dbf_alias, rno, id";
            insertParams += "@app, @dbf_alias, @rno, @id";

            string strSQLInsert = "insert into lawlinks (" + insertColumns +
                                             ") values (" + insertParams + ") returning pk; ";

            // Convert.ToInt64 accepts the returned pk whether the driver hands it back as int or
            // long.
            long newPk = Convert.ToInt64(postgresDML.ExecuteScalar(strSQLInsert, sqlParams));

            var result = postgresDML_Schema.UpdateFieldsToDefaults(typeof(LawLinks), newPk);

            // The result is a fresh read of the new row, taken after UpdateFieldsToDefaults has
            // run for it, so it carries the values stored in the table rather than the ones sent.
            return LawLinksManager.Get(postgresDML, newPk);
        }
    }

    /// <summary>
    /// XRef, ZipCodes and LawCodes carry no DBTable attribute, unlike LawLinks, LawNotes and
    /// LawNames.
    /// </summary>
    public class XRef
    {
        public long Pk { get; set; }
        public string Id { get; set; }
        public string CaseNum { get; set; }
        public string Type { get; set; }
        public string Matter { get; set; }
        public string Operator { get; set; }
        public DateTime Entry { get; set; }
        public string U_Id { get; set; }
        public string U_Id1 { get; set; }
        public string U_Id3 { get; set; }
        public string Time_Stamp { get; set; }

    }

    public class ZipCodes
    {
        public long Pk { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Areacode { get; set; }

    }

    [DBTable("lawnotes")]
    public class LawNotes
    {
        public long Pk { get; set; }
        public string U_Id { get; set; }
        /// <summary>
        /// AbWhen, PrvtAxs, duration and CPShare are nullable and can hold a missing value; Minutes
        /// cannot.
        /// </summary>
        public DateTime? AbWhen { get; set; }
        public string Time { get; set; }
        public decimal Minutes { get; set; }
        public string Id { get; set; }
        public string CaseNum { get; set; }
        public string Operator { get; set; }
        public string Type { get; set; }
        public string Note { get; set; }
        public string BillStatus { get; set; }
        public string Axs { get; set; }
        public string Phone { get; set; }
        public string Result { get; set; }
        public string U_Id1 { get; set; }
        public string U_Id3 { get; set; }
        public bool? PrvtAxs { get; set; }
        public string Time_Stamp { get; set; }
        public decimal? duration { get; set; }
        public string EWAxs { get; set; }
        public bool? CPShare { get; set; }

    }
    public static class LawNotesManager
    {
        /// <summary>
        /// Returns null when no row has that pk.
        /// </summary>
        public static LawNotes Get(PostgresDML postgresDML, long pk)
        {
            Parameters parameters = new Parameters();

            parameters.parameter.Add(new Parameters.Parameter() { parameterName = "pk", parameterValue = pk });
            var nRetValue = postgresDML.Query<LawNotes>("Select * from lawnotes where pk = @pk;",
                                              parameters).FirstOrDefault();

            return nRetValue;
        }

        public static string Insert(PostgresDML postgresDML, PostgresDML_Schema postgresDML_Schema, ref LawNotes lawnote)
        {
            Parameters sqlParams = new Parameters();

            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "note", parameterValue = lawnote.Note });
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "abwhen", parameterValue = lawnote.AbWhen });
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "time", parameterValue = lawnote.Time });
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "operator", parameterValue = lawnote.Operator });
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "u_id1", parameterValue = lawnote.U_Id1 });
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "id", parameterValue = lawnote.Id });
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "type", parameterValue = lawnote.Type });
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "axs", parameterValue = lawnote.Axs });
            // A null PrvtAxs is sent as false, so this insert never stores null in that column.
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "prvtaxs", parameterValue = lawnote.PrvtAxs == null ? false : lawnote.PrvtAxs });
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "time_stamp", parameterValue = lawnote.Time_Stamp });
            // u_id is always inserted as an empty string; the note's own U_Id is not used.
            sqlParams.parameter.Add(new Parameters.Parameter { parameterName = "u_id", parameterValue = "" });

            postgresDML.ParameterTruncate(sqlParams, typeof(LawNotes), postgresDML_Schema);

            string insertColumns = "";
            string insertParams = "";
            // Columns outside this list, such as minutes, casenum, billstatus and u_id3, are not
            // part of the insert.
            insertColumns += "note, abwhen, time, operator, u_id1, id, type, axs, prvtaxs, time_stamp, u_id";
            insertParams += "@note, @abwhen, @time, @operator, @u_id1, @id, @type, @axs, @prvtaxs, @time_stamp, @u_id";

            string strSQLInsert = "insert into lawnotes (" + insertColumns +
                                             ") values (" + insertParams + ") returning pk; ";

            // The new pk comes back through the out parameter and drives the defaults update and
            // the read-back. The returned string becomes this method's result.
            string u_id3 = postgresDML.InsertAbacusDBAndSetUid(strSQLInsert, sqlParams, "u_id4", out long newPk);

            var result = postgresDML_Schema.UpdateFieldsToDefaults(typeof(LawNotes), newPk);

            // Through ref, the caller's note is replaced by the row as now stored, or by null if
            // no row with the new pk is found.
            lawnote = LawNotesManager.Get(postgresDML, newPk);
            return u_id3;
        }
    }

    public class LawCodes
    {
        public long Pk { get; set; }
        public string U_Id { get; set; }
        public string Code { get; set; }
        public string Descript { get; set; }
        public string CodeType { get; set; }
        public decimal? Color { get; set; }
        public string Time_Stamp { get; set; }

    }

    [DBTable("law1")]
    public class LawNames
    {
        public string Last { get; set; }
        public string First { get; set; }
        public string Id { get; set; }
        public string Dear { get; set; }
        public string DayPhone { get; set; }
        public string EvePhone { get; set; }
        public string Phone3 { get; set; }
        public string Phone4 { get; set; }
        public string Class { get; set; }
        public string Attorney { get; set; }
        public bool? Active { get; set; }
        public string Label1 { get; set; }
        public string Label2 { get; set; }
        public string Label3 { get; set; }
        public string Label4 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Operator { get; set; }
        public DateTime? Entry { get; set; }
        public string Axs { get; set; }
        public string Ph_Control { get; set; }
        public string U_Id { get; set; }
        public string Email { get; set; }
        public string ReferredBy { get; set; }
        public decimal? RateLevel { get; set; }
        public bool? PrvtAxs { get; set; }
        public bool? Vendor_Rec { get; set; }
        public string Time_Stamp { get; set; }
        public decimal? SendRemind { get; set; }
        public long Pk { get; set; }
        public bool? CPShare { get; set; }
        public string EmailWork { get; set; }
        public string Company { get; set; }    
        public string OtherPhone1 { get; set; }
        public string OtherPhone2 { get; set; }
        public string WorkLabel1 { get; set; }
        public string WorkLabel2 { get; set; }
        public string WorkLabel3 { get; set; }
        public string WorkLabel4 { get; set; }
        public string WorkCity { get; set; }
        public string WorkZip { get; set; }
        public string WorkState { get; set; }
        public string DriversLic { get; set; }
        public string AgeSpouse { get; set; }
        /// <summary>
        /// PreNup is the only non-nullable bool in this class, so an instance built in code holds
        /// false for it until set.
        /// </summary>
        public bool PreNup { get; set; }
        public string AKey0 { get; set; }
        public string AKey1 { get; set; }
        public string AKey2 { get; set; }

    }
}
