// Stand-in for Owin.WebApiAppBuilderExtensions (the Web API OWIN glue, not served).
// UseWebApi adds a stage that hands each request to Web API's own HttpServer. When Web API
// finds no route for a request, the request goes on to the next stage (016 puts Web API
// ahead of its token server).
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            return builder.Use(new WebApiStage(new HttpServer(configuration)));
        }

        private sealed class WebApiStage : DelegatingHandler
        {
            // Property Web API sets on a request that matched no route.
            private const string NoRouteMatched = "MS_NoRouteMatched";
            private readonly HttpMessageInvoker server;

            public WebApiStage(HttpServer server)
            {
                this.server = new HttpMessageInvoker(server, true);
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                HttpResponseMessage response = await server.SendAsync(request, cancellationToken).ConfigureAwait(false);
                if (response.StatusCode == HttpStatusCode.NotFound && request.Properties.ContainsKey(NoRouteMatched))
                {
                    response.Dispose();
                    return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                }
                return response;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing) server.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}
