/*
 * Adds MVC's HandleErrorAttribute to the given global filter collection, applying it to all MVC
 * actions.
 */
using System.Web;
using System.Web.Mvc;

namespace LorraTia.RestfulAPI
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
