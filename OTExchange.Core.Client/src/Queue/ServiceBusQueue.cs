/*
 * Runs a background pump that receives messages from a Service Bus queue and offers each one to
 * the registered handlers, completing it when a handler reports it handled. Callers pass the Azure
 * resources to Initialize, add handlers with Register, then call Start; SendAsync posts through
 * the same queue client. The client is created lazily, and a semaphore keeps creating, sending and
 * closing from overlapping. When the pump exits without a cancellation request, it closes the
 * client and schedules a Stop and Start. Any start within 30 seconds of the previous one first
 * waits 30 seconds.
 */
using Common.Logging;
using Microsoft.Practices.EnterpriseLibrary.WindowsAzure.TransientFaultHandling.ServiceBus;
using Microsoft.Practices.TransientFaultHandling;
using Microsoft.ServiceBus;
using Microsoft.ServiceBus.Messaging;
using OTExchange.Common.ServiceModel.Azure;
using OTExchange.Core.Client.Azure;
using OTExchange.Core.Client.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace OTExchange.Core.Client.Queue {
    public class ServiceBusQueue : IServiceBusQueue {
        private readonly List<IBrokeredMessageHandler> handlers = 
            new List<IBrokeredMessageHandler>();
        private readonly Stopwatch initializeTime =
            new Stopwatch();
        /// <summary>
        /// Milliseconds: 30000 is 30 seconds. It is both the threshold and the sleep length in
        /// EnforceRetryTimeout.
        /// </summary>
        private readonly int retryTimeout = 30000;
        private readonly object sync =
            new object();
        /// <summary>
        /// Used instead of lock because SendAsync awaits while holding it.
        /// </summary>
        private readonly SemaphoreSlim clientLock =
            new SemaphoreSlim(1, 1);

        private readonly Func<ICancellationTokenSource> cancellationTokenSourceFactory;
        private readonly ILog logger;
        
        private IAzureResources azureResources;
        private ICancellationTokenSource cancellationTokenSource;

        private bool isStarted;
        /// <summary>
        /// Time of the previous connection attempt, read by EnforceRetryTimeout; null before the
        /// first attempt.
        /// </summary>
        private DateTime? lastStartDate;
        private Thread messagePump;
        private QueueClient queueClient;
        /// <summary>
        /// Held by the pump thread for its whole run. A newer pump thread waits only 10 ms for it
        /// before giving up.
        /// </summary>
        private Mutex queueLock = new Mutex();

        public bool IsRunning
        {
            get { lock(sync) return isStarted; }
        }

        public ServiceBusQueue(Func<ICancellationTokenSource> cancellationTokenSourceFactory, ILoggerFactoryAdapter loggerFactory)
        {
            this.cancellationTokenSourceFactory = cancellationTokenSourceFactory;
            logger = loggerFactory.GetLogger(GetType());
        }
        
        public void Initialize(IAzureResources azureResources)
        {
            this.azureResources = azureResources;
        }
        
        public IServiceBusQueue Register(IBrokeredMessageHandler handler)
        {
            handlers.Add(handler);
            
            if(logger.IsTraceEnabled)
            {
                logger.Trace("ServiceBus Queue - Handler Added: " + handler.GetType().ToString());
            }
            
            return this;
        }
        
        public async Task SendAsync(BrokeredMessage message)
        {
            await clientLock.WaitAsync();
            try {
                // A new client is built when none exists yet or when the pump has already closed
                // the previous one.
                if(queueClient?.IsClosed ?? true) await CreateNewQueueClientAsync();
                await queueClient.SendAsync(message);
            } finally {
                clientLock.Release();
            }
            
            if(logger.IsTraceEnabled) logger.Trace("ServiceBus Queue - Message Sent: " + message.Label);
            
        }
        
        public void Start()
        {
            lock (sync)
            {
                if (isStarted) return;
                
                // Each start gets a fresh token source, because Stop may already have cancelled
                // the previous one.
                cancellationTokenSource = cancellationTokenSourceFactory.Invoke();
                
                messagePump = new Thread(() => {
                    if(!queueLock.WaitOne(10)) return;
                    
                    EnforceRetryTimeout();
                    
                        try {
                            initializeTime.Reset();
                            initializeTime.Start();
                    
                            // Returning here still runs the finally block, so a failed connection
                            // closes, clears isStarted and restarts like any other exit.
                            if(!TryCreateNewQueueClient()) return;
                    
                            initializeTime.Stop();
                    
                            if (logger.IsTraceEnabled) logger.Trace($"ServiceBus Queue: Initialized [{initializeTime.ElapsedMilliseconds}ms]");
                            MessageLoop();
                        } catch(Exception ex) {
                            if (logger.IsDebugEnabled) logger.Debug("ServiceBus Queue - Error: Unexpected Exception", ex);
                        } finally {
                            CloseQueueClient();
                            lock(sync) isStarted = false;
                            queueLock.ReleaseMutex();
                            
                            // A restart happens only when Stop did not request the exit.
                            if(!cancellationTokenSource.IsCancellationRequested) BeginRestart();
                        }

                    return;
                });
                
                messagePump.Start();

                // This runs while sync is still held, so the pump's own reset to false, which also
                // takes sync, can't land before it.
                isStarted = true;
            }
        }

        private void CloseQueueClient()
        {
            clientLock.Wait();
            try {
                // Only an open client is closed. The messaging factory is closed in every case
                // because CreateNewQueueClientAsync makes a new factory for each client.
                if((!queueClient?.IsClosed) ?? false)
                    queueClient?.Close();
                queueClient?.MessagingFactory.Close();
            } catch(UnauthorizedAccessException) {
                // do nothing
            } finally {
                clientLock.Release();
            }
        }

        /// <summary>
        /// Runs on the thread pool, so the pump thread's finally block returns without waiting for
        /// the new pump.
        /// </summary>
        private void BeginRestart() => Task.Run(() => {
            Stop();
            Start();

            return;
        });

        /// <summary>
        /// Cancels the pump's token and joins its thread. It does nothing when no pump is marked as
        /// running.
        /// </summary>
        public void Stop()
        {
            bool wasRunning = false;
            
            lock(sync) wasRunning = isStarted;
            
            if(wasRunning) {
                cancellationTokenSource?.Cancel();
                messagePump?.Join();
                messagePump = null;
 
                if(logger.IsTraceEnabled) logger.Trace("ServiceBus Queue: Stopped");
           }
        }
        
        #region Helper Methods
        
        /// <summary>
        /// Authenticates if needed, then builds a new messaging factory and client from the first
        /// queue-type Service Bus resource's SAS token and name. Callers hold clientLock.
        /// </summary>
        private async Task CreateNewQueueClientAsync()
        {
            if(!azureResources.IsAuthenticated)
            {
                await azureResources.AuthenticateAsync();
            }
            
            var resource =
                azureResources.ServiceBusResources.FirstOrDefault(x => x.Type == ResourceType.Queue);
            
            // The sb scheme with an empty path gives the namespace's root URI; the queue name goes
            // to CreateQueueClient.
            var serviceBusUri = ServiceBusEnvironment.CreateServiceUri("sb", 
                                                                        azureResources.ServiceBusNamespace, 
                                                                        string.Empty);
            
            var tokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider(resource.Token.TokenString);
            var messageFactory = MessagingFactory.Create(serviceBusUri, tokenProvider);      
            
            queueClient = 
                messageFactory.CreateQueueClient(resource.ResourceName);
        }
        
        private void EnforceRetryTimeout()
        {
            // Example: an attempt 5 seconds after the previous one sleeps the full 30 seconds, not
            // the remaining 25. The first attempt, with no lastStartDate, never waits.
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
        
        private void MessageLoop()
        {
            logger.Trace("ServiceBus Queue: Started");
                       
            // Transient Service Bus errors from Receive are retried with exponential back-off.
            // Other errors, and transient errors that outlast the retries, reach the catches
            // below.
            var retry = new RetryPolicy<ServiceBusTransientErrorDetectionStrategy>(RetryStrategy.DefaultExponential);
                       
            while(!cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    BrokeredMessage message = null;
                    retry.ExecuteAction(() =>
                    {
                        // Waits up to one second. A null result means nothing arrived, and the
                        // loop checks for cancellation again.
                        message = queueClient.Receive(TimeSpan.FromSeconds(1));
                    });
                    
                    if(message != null)
                    {
                        var wrapper = new BrokeredWrapper(message);
                        
                        if(logger.IsTraceEnabled)
                        {
                            logger.Trace("ServiceBus Queue - Message Received: " + wrapper.Label);
                        }
                        
                        // Handlers are tried in registration order. The first one returning true
                        // completes the message, and later handlers are skipped.
                        foreach(var handler in handlers)
                        {
                            if(handler.Handle(wrapper))
                            {
                                if(logger.IsTraceEnabled)
                                {
                                    logger.Trace("ServiceBus Queue - Message Handled: " + wrapper.Label);
                                }
                                
                                // A message no handler accepts is left uncompleted. Under the
                                // default PeekLock mode it is redelivered after its lock expires.
                                message.Complete();
                                break;
                            }
                        }
                    }
                }
                catch(UnauthorizedAccessException uaex)
                {
                    if(logger.IsDebugEnabled)
                    {
                        logger.Debug("ServiceBus Queue - Error: Unauthorized Access", uaex);
                    }
                    
                    // Either exception ends the loop. Start's finally block then closes the client
                    // and restarts unless cancellation was requested.
                    break;
                }
                catch(Exception ex)
                {
                    if(logger.IsDebugEnabled)
                    {
                        logger.Debug("ServiceBus Queue - Error: Unexpected Exception", ex);
                    }
                    
                    break;
                }
            }
        }

        /// <summary>
        /// Blocks on the async creation because it runs on the dedicated pump thread. Any error
        /// returns false, which makes the pump exit. An existing open client is kept.
        /// </summary>
        private bool TryCreateNewQueueClient()
        {
            clientLock.Wait();
            try
            {
                if(queueClient?.IsClosed ?? true)
                    CreateNewQueueClientAsync().GetAwaiter().GetResult();                                    
            }
            catch(Exception ex)
            {
                if(logger.IsDebugEnabled)
                {
                    logger.Debug("ServiceBus Queue - Error: Unexpected Exception", ex);
                }
                
                return false;
            }
            finally
            {
                clientLock.Release();
            }
            
            if(logger.IsTraceEnabled)
            {
                logger.Trace("ServiceBus Queue: Queue Client Created!");
            }
            
            return true;
        }
        
        #endregion
    }
}
