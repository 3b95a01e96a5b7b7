/*
 * Describes a paged, sorted and filtered query request along with its result counts. Setting
 * totalRecordCount also derives totalPageCount from recordsPerPage, so recordsPerPage must be
 * assigned first. complexFilter entries describe conditions joined by connectors, and
 * pagingHelperUtils checks their operation text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Common.Models
{
  public class Paging
  {

    public int pageNum { get; set; }
    public int recordsPerPage { get; set; }

    public string sortField { get; set; }

    public string sortFieldAsc { get; set; }

    public int totalPageCount { get; set; } // Passed or calculated on Post only

    private int _totalRecordCount;
    public int totalRecordCount
    {
      get
      {
        return _totalRecordCount;
      }
      
      set
      {
        _totalRecordCount = value;

        // The count rounds up. With 10 per page, 25 records give 25 % 10 = 5, so 25 / 10 + 1 = 3
        // pages; 20 records give exactly 2, and 0 records give 0.
        if (recordsPerPage != 0)
        {
          if (_totalRecordCount % recordsPerPage == 0)
          {
            totalPageCount = _totalRecordCount / recordsPerPage;
          }
          else
          {
            totalPageCount = (_totalRecordCount / recordsPerPage) + 1;
          }
        }
        else
        {
          // With recordsPerPage still 0 the count is fixed at 1 page whatever the record total,
          // and it is not recomputed if recordsPerPage is set afterwards.
          totalPageCount = 1;
        }

      }
    }


    public List<string> fieldsToSelect { get; set; }
    
    public string filterSimple { get; set; }

    public List<complexFilter> complexFilters { get; set; }
 
  }

  public class complexFilter
  {
    public complexFilter()
    {
      caseSensitive = false;
    }
    public bool openParen { get; set; }  // Initial Placement must be open Parenthesis "(..."
    public string fieldName;
    public Object filterValue;
    public Object filterValue2; // Only for BETWEEN operation
    public string operation; // Must be "!=" <> "BETWEEN" ">=" "<=" "LIKE" "NOT LIEK"
    public bool caseSensitive { get; set; }
    public string connector { get; set; } // "AND" "OR" -  Final value is ignored
    public bool closeParen { get; set; }
  }
  public class pagingHelperUtils
  {
    public static bool ValidComplexFilterOperations(string operation)
    {
      if (string.IsNullOrWhiteSpace(operation)) { return false; }
      // Null or blank input returns false before ToUpper runs. Otherwise the upper-cased input is
      // searched for inside the joined names rather than compared with each one, so ">=" and
      // "notlike" both pass.
      string validOperations = "!=" +  "<>" + "BETWEEN" + ">=" + "<=" + "NOTLIKE";
      if (validOperations.Contains(operation.ToUpper()))
      {
        return true;
      }
      else
      {
        return false;
      }

    }
  }

  public class SimpleFilter
  {
    public List<FilterFields> fieldNameList { get; set; }

    public class FilterFields
    {
      public string FieldName { get; set; }
      public System.Data.DbType FieldType { get; set; }
    }
  }
}
