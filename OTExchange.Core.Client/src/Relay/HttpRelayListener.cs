/*
 * Hosts the Nancy WCF service on an Azure relay endpoint from a dedicated listener thread and
 * keeps it open until stopped. Each run authenticates, opens a WebServiceHost secured with the
 * relay's SAS token, wires the host and connection status events, and broadcasts kill requests
 * through the relay client. The thread then idles until cancellation or a lost connection.
 * Closing, faulting, going offline and failing before the host exists all lead to
 * OnClosedFaultedOrOffline, which restarts through Stop and Listen unless cancellation was
 * requested. Any start within 30 seconds of the previous one first sleeps 30 seconds.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Microsoft.ServiceBus;
using Nancy.Hosting.Wcf;
using OTExchange.Client.Relay.KillSwitch;
using OTExchange.Core.Client.Azure;
using OTExchange.Core.Client.Threading;
using OTExchange.ServiceModel.Http.Requests;

namespace OTExchange.Core.Client.Relay {
    public class HttpRelayListener : IHttpRelayListener {
        private readonly Stopwatch initializeTime =
            new Stopwatch();
        private readonly Func<ICancellationTokenSource> cancellationTokenSourceFactory;
        /// <summary>
        /// Held by the listener thread for its whole run. A newer thread waits only 10 ms for it
        /// before returning.
        /// </summary>
        private readonly Mutex listenerLock = new Mutex();
        private readonly ILog logger;                               
        private readonly int retryTimeout = 30000;
        private readonly NancyWcfGenericService service;    

        private readonly object sync =
            new object();
        private readonly IHttpRelayClient client;
        private readonly IHttpKillSwitch killSwitch;
        private IAzureResources azureResources;
        private ICancellationTokenSource cancellationTokenSource;
        private bool isStarted;
        private DateTime? lastStartDate;
        private Thread listenerThread;

        public bool IsRunning
        {
            get { lock(sync) return isStarted; }
        }
        public HttpRelayListener(Func<ICancellationTokenSource> cancellationTokenSourceFactory, NancyWcfGenericService service, ILoggerFactoryAdapter loggerFactory, IHttpRelayClient client, IHttpKillSwitch killSwitch)
        {
            this.cancellationTokenSourceFactory = cancellationTokenSourceFactory;
            this.service = service;
            this.client = client;
            this.killSwitch = killSwitch;
            logger = loggerFactory.GetLogger(GetType());
        }

        /// <summary>
        /// Must be called before Listen, because InitializeListener reads these resources.
        /// </summary>
        public void Initialize(IAzureResources azureResources)
        {
            this.azureResources = azureResources;
        }

        public void Listen()
        {
            lock (sync)
            {
                if (isStarted) return;

                // Set before the thread starts, so a second Listen call returns at once.
                isStarted = true;
                cancellationTokenSource = cancellationTokenSourceFactory.Invoke();

                listenerThread = new Thread(() =>
                {
                    WebServiceHost host = null;
                    ConnectionStatusBehavior connectionStatusBehavior = null;

                    // The retry sleep comes before the mutex wait, so the 10 ms wait happens only
                    // after any delay.
                    EnforceRetryTimeout();

                    if (!listenerLock.WaitOne(10)) return;

                    try
                    {
                        InitializeListener(out host, out connectionStatusBehavior);
                        ListenerThread_KeepAlive();
                    }
                    catch (Exception ex)
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug("Unexpected Exception", ex);
                        }

                        // A failure before the host exists (e.g. a refused sign-in) raises no
                        // Closed event in the cleanup below, so it restarts here as a lost
                        // connection does.
                        if (host == null) OnClosedFaultedOrOffline();
                    }
                    finally
                    {
                        // Cleared before cleanup because closing the host raises Closed, and the
                        // restart it may schedule needs Listen to find the listener stopped.
                        isStarted = false;
                        ListenerThread_Cleanup(host, connectionStatusBehavior);
                        listenerLock.ReleaseMutex();
                    }
                });

                listenerThread.Start();
            }
        }

        /// <summary>
        /// Cancels the current token and joins the listener thread, which leaves its keep-alive
        /// loop on the next poll.
        /// </summary>
        public void Stop()
        {
            cancellationTokenSource?.Cancel();

            if (listenerThread != null && listenerThread.IsAlive)
            {
                listenerThread.Join();
            }

            if (logger.IsTraceEnabled)
            {
                logger.Trace("HTTP-Relay: Stopped.");
            }
        }

        private void ConnectionStatusBehavior_Offline(object sender, EventArgs e)
        {
            if (logger.IsTraceEnabled)
            {
                logger.Trace("HTTP-Relay Status: Offline");
            }

            OnClosedFaultedOrOffline();
        }

        private void ConnectionStatusBehavior_Online(object sender, EventArgs e)
        {
            if (logger.IsTraceEnabled)
            {
                logger.Trace("HTTP-Relay Status: Online");
            }
        }

        private void EnforceRetryTimeout()
        {
            if(lastStartDate.HasValue && DateTime.Now.Subtract(lastStartDate.Value).TotalMilliseconds < retryTimeout)
            {
                if(logger.IsTraceEnabled)
                {
                    logger.Trace("Too many reconnection attempts...");
                    logger.Trace($"Will try to connect again in {retryTimeout/1000} seconds...");
                }
                Thread.Sleep(retryTimeout);
            }

            lastStartDate = DateTime.Now;
        }

        private void Host_Closed(object sender, EventArgs e)
        {
            if (logger.IsTraceEnabled)
            {
                logger.Trace("HTTP-Relay: Host closed");
            }

            OnClosedFaultedOrOffline();
        }

        private void Host_Faulted(object sender, EventArgs e)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("HTTP-Relay: Host faulted");
            }

            OnClosedFaultedOrOffline();
        }

        private void InitializeListener(out WebServiceHost host, out ConnectionStatusBehavior connectionStatusBehavior)
        {
            initializeTime.Reset();
            initializeTime.Start();
            
            // Blocks on authentication because this runs on the listener thread.
            azureResources.AuthenticateAsync()
                          .GetAwaiter()
                          .GetResult();

            host = new WebServiceHost(service);
            // Uses streamed transfer and an https URI on the relay namespace, with the first relay
            // resource's name as the path.
            var endpoint =
                host.AddServiceEndpoint(typeof(NancyWcfGenericService), new WebHttpRelayBinding { TransferMode = TransferMode.Streamed }, ServiceBusEnvironment.CreateServiceUri("https", azureResources.RelayNamespace, azureResources.RelayResources.First().ResourceName));

            endpoint.EndpointBehaviors.Add(new TransportClientEndpointBehavior(TokenProvider.CreateSharedAccessSignatureTokenProvider(azureResources.RelayResources.First()
                                                                                                                                                  .Token.TokenString)));

            connectionStatusBehavior =new ConnectionStatusBehavior();

            connectionStatusBehavior.Online +=  ConnectionStatusBehavior_Online;

            connectionStatusBehavior.Offline += ConnectionStatusBehavior_Offline;

            host.Faulted += Host_Faulted;
            host.Closed += Host_Closed;

            // Added to the endpoint before Open, so Online and Offline are reported for this
            // endpoint from the start.
            endpoint.EndpointBehaviors.Add(connectionStatusBehavior);

            host.Open();

            client.Initialize(azureResources);

            // broadcast kill switch requests to let the other listeners know there is a new one...
            for (int i = 0; i <= azureResources.RelayResources.First().ListenerCount; i++)
            {
                // The <= makes the loop run ListenerCount + 1 times; for example, a count of 2
                // posts 3 requests. The posts are not awaited, so initialization does not wait for
                // replies.
                client.PostAsync<string>(new KillRequest{Initiator = killSwitch.Me});
            }

            initializeTime.Stop();

            if (logger.IsTraceEnabled)
            {
                logger.Trace($"Relay Initialized: [{initializeTime.ElapsedMilliseconds}ms]");
            }
        }

        private void ListenerThread_Cleanup(WebServiceHost host, ConnectionStatusBehavior connectionStatusBehavior)
        {
            if (host != null)
            {
                // CloseHost runs before the handlers are removed, so this close raises
                // Host_Closed, which restarts unless cancellation was requested.
                CloseHost(host);
                host.Closed -= Host_Closed;
                host.Faulted -= Host_Faulted;
                host = null;
            }

            if (connectionStatusBehavior != null)
            {
                connectionStatusBehavior.Online -= ConnectionStatusBehavior_Online;
                connectionStatusBehavior.Offline -= ConnectionStatusBehavior_Offline;
                connectionStatusBehavior = null;
            }
        }

        /// <summary>
        /// Swallowing close errors lets cleanup go on to remove handlers and release the mutex.
        /// </summary>
        private static void CloseHost(WebServiceHost host)
        {
            try
            {
                host.Close();
            }
            catch (Exception)
            {
                // ignore errors while closing
            }
        }

        /// <summary>
        /// Polls every millisecond until cancellation or until OnClosedFaultedOrOffline clears
        /// isStarted. Returning hands control to the finally block for cleanup.
        /// </summary>
        private void ListenerThread_KeepAlive()
        {
            while (!cancellationTokenSource.IsCancellationRequested)
            {
                lock (sync)
                {
                    if (!isStarted) break;
                }

                Thread.Sleep(1);
                Thread.Yield();
            }
        }

        /// <summary>
        /// Every failure path comes here. Clearing isStarted also ends the keep-alive loop.
        /// </summary>
        private void OnClosedFaultedOrOffline()
        {
            lock (sync) isStarted = false;

            // A null token source counts as not cancelled, so the restart goes ahead.
            if (!(cancellationTokenSource?.IsCancellationRequested ?? false))
            {
                BeginRestart();
            }
        }

        /// <summary>
        /// Runs on the thread pool because the listener thread itself can reach here. Inline, Stop
        /// would make that thread join itself and block forever.
        /// </summary>
        private void BeginRestart() => Task.Run(() => {
            Stop();
            Listen();
        });
    }
}
