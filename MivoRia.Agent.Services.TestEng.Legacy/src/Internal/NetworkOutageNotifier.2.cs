/*
 * Turns outage notifications into a pause. The first Notify raises NetworkOutageDetected and
 * starts a timer of the policy's back-off length. When the timer fires,
 * NetworkOutageBackoffTimeExpired is raised and the notifier re-arms. An integer sentinel shared
 * by Notify and the timer callback makes calls that arrive during the back-off do nothing.
 * Disposal releases the timer's token source and callback registration.
 */
namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    using System;
    using System.Threading;

    using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
    using MivoRia.Agent.Services.TestEng.Legacy.Logging;
    using MivoRia.Common.Interfaces.Core;

    internal class NetworkOutageNotifier : INotifyNetworkOutage2
    {
        /// <summary>
        /// Zero means armed, and any positive value means an outage is being handled. It changes
        /// only through Interlocked, so concurrent Notify calls and the timer thread agree.
        /// </summary>
        private int _networkOutageDetectedFiredSentinel;

        public event EventHandler NetworkOutageDetected;

        public event EventHandler NetworkOutageBackoffTimeExpired;

        public NetworkOutageNotifier(INetworkOutageNotificationDecoratorPolicy networkOutageNotificationDecoratorPolicy, ILogger log)
        {
            this.Log = log ?? throw new ArgumentNullException(nameof(log));
            this.NetworkOutageNotificationDecoratorPolicy = networkOutageNotificationDecoratorPolicy ?? throw new ArgumentNullException(nameof(networkOutageNotificationDecoratorPolicy));
        }

        protected bool IsDisposed { get; private set; }

        protected ILogger Log { get; }

        protected INetworkOutageNotificationDecoratorPolicy NetworkOutageNotificationDecoratorPolicy { get; private set; }

        protected CancellationTokenRegistration ResumeNetworkActivityCallbackRegistration { get; private set; }

        protected CancellationTokenSource ResumeNetworkActivityToken { get; private set; }

        public void Notify()
        {
            if (this.CanFireNetworkOutageDetectedEvent())
            {
                this.Log.From().NetworkOutageBegin($"Harmony Agent pausing for {this.NetworkOutageNotificationDecoratorPolicy.OutageBackoffTime} sec as outage condition was notified by Agent.");
                // Handlers run synchronously on the caller's thread before the timer starts, so
                // time spent in them comes before the back-off period.
                this.OnNetworkOutageDetected();
                this.StartBackoffTimer();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the call that moves the sentinel from 0 to 1 returns true. Later calls push it to
        /// 2, 3 and so on and return false until the timer callback resets it to 0.
        /// </summary>
        protected virtual bool CanFireNetworkOutageDetectedEvent() => Interlocked.Increment(ref this._networkOutageDetectedFiredSentinel) == 1;

        protected virtual void DisposeTokenObjects()
        {
            if (this.ResumeNetworkActivityToken != null)
            {
                this.ResumeNetworkActivityToken.Dispose();
                this.ResumeNetworkActivityToken = null;
            }

            this.ResumeNetworkActivityCallbackRegistration.Dispose();
        }

        protected virtual void StartBackoffTimer()
        {
            this.Log.From().NetworkOutageBegin($"Starting NetworkOutageBackoff Timer for {this.NetworkOutageNotificationDecoratorPolicy.OutageBackoffTime} seconds.");
            // Releases any previous token source and registration before replacing them, so only
            // one back-off timer is live at a time.
            this.DisposeTokenObjects();

            this.ResumeNetworkActivityToken = new CancellationTokenSource((int)this.NetworkOutageNotificationDecoratorPolicy.OutageBackoffTime * 1000);
            this.ResumeNetworkActivityCallbackRegistration = this.ResumeNetworkActivityToken.Token.Register(this.ResumeNetworkActivity_TokenCanceled);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    this.DisposeTokenObjects();
                }

                this.IsDisposed = true;
            }
        }

        protected virtual void OnNetworkOutageBackoffTimeExpired()
        {
            this.NetworkOutageBackoffTimeExpired?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnNetworkOutageDetected()
        {
            this.NetworkOutageDetected?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void ResumeNetworkActivity_TokenCanceled()
        {
            this.Log.From().NetworkOutagePauseEnding("Agent pause back-off time expired, resuming network activity.");

            // Reset before raising the expired event, so a handler that sees a new outage can
            // trigger Notify again.
            _ = Interlocked.Exchange(ref this._networkOutageDetectedFiredSentinel, 0);
            this.OnNetworkOutageBackoffTimeExpired();
        }
    }
}
