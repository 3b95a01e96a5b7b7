/*
 * Accepts client connections over Azure Relay hybrid connections and relays serialized transport
 * messages between those clients and the service. Listen starts a background thread that
 * authenticates, opens one listener per hybrid connection resource and then polls every
 * connection, reading, writing and dispatching packets. Incoming packets are deserialized on pool
 * tasks. A client must first send a "Transport.Ack" message, after which its messages are either
 * routed to the registered handlers or rebroadcast to other clients by type. The lock object sync
 * guards the started flag and the connection list, which the polling loop, accept callbacks and
 * packet handlers all share.
 */
using Common.Logging;
using OTExchange.Common.ServiceModel.Azure;
using OTExchange.Common.ServiceModel.Transport;
using OTExchange.Common.ServiceModel.Transport.ToClient;
using OTExchange.Common.ServiceModel.Transport.ToService;
using OTExchange.Core.Client.Azure;
using OTExchange.Core.Client.Extensions;
using OTExchange.Core.Client.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Relay;
using Microsoft.ServiceBus;
using OTExchange.Core.Client.Tcp;

namespace OTExchange.Core.Client.Transport
{
    public class TransportListener : ITransportListener, ITransportQueue
    {
        /// <summary>
        /// Each call to Listen gets a new cancellation source from this factory, so a restarted
        /// listener never sees an earlier cancellation.
        /// </summary>
        private readonly Func<ICancellationTokenSource> cancellationTokenSourceFactory;
        private readonly ILog logger;
        /// <summary>
        /// Called once per accepted relay stream to build the connection that wraps it.
        /// </summary>
        private readonly Func<ITransportConnection> transportConnectionFactory;

        public TransportListener(Func<ICancellationTokenSource> cancellationTokenSourceFactory, Func<ITransportConnection> transportConnectionFactory, ILoggerFactoryAdapter loggerFactory)
        {
            this.cancellationTokenSourceFactory = cancellationTokenSourceFactory;
            this.transportConnectionFactory = transportConnectionFactory;
            logger = loggerFactory.GetLogger(GetType());
        }

        public bool IsRunning
        {
            get
            {
                lock (sync) return isStarted;
            }
        }

        private readonly BinaryFormatter formatter = new BinaryFormatter();
        private readonly Stopwatch initializeTime = new Stopwatch();
        /// <summary>
        /// Held by the listener thread for its whole run, so at most one thread opens listeners and
        /// polls connections at a time.
        /// </summary>
        private readonly Mutex listenerLock = new Mutex();
        /// <summary>
        /// Minimum spacing between listener starts, in milliseconds, enforced by
        /// EnforceRetryTimeout.
        /// </summary>
        private readonly int retryTimeout = 30000;
        /// <summary>
        /// Guards isStarted and transportConnections, which the polling thread, accept callbacks
        /// and packet handlers all touch.
        /// </summary>
        private readonly object sync = new object();
        private IAzureResources azureResources;
        private ICancellationTokenSource cancellationTokenSource;
        private bool isStarted;
        private DateTime? lastStartDate;
        private Thread listenerThread;
        private List<ITransportConnection> transportConnections = new List<ITransportConnection>();
        private List<ITransportMessageHandler> transportMessageHandlers = new List<ITransportMessageHandler>();

        public event EventHandler<TransportMessageReceivedEventArgs> MessageReceived;

        public void EnqueueMessage(TransportMessage message)
        {
            lock (sync)
            {
                // Only connections that are still connected and have sent their acknowledgement
                // can receive messages.
                List<ITransportConnection> connections = transportConnections.Where(x => x.Connected && x.Acknowledged).ToList();

                foreach (ITransportConnection conn in connections)
                {
                    // If the client is not named in the recipient list, or is not the intended type, we can ignore it...
                    if (message.To == TransportClientType.None)
                        conn.Enqueue(message);
                    else if ((message.To & conn.Acknowledgement.ClientType) == conn.Acknowledgement.ClientType)
                        conn.Enqueue(message);
                }
            }
        }

        /// <summary>
        /// Must be called before Listen, because the listener thread authenticates and builds its
        /// listeners from these resources.
        /// </summary>
        public void Initialize(IAzureResources azureResources)
        {
            this.azureResources = azureResources;
        }

