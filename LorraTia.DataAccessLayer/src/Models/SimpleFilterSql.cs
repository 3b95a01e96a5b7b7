/*
 * Lists the fields for a simple filter; each entry gives a field name, its DbType, a
 * model-to-database name map and the table properties.
 */
using LorraTia.DataAccessLayer.Common;
using System.Collections.Generic;

namespace LorraTia.DataAccessLayer.Models
{
    public class SimpleFilterSql
    {



        public class FilterFields
        {
            public string FieldName { get; set; }

            public System.Data.DbType FieldType { get; set; }

            public Dictionary<string, string> ModelMapToLorraTiaDB { get; set; }

            public TableProperties CurrentTable { get; set; }
        }

        public List<FilterFields> fieldNameList { get; set; }
    }
}
