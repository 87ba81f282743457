/*
 * Collects the measurements of one IMAP check, such as host, port, error code, message size and
 * the timing of each protocol phase. It exposes them to the monitor framework as a keyed
 * dictionary. Callers set the properties first. MetricData then builds the dictionary once on its
 * first read and returns that same instance afterwards.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using System.Collections.Generic;
using System.Net;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
    internal class ImapMetrics : IMetricItem
    {
        public IPAddress Address { get; set; }

        public TimeFrame DnsTiming { get; set; }

        public string ErrorCode { get; set; }

        public string HostName { get; set; }

        public ushort Port { get; set; }

        public TimeFrame ConnectTiming { get; set; }

        public TimeFrame WaitTiming { get; set; }

        public TimeFrame AuthenticationTiming { get; set; }

        public TimeFrame LogoutTiming { get; set; }

        public int MessageSize { get; set; }

        public TimeFrame SendTiming { get; set; }

        public TimeFrame SearchTiming { get; set; }

        public TimeFrame ListTiming { get; set; }

        public TimeFrame FetchTiming { get; set; }

        /// <summary>
        /// Cache behind MetricData. It stays null until the first read.
        /// </summary>
        private Dictionary<string, object> _results;

        public IReadOnlyDictionary<string, object> MetricData
        {
            get
            {
                // The dictionary is built only once, so properties changed after the first read of
                // MetricData do not appear in it.
                if (_results == null)
                {
                    _results = new Dictionary<string, object>();

                    if (!string.IsNullOrEmpty(HostName)) _results["common.results.host.name"] = HostName;

                    if (Address != null) _results["common.results.host.address"] = Address;

                    // Port is always written, even when it is 0. The other values are left out
                    // when they are empty, zero or an invalid timing.
                    _results["common.results.host.address.port"] = Port;

                    // A size of 0 is treated as not measured and is omitted.
                    if (MessageSize != 0) _results["cp-imap.results.message-size"] = MessageSize;

                    if (!string.IsNullOrEmpty(ErrorCode)) _results["cp-imap.results.error-code"] = ErrorCode;

                    // Each timing is added only when it holds a valid TimeFrame.
                    if (!DnsTiming.IsInvalid) _results["common.results.metrics.timeframe.dns"] = DnsTiming;

                    if (!ConnectTiming.IsInvalid) _results["cp-imap.results.connect-time"] = ConnectTiming;

                    if (!WaitTiming.IsInvalid) _results["cp-imap.results.waiting-time"] = WaitTiming;

                    if (!AuthenticationTiming.IsInvalid) _results["cp-imap.results.authentication-time"] = AuthenticationTiming;

                    if (!SendTiming.IsInvalid) _results["cp-imap.results.send-time"] = SendTiming;

                    if (SearchTiming != TimeFrame.Invalid) _results["cp-imap.results.search-time"] = SearchTiming;

                    if (FetchTiming != TimeFrame.Invalid) _results["cp-imap.results.fetch-time"] = FetchTiming;

                    if (ListTiming != TimeFrame.Invalid) _results["cp-imap.results.list-time"] = ListTiming;

                    if (!LogoutTiming.IsInvalid) _results["cp-imap.results.log-out-time"] = LogoutTiming;
                }

                return _results;
            }
        }
    }
}
