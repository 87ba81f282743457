/*
 * Wraps another results filter, and when that filter reports an outage, logs the trace and tells
 * the outage notifier. The inner filter's answer is returned unchanged, so callers see the same
 * result with notification added. Disposing the decorator disposes the inner filter if it is
 * disposable, but not the notifier.
 */
namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    using System;

    using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
    using MivoRia.Agent.Services.TestEng.Legacy.Logging;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

    internal class NetworkOutageNotificationDecorator : ITestResultsFilter, IDisposable
    {
        public NetworkOutageNotificationDecorator(ITestResultsFilter innerFilter, INotifyNetworkOutage2 networkOutageNotifier, ILogger log)
        {
            this.NetworkOutageNotifier = networkOutageNotifier ?? throw new ArgumentNullException(nameof(networkOutageNotifier));
            this.InnerFilter = innerFilter ?? throw new ArgumentNullException(nameof(innerFilter));
            this.Log = log; // Do not validate the log as it can be called with a Null reference.
        }

        protected INotifyNetworkOutage2 NetworkOutageNotifier { get; }

        protected ITestResultsFilter InnerFilter { get; }

        protected ILogger Log { get; }

        protected bool IsDisposed { get; private set; }

        public bool FilterResults(DnsTraceData dnsTraceData)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(nameof(NetworkOutageNotificationDecorator));
            }

            // The inner filter runs first, and notification happens only on a true result.
            // Repeated detections are passed on every time, so suppressing duplicates is up to the
            // notifier.
            bool networkOutageDetected = this.InnerFilter.FilterResults(dnsTraceData);
            if (networkOutageDetected)
            {
                this.Log.From().NetworkOutageBegin($"Network Outage condition detected in DnsTraceResults:{Environment.NewLine}{dnsTraceData}");
                this.NetworkOutageNotifier.Notify();
            }

            return networkOutageDetected;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                // Only managed disposal touches the inner filter, and a second Dispose call does
                // nothing.
                if (disposing)
                {
                    (this.InnerFilter as IDisposable)?.Dispose();
                }

                this.IsDisposed = true;
            }
        }
    }
}