        /// <summary>
        /// Listen for connections...
        /// </summary>
        public void Listen()
        {
            // The started check and the flag update happen under one lock, so two concurrent calls
            // cannot both start a thread.
            lock (sync)
            {
                // If the thread is already running..
                if (isStarted) return;
                isStarted = true;

                cancellationTokenSource = cancellationTokenSourceFactory();

                // Clear out previous connections...
                ClearAllTransportConnections();

                // Run the listener thread process...
                listenerThread = new Thread(() =>
                {
                    EnforceRetryTimeout();

                    HybridConnectionListener[] listeners = null;
                    // If an earlier listener thread still holds the mutex after 10 ms, this thread
                    // exits without opening any listeners.
                    if (!listenerLock.WaitOne(10)) return;

                    try
                    {
                        listeners = InitializeListeners();
                        ListenerThread_DoWork();
                    }
                    catch (Exception ex)
                    {
                        if (logger.IsDebugEnabled) logger.Debug("Unexpected Exception", ex);
                    }
                    finally
                    {
                        // Resetting the flag here lets a later Listen call start a fresh thread,
                        // whether the work ended by cancellation or by an exception.
                        isStarted = false;

                        if (listeners != null) foreach (HybridConnectionListener listener in listeners) CloseAndUnsubscribeFromListener(listener);

                        // Released last, after every listener is closed, so the next thread only
                        // takes over once the relay listeners are gone.
                        listenerLock.ReleaseMutex();
                    }
                });
                listenerThread.Start();
            }
        }

        private void CloseAndUnsubscribeFromListener(HybridConnectionListener listener)
        {
            try
            {
                // A RelayException while closing is swallowed so the event handlers below are
                // still removed.
                listener.CloseAsync().GetAwaiter().GetResult();
            }
            catch (RelayException)
            {

            }
            finally
            {
                listener.Connecting -= Listener_Connecting;
                listener.Offline -= Listener_Offline;
                listener.Online -= Listener_Online;
            }
        }

        private void ClearAllTransportConnections()
        {
            foreach (ITransportConnection conn in transportConnections) CloseAndDisposeConnection(conn);
            transportConnections.Clear();
        }

        /// <summary>
        /// Close errors are ignored, and Dispose runs even when Close throws.
        /// </summary>
        private static void CloseAndDisposeConnection(ITransportConnection connection)
        {
            try
            {
                connection.Close();
            }
            catch (Exception)
            {
                // Ignore
            }
            finally
            {
                connection.Dispose();
            }
        }

        public void Register(ITransportMessageHandler handler)
        {
            // Handlers are tried in registration order by HandleIXTEVEXMessage, and the first one
            // that returns true ends the search.
            transportMessageHandlers.Add(handler);
        }

        public void Register(IEnumerable<ITransportMessageHandler> handlers)
        {
            transportMessageHandlers.AddRange(handlers);
        }

        /// <summary>
        /// Stop the listening thread...
        /// </summary>
        public void Stop()
        {
            bool isStopping = false;
            // Only the flag is read under the lock. Joining while holding sync would block the
            // listener thread, because its polling loop needs the same lock to finish.
            lock (sync)
                isStopping = isStarted;
            
            if (isStopping)
            {
                // Cancelling makes the polling loop break on its next pass, and Join then waits
                // until the finally block has closed the listeners and released the mutex.
                cancellationTokenSource?.Cancel();
                listenerThread?.Join();
                
                if (logger.IsTraceEnabled)
                    logger.Trace("Transport Listener: Stopped");
            }
        }

        private static void NotifyClientConnected(ITransportConnection connectedClient, ITransportConnection conn)
        {
            conn.Enqueue(new TransportMessage<TransportClientConnected>
            {
                Message = new TransportClientConnected
                {
                    ClientAck = connectedClient.Acknowledgement
                }
            });
        }

        /// <summary>
        /// Each completed accept registers the next accept on the same listener, so one outstanding
        /// accept per listener forms a chain.
        /// </summary>
        private void BeginAccept(HybridConnectionListener listener)
        {
            Task<HybridConnectionStream> acceptConnectionTask = listener.AcceptConnectionAsync();
            acceptConnectionTask.OnCompleted(task =>
            {
                lock (sync)
                {
                    // Note the connection...
                    ITransportConnection conn = transportConnectionFactory();
                    // Adding under sync means the polling loop picks the new connection up on its
                    // next pass. The connection only receives broadcasts after it acknowledges.
                    conn.Initialize(task.Result);
                    transportConnections.Add(conn);

                    if (logger.IsTraceEnabled) logger.Trace("Transport-Listener: Client connected.");

                    // Are we exiting? If so, stop here...
                    if (cancellationTokenSource.IsCancellationRequested) return;

                    // Start accepting the next client connection...
                    lock (sync) if (isStarted) BeginAccept(listener);
                }
            });
            // A faulted accept is only logged and issues no further accept, which ends the chain
            // for that listener.
            acceptConnectionTask.OnFaulted(task =>
            {
                if (logger.IsDebugEnabled) logger.Debug("Transport-Listener: Unexpected Exception", task.Exception);
            });
        }

