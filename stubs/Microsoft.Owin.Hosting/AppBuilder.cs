// Part of the stand-in for Microsoft.Owin.Hosting: the IAppBuilder handed to Startup. It
// chains the added DelegatingHandler stages; a request no stage answers gets 404.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    /// <summary>
    /// Chains the added handlers so each passes to the next, and the last passes to a 404
    /// responder; unlike Katana's AppBuilder, this stub takes only DelegatingHandler stages and
    /// ignores args.
    /// </summary>
    internal sealed class AppBuilder : IAppBuilder
    {
        private readonly List<DelegatingHandler> stages = new List<DelegatingHandler>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            var stage = middleware as DelegatingHandler;
            if (stage == null)
                throw new NotSupportedException("This OWIN host takes DelegatingHandler stages only, not " + (middleware == null ? "null" : middleware.GetType().FullName));
            stages.Add(stage);
            return this;
        }

        public HttpMessageHandler Build()
        {
            HttpMessageHandler next = new NotFoundHandler();
            for (int i = stages.Count - 1; i >= 0; i--)
            {
                stages[i].InnerHandler = next;
                next = stages[i];
            }
            return next;
        }

        private sealed class NotFoundHandler : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = request });
            }
        }
    }
}
