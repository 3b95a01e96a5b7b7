/*
 * Converts a DataTable into a JSON array of objects, one per row and keyed by column name, and
 * defines the JSON reply shape that other classes return.
 */
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;

namespace TelbeFen.Common
{
    public static class Utils
    {
        public static string DataTableToJson(DataTable dataTable)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

            foreach (DataRow row in dataTable.Rows)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();

                foreach (DataColumn col in dataTable.Columns)
                {
                    dict.Add(col.ColumnName, row[col]);
                }

                rows.Add(dict);
            }

            // An empty table gives "[]".
            return JsonConvert.SerializeObject(rows);
        }
    }

    public class Response
    {
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("content")]
        public string Content { get; set; }
        /// <summary>
        /// Starts as true, so only failure replies need to set it.
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; } = true;
    }
}
