/*
 * Reads, inserts and updates rows of table law1 as LawNames objects, adding a variable set of
 * extra columns chosen by two hashtables. Each hashtable maps a column name to an int, and every
 * entry whose value is above -1 becomes an extra column placed ahead of the fixed list. The
 * three-argument GetSpecialFields builds only that column prefix, for selects. The six-argument
 * one also builds matching @ placeholders and parameters, reading each value from the LawNames
 * property of the same name. Writes then pass through ParameterTruncate, run, apply
 * UpdateFieldsToDefaults and reload the row by Pk through Get with the same hashtables.
 */
using Npgsql;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;

using System.Security.Cryptography;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Net.Http;
using System.Net.Mail;

using System.Data.SqlTypes;

using TeltaLix;

namespace TeltaLix
{
    public static class LawNamesManager
    {
        /// <summary>
        /// Fixed columns of law1. Any special-field prefix ends in ", ", so it joins directly in
        /// front of this list.
        /// </summary>
        public const string fldList = "last, first, id, dear, dayphone, evephone, phone3, phone4, class, attorney, active, label1, label2, label3, label4, city, state, zip, operator, entry, axs, ph_control, u_id, email, referredby, ratelevel, prvtaxs, vendor_rec, time_stamp, sendremind, pk, cpshare";

