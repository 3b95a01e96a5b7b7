// Part of the stand-in for Microsoft.Owin.Hosting: serves a built pipeline from a
// System.Net.HttpListener. Each request becomes an HttpRequestMessage carrying an OWIN context
// (remote/local address, path base) and a Web API request context; the response's status,
// headers and body are copied back.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace Microsoft.Owin.Hosting
{
    /// <summary>
    /// Serves the built handler chain from an HttpListener. Start begins a background loop that
    /// turns each request into an HttpRequestMessage, with the listen path as PathBase and
    /// VirtualPathRoot. The loop runs that message through the pipeline and copies the status,
    /// headers and body back. A failure becomes a 500 whose body is the exception message, and
    /// Dispose cancels the loop and stops the listener.
    /// </summary>
    internal sealed class ListenerHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly HttpMessageInvoker pipeline;
        private readonly string pathBase;
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();

        public ListenerHost(string url, HttpMessageHandler pipeline)
        {
            this.pipeline = new HttpMessageInvoker(pipeline, true);
            string prefix = ToPrefix(url);
            int hostStart = prefix.IndexOf("://", StringComparison.Ordinal) + 3;
            int pathStart = prefix.IndexOf('/', hostStart);
            pathBase = prefix.Substring(pathStart).TrimEnd('/');
            listener.Prefixes.Add(prefix);
        }

        /// <summary>
        /// HttpListener wants "scheme://host:port/path/". An https address is served as http here
        /// (no certificate binding on this host); "*" and "+" hosts are kept.
        /// </summary>
        private static string ToPrefix(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) throw new ArgumentException("No address to listen on.", nameof(url));
            string prefix = url.Trim();
            if (prefix.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                prefix = "http://" + prefix.Substring("https://".Length);
            int hostStart = prefix.IndexOf("://", StringComparison.Ordinal) + 3;
            if (prefix.IndexOf('/', hostStart) < 0) prefix += "/";
            if (!prefix.EndsWith("/", StringComparison.Ordinal)) prefix += "/";
            return prefix;
        }

        public void Start()
        {
            listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (!stopping.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    if (stopping.IsCancellationRequested || !listener.IsListening) return;
                    continue;
                }
                var ignored = Task.Run(() => Serve(context));
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            HttpListenerResponse resp = context.Response;
            try
            {
                using (HttpRequestMessage request = ToRequestMessage(req))
                using (HttpResponseMessage response = await pipeline.SendAsync(request, stopping.Token).ConfigureAwait(false))
                {
                    await WriteResponse(request, response, resp).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    resp.StatusCode = 500;
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(ex.Message);
                    resp.ContentType = "text/plain; charset=utf-8";
                    resp.ContentLength64 = body.Length;
                    resp.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception) { }
            }
            finally
            {
                try { resp.Close(); } catch (Exception) { }
            }
        }

        private HttpRequestMessage ToRequestMessage(HttpListenerRequest req)
        {
            var request = new HttpRequestMessage(new HttpMethod(req.HttpMethod), req.Url);
            if (req.HasEntityBody)
                request.Content = new StreamContent(req.InputStream);

            foreach (string name in req.Headers.AllKeys)
            {
                string[] values = req.Headers.GetValues(name);
                if (request.Headers.TryAddWithoutValidation(name, values)) continue;
                if (request.Content == null) request.Content = new ByteArrayContent(new byte[0]);
                request.Content.Headers.TryAddWithoutValidation(name, values);
            }

            var owinContext = new OwinContext();
            owinContext.Request.RemoteIpAddress = req.RemoteEndPoint?.Address.ToString();
            owinContext.Request.LocalIpAddress = req.LocalEndPoint?.Address.ToString();
            owinContext.Request.PathBase = pathBase;
            request.SetOwinContext(owinContext);

            request.SetRequestContext(new HttpRequestContext
            {
                IsLocal = req.IsLocal,
                VirtualPathRoot = pathBase.Length == 0 ? "/" : pathBase,
            });
            return request;
        }

        private static async Task WriteResponse(HttpRequestMessage request, HttpResponseMessage response, HttpListenerResponse resp)
        {
            resp.StatusCode = (int)response.StatusCode;
            if (!string.IsNullOrEmpty(response.ReasonPhrase)) resp.StatusDescription = response.ReasonPhrase;

            // Unlike Katana, where authentication middleware turns a challenge into its own
            // header, this stub writes each challenged type name as a WWW-Authenticate value on a
            // 401.
            var challenged = request.GetOwinContext()?.Authentication.ChallengedTypes;
            if (response.StatusCode == HttpStatusCode.Unauthorized && challenged != null)
                foreach (string type in challenged)
                    response.Headers.TryAddWithoutValidation("WWW-Authenticate", type);

            foreach (var header in response.Headers)
            {
                if (header.Key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase)) continue;
                foreach (string value in header.Value) resp.Headers.Add(header.Key, value);
            }

            byte[] body = response.Content == null ? new byte[0] : await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            if (response.Content != null)
            {
                foreach (var header in response.Content.Headers)
                {
                    if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        resp.ContentType = string.Join(", ", header.Value);
                    else
                        foreach (string value in header.Value) resp.Headers.Add(header.Key, value);
                }
            }
            resp.ContentLength64 = body.Length;
            if (body.Length > 0) await resp.OutputStream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
        }

        public void Dispose()
        {
            stopping.Cancel();
            try { if (listener.IsListening) listener.Stop(); } catch (Exception) { }
            try { listener.Close(); } catch (Exception) { }
            pipeline.Dispose();
        }
    }
}
