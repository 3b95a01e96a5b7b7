// Stand-in for the transient-fault handling block: a retry policy that repeats an action while the
// detection strategy calls its error transient, waiting longer each time.
using System;
using System.Threading;

namespace Microsoft.Practices.TransientFaultHandling
{
    public interface ITransientErrorDetectionStrategy
    {
        bool IsTransient(Exception ex);
    }

    /// <summary>How many times to retry and how long to wait before retry n (1-based).</summary>
    public abstract class RetryStrategy
    {
        public static RetryStrategy DefaultExponential =>
            new ExponentialBackoff(10, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(10));

        public abstract bool ShouldRetry(int retryCount, Exception lastException, out TimeSpan delay);
    }

    public class ExponentialBackoff : RetryStrategy
    {
        private readonly int retryCount;
        private readonly TimeSpan minBackoff, maxBackoff, deltaBackoff;

        public ExponentialBackoff(int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan deltaBackoff)
        {
            this.retryCount = retryCount;
            this.minBackoff = minBackoff;
            this.maxBackoff = maxBackoff;
            this.deltaBackoff = deltaBackoff;
        }

        public override bool ShouldRetry(int currentRetryCount, Exception lastException, out TimeSpan delay)
        {
            delay = TimeSpan.Zero;
            if (currentRetryCount > retryCount) return false;
            double ms = minBackoff.TotalMilliseconds + (Math.Pow(2, currentRetryCount - 1) - 1) * deltaBackoff.TotalMilliseconds;
            delay = TimeSpan.FromMilliseconds(Math.Min(ms, maxBackoff.TotalMilliseconds));
            return true;
        }
    }

    public class RetryPolicy<T> where T : ITransientErrorDetectionStrategy, new()
    {
        private readonly RetryStrategy retryStrategy;
        private readonly T detection = new T();

        public RetryPolicy(RetryStrategy retryStrategy)
        {
            this.retryStrategy = retryStrategy;
        }

        /// <summary>Runs the action; a transient error is retried while the strategy allows, any other is thrown.</summary>
        public void ExecuteAction(Action action)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception ex) when (detection.IsTransient(ex) && retryStrategy.ShouldRetry(attempt, ex, out var delay) && Wait(delay))
                {
                }
            }
        }

        private static bool Wait(TimeSpan delay)
        {
            Thread.Sleep(delay);
            return true;
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.WindowsAzure.TransientFaultHandling.ServiceBus
{
    using Microsoft.Practices.TransientFaultHandling;
    using Microsoft.ServiceBus.Messaging;

    /// <summary>Timeouts, communication failures and transient messaging errors are worth retrying.</summary>
    public class ServiceBusTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        public bool IsTransient(Exception ex)
        {
            if (ex is MessagingException me) return me.IsTransient;
            return ex is TimeoutException || ex is System.ServiceModel.CommunicationException || ex is System.Net.Sockets.SocketException;
        }
    }
}
