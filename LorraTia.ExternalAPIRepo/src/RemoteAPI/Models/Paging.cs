/*
 * Paging state for list requests: page number, page size, sort, selected fields and simple or
 * complex filters; setting the total record count derives the page count, and a helper checks
 * filter operation text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.ExternalAPIRepo.RemoteAPI.Models
{
    public class Paging
    {
        public int pageNum { get; set; }
        public int recordsPerPage { get; set; }
        public string sortField { get; set; }
        public string sortFieldAsc { get; set; }
        public int totalPageCount { get; set; }

        private int _totalRecordCount;
        /// <summary>
        /// Ceiling division, computed only when this is set, so set recordsPerPage first; later
        /// changes to recordsPerPage don't update it. Example: 25 records at 10 per page gives 2
        /// remainder 5, so 3 pages; a page size of 0 yields 1 page.
        /// </summary>
        public int totalRecordCount
        {
            get
            {
                return _totalRecordCount;
            }

            set
            {
                _totalRecordCount = value;
                if (this.recordsPerPage != 0)
                {
                    if ( _totalRecordCount % this.recordsPerPage == 0 )
                    {
                        this.totalPageCount = _totalRecordCount / this.recordsPerPage;
                    }
                    else 
                    {
                        this.totalPageCount = (_totalRecordCount / this.recordsPerPage) + 1;
                    }
                }
                else
                {
                    this.totalPageCount = 1;
                }
            }
        }

        public List<string> fieldsToSelect { get; set; }
        public string filterSimple { get; set; }
        public List<complexFilter> complexFilters { get; set; }        
    }

    public class complexFilter
    {
        public complexFilter() {
            this.caseSensitive = false;
        }
        public string connector  { get; set; }
        public bool openParen { get; set; }
        public bool closeParen { get; set; }
        public string fieldName;
        public bool caseSensitive { get; set; }
        public string operation;
        public string filterValue;
        public string filterValue2;
    }

    public class pagingHelperUtils
    {
        /// <summary>
        /// True when the upper-cased operation occurs anywhere in the concatenated list, so "like"
        /// and "&lt;=" both pass; null or blank text returns false.
        /// </summary>
        public static bool ValidComplexFilterOperations(string operation)
        {
            if (string.IsNullOrWhiteSpace(operation))
                return false;

            var paramArray = "!=<>BETWEEN>=<=NOTLIKE";

            return paramArray.Contains(operation.ToUpper());           
        }
    }
}
