/*
 * Holds optional paging options: page number, order-by field, direction and page size, each of
 * which stays null when not set.
 */
using System.Net.Http;

namespace LorraTia.HotDocsAdvance.Library
{
    public class Paging
    {
        public int? Number { get; set; }

        public string OrderBy { get; set; }

        public Enums.OrderByDirection? Direction { get; set; }

        public int? Size { get; set; }
    }
}
