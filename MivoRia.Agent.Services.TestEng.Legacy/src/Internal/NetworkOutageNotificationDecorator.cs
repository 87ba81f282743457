/*
 * Wraps another results filter and passes its verdict through unchanged. When the inner filter
 * reports an outage condition, it logs the trace data and calls the outage notifier. Disposing it
 * also disposes the inner filter if that filter is disposable, and any filter call made after
 * disposal throws.
 */
using System;

using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;


using MivoRia.Hawk.Synthetic.Library.Logging;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal class NetworkOutageNotificationDecorator : ITestResultsFilter, IDisposable
    {
        #region Implement IDisposable

        protected bool IsDisposed { get; private set; } = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls do nothing.
            if (IsDisposed == false)
            {
                // If disposing equals true, dispose all managed resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    (InnerFilter as IDisposable)?.Dispose();
                }

                IsDisposed = true;
            }
        }

        #endregion ~Implement IDisposable

        protected INotifyNetworkOutage2 NetworkOutageNotifier { get; }
        protected ITestResultsFilter InnerFilter { get; }
        protected ILogger Log { get; }

        public NetworkOutageNotificationDecorator(ITestResultsFilter innerFilter, INotifyNetworkOutage2 networkOutageNotifier, ILogger log)
        {
            // The notifier and the inner filter are required, while the log is stored without a
            // check.
            NetworkOutageNotifier = networkOutageNotifier ?? throw new ArgumentNullException(nameof(networkOutageNotifier));
            InnerFilter = innerFilter ?? throw new ArgumentNullException(nameof(innerFilter));
            Log = log;
        }

        public bool FilterResults(DnsTraceData dnsTraceData)
        {
            if (IsDisposed)
            { throw new ObjectDisposedException(nameof(NetworkOutageNotificationDecorator)); }

            var outageConditionDetected = InnerFilter.FilterResults(dnsTraceData);
            if (outageConditionDetected)
            {
                Log.From().NetworkOutageBegin($"Network Outage condition detected in DnsTraceResults:{Environment.NewLine}{dnsTraceData}");
                // Notify is called on every detected outage, and the notifier decides whether this
                // starts a new pause.
                NetworkOutageNotifier.Notify();
            }

            return outageConditionDetected;
        }


    }
}
