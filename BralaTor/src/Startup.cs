/*
 * Sets up OWIN Web API: attribute routes first, then a convention route that passes customer,
 * datadir, id and an optional chunk number to the controller named in the URL.
 */
using System.Web.Http;
using Owin;

namespace BralaTor
{
    public class Startup
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            HttpConfiguration config = new HttpConfiguration();
            // ~/api3/version
            config.MapHttpAttributeRoutes();
            // A document: api3/{controller}/{customer}/{datadir}/{id}[/{chunk}]
            config.Routes.MapHttpRoute(
                name: "DocumentsApi",
                routeTemplate: "api3/{controller}/{customer}/{datadir}/{id}/{chunk}",
                defaults: new { chunk = RouteParameter.Optional }
            );

            appBuilder.UseWebApi(config);
        }
    }
}
