/*
 * Extends Paging with a free-text filter string, kept alongside the inherited paging options.
 */
using System.Net.Http;

namespace LorraTia.HotDocsAdvance.Library
{
        public class PagingFilter : Paging
        {
        public string filter { get; set; }
        }
}
