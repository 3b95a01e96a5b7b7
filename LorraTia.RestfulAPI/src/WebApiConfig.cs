/*
 * Configures the HttpConfiguration that Startup passes in: JSON formatting, attribute and
 * convention routes, and CORS origins from the "allowedorigins" setting. The settings must already
 * be loaded into AppSettingsStore.
 */
using System.Web.Http;
using System.Web.Http.Cors;
using LorraTia.Common;
using LorraTia.RestfulAPI.CustomRoutines;
using Newtonsoft.Json.Serialization;
using System.Net.Http.Headers;

namespace LorraTia.RestfulAPI
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            Logger log = Logger.Instance;
            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = "WebApiConfig.Register is running", username = "System" });

            // Web API configuration and services
            config.Formatters.JsonFormatter.SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/octet-stream"));
            // Web API routes
            config.MapHttpAttributeRoutes();

            // Property names are serialised in camelCase, so, for example, a ProviderKey property
            // is written as "providerKey".
            config.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();

            AppSettingsStore store = AppSettingsStore.Instance;
            string baseAddress_Allowed = store.GetSetting("allowedorigins");

            log.Log(new Common.Models.LogValue() { logLevelOfMsg = LogLevel.Info, message = "Allowed Origins:"+ baseAddress_Allowed, username = "System" });

            // The origins string is passed through as stored. EnableCorsAttribute splits it on
            // commas, so the setting may list several origins. Headers and methods are not
            // restricted.
            EnableCorsAttribute cors = new EnableCorsAttribute(baseAddress_Allowed, "*", "*");
            config.EnableCors(cors);


            // With this template, GET api/orders/5 maps to OrdersController with uid "5", and
            // api/orders maps to the same controller without a uid.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{uid}",
                defaults: new { uid = RouteParameter.Optional }
            );
        }
    }
}
