/*
 * Declares an empty report response class with no properties; serializing it yields {}.
 */
using LantaDor.APXN.Models.Common;
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.Reports
{
    public class GetReportResponse
    {
    }
}
