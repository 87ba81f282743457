/*
 * Holds the measurements of one IMAP test step and exposes them as a keyed dictionary for result
 * reporting. Session code such as the loop-back session sets the host, address, port and per-phase
 * timings, and MetricData turns the values that were set into entries under fixed keys.
 */
using System.Collections.Generic;
using System.Net;

using MivoRia.Agent.Domain.ValueTypes.Extensions;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;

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

        public string ResponseText { get; set; }

        public TimeFrame SendTiming { get; set; }

        public TimeFrame SearchTiming { get; set; }

        public TimeFrame ListTiming { get; set; }

        public TimeFrame FetchTiming { get; set; }

        /// <summary>
        /// Cache for MetricData, built on the first read and never rebuilt, so properties changed
        /// after that read do not appear in the dictionary.
        /// </summary>
        Dictionary<string, object> _results;
        public IReadOnlyDictionary<string, object> MetricData
        {
            get
            {
                if (null == _results)
                {
                    _results = new Dictionary<string, object>();
                    // Keys are added only for values that were set: empty strings, a null address,
                    // a zero message size and invalid timings are all left out.
                    if (!string.IsNullOrEmpty(HostName)) { _results["common.results.host.name"] = HostName; }
                    if (null != Address) { _results["common.results.host.address"] = Address; }
                    // The port is always written, even when it is 0.
                    _results["common.results.host.address.port"] = Port;
                    if (0 != MessageSize) { _results["cp-imap.results.message-size"] = MessageSize; }
                    if (!string.IsNullOrEmpty(ErrorCode)) { _results["cp-imap.results.error-code"] = ErrorCode; }
                    if (!DnsTiming.IsInvalid) { _results["common.results.metrics.timeframe.dns"] = DnsTiming; }
                    if (!ConnectTiming.IsInvalid) { _results["cp-imap.results.connect-time"] = ConnectTiming; }
                    if (!WaitTiming.IsInvalid) { _results["cp-imap.results.waiting-time"] = WaitTiming; }
                    if (!AuthenticationTiming.IsInvalid) { _results["cp-imap.results.authentication-time"] = AuthenticationTiming; }

                    if (!SendTiming.IsInvalid) { _results["cp-imap.results.send-time"] = SendTiming; }
                    // These three timings are skipped when they equal TimeFrame.Invalid, while the
                    // other timings are skipped when IsInvalid is true.
                    if (SearchTiming != TimeFrame.Invalid) { _results["cp-imap.results.search-time"] = SearchTiming; }
                    if (FetchTiming != TimeFrame.Invalid) { _results["cp-imap.results.fetch-time"] = FetchTiming; }
                    if (ListTiming != TimeFrame.Invalid) { _results["cp-imap.results.list-time"] = ListTiming; }

                    if (!LogoutTiming.IsInvalid) { _results["cp-imap.results.log-out-time"] = LogoutTiming; }
                    if (!string.IsNullOrEmpty(ResponseText)) { _results["cp-imap.results.response-text"] = ResponseText; }
                }
                return _results;
            }
        }
    }
}
