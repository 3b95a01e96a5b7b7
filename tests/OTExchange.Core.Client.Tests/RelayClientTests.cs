/*
 * Drives the client library end to end against local servers: packet framing and its check, the
 * authentication cache, refused sign-ins, the HTTP relay listener, the queue pump, the transport
 * socket, OData filter text and HTTP route escaping. Most services come from Locator and need
 * Initialize before use. IAzureResources is initialized from an IAuthClient and authenticated
 * before queues or listeners receive it. One AuthServerFixture is shared by the whole class, so
 * tests that change its state compare against snapshots or restore it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using ixtevex.service.model;
using Microsoft.ServiceBus.Messaging;
using OTExchange.Common.ServiceModel.Authentication;
using OTExchange.Common.ServiceModel.Http.Requests;
using OTExchange.Common.ServiceModel.Transport;
using OTExchange.Common.ServiceModel.Transport.ToClient;
using OTExchange.Common.ServiceModel.Transport.ToService;
using OTExchange.Core.Client.Authentication;
using OTExchange.Core.Client.Authentication.Cache;
using OTExchange.Core.Client.Authentication.Exceptions;
using OTExchange.Core.Client.Azure;
using OTExchange.Core.Client.Http;
using OTExchange.Core.Client.Kernel;
using OTExchange.Core.Client.Queue;
using OTExchange.Core.Client.Relay;
using OTExchange.Core.Client.Tcp;
using OTExchange.Core.Client.Transport;
using Xunit;

namespace OTExchange.Core.Client.Tests
{
    /// <summary>The relay auth stand-in (stubs/RelayAuthServer) on the port the tests' App.config names.</summary>
    public sealed class AuthServerFixture : IDisposable
    {
        public readonly RelayAuthServer.RelayAuthServer Server;
        public readonly int HybridPort;

        public AuthServerFixture()
        {
            // Binding to port 0 lets the system choose a free loopback port; its number is kept
            // and the probe stopped, so the relay namespace can send hybrid connections there.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            HybridPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new RelayAuthServer.RelayAuthServer
            {
                Prefix = "http://127.0.0.1:5213/",
                LicensedCustomers = new List<string> { "CUST-T1", "CUST-T2", "CUST-T3", "CUST-T4" },
                RelayNamespace = "127.0.0.1:" + HybridPort,
                RelayResources = new List<string> { "relay" },
                HybridConnections = new List<string> { "hc" },
                Queues = new List<string> { "q1" },
            };
            Server.Start();
        }

        public void Dispose() => Server.Dispose();
    }

    public class RelayClientTests : IClassFixture<AuthServerFixture>
    {
        private readonly AuthServerFixture fixture;

        public RelayClientTests(AuthServerFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// The licence carries a single hostname entry holding the customer; names outside the
        /// fixture's LicensedCustomers list are expected to be refused.
        /// </summary>
        private static ClientLicence Licence(string customer)
        {
            var licence = new ClientLicence { license = new License() };
            licence.license.Add("hostname", customer);
            return licence;
        }

        /// <summary>
        /// The order matters: the auth client gets its licence, the resources take that client, and
        /// AuthenticateAsync finishes before returning, so callers receive signed-in resources.
        /// </summary>
        private static IAzureResources Resources(string customer)
        {
            var auth = Locator.Locate<IAuthClient>();
            auth.Initialize(Licence(customer));
            var resources = Locator.Locate<IAzureResources>();
            resources.Initialize(auth);
            resources.AuthenticateAsync().GetAwaiter().GetResult();
            return resources;
        }

        [Fact]
        public void PacketRoundTripAndBadSignatureRefused()
        {
            var writer = Locator.Locate<IPacketWriter>();
            var reader = Locator.Locate<IPacketReader>();
            byte[] bytes = writer.Write(new TransportMessage { MessageLabel = "PING" }).Bytes;

            // Peek answers 0 while a packet is incomplete (here its last byte is cut off) and the
            // full length once every byte is there; ReadMessage depends on both answers.
            Assert.Equal(0, reader.Peek(bytes.Take(bytes.Length - 1).ToArray()));
            Assert.Equal(bytes.Length, reader.Peek(bytes));
            // The first 8 bytes of what Read returns are skipped, and the rest is the
            // BinaryFormatter payload.
            var message = (TransportMessage)new BinaryFormatter().Deserialize(new MemoryStream(reader.Read(bytes).Bytes.Skip(8).ToArray()));
            Assert.Equal("PING", message.MessageLabel);

            // Inverting every bit of the first byte gives the packet a bad signature, which Read
            // must refuse with InvalidPacketException.
            bytes[0] ^= 0xFF;
            Assert.Throws<InvalidPacketException>(() => reader.Read(bytes));
        }

        [Fact]
        public void AuthCacheRenewsExpiredTokenOnly()
        {
            // A two-second lifetime lets a token expire during the test; finally puts back 60
            // minutes for the other tests sharing the fixture.
            fixture.Server.TokenLifetime = TimeSpan.FromSeconds(2);
            try
            {
                var cache = Locator.Locate<IAuthenticationCache>();
                // The sign-in count is shared with other tests, so it is checked relative to this
                // snapshot: one sign-in for two requests, then one more after expiry.
                int before = fixture.Server.Authentications;
                var client = cache.GetClientAsync(Licence("CUST-T1")).GetAwaiter().GetResult();
                // A second request for the same customer must return the very same cached instance
                // without signing in again.
                Assert.Same(client, cache.GetClientAsync(Licence("CUST-T1")).GetAwaiter().GetResult());
                Assert.Equal(before + 1, fixture.Server.Authentications);

                // 2200 ms outlasts the 2 s lifetime, so the cached client reports itself
                // unauthenticated until the next request renews it in place.
                Thread.Sleep(2200);
                Assert.False(client.IsAuthenticated);
                cache.GetClientAsync(Licence("CUST-T1")).GetAwaiter().GetResult();
                Assert.Equal(before + 2, fixture.Server.Authentications);
                Assert.True(client.IsAuthenticated);
            }
            finally
            {
                fixture.Server.TokenLifetime = TimeSpan.FromMinutes(60);
            }
        }

        [Fact]
        public void UnlicensedCustomerIsRefused()
        {
            var auth = Locator.Locate<IAuthClient>();
            auth.Initialize(Licence("NOT-LICENSED"));
            // The refusal surfaces as AuthenticationFailedException with Unauthorized in its
            // message.
            var ex = Assert.Throws<AuthenticationFailedException>(() => auth.AuthenticateAsync().GetAwaiter().GetResult());
            Assert.Contains("Unauthorized", ex.Message);
        }

        [Fact]
        public void RelayListenerStartsAgainAfterARefusedSignIn()
        {
            var auth = Locator.Locate<IAuthClient>();
            auth.Initialize(Licence("NOT-LICENSED"));
            var resources = Locator.Locate<IAzureResources>();
            resources.Initialize(auth);
            var listener = Locator.Locate<IHttpRelayListener>();
            listener.Initialize(resources);

            // These resources cannot sign in, yet three seconds later the listener must still
            // report that it runs; Stop in finally ends it either way.
            listener.Listen();
            try
            {
                // The sign-in is refused at once; the next start then waits out the 30 s gap.
                Thread.Sleep(3000);
                Assert.True(listener.IsRunning);
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// Handle stores the body and sets the event so the test thread can wait on Handled;
        /// returning true reports the message as handled.
        /// </summary>
        private class RecordingHandler : IBrokeredMessageHandler
        {
            public readonly ManualResetEventSlim Handled = new ManualResetEventSlim();
            public string Body;

            public bool Handle(BrokeredWrapper message)
            {
                Body = message.Body;
                Handled.Set();
                return true;
            }
        }

        [Fact]
        public void QueuePumpHandsMessageToRegisteredHandler()
        {
            var queue = Locator.Locate<IServiceBusQueue>();
            queue.Initialize(Resources("CUST-T2"));
            var handler = new RecordingHandler();
            queue.Register(handler);
            var message = new BrokeredMessage("matter 42 updated") { Label = "MatterUpdated" };
            // Sending before Start puts the message on the queue before the pump begins, so the
            // handler receives it from the pump's reads.
            queue.SendAsync(message).GetAwaiter().GetResult();
            queue.Start();
            try
            {
                Assert.True(handler.Handled.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal("matter 42 updated", handler.Body);
            }
            finally
            {
                queue.Stop();
            }
            // Complete is called on the sending instance, not the received one, and is expected to
            // throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => message.Complete());
        }

        /// <summary>
        /// Reads 4 KB chunks until Peek reports a whole packet, then deserializes everything after
        /// the first 8 bytes; a closed stream raises IOException and a silent one times out after
        /// 10 s.
        /// </summary>
        private static object ReadMessage(NetworkStream stream, IPacketReader reader)
        {
            var buffer = new List<byte>();
            var chunk = new byte[4096];
            stream.ReadTimeout = 10000;
            while (reader.Peek(buffer.ToArray()) == 0)
            {
                int n = stream.Read(chunk, 0, chunk.Length);
                if (n <= 0) throw new IOException("closed");
                buffer.AddRange(chunk.Take(n));
            }
            return new BinaryFormatter().Deserialize(new MemoryStream(buffer.Skip(8).ToArray()));
        }

        [Fact]
        public void TransportAnswersAckAndPing()
        {
            var listener = Locator.Locate<ITransportListener>();
            listener.Initialize(Resources("CUST-T3"));
            listener.Listen();
            try
            {
                var writer = Locator.Locate<IPacketWriter>();
                var reader = Locator.Locate<IPacketReader>();
                TcpClient client = null;
                // The listener may not accept yet, so connecting is retried up to 100 times 100 ms
                // apart, about ten seconds in all.
                for (int i = 0; i < 100 && client == null; i++)
                {
                    try { client = new TcpClient("127.0.0.1", fixture.HybridPort); }
                    catch (SocketException) { Thread.Sleep(100); }
                }
                Assert.NotNull(client);
                using (client)
                {
                    var stream = client.GetStream();
                    // The first packet announces this peer as a Client, and the listener's answer
                    // must be the list of connected clients; a PING to the Service side then gets
                    // PONG.
                    byte[] ack = writer.Write(new TransportMessage<TransportAck> { MessageLabel = "Transport.Ack", Message = new TransportAck { ClientType = TransportClientType.Client } }).Bytes;
                    stream.Write(ack, 0, ack.Length);
                    Assert.IsType<TransportMessage<TransportConnectedClients>>(ReadMessage(stream, reader));

                    byte[] ping = writer.Write(new TransportMessage { MessageLabel = "PING", To = TransportClientType.Service }).Bytes;
                    stream.Write(ping, 0, ping.Length);
                    Assert.Equal("PONG", ((TransportMessage)ReadMessage(stream, reader)).MessageLabel);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        private class Party { public int Id { get; set; } }

        private class Person : Party
        {
            public string Name { get; set; }
            public decimal Rate { get; set; }
        }

        [Fact]
        public void ODataFilterWritesOperandsLiteralsAndInheritedProperties()
        {
            // Under de-DE the decimal separator is a comma, so the expected Rate gt 3.5 checks
            // that literals are written culture-invariant.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string part = "ane";
                // Each Where is bracketed and joined with and; == gives eq, > gives gt, the quote
                // in O'Brien is doubled, StartsWith gives startswith, and Contains on the captured
                // local gives substringof with its value 'ane'.
                var query = new ODataQuery<Person>()
                    .Where(p => p.Id == 7 && p.Name == "O'Brien")
                    .Where(p => p.Name.StartsWith("Sm") || p.Name.Contains(part))
                    .Where(p => p.Rate > 3.5m);
                Assert.Equal("$filter=((Id eq 7) and (Name eq 'O''Brien')) and (startswith(Name, 'Sm') or substringof('ane', Name)) and (Rate gt 3.5)", query.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>Sent to the reply server below (App.config routes otx-reply.example there).</summary>
        [RequestRoute("http://otx-reply.example/reply/{name}")]
        private class ReplyRequest<T> : IGet<T>
        {
            /// <summary>
            /// Fills the {name} segment of the route.
            /// </summary>
            public string Name { get; set; }
        }

        [Fact]
        public void HttpServiceEscapesRouteValuesAndReadsRepliesWhateverTheCulture()
        {
            // Holds each raw URL the server receives; it is locked because the serving thread
            // writes it while the test reads it.
            var paths = new List<string>();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:5214/");
            server.Start();
            // Serves one request at a time: paths ending in /text get a JSON string with escaped
            // quotes, all others get 3.5; closing the listener makes GetContext throw, ending the
            // loop.
            var serving = new Thread(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext context;
                    try { context = server.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    lock (paths) paths.Add(context.Request.RawUrl);
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(context.Request.RawUrl.EndsWith("/text") ? "\"He said \\\"hi\\\"\"" : "3.5");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true };
            serving.Start();
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var http = new HttpService();
                // The slash and question mark must arrive as %2F and %3F so the value stays one
                // segment, and the reply 3.5 must parse as 3.5 despite de-DE; the JSON string
                // reply is unescaped into He said "hi".
                Assert.Equal(3.5, http.GetAsync(new ReplyRequest<double> { Name = "a/b?c" }).GetAwaiter().GetResult());
                Assert.Equal("He said \"hi\"", http.GetAsync(new ReplyRequest<string> { Name = "text" }).GetAwaiter().GetResult());
                lock (paths) Assert.Equal(new[] { "/reply/a%2Fb%3Fc", "/reply/text" }, paths);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                server.Close();
            }
        }
    }
}
