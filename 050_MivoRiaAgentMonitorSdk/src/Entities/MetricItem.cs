/*
 * Describes one network request's endpoint and phase timings as settable properties, and flattens
 * them into a string-keyed dictionary for consumers that only read MetricData. Only values that
 * are set and valid reach the dictionary, so a missing key means that measurement was not
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
    public class MetricItem : IMetricItem
    {
        #region Public Properties

        public Uri Url { get; set; }

        public IPAddress Address { get; set; }

        public TimeFrame ConnectTiming { get; set; }

        public TimeFrame DnsTiming { get; set; }

        public string HostName { get; set; }

        public InternetPort Port { get; set; }

        public TimeFrame ReceiveTiming { get; set; }

        public TimeFrame SendTiming { get; set; }

        public TimeFrame SslTiming { get; set; }

        public Timestamp StartTimestamp { get; set; }

        public string ErrorCode { get; set; }

        /// <summary>
        /// The dictionary is built on the first read and cached in MetricsStore, so properties set
        /// after that read are not reflected; fill every property before reading it. An entry is
        /// written only if its value passes its check: non-null references, non-empty strings,
        /// timings whose IsInvalid is false, and port and timestamp unequal to their Invalid
        /// values. For example, an item with only HostName "a" and a valid DnsTiming yields exactly
        /// two keys.
        /// </summary>
        public virtual IReadOnlyDictionary<string, object> MetricData
        {
            get
            {
                if (MetricsStore == null)
                {
                    MetricsStore = new Dictionary<string, object>();

                    if (Address != null)
                        MetricsStore["common.results.host.address"] = Address;

                    if (ConnectTiming.IsInvalid == false)
                        MetricsStore["common.results.metrics.timeframe.connect"] = ConnectTiming;

                    if (DnsTiming.IsInvalid == false)
                        MetricsStore["common.results.metrics.timeframe.dns"] = DnsTiming;

                    if (string.IsNullOrEmpty(HostName) == false)
                        MetricsStore["common.results.host.name"] = HostName;

                    if (Port != InternetPort.Invalid)
                        MetricsStore["common.results.host.address.port"] = Port;

                    if (ReceiveTiming.IsInvalid == false)
                        MetricsStore["common.results.metrics.timeframe.receive"] = ReceiveTiming;

                    if (SendTiming.IsInvalid == false)
                        MetricsStore["common.results.metrics.timeframe.send"] = SendTiming;

                    if (StartTimestamp != Timestamp.Invalid)
                        MetricsStore["common.results.waterfall.start.timestamp"] = StartTimestamp;

                    if (SslTiming.IsInvalid == false)
                        MetricsStore["common.results.metrics.timeframe.ssl"] = SslTiming;

                    if (Url != null)
                        MetricsStore["common.results.waterfall.url"] = Url;

                    if (string.IsNullOrEmpty(ErrorCode) == false)
                        MetricsStore["common.results.waterfall.error-code"] = ErrorCode;
                }

                // The cast always succeeds because MetricsStore has a private setter and is
                // assigned only here, to a Dictionary, which implements the read-only interface.
                return (IReadOnlyDictionary<string, object>)MetricsStore;
            }
        }
        
        #endregion

        #region Private Properties

        protected IDictionary<string, object> MetricsStore { get; private set; }

        #endregion
    }
}