        /// <summary>
        /// Read / Write the given transport...
        /// </summary>
        private void DoTransport(ITransportConnection conn)
        {
            // Runs inside the polling loop's lock, once per connection on each pass.
            if (conn.Connected)
            {
                conn.Read();
                conn.Write();

                while (conn.HasUnreadPackets)
                {
                    IPacket packet = conn.Dequeue();
                    // Packets are handled on pool tasks, so packets from one connection may be
                    // processed concurrently and in no fixed order.
                    Task.Run(() => HandlePacket(conn, packet));
                }
            }
            else
            {
                // The polling loop iterates over a copy of the list, so removing here does not
                // break that iteration. Removal comes before notifying, so the departed connection
                // gets no notice of itself.
                transportConnections.Remove(conn);
                NotifyDisconnect(conn);
            }
        }

        /// <summary>
        /// The pause is always the full timeout, not the time remaining. For example, a restart 10
        /// s after the last start sleeps 30000 ms, not 20000.
        /// </summary>
        private void EnforceRetryTimeout()
        {
            if (lastStartDate != null)
            {
                // if the last start occurred within 30 seconds, we will wait 30 seconds to prevent an abuse scenario...
                if (DateTime.Now.Subtract(lastStartDate.Value).TotalMilliseconds < retryTimeout)
                {
                    if (logger.IsTraceEnabled)
                    {
                        logger.Trace("Too many reconnection attempts...");
                        logger.Trace(string.Format("Will try to connect again in {0} seconds...", retryTimeout / 1000));
                    }
                    Thread.Sleep(retryTimeout);
                }
            }

            // The start time is recorded after any sleep, so the next start is measured from when
            // this one actually began.
            lastStartDate = DateTime.Now;
        }

        private void HandleIXTEVEXMessage(TransportMessage message, ITransportConnection conn)
        {
            switch(message.MessageLabel)
            {
                case "PING":
                    // Pings are answered directly and never reach the registered handlers.
                    conn.Enqueue(new TransportMessage
                    {
                        MessageLabel = "PONG",
                    });
                    return;
            }

            foreach (ITransportMessageHandler handler in transportMessageHandlers)
                if (handler.Handle(message, this))
                    break;
        }

        private void HandlePacket(ITransportConnection conn, IPacket packet)
        {
            // The first eight bytes of the packet are skipped, and the rest is deserialized as a
            // TransportMessage.
            using (MemoryStream ms = new MemoryStream(packet.Bytes.Skip(8).ToArray()))
            {
                TransportMessage message = formatter.Deserialize(ms) as TransportMessage;
                // A connection is dropped when it sends something that is not a TransportMessage,
                // or when it sends anything other than "Transport.Ack" before it has acknowledged.
                if (message == null || !conn.Acknowledged && message.MessageLabel != "Transport.Ack")
                {
                    if (logger.IsDebugEnabled) logger.Debug("Transport-Listener: Received Erroneous Transport Message - " + (message?.MessageLabel ?? "(nil)"));
                    lock (sync) transportConnections.Remove(conn);
                    conn.Close();

                    return;
                }
                else if (logger.IsTraceEnabled && message.MessageLabel != "PING") logger.Trace("Transport-Listener: Message Received - " + message.MessageLabel);

                if (message.MessageLabel != "Transport.Ack")
                {
                    // Subscribers see every non-ack message before it is routed.
                    MessageReceived?.Invoke(this, new TransportMessageReceivedEventArgs(message));
                    
                    // Messages addressed to the service go to the handlers. All other messages are
                    // rebroadcast to the matching client connections.
                    if (message.To == TransportClientType.Service) HandleIXTEVEXMessage(message, conn);
                    else EnqueueMessage(message);

                    return;
                }
                
                lock (sync)
                {
                    // The newcomer is sent the current client list before its own acknowledgement
                    // is stored on the connection.
                    ListTransportClients(conn);
                    conn.Acknowledgement = (message as TransportMessage<TransportAck>).Message;
                    // Every other connected, acknowledged client is told about the newcomer.
                    transportConnections.Where(acknowledged => acknowledged != conn && acknowledged.Connected && acknowledged.Acknowledged).ToList().ForEach(acknowledged =>
                    {
                        NotifyClientConnected(conn, acknowledged);
                    });
                }
            }
        }

