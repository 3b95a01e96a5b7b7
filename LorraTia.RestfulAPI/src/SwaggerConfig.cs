/*
 * Enables Swagger metadata for a single "v1" API, plus the Swagger UI, on
 * GlobalConfiguration.Configuration. That is a different object from the HttpConfiguration that
 * Startup builds and passes to UseWebApi.
 */
using System.Web.Http;
using WebActivatorEx;
using Swashbuckle.Application;
using System.Reflection;

namespace LorraTia.RestfulAPI
{
    public class SwaggerConfig
    {
        public static void Register()
        {
            var assembly = typeof(SwaggerConfig).Assembly;

            GlobalConfiguration.Configuration
                .EnableSwagger(c =>
                    {
                        c.SingleApiVersion("v1", "LorraTia.RestfulAPI");
                    }).EnableSwaggerUi(c => {
                    });
        }
    }
}
