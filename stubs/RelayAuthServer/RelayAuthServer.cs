// Server stand-in for the relay authentication service: POST /api/app/authenticate with a client
// licence ({applicationKey, modelVersion, license:{...}}) answers the relay, hybrid-connection and
// queue resources the licence may use, each with a signed, expiring shared access signature.
// An unknown application key or customer is refused with 401.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OTExchange.Common.ServiceModel.Authentication;
using OTExchange.Common.ServiceModel.Azure;

namespace RelayAuthServer
{
    public class RelayAuthServer : IDisposable
    {
        private HttpListener listener;
        private Thread thread;

        public string Prefix { get; set; } = "http://127.0.0.1:5113/";
        public string ApplicationKey { get; set; } = "SampleApplication";
        public List<string> LicensedCustomers { get; set; } = new List<string>();
        public string SigningKey { get; set; } = "local-relay-signing-key";
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromMinutes(60);
        public string RelayNamespace { get; set; } = "127.0.0.1:5114";
        public List<string> RelayResources { get; set; } = new List<string>();
        public int ListenerCount { get; set; }
        public List<string> HybridConnections { get; set; } = new List<string>();
        public string ServiceBusNamespace { get; set; } = "127.0.0.1:5116";
        public List<string> Queues { get; set; } = new List<string>();
        /// <summary>Number of licences answered, refused ones not counted.</summary>
        public int Authentications;

        public static RelayAuthServer FromSettings()
        {
            Func<string, string, string> get = (k, d) => ConfigurationManager.AppSettings[k] ?? d;
            Func<string, List<string>> list = k => get(k, "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
            return new RelayAuthServer
            {
                Prefix = get("prefix", "http://127.0.0.1:5113/"),
                ApplicationKey = get("applicationKey", "SampleApplication"),
                LicensedCustomers = list("licensedCustomers"),
                SigningKey = get("signingKey", "local-relay-signing-key"),
                TokenLifetime = TimeSpan.FromMinutes(double.Parse(get("tokenMinutes", "60"))),
                RelayNamespace = get("relayNamespace", "127.0.0.1:5114"),
                RelayResources = list("relayResources"),
                ListenerCount = int.Parse(get("listenerCount", "0")),
                HybridConnections = list("hybridConnections"),
                ServiceBusNamespace = get("serviceBusNamespace", "127.0.0.1:5116"),
                Queues = list("queues"),
            };
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        private void Serve()
        {
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception ex) { Reply(context, 500, ex.Message); }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.TrimEnd('/').EndsWith("/api/app/authenticate", StringComparison.OrdinalIgnoreCase))
            {
                Reply(context, 404, "Not found");
                return;
            }

            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            JObject request = JObject.Parse(body);
            string applicationKey = (string)request["applicationKey"];
            string customer = (string)request["license"]?["hostname"];
            if (applicationKey != ApplicationKey || customer == null || !LicensedCustomers.Contains(customer))
            {
                Reply(context, 401, "Licence refused");
                return;
            }

            Interlocked.Increment(ref Authentications);
            var expires = DateTime.UtcNow.Add(TokenLifetime);
            var response = new AzureResourceResponse
            {
                RelayNamespace = RelayNamespace,
                ServiceBusNamespace = ServiceBusNamespace,
                RelayResources = RelayResources.Select(r => new AzureRelayResource { ResourceName = r, ListenerCount = ListenerCount, Token = Sign(RelayNamespace, r, expires) }).ToList(),
                HybridConnectionResources = HybridConnections.Select(r => new AzureRelayResource { ResourceName = r, Token = Sign(RelayNamespace, r, expires) }).ToList(),
                ServiceBusResources = Queues.Select(q => new AzureServiceBusResource { ResourceName = q, Type = ResourceType.Queue, Token = Sign(ServiceBusNamespace, q, expires) }).ToList(),
            };
            Reply(context, 200, JsonConvert.SerializeObject(response), "application/json");
        }

        /// <summary>A shared access signature for one resource: HMAC-SHA256 of its address and expiry.</summary>
        private AzureResourceToken Sign(string ns, string resource, DateTime expiresAtUtc)
        {
            string uri = Uri.EscapeDataString(ns + "/" + resource);
            long expiry = (long)(expiresAtUtc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SigningKey)))
            {
                string sig = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(uri + "\n" + expiry)));
                return new AzureResourceToken
                {
                    TokenString = $"SharedAccessSignature sr={uri}&sig={Uri.EscapeDataString(sig)}&se={expiry}&skn=RootManageSharedAccessKey",
                    ExpiresAtUtc = expiresAtUtc
                };
            }
        }

        private static void Reply(HttpListenerContext context, int status, string text, string contentType = "text/plain")
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            var l = listener;
            listener = null;
            try { l?.Stop(); l?.Close(); } catch (Exception) { }
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var server = RelayAuthServer.FromSettings())
            {
                server.Start();
                Console.WriteLine("Relay auth stand-in listening on " + server.Prefix);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                stop.WaitOne();
            }
        }
    }
}
