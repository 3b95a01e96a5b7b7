/*
 * Converts timekeeper query rows into TimeKeeperModel objects and builds the SELECT statement for
 * the "TimeKeeper" table. The static column map drives both directions, so the select list and the
 * row reader always name the same columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;

namespace LorraTia.Domain.TimeKeeper.Model
{
    public static class TimeKeeperModelMap
    {
        private static Dictionary<string, string> timeKeeperModelMapToLorraTiaDB =
            new Dictionary<string, string>()
            {
                { "timeKeepersInitials", "timekeepers_initials" },
                { "firstName", "first_name" },
                { "middleInitial", "middle_initial" },
                { "lastName", "last_name" },
                { "inactive", "inactive" }
            };

        public static Dictionary<string, string> TimeKeeperModelMapToLorraTiaDB
        {
            get
            {
                return timeKeeperModelMapToLorraTiaDB;
            }
        }


        private static TableProperties currentTable = TableMap.GetTableMap("TimeKeeper");
        
        public static List<TimeKeeperModel> mapDBToTimeKeeperModel(List<Dictionary<string, string>> dbFields)
        {
            var users = new List<TimeKeeperModel>();
            Dictionary<string, string> fieldMap = TimeKeeperModelMapToLorraTiaDB;
            foreach (Dictionary<string, string> field in dbFields)
            {
                var user = new TimeKeeperModel();
                user.timeKeepersInitials = field[fieldMap["timeKeepersInitials"]];
                user.lastName = field[fieldMap["lastName"]];
                user.middleInitial = field[fieldMap["middleInitial"]];
                user.firstName = field[fieldMap["firstName"]];
                // Boolean.TryParse accepts "True" or "false" in any case. A value such as "1" or
                // "0" fails and leaves inactive null.
                user.inactive = Boolean.TryParse(field[fieldMap["inactive"]], out bool inactive) ? inactive : (bool?)null;
                users.Add(user);
            }
            return users;
        }

        /// <summary>
        /// Each column is added as "alias.[col], ". For a table aliased x with columns a and b,
        /// "x.[a], x.[b], " loses the trailing space and then the comma, giving "x.[a], x.[b]". The
        /// space must go first, or the comma would not be last.
        /// </summary>
        public static SelectStmt mapTimeKeeperModelToDB(string where = "")
        {
            string selectList = "";
            SelectStmt ss = new SelectStmt();
            Dictionary<string, string> fieldMap = TimeKeeperModelMapToLorraTiaDB;
            
            foreach (KeyValuePair<string, string> kvp in fieldMap)
            {
                selectList += $"{currentTable.DBTableAlias}.[{kvp.Value}], ";
            }
            
            selectList = selectList.TrimEnd();
            selectList = selectList.TrimEnd(new char[] { ',' });
            ss.Select = selectList;

            ss.From = $"{currentTable.DBTableName} as {currentTable.DBTableAlias}";
            // A join is appended only when its key appears as a substring of the WHERE text. The
            // WHERE text itself is copied verbatim, unparameterised.
            foreach(KeyValuePair<string, string> kvp in currentTable.joins)
            {
                if (where.Contains(kvp.Key))
                {
                    ss.From += currentTable.joins[kvp.Key];
                }
            }
            
                

            ss.Where = where;
            return ss;
        }



    }
}
