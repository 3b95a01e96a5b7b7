/*
 * OWIN startup that builds one Web API configuration, with attribute routes first and then the
 * conventional template the data-access actions use.
 */
using System.Web.Http;
using Owin;

namespace LorraTia.DataAccessAPI
{
    public class Startup
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            // Configure Web API for self-host.
            HttpConfiguration config = new HttpConfiguration();
            // The heartbeat's attribute route (~/dataaccessservice/heartbeat/v1/quick).
            config.MapHttpAttributeRoutes();
            // The id is optional, so controller/action alone matches.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            appBuilder.UseWebApi(config);
        }
    }
}
