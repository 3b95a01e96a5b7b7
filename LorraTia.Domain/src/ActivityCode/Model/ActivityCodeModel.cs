using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Commands;

namespace LorraTia.Domain.ActivityCode.Model
{
    /// <summary>
    /// Holds the single rate level chosen for a matter from ActivityCodeModel's three sets.
    /// </summary>
    public class ActivityCodeRateViewModel
    {
        public string activityCode { get; set; }
        public string description { get; set; }
        public double? Rate { get; set; }
        public string RateType { get; set; }
        public double? Hours { get; set; }
    }
    //ActivityCodeModel object that matches the database structure, we are going to used the DB schema for now
    public class ActivityCodeModel
    {
        //attributes
        public string activityCode { get; set; }
        public string description { get; set; }
        public string timeTicketText { get; set; }
        public string taskBasedCode { get; set; }
        /// <summary>
        /// Indices 1 to 3 are the rate levels chosen by a matter's activityRateLevel in
        /// ManageActivityCodeRateViewModels.
        /// </summary>
        public double? Rate1 { get; set; }
        public double? Rate2 { get; set; }
        public double? Rate3 { get; set; }
        public string RateType1 { get; set; }
        public string RateType2 { get; set; }
        public string RateType3 { get; set; }
        public double? Hours1 { get; set; }
        public double? Hours2 { get; set; }
        public double? Hours3 { get; set; }
        public bool? TrackInInvoice { get; set; }

    }

    public static class ActivityCodeModelMap
    {
        /// <summary>
        /// Builds the select statement for activity codes, filtered by the given parameters.
        /// </summary>
        /// <param name="sqlParams">Parameters used to build the where clause.</param>
        /// <returns>SelectStmt that selects the matching records.</returns>
        public static SelectStmt mapActivityCodeModelToDB(List<SqlParams> sqlParams = null)
        {
            string where = "";
            if (sqlParams != null)
            {
                where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }
            return SelectGenerate.mapSelect(ActivityCodeModelMapToLorraTiaDB, currentTable, where, sqlParams);
        }

        /// <summary>
        /// Maps the ActivityCodeModel Model to LorraTia DB fields
        /// </summary>
        /// <returns>Dictionary containing the ActivityCodeModel Model to LorraTia DB field names</returns>
        public static Dictionary<string, string> ActivityCodeModelMapToLorraTiaDB
        {
            get { return activityCodeModelMapToLorraTiaDB; }
        }

        //mapping of database fields to ActivityCodeModel object, database fields are Dictionary
        public static List<ActivityCodeModel> mapDBToActivityCodeModel(List<Dictionary<string, string>> dbFields)
        {
            List<ActivityCodeModel> lstActivityCodeModel = new List<ActivityCodeModel>();
            Dictionary<String, String> activityCodeDbFieldNames = ActivityCodeModelMapToLorraTiaDB;
            foreach (var field in dbFields)
            {
                // d is reused for all six parses. Each value is copied into its property right
                // after its own TryParse.
                double d;
                bool b;
                ActivityCodeModel activityCodeObj = new ActivityCodeModel
                {                    
                    activityCode = field[activityCodeDbFieldNames["activityCode"]],
                    description = field[activityCodeDbFieldNames["description"]],
                    timeTicketText = field[activityCodeDbFieldNames["timeTicketText"]],
                    taskBasedCode = field[activityCodeDbFieldNames["taskBasedCode"]],
                    Rate1 = double.TryParse((field[activityCodeDbFieldNames["Rate1"]]), out d) ? (double?)d : null,
                    Rate2 = double.TryParse((field[activityCodeDbFieldNames["Rate2"]]), out d) ? (double?)d : null,
                    Rate3 = double.TryParse((field[activityCodeDbFieldNames["Rate3"]]), out d) ? (double?)d : null,
                    RateType1 = field[activityCodeDbFieldNames["RateType1"]],
                    RateType2 = field[activityCodeDbFieldNames["RateType2"]],
                    RateType3 = field[activityCodeDbFieldNames["RateType3"]],
                    Hours1 = double.TryParse((field[activityCodeDbFieldNames["Hours1"]]), out d) ? (double?)d : null,
                    Hours2 = double.TryParse((field[activityCodeDbFieldNames["Hours2"]]), out d) ? (double?)d : null,
                    Hours3 = double.TryParse((field[activityCodeDbFieldNames["Hours3"]]), out d) ? (double?)d : null,
                    TrackInInvoice = bool.TryParse((field[activityCodeDbFieldNames["TrackInInvoice"]]), out b) ? (bool?)b : null,
                };

                lstActivityCodeModel.Add(activityCodeObj);
            }
            return lstActivityCodeModel;
        }
        //make database columns from ActivityCodeModal fields for Select statements
        //all fields are selected, joins are added when the where clause uses them
        public static SelectStmt mapActivityCodeModelToDB(string where = "")
        {
            //make strings for select, from
            string selectFields = "";
            SelectStmt activityCodeSQL = new SelectStmt();

            //add all fields                        
            Dictionary<String, String> activityCodeDbFieldNames = ActivityCodeModelMapToLorraTiaDB;
            foreach (var activityCodeFieldname in activityCodeDbFieldNames)
            {
                selectFields += currentTable.DBTableAlias + ".[" + activityCodeFieldname.Value + "], ";
            }
            // Removes the trailing ", " left by the loop. With the fourteen columns below this
            // gives alias.[activity_code], ..., alias.[track_in_invoice].
            selectFields = selectFields.TrimEnd();
            selectFields = selectFields.TrimEnd(',');

            //set select fields
            activityCodeSQL.Select = selectFields;

            //set main table with maintable alias
            activityCodeSQL.From = currentTable.DBTableName + " as " + currentTable.DBTableAlias;

            //set sub table joins
            foreach (var joinTables in currentTable.joins)
            {
                // Plain substring test: a join is added whenever its key appears anywhere in the
                // where text, including inside a literal value or a longer name.
                if (where.Contains(joinTables.Key))
                {
                    activityCodeSQL.From += currentTable.joins[joinTables.Key];
                }
            }

            //finally set where clause
            activityCodeSQL.Where = where;

            return activityCodeSQL;
        }
        /// <summary>
        /// Dictionary order decides the column order in the select. Keys must match the property
        /// names used in mapDBToActivityCodeModel.
        /// </summary>
        private static Dictionary<string, string> activityCodeModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            //order doesn't matter for objects
            { "activityCode", "activity_code" },
            { "description", "description" },
            { "timeTicketText", "time_ticket_text" },
            { "taskBasedCode", "task_based_code" },
            { "Rate1", "rate_1" },
            { "Rate2", "rate_2" },
            { "Rate3", "rate_3" },
            { "RateType1", "rate_type_1" },
            { "RateType2", "rate_type_2" },
            { "RateType3", "rate_type_3" },
            { "Hours1", "hours_1" },
            { "Hours2", "hours_2" },
            { "Hours3", "hours_3" },
            { "TrackInInvoice", "track_in_invoice" },
        };

        //mapping to main table ActivityCode
        private static TableProperties currentTable = DataAccessLayer.Common.TableMap.GetTableMap("ActivityCode");

    }
}
