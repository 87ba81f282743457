/*
 * Collapses repeated outage notifications into one pause cycle. The first Notify raises
 * NetworkOutageDetected and starts a backoff timer, built as a CancellationTokenSource that
 * cancels itself after OutageBackoffTime seconds. When it cancels, the registered callback resets
 * a shared counter and raises NetworkOutageBackoffTimeExpired, so the next Notify can start a new
 * cycle. Notify calls made during a cycle only increment the counter. Interlocked operations make
 * sure that only one concurrent caller starts each cycle.
 */
using System;
using System.Threading;

using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
using MivoRia.Common.Interfaces.Core;


using MivoRia.Hawk.Synthetic.Library.Logging;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal class NetworkOutageNotifier : INotifyNetworkOutage2, IDisposable
    {
        /// <summary>
        /// Zero means no pause is active. Each Notify increments it and expiry resets it to zero;
        /// for example, three calls during a pause yield 1, 2 and 3, and only the first one fires.
        /// </summary>
        private int _networkOutageDetectedFiredSentinel = 0;

        #region Implement IDisposable

        protected bool IsDisposed { get; private set; } = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed == false)
            {
                // If disposing equals true, dispose all managed resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    DisposeTokenObjects();
                }

                IsDisposed = true;
            }
        }

        #endregion ~Implement IDisposable

        protected ILogger Log { get; }
        protected INetworkOutageNotificationDecoratorPolicy NetworkOutageNotificationDecoratorPolicy { get; private set; }

        protected CancellationTokenRegistration ResumeNetworkActivityCallbackRegistration { get; private set; } 
        protected CancellationTokenSource ResumeNetworkActivityToken { get; private set; }

        public NetworkOutageNotifier(INetworkOutageNotificationDecoratorPolicy networkOutageNotificationDecoratorPolicy, ILogger log)
        {
            Log = log ?? throw new ArgumentNullException(nameof(log));
            NetworkOutageNotificationDecoratorPolicy = networkOutageNotificationDecoratorPolicy ?? throw new ArgumentNullException(nameof(networkOutageNotificationDecoratorPolicy));
        }

        public event EventHandler NetworkOutageDetected;
        public event EventHandler NetworkOutageBackoffTimeExpired;

        public void Notify()
        {
            if (CanFireNetworkOutageDetectedEvent())
            {
                Log.From().NetworkOutageBegin($"Harmony Agent pausing for {NetworkOutageNotificationDecoratorPolicy.OutageBackoffTime} sec as outage condition was notified by Agent.");
                OnNetworkOutageDetected();
                StartBackoffTimer();
            }
        }

        /// <summary>
        /// Increment returns the new value, so only the caller that moves the counter from 0 to 1
        /// wins.
        /// </summary>
        protected virtual bool CanFireNetworkOutageDetectedEvent()
            => Interlocked.Increment(ref _networkOutageDetectedFiredSentinel) == 1;

        protected virtual void DisposeTokenObjects()
        {
            if (ResumeNetworkActivityToken != null)
            {
                ResumeNetworkActivityToken.Dispose();
                ResumeNetworkActivityToken = null;
            }

            // Disposing a default registration that was never assigned does nothing, so this is
            // valid before the first timer starts.
            ResumeNetworkActivityCallbackRegistration.Dispose();
        }

        protected virtual void StartBackoffTimer()
        {
            Log.From().NetworkOutageBegin($"Starting NetworkOutageBackoff Timer for {NetworkOutageNotificationDecoratorPolicy.OutageBackoffTime} seconds.");
            // Any earlier token source and its registration are released before a new pair
            // replaces them.
            DisposeTokenObjects();
            // Seconds are converted to milliseconds; the 900-second default gives 900000 ms, which
            // is 15 minutes.
            ResumeNetworkActivityToken = new CancellationTokenSource((int)NetworkOutageNotificationDecoratorPolicy.OutageBackoffTime * 1000);
            // The callback runs when the delayed cancellation fires, which is typically on a timer
            // thread.
            ResumeNetworkActivityCallbackRegistration = ResumeNetworkActivityToken.Token.Register(() => ResumeNetworkActivity_TokenCanceled());
        }

        protected virtual void OnNetworkOutageBackoffTimeExpired()
        {
            NetworkOutageBackoffTimeExpired?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnNetworkOutageDetected()
        {
            NetworkOutageDetected?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void ResumeNetworkActivity_TokenCanceled()
        {
            Log.From().NetworkOutagePauseEnding($"Agent pause back-off time expired, resuming network activity.");
            // The counter is reset before the event is raised, so a handler that calls Notify
            // again starts a fresh cycle.
            Interlocked.Exchange(ref _networkOutageDetectedFiredSentinel, 0);
            OnNetworkOutageBackoffTimeExpired();
        }
    }
}
