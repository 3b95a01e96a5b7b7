/*
 * Interface that mirrors CancellationTokenSource's members: a token, a cancellation check,
 * immediate cancellation and cancellation after a delay.
 */
using System;
using System.Threading;

namespace OTExchange.Core.Client.Threading
{
    public interface ICancellationTokenSource
    {
        bool IsCancellationRequested { get; }
        CancellationToken Token { get; }
        void Cancel();
        void Cancel(bool throwOnFirstException);
        void CancelAfter(TimeSpan delay);
        void CancelAfter(int millisecondsDelay);
    }
}
