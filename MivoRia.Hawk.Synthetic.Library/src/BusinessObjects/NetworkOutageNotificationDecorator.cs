/*
 * Wraps another filter and returns its verdict unchanged. On a positive verdict, or on an external
 * Notify call, it raises NetworkOutageDetected and starts a backoff timer. The timer is a
 * CancellationTokenSource set to cancel after OutageBackoffTime seconds. Its registered callback
 * resets the sentinel and raises NetworkOutageBackoffTimeExpired, so within one backoff period
 * only the first trigger fires. Dispose releases the token source and its registration, after
 * which FilterResults throws.
 */
using System;
using System.Threading;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.Logging;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    /// <summary>
    /// Decorator class responsible for invoking  innerFilter.FilterResults in-order to identify if Network Outage needs to be notified.
    /// In addition, the decorator notifies/ invokes any subscribed handler on the following events in addition to the filterResults
    /// 1) NetworkOutageDetected and  2) NetworkOutageBackoffTimeExpired.
    /// </summary>
    internal class NetworkOutageNotificationDecorator : ITestResultsFilter, INotifyNetworkOutage2
    {

        /// <summary>
        /// Zero means no backoff period is active; each trigger adds one until the timer callback
        /// resets it to zero.
        /// </summary>
        private int _networkOutageDetectedFiredSentinel;

        protected ITestResultsFilter InnerFilter { get; }
        protected ILogger Log { get; }
        protected INetworkOutageNotificationDecoratorPolicy Policy { get; }
        protected bool IsDisposed { get; private set; }
        protected CancellationTokenSource ResumeNetworkActivityToken { get; private set; }
        protected CancellationTokenRegistration ResumeNetworkActivityCallbackRegistration { get; private set; }

        public NetworkOutageNotificationDecorator(ITestResultsFilter innerFilter, INetworkOutageNotificationDecoratorPolicy policy, ILogger log)
        {
            this.InnerFilter = innerFilter ?? throw new ArgumentNullException(nameof(innerFilter));
            this.Policy = policy ?? throw new ArgumentNullException(nameof(policy));
            this.Log = log ?? throw new ArgumentNullException(nameof(log));
        }
        public bool FilterResults(DnsTraceData dnsTraceData)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("NetworkOutageNotificationDecorator");
            }

            bool networkOutageIdentifierFlag = this.InnerFilter.FilterResults(dnsTraceData);

            // The inner filter always runs. Because of the short-circuit, the sentinel is only
            // incremented on a positive verdict.
            if (networkOutageIdentifierFlag && this.CanFireNetworkOutageDetectedEvent())
            {
                this.Log.From().NetworkOutageBegin($"Agent pausing for {this.Policy.OutageBackoffTime} sec, " + $"outage condition detected in DNS-TRACE results:{Environment.NewLine}{dnsTraceData}");
                this.OnNetworkOutageDetected();
                // Handlers run synchronously on the calling thread before the timer starts.
                this.StartBackoffTimer();
            }

            return networkOutageIdentifierFlag;
        }

        public event EventHandler NetworkOutageDetected;
        public event EventHandler NetworkOutageBackoffTimeExpired;

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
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

        public void Notify()
        {
            if (this.CanFireNetworkOutageDetectedEvent())
            {
                // Takes the same path as a positive filter verdict, but without trace data to log.
                this.Log.From().NetworkOutageBegin($"Agent pausing for {this.Policy.OutageBackoffTime} sec, as an outage is signaled by Harmony.");
                this.OnNetworkOutageDetected();
                this.StartBackoffTimer();
            }
        }

        protected virtual void ResumeNetworkActivity_TokenCanceled()
        {
            this.Log.From().NetworkOutagePauseEnding("Agent pause back-off time expired, resuming network activity.");
            // The sentinel is reset before the expiry event is raised, so a handler can start a
            // new outage at once.
            Interlocked.Exchange(ref this._networkOutageDetectedFiredSentinel, 0);
            this.OnNetworkOutageBackoffTimeExpired();
        }

        protected virtual bool CanFireNetworkOutageDetectedEvent()
        {
            // For example, the first call moves 0 to 1 and returns true, and a second call moves 1
            // to 2 and returns false, until a reset sets it back to 0.
            return Interlocked.Increment(ref this._networkOutageDetectedFiredSentinel) == 1;
        }

        protected virtual void DisposeTokenObjects()
        {
            if (this.ResumeNetworkActivityToken != null)
            {
                this.ResumeNetworkActivityToken.Dispose();
                this.ResumeNetworkActivityToken = null;
            }
            // The registration is a struct and is disposed even when no timer was ever started.
            this.ResumeNetworkActivityCallbackRegistration.Dispose();
        }

        protected virtual void StartBackoffTimer()
        {
            // Disposing the previous source first stops its timer, so an earlier expiry cannot
            // reset the sentinel during the new period.
            this.DisposeTokenObjects();
            // The delay is converted from seconds to milliseconds; for example, 30 becomes 30000
            // ms. The value is cast to int before it is multiplied.
            this.ResumeNetworkActivityToken = new CancellationTokenSource((int)this.Policy.OutageBackoffTime * 1000);
            // The callback runs when the delay elapses, on a thread other than the one that
            // started the timer.
            this.ResumeNetworkActivityCallbackRegistration = this.ResumeNetworkActivityToken.Token.Register(this.ResumeNetworkActivity_TokenCanceled);
        }
    }
}
