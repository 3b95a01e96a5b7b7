/*
 * Builds the OWIN pipeline at startup, with Web API first and IdentityServer3 after it.
 * IdentityServer3 gets in-memory scopes and clients from InMemoryManager, a custom user service,
 * and a CORS policy built from the same clients. The signing certificate comes from app settings
 * as Base64 PFX bytes plus a password. SSL enforcement comes from a stored setting that falls back
 * to required.
 */
namespace LorraTia.OAuth
{
    using IdentityServer3.Core.Services.InMemory;
    using IdentityServer3.Core.Configuration;
    using Owin;
    using Microsoft.Owin;
    using System;
    using System.Web.Http;
    using LorraTia.OAuth.Controllers;
    using System.Configuration;
    using LorraTia.Common;
    using LorraTia.Common.Models;

    public class Startup
    {
        private Logger log = Logger.Instance;
        private AppSettingsStore store = AppSettingsStore.Instance;
        public void Configuration(IAppBuilder app)
        {
            var webApiConfiguration = new HttpConfiguration();
            // MapHttpAttributeRoutes makes the [Route] attributes, such as the heartbeat route,
            // take effect. The DefaultApi route covers controllers that have no such attribute.
            webApiConfiguration.MapHttpAttributeRoutes();

            webApiConfiguration.Routes.MapHttpRoute(
               name: "DefaultApi",
               routeTemplate: "api/{controller}/{id}",
               defaults: new { id = RouteParameter.Optional }
           );

             //registers the configuration so that the [Route] attributes
             //in the controllers will work
           app.UseWebApi(webApiConfiguration);

            // GetClients is called twice, once for the clients and once for the CORS policy. Each
            // call builds a new client array and logs every allowed origin again.
            var manager = new InMemoryManager();
            var factory = new IdentityServerServiceFactory();

            factory.UserService = new Registration<IdentityServer3.Core.Services.IUserService, CustomIdentityUserService>();
            factory
                .UseInMemoryScopes(manager.GetScopes())
                .UseInMemoryClients(manager.GetClients());

            var adminRegistration = new Registration<AdminController>();
            factory.Register(adminRegistration);

            factory.CorsPolicyService = new Registration<IdentityServer3.Core.Services.ICorsPolicyService>(
                new IdentityServer3.Core.Services.InMemory.InMemoryCorsPolicyService(
                    manager.GetClients()));

            // Convert.FromBase64String throws FormatException on invalid Base64 and
            // ArgumentNullException when the setting is absent, which stops startup before
            // IdentityServer is added.
            byte[] signingCert = Convert.FromBase64String(ConfigurationManager.AppSettings["SigningCertificate"]);

            bool oauthRequiresSsl;
            
            // bool.TryParse accepts "true" or "false" in any case. Any other value sets
            // oauthRequiresSsl true, so RequireSsl stays on and the log line records the
            // problem.
            if (bool.TryParse(store.GetSetting("oauthrequiredssl"), out oauthRequiresSsl))
            {
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Info,
                    message = string.Format("OAuth Requires SSL? {0}", oauthRequiresSsl),
                    username = "OAUTH System"
                });
            }
            else
            {
                oauthRequiresSsl = true;
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Info,
                    message = "ERROR: OAuth could not determine if SSL is required!  Problem with config setting",
                    username = "OAUTH System"
                });
            }

            // The certificate password also comes from app settings, and a wrong password makes
            // the X509Certificate2 constructor throw a CryptographicException.
            var options = new IdentityServerOptions
            {
                SigningCertificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(
                    signingCert,
                    ConfigurationManager.AppSettings["SigningCertificatePassword"]
                ), 
                RequireSsl = oauthRequiresSsl,
                Factory = factory
            };

            app.UseIdentityServer(options);
            
         
        }

        private static void SetupCustomImplementationHooks(IdentityServerOptions options)
        {
            options.Factory.UserService = new Registration<IdentityServer3.Core.Services.IUserService, CustomIdentityUserService>();
        }
    }
}
