/*
 * Converts NTP test step results into an NtpData. The static Convert reads the first metrics entry
 * for host name, address, port, DNS time, clock offset and delay values in seconds, plus an error
 * code mapped through a static table, while the step span comes from OtherData instead. Response
 * time is then derived from a frame running from the end of DNS, or the start of the step when DNS
 * is invalid, to the start of receiving. The resolver and the table are static and never
 * reassigned, so all calls share them.
 */
using System;
using System.Collections.Generic;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

using NtpData = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.NtpData;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    class NtpDataMetricConverter
    {
        /// <summary>
        /// One resolver for every Convert call, since the class has no instance state.
        /// </summary>
        private static readonly TimeFrameResolver TimingResolver = new TimeFrameResolver();

        /// <summary>
        /// Several agent strings share a code, e.g. three keys give SyntheicNodeJobInvalidUrl;
        /// Convert turns unlisted strings into Generic.
        /// </summary>
        private static readonly IDictionary<string, AvailableNtpErrorCode> TemporaryNtpErrorsTable =
            new Dictionary<string, AvailableNtpErrorCode>
            {
                {"cp-ntp.results.error.dns-resolution-failure", AvailableNtpErrorCode.DnsResolutionFailure},
                {"cp-ntp.results.error.host-name-too-long", AvailableNtpErrorCode.SyntheicNodeJobInvalidUrl},
                {"cp-ntp.results.error.invalid-host-name", AvailableNtpErrorCode.SyntheicNodeJobInvalidUrl},
                {"cp-ntp.results.error.invalid-operating-mode", AvailableNtpErrorCode.Generic},
                {"cp-ntp.results.error.kiss-of-death-code-received", AvailableNtpErrorCode.Generic},
                {"cp-ntp.results.error.missing-host-name-or-address", AvailableNtpErrorCode.SyntheicNodeJobInvalidUrl},
                {"cp-ntp.results.error.other-socket-failure", AvailableNtpErrorCode.Socket},
                {"cp-ntp.results.error.unknown-failure", AvailableNtpErrorCode.Generic},
                {"cp-ntp.results.error.unknown-internal-failure", AvailableNtpErrorCode.Generic},
            };

        /// <summary>
        /// Returns null for null input and an NtpData with nothing set when Metrics is null or
        /// empty.
        /// </summary>
        public static NtpData Convert(IStepResults stepResults)
        {
            if (stepResults == null)
            {
                return null;
            }

            NtpData data = new NtpData();
            if (stepResults.Metrics != null && stepResults.Metrics.Count > 0)
            {
                // Only the first entry is read; an empty Metrics also gives an empty NtpData.
                var metricData = stepResults.Metrics[0].MetricData;
                if (metricData.TryGetValue("common.results.host.name", out string host))
                {
                    data.Host = host;
                }

                if (metricData.TryGetValue("common.results.host.address", out System.Net.IPAddress address))
                {
                    data.Address = address;
                }

                if (metricData.TryGetValue("common.results.host.address.port", out ushort port))
                {
                    data.Port = port;
                }

                if (metricData.TryGetValue("common.results.metrics.timeframe.dns", out TimeFrame dnsTimeFrame))
                {
                    data.DnsTimeMSec = TimingResolver.Resolve(dnsTimeFrame);
                }

                // A metric that is found but equals Invalid is skipped and the field stays unset;
                // the three metrics below follow the same rule.
                if (metricData.TryGetValue("cp-ntp.results.metrics.time.local-clock-offset", out TimeMetric localClockOffset) &&
                    localClockOffset != TimeMetric.Invalid)
                {
                    data.LocalClockOffsetSec = localClockOffset.ToSeconds();
                }

                if (metricData.TryGetValue("cp-ntp.results.metrics.time.round-trip-delay", out TimeMetric roundTripDelay) &&
                    roundTripDelay != TimeMetric.Invalid)
                {
                    data.RoundTripDelaySec = roundTripDelay.ToSeconds();
                }

                if (metricData.TryGetValue("cp-ntp.results.metrics.time.root-delay", out TimeMetric rootDelay) &&
                    rootDelay != TimeMetric.Invalid)
                {
                    data.RootDelaySec = rootDelay.ToSeconds();
                }

                if (metricData.TryGetValue("cp-ntp.results.metrics.time.root-dispersion", out TimeMetric rootDispersion) &&
                    rootDispersion != TimeMetric.Invalid)
                {
                    data.RootDispersion = rootDispersion.ToSeconds();
                }

                // The step frame is looked up in OtherData rather than the metrics entry; a null
                // OtherData is swapped for an empty dictionary so the lookup just fails.
                if ((stepResults.OtherData ?? new Dictionary<string, object>()).TryGetValue("common.results.metrics.timeframe.step", out TimeFrame spanTimeFrame))
                {
                    data.SpanMSec = TimingResolver.Resolve(spanTimeFrame);
                }

                // Unlike MqttDataMetricConverter, which stores an int, the enum itself is stored;
                // an absent key leaves ErrorCode unset.
                if (metricData.TryGetValue("common.results.error-code", out string errorCodeValue))
                {
                    if (!TemporaryNtpErrorsTable.TryGetValue(errorCodeValue, out var errorCode))
                    {
                        errorCode = AvailableNtpErrorCode.Generic;
                    }

                    data.ErrorCode = errorCode;
                }

                // The request is taken to start when the step begins, or when DNS ends if the DNS
                // frame is valid.
                var requestStartTimestamp = spanTimeFrame.Begin;
                if (!dnsTimeFrame.IsInvalid)
                {
                    requestStartTimestamp = dnsTimeFrame.End;
                }

                // The lookup's result is not checked; whether a response time is set depends only
                // on IsInvalid of receiveTimeFrame.
                metricData.TryGetValue("common.results.metrics.timeframe.receive", out TimeFrame receiveTimeFrame);
                if (!receiveTimeFrame.IsInvalid)
                {
                    // Response time runs from request start to the start of receiving: a step
                    // beginning at 0, DNS ending at 12 and receive beginning at 40 give the frame
                    // (12, 40); with an invalid DNS frame it is (0, 40).
                    TimeFrame responseTimeFrame = new TimeFrame(requestStartTimestamp, receiveTimeFrame.Begin);
                    data.ResponseTimeMSec = TimingResolver.Resolve(responseTimeFrame);
                }
            }

            return data;
        }
    }
}
