using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support;
using System;
using System.Threading;
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Support
{
    /// <summary>
    /// Implements <see cref="ITriggerAction"/> and <see cref="IDisposable"/> to attempt to fire
    /// <see cref="Triggered"/> when the internal numeric count value reaches the specified number
    /// within a given duration from the initial call to <see cref="IncrementValue"/>.
    /// </summary>
    internal class TriggerAction : ITriggerAction, IDisposable
    {
        /// <summary>
        /// Becomes 1 on the increment that reaches the threshold. While it is nonzero, increments
        /// are ignored.
        /// </summary>
        private int _eventFiredCount;
        private CancellationTokenRegistration _thresholdTimeoutCallbackRegistration;
        private volatile CancellationTokenSource _thresholdTimeoutSource;
        /// <summary>
        /// Guards creation of the timeout source so that only one caller starts a window.
        /// </summary>
        private int _thresholdTimoutTokenCreatedCount;
        private readonly ulong _thresholdValue;
        private long _trackedValue;

        /// <summary>
        /// Initializes an instance of the <see cref="TriggerAction"/> class.
        /// </summary>
        /// <remarks>
        /// A <see cref="ITriggerAction"/> may be supplied optional context about why the trigger was created.
        /// This can be passed to whatever method is considering handling the event.
        /// </remarks>
        /// <param name="cancellationToken">The <see cref="ICancellationToken"/> to combine with the created trigger to abort if the agent canceled.</param>
        /// <param name="thresholdValue">The thresholding numeric value that when reached will cause the event to fire.</param>
        /// <param name="thresholdInterval">The time within which <see cref="IncrementValue"/> should have been called enough times to reach <c>thresholdValue</c></param>
        /// <param name="contextObject">Optional context object about why the trigger was created.</param>
        public TriggerAction(ICancellationToken cancellationToken, ulong thresholdValue, Milliseconds thresholdInterval, object contextObject = null)
        {
            // A threshold must be at least 1.
            if (thresholdValue == 0UL) throw new ArgumentOutOfRangeException(nameof(thresholdValue));
            if (thresholdInterval == Milliseconds.Invalid || thresholdInterval <= Milliseconds.MinValue) throw new ArgumentOutOfRangeException(nameof(thresholdInterval));

            CancellationToken = cancellationToken ?? throw new ArgumentNullException(nameof(cancellationToken));
            _thresholdValue = thresholdValue;
            ThresholdInterval = thresholdInterval;
            ContextObject = contextObject;
        }   // end constructor ()

        /// <summary>
        /// Gets the <see cref="ICancellationToken"/> that cancels the creating process.
        /// </summary>
        protected ICancellationToken CancellationToken { get; }

        /// <summary>
        /// Gets the current time interval to use for thresholding.
        /// </summary>
        protected Milliseconds ThresholdInterval { get; }

        /// <summary>
        /// Gets a value indicating whether the agent is stopped or the agent is stopping.
        /// </summary>
        /// <remarks>
        /// Implementations of <see cref="TriggerAction"/> operations like <see cref="OnCancelled(CancellationTokenSource)"/> may be
        /// fired as a result of events that include the situation where the agent is stopped or the agent is stopping.  In that case,
        /// <see cref="IsCancelled"/> will return <c>true</c>.  Callers should implement boundary checks where appropriate to
        /// avoid additional processing or event firing in those cases - for example,<see cref="OnTriggered"/> -
        /// based on the value of this property during the call.
        /// </remarks>
        protected bool IsCancelled { get => CancellationToken.Token.IsCancellationRequested; }

        #region ITriggerAction Implementation
        /// <inheritdoc/>
        public ulong CurrentValue { get => (ulong)Interlocked.Read(ref _trackedValue); }

        /// <inheritdoc/>
        public event EventHandler<TriggerActionEventArgs> Triggered;

        /// <inheritdoc/>
        public object ContextObject { get; }

        /// <summary>
        /// Increments the current numeric value associated with the action.
        /// </summary>
        /// <remarks>
        /// Undefined behavior once <see cref="Triggered"/> is fired until <see cref="Reset"/> is invoked.
        /// </remarks>
        public void IncrementValue()
        {
            // Once the agent is stopping, counting stops.
            if (IsCancelled) return;

            if (_eventFiredCount == 0)
            {
                // The window starts at the first increment, not at construction. The plain read
                // skips the interlocked step once a window exists. The interlocked increment lets
                // exactly one racing caller create the source.
                if (_thresholdTimoutTokenCreatedCount == 0 && Interlocked.Increment(ref _thresholdTimoutTokenCreatedCount) == 1)
                {
                    _thresholdTimeoutSource = new CancellationTokenSource((int)ThresholdInterval);
                    // The source is passed as callback state so that OnCancelled receives the
                    // instance that expired.
                    _thresholdTimeoutCallbackRegistration = _thresholdTimeoutSource.Token.Register(thresholdTimeoutSourceObj_ => OnCancelled((CancellationTokenSource)thresholdTimeoutSourceObj_), _thresholdTimeoutSource);
                }   // end if

                // Exactly one caller sees the fired count become 1. Example: with threshold 3 and
                // a 500 ms interval, three increments within 500 ms of the first fire once. Two
                // increments followed by expiry reset the count to 0, and the next increment opens
                // a new window.
                if ((ulong)Interlocked.Increment(ref _trackedValue) >= _thresholdValue && Interlocked.Increment(ref _eventFiredCount) == 1)
                {
                    OnTriggered();
                }   // end if
            }   // end if
        }   // end method IncrementValue ()

        /// <summary>
        /// Resets the object to the initial state prior to the first call to <see cref="IncrementValue"/>.
        /// </summary>
        public void Reset()
        {
            // The timeout source is released before the counters return to zero. The next
            // increment therefore creates a new window instead of reusing the old timer.
            DisposeManagedState();

            Interlocked.Exchange(ref _trackedValue, 0);
            Interlocked.Exchange(ref _thresholdTimoutTokenCreatedCount, 0);
            Interlocked.Exchange(ref _eventFiredCount, 0);
        }   // end method Reset ()
        #endregion

        #region IDisposable Implementation
        private bool disposedValue = false;

        /// <inheritdoc/>
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Don't suppress GC since this is handle-only free object
        }   // end method Dispose ()

        /// <inheritdoc/>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Reset is the only cleanup; it releases the timer and its callback
                    // registration.
                    Reset();
                }   // end if

                disposedValue = true;
            }   // end if
        }   // end method Dispose ()

        /// <summary>
        /// Releases the threshold timeout callback registration and the threshold timeout token source.
        /// </summary>
        protected virtual void DisposeManagedState()
        {
            // Disposing a default registration does nothing, so this is valid before any window
            // was created.
            _thresholdTimeoutCallbackRegistration.Dispose();
            _thresholdTimeoutSource?.Dispose();
            _thresholdTimeoutSource = null;
        }   // end method DisposeManagedState ()
        #endregion

        #region Initial Events/Property Value Change Handlers
        /// <summary>
        /// Called when the timer has expired for the given threshold interval.
        /// </summary>
        /// <param name="thresholdTimeoutSource">The <see cref="CancellationTokenSource"/> that was used to invoke this method.</param>
        /// <remarks>
        /// This method is thread-safe in that this method only accesses fields with atomic interlocked access.  Therefore, derived
        /// classes can be assured consistency and reliability in the initial call made to <see cref="IncrementValue()"/> after
        /// <see cref="OnCancelled(CancellationTokenSource)"/> is called.
        /// </remarks>
        protected virtual void OnCancelled(CancellationTokenSource thresholdTimeoutSource)
        {
            // During agent shutdown, an expired window leaves the count untouched.
            if (IsCancelled) return;

            // At a minimum, call this - but some callers may wish to implement their own logic to capture what the value was and
            // pass it around, and / or imply the timeout occurred it some other way
            Reset();
        }   // end method OnCancelled ()

        /// <summary>
        /// Fires the <see cref="Triggered"/> event, passing the current counted value of <see cref="CurrentValue"/>.
        /// </summary>
        /// <remarks>
        /// Subscribers to the event may also recall <see cref="IncrementValue"/> and <see cref="Reset"/> once the
        /// event is no longer firing (as is the case once this method returns).
        /// </remarks>
        protected virtual void OnTriggered()
        {
            if (IsCancelled) return;

            // The value is captured before Reset zeroes it. Reset runs before the event, so
            // subscribers can increment or reset again.
            var currentValue = CurrentValue;
            Reset();

            Triggered?.Invoke(this, new TriggerActionEventArgs(currentValue));
        }   // end method OnTriggered ()
        #endregion
    }   // end class TriggerAction
}   // end namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Support
