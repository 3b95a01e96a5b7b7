using LorraTia.DataAccessLayer.Models;
using System;
using System.Collections.Generic;

namespace LorraTia.DataAccessLayer.Query
{

    /// <summary>
    /// Server time as read by ManageTimeStamp. Each field is null when its text could not be
    /// parsed.
    /// </summary>
    public class TimeStampModel
    {
        public Nullable<DateTime> local { get; set; }
        public Nullable<DateTime> utc { get; set; }
        public Nullable<int> offset { get; set; }

    }

    public class TimeStampModelMap
    {
        /// <summary>
        /// Maps model fields to the column aliases used by the timestamp queries. Dictionary
        /// lookups by key are case-sensitive, so rows from QueryAbacusDB are keyed by the column
        /// names exactly as the reader reports them (PostgreSQL folds unquoted aliases to lower case).
        /// </summary>
        private static Dictionary<string, string> timeStampModelMapToLorraTiaDB = new Dictionary<string, string>()
        {
            { "utc", "utc" },
            { "local", "local" },
            { "offset", "offset" }
        };

        /// <summary>
        /// Indexing each row throws KeyNotFoundException when a mapped column is missing, so every
        /// row must carry utc, local and offset.
        /// </summary>
        public static List<TimeStampModel> mapDBToTimeStampModel(List<Dictionary<string, string>> dbFields)
        {

            List<TimeStampModel> retErrorList = new List<TimeStampModel>();
            Dictionary<string, string> fm = timeStampModelMapToLorraTiaDB;
            Nullable<DateTime> tempDateTimeNull = null;
            int offset;


            foreach (Dictionary<string, string> m in dbFields)
            {
                DateTime tempDateTime;

                TimeStampModel model = new TimeStampModel()
                {
                    utc = (DateTime.TryParse(m[fm["utc"]], out tempDateTime)) ? tempDateTime : tempDateTimeNull,
                    local = (DateTime.TryParse(m[fm["local"]], out tempDateTime)) ? tempDateTime : tempDateTimeNull,
                    offset = (int.TryParse(m[fm["offset"]], out offset)) ? offset : (int ?)null,
                };

                retErrorList.Add(model);
            }
            return retErrorList;
        }
    }

}
