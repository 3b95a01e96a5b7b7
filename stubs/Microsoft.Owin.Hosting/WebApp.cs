// Stand-in for Microsoft.Owin.Hosting.WebApp (not served). Start<TStartup>(url) creates the
// Startup class, calls its Configuration(IAppBuilder) (an exception thrown there comes out of
// Start), and serves the stages it added from an HttpListener on url until the returned
// handle is disposed.
using System;
using System.Reflection;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string url)
        {
            object startup = Activator.CreateInstance(typeof(TStartup));
            MethodInfo configuration = typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) });
            if (configuration == null)
                throw new MissingMethodException(typeof(TStartup).FullName, "Configuration(IAppBuilder)");

            var app = new AppBuilder();
            configuration.Invoke(startup, new object[] { app });

            var host = new ListenerHost(url, app.Build());
            try
            {
                host.Start();
            }
            catch
            {
                host.Dispose();
                throw;
            }
            return host;
        }
    }
}