        /// <summary>
        /// Example: with SVHash {"extra1": 0} and only -1 values in PhoneHash, the query becomes
        /// "Select extra1, last, first, ... from law1;".
        /// </summary>
        public static List<LawNames> GetAll(PostgresDML postgresDML, Hashtable SVHash, Hashtable PhoneHash)
        {
            string updatefields = "";
            GetSpecialFields(ref updatefields, SVHash, PhoneHash);
            List<LawNames> retVal = null;
            retVal = postgresDML.Query<LawNames>("Select " + updatefields + fldList + " from law1;");            
            return retVal;
        }
        /// <summary>
        /// Uses the same prefix as GetAll, so a single row carries the same extra columns. Returns
        /// null when no row has that pk.
        /// </summary>
        public static LawNames Get(PostgresDML postgresDML, long pk, Hashtable SVHash, Hashtable PhoneHash)
        {
            Parameters parms = new Parameters();
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "pk", parameterValue = pk });
            string updatefields = "";
            GetSpecialFields(ref updatefields, SVHash, PhoneHash);
            return postgresDML.Query<LawNames>("Select " + updatefields + fldList + " from law1 where pk = @pk;", parms).FirstOrDefault();
       }
        /// <summary>
        /// Inserts seven named columns plus any special columns with their values, and returns the
        /// string from InsertAbacusDBAndSetUid. lawname is replaced with the row read back through
        /// Get.
        /// </summary>
        public static string Insert(PostgresDML postgresDML, PostgresDML_Schema postgresDML_Schema, Hashtable SVHash, Hashtable PhoneHash, ref LawNames lawname)
        {
            Parameters parms = new Parameters();
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "operator", parameterValue = lawname.Operator});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "entry", parameterValue = lawname.Entry});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "label1", parameterValue = lawname.Label1});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "id", parameterValue = lawname.Id});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "attorney", parameterValue = lawname.Attorney});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "active", parameterValue = lawname.Active});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "time_stamp", parameterValue = lawname.Time_Stamp});
            // u_id is written empty; the insert helper below is given the name "u_id1".
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = "" });

            string fields = "";
            string fieldvalues = "";
            // Must run before the fixed names are appended, because the prefix it builds ends in
            // ", " and has to be followed by more columns to form valid SQL.
            GetSpecialFields(ref fields, ref fieldvalues, ref parms, lawname, SVHash, PhoneHash);

            // Comes after GetSpecialFields, so the special parameters pass through it as well as
            // the fixed ones.
            postgresDML.ParameterTruncate(parms, typeof(LawNames), postgresDML_Schema);
            fields += "operator, entry, label1, id, attorney, active, time_stamp, u_id";
            fieldvalues += "@operator, @entry, @label1, @id, @attorney, @active, @time_stamp, @u_id";
            string sql = "insert into law1 (" + fields + ") values (" + fieldvalues + ") returning pk; ";
            string retval = postgresDML.InsertAbacusDBAndSetUid(sql, parms, "u_id1", out long pk);
            bool defVal = postgresDML_Schema.UpdateFieldsToDefaults(typeof(LawNames), pk);
            // Reloads with the same hashtables, so the refreshed object selects the same special
            // columns the insert wrote.
            lawname = LawNamesManager.Get(postgresDML, pk, SVHash, PhoneHash);            
            return retval;
        }
        /// <summary>
        /// Sets sixteen fixed columns plus the special ones on the row whose u_id equals
        /// lawname.U_Id, and returns the result of ExecuteNonQuery.
        /// </summary>
        public static int Update(PostgresDML postgresDML, PostgresDML_Schema postgresDML_Schema, Hashtable SVHash, Hashtable PhoneHash, ref LawNames lawname)
        {
            Parameters parms = new Parameters();
            // u_id serves only to pick the row in the WHERE clause.
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "u_id", parameterValue = lawname.U_Id});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "operator", parameterValue = lawname.Operator});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "label1", parameterValue = lawname.Label1});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "id", parameterValue = lawname.Id});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "attorney", parameterValue = lawname.Attorney});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "active", parameterValue = lawname.Active});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "time_stamp", parameterValue = lawname.Time_Stamp});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "phone4", parameterValue = lawname.Phone4});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "phone3", parameterValue = lawname.Phone3});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "evephone", parameterValue = lawname.EvePhone});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "dayphone", parameterValue = lawname.DayPhone});            
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "state", parameterValue = lawname.State});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "zip", parameterValue = lawname.Zip});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "city", parameterValue = lawname.City});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "label2", parameterValue = lawname.Label2});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "label3", parameterValue = lawname.Label3});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "label4", parameterValue = lawname.Label4});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "class", parameterValue = lawname.Class});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "first", parameterValue = lawname.First});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "last", parameterValue = lawname.Last});
            parms.parameter.Add(new Parameters.Parameter() { parameterName = "email", parameterValue = lawname.Email});

            string fields = "";
            string fieldvalues = "";
            GetSpecialFields(ref fields, ref fieldvalues, ref parms, lawname, SVHash, PhoneHash);

            postgresDML.ParameterTruncate(parms, typeof(LawNames), postgresDML_Schema);
            fields += "operator, label1, id, attorney, active, time_stamp, state, zip, city, label2, label3, label4, class, first, last, email";
            fieldvalues += "@operator, @label1, @id, @attorney, @active, @time_stamp, @state, @zip, @city, @label2, @label3, @label4, @class, @first, @last, @email";
            // Columns and values pair by position in this row form. The special prefix and the
            // fixed list are appended in the same order to both strings, which keeps them aligned.
            string sql = "update law1 set (" + fields + ") = (" + fieldvalues + ")  where u_id = @u_id";
            int retval = postgresDML.ExecuteNonQuery(sql, parms);
            bool defVal = postgresDML_Schema.UpdateFieldsToDefaults(typeof(LawNames), lawname.Pk);
            // Re-reads by Pk rather than U_Id, so both must refer to the same row.
            lawname = LawNamesManager.Get(postgresDML, lawname.Pk, SVHash, PhoneHash);
            return retval;
        }
        public static void GetSpecialFields(ref string updatefields, ref string updatevalues, ref Parameters parms, LawNames lawname, Hashtable SVHash, Hashtable PhoneHash)
        {
            foreach (DictionaryEntry de in SVHash)
            {
                // Each value must be a boxed int, or this cast throws InvalidCastException. A
                // value of -1 or lower leaves the column out.
                if ((int)de.Value > -1)
                {
                    updatefields += de.Key?.ToString() + ", ";
                    updatevalues += "@" + de.Key?.ToString() + ", ";
                    // The key must name a public instance property of LawNames, matched ignoring
                    // case. Otherwise GetProperty returns null and GetValue throws
                    // NullReferenceException.
                    object val = lawname.GetType().GetProperty(de.Key.ToString(), BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance).GetValue(lawname);
                    parms.parameter.Add(new Parameters.Parameter() { parameterName = de.Key.ToString(), parameterValue = val});
                }
            }

            // Same steps for the phone columns, appended after the SVHash ones.
            foreach (DictionaryEntry de in PhoneHash)
            {
                if ((int)de.Value > -1)
                {
                    updatefields += de.Key?.ToString() + ", ";
                    updatevalues += "@" + de.Key?.ToString() + ", ";
                    object val = lawname.GetType().GetProperty(de.Key.ToString(), BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance).GetValue(lawname);
                    parms.parameter.Add(new Parameters.Parameter() { parameterName = de.Key.ToString(), parameterValue = val});
                }
            }
        }
        /// <summary>
        /// Select-only form that appends just the column names under the same above -1 rule.
        /// Example: SVHash {"a": 0, "b": -1} with an empty PhoneHash gives "a, ".
        /// </summary>
        public static void GetSpecialFields(ref string updatefields, Hashtable SVHash, Hashtable PhoneHash)
        {
            foreach (DictionaryEntry de in SVHash)
            {
                if ((int)de.Value > -1)
                {
                    updatefields += de.Key?.ToString() + ", ";                    
                }
            }
            foreach (DictionaryEntry de in PhoneHash)
            {
                if ((int)de.Value > -1)
                {
                    updatefields += de.Key?.ToString() + ", ";
                }
            }
        }

    }
}
