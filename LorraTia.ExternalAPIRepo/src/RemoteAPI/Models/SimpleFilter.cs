/*
 * Describes a simple filter as a list of field names, each paired with its ADO.NET DbType.
 */
using System.Collections.Generic;
using System.Data;

namespace LorraTia.ExternalAPIRepo.RemoteAPI.Models
{
  public class SimpleFilter
    {
        public List<FilterFields> fieldNameList { get; set; }
        public class FilterFields
        {
            public string FieldName { get; set; }
            public DbType FieldType { get; set; }
        }
    }
}
