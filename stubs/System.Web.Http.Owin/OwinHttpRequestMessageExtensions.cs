// Stand-in for System.Net.Http.OwinHttpRequestMessageExtensions (the Web API OWIN glue, not
// served): the OWIN context the host stored on the request.
using Microsoft.Owin;

namespace System.Net.Http
{
    public static class OwinHttpRequestMessageExtensions
    {
        private const string OwinContextKey = "MS_OwinContext";

        public static IOwinContext GetOwinContext(this HttpRequestMessage request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            object context;
            return request.Properties.TryGetValue(OwinContextKey, out context) ? context as IOwinContext : null;
        }

        public static void SetOwinContext(this HttpRequestMessage request, IOwinContext context)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            request.Properties[OwinContextKey] = context;
        }
    }
}
