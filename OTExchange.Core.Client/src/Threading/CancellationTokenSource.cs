/*
 * Lets code depend on the ICancellationTokenSource abstraction while still using the framework's
 * cancellation source. The constructors forward to the base class. The explicit interface members
 * forward to the inherited ones, so cancelling through either the interface or the class acts on
 * the same token.
 */
namespace OTExchange.Core.Client.Threading
{
	using System;
	using System.Threading;

	/// <summary>
	/// Instance of CancellationTokenSource to satisfy ICancellationTokenSource interface contract.
	/// </summary>
	public class CancellationTokenSource : System.Threading.CancellationTokenSource, ICancellationTokenSource
	{
        /// <inheritdoc />
        public CancellationTokenSource()
            : base()
        {

        }

        /// <inheritdoc />
        public CancellationTokenSource(int millisecondsDelay)
            : base(millisecondsDelay)
        {

        }

        /// <inheritdoc />
        public CancellationTokenSource(TimeSpan delay)
            : base(delay)
        {

        }

        /// <summary>
        /// Explicit implementations are reachable only through the interface. Callers holding the
        /// concrete type use the inherited members directly.
        /// </summary>
        bool ICancellationTokenSource.IsCancellationRequested => base.IsCancellationRequested;

        CancellationToken ICancellationTokenSource.Token => Token;

        /// <summary>
        /// These calls bind to the inherited public methods, not back to the explicit interface
        /// members, so they do not recurse.
        /// </summary>
        void ICancellationTokenSource.Cancel() => Cancel();

        void ICancellationTokenSource.Cancel(bool throwOnFirstException) => Cancel(throwOnFirstException);

        void ICancellationTokenSource.CancelAfter(TimeSpan delay) => CancelAfter(delay);

        void ICancellationTokenSource.CancelAfter(int millisecondsDelay) => CancelAfter(millisecondsDelay);
    }
}