        private HybridConnectionListener[] InitializeListeners()
        {
            initializeTime.Reset();
            initializeTime.Start();

            // Authentication blocks before any listener is opened, because each listener is built
            // from a token taken from the authenticated resources.
            azureResources.AuthenticateAsync().GetAwaiter().GetResult();

            int listenerCount = azureResources.HybridConnectionResources.Count;
            int listenerInit = 0;

            // The array has one slot per hybrid connection resource and is filled in the order the
            // loop visits them.
            HybridConnectionListener[] listeners = new HybridConnectionListener[listenerCount];

            foreach (AzureRelayResource azureResource in azureResources.HybridConnectionResources)
            {
                Microsoft.Azure.Relay.TokenProvider token = Microsoft.Azure.Relay.TokenProvider.CreateSharedAccessSignatureTokenProvider(azureResource.Token.TokenString);
                HybridConnectionListener listener = new HybridConnectionListener(ServiceBusEnvironment.CreateServiceUri("sb", azureResources.RelayNamespace, azureResource.ResourceName), token);

                listener.Connecting += Listener_Connecting;
                listener.Offline += Listener_Offline;
                listener.Online += Listener_Online;
                // Handlers are attached before OpenAsync, so connection state events raised while
                // opening are also seen.
                listener.OpenAsync().GetAwaiter().GetResult();

                if (logger.IsTraceEnabled)
                    logger.Trace("Transport-Listener " + azureResource.ResourceName + ": Listening for clients...");

                // Accepting starts as soon as each listener is online, without waiting for the
                // remaining listeners to open.
                BeginAccept(listener);
                listeners[listenerInit++] = listener;
            }

            initializeTime.Stop();

            if(logger.IsTraceEnabled) logger.Trace(string.Format("Transport-Listener Initialize Time: {0}ms", initializeTime.ElapsedMilliseconds));

            return listeners;
        }

        private void Listener_Connecting(object sender, EventArgs e)
        {
            if (logger.IsTraceEnabled)
                logger.Trace("Transport-Listener: Listener connecting...");

            // A restart is started only when no shutdown is in progress and the resources report
            // they are no longer authenticated.
            if (!cancellationTokenSource.IsCancellationRequested && !azureResources.IsAuthenticated)
                BeginRestart();
        }

        private void BeginRestart()
        {
            // Runs on a pool task so the listener's event callback is not blocked while Stop joins
            // the listener thread.
            Task.Run(() =>
            {
                Stop();
                Listen();
            });
        }

        private void Listener_Offline(object sender, EventArgs e)
        {
            if (logger.IsTraceEnabled)
                logger.Trace("Transport-Listener: Listener offline...");

            if (!cancellationTokenSource.IsCancellationRequested && !azureResources.IsAuthenticated)
                BeginRestart();
        }

        private void Listener_Online(object sender, EventArgs e)
        {
            if (logger.IsTraceEnabled)
                logger.Trace("Transport-Listener: Listener online...");
        }

        /// <summary>
        /// Polls all connections roughly every millisecond until cancellation is requested or the
        /// started flag is cleared.
        /// </summary>
        private void ListenerThread_DoWork()
        {
            while (true)
            {
                if (cancellationTokenSource.IsCancellationRequested) break;

                lock (sync)
                {
                    if (!isStarted) break;
                    // A snapshot is iterated so that DoTransport can remove connections from the
                    // list during the loop.
                    foreach (ITransportConnection conn in transportConnections.ToList())
                    {
                        DoTransport(conn);
                    }
                }

                Thread.Sleep(1); // <- Give up cycles to potentially prevent deadlocks..
            }
        }

        /// <summary>
        /// Called under sync from HandlePacket, so the list cannot change while it is read.
        /// </summary>
        private void ListTransportClients(ITransportConnection conn)
        {
            // Tell the client which clients are connected
            TransportAck[] clients = transportConnections.Where(c => c.Connected && c.Acknowledged).Select(c => c.Acknowledgement).ToArray();
            conn.Enqueue(new TransportMessage<TransportConnectedClients>
            {
                Message = new TransportConnectedClients
                {
                    Clients = clients
                }
            });
        }

        private void NotifyDisconnect(ITransportConnection conn)
        {
            // Connections that never acknowledged were never announced to other clients, so their
            // loss is not announced either.
            if (conn.Acknowledged)
                transportConnections.Where(acknowledged => acknowledged.Connected && acknowledged.Acknowledged).ToList().ForEach(acknowledged =>
                {
                    acknowledged.Enqueue(new TransportMessage<TransportClientDisconnected>
                    {
                        Message = new TransportClientDisconnected
                        {
                            ClientAck = conn.Acknowledgement
                        }
                    });
                });
        }
    }

    /// <summary>
    /// Carries a received transport message to MessageReceived subscribers. It is raised once per
    /// non-ack message, before routing.
    /// </summary>
    public class TransportMessageReceivedEventArgs : EventArgs
    {
        public TransportMessage Message { get; set; }

        public TransportMessageReceivedEventArgs(TransportMessage message)
        {
            Message = message;
        }
    }
}
