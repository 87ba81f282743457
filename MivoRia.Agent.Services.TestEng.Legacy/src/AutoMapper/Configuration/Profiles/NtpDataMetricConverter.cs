/*
 * Turns an NTP test step into an NtpData object holding the host name, address, port, DNS time,
 * clock offset and delay metrics in seconds, the step span, the response time and an error code.
 * Values come from the first metric record, except the step time frame, which is read from
 * OtherData. All durations go through one static TimeFrameResolver that every call shares. The
 * response time is derived last because it depends on the DNS, step and receive frames read
 * earlier.
 */
using System;
using System.Collections.Generic;
using System.Net;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    internal class NtpDataMetricConverter
    {
        /// <summary>
        /// Static because Convert is static, so one resolver serves every conversion.
        /// </summary>
        private static readonly TimeFrameResolver TimingResolver = new TimeFrameResolver();

        /// <summary>
        /// Maps NTP error keys to AvailableNtpErrorCode values. Several distinct keys share the
        /// uncontactable-host code or the unknown-failure code.
        /// </summary>
        private static readonly IDictionary<string, AvailableNtpErrorCode> TemporaryNtpErrorsTable = new System.Collections.Generic.Dictionary<string, AvailableNtpErrorCode>
        {
            ["cp-ntp.results.error.dns-resolution-failure"] = AvailableNtpErrorCode.NtpDnsResolutionFailureError,
            ["cp-ntp.results.error.host-name-too-long"] = AvailableNtpErrorCode.NtpUnContactableHostError,
            ["cp-ntp.results.error.invalid-host-name"] = AvailableNtpErrorCode.NtpUnContactableHostError,
            ["cp-ntp.results.error.invalid-operating-mode"] = AvailableNtpErrorCode.NtpUnknownFailureError,
            ["cp-ntp.results.error.kiss-of-death-code-received"] = AvailableNtpErrorCode.NtpUnknownFailureError,
            ["cp-ntp.results.error.missing-host-name-or-address"] = AvailableNtpErrorCode.NtpUnContactableHostError,
            ["cp-ntp.results.error.other-socket-failure"] = AvailableNtpErrorCode.NtpSocketError,
            ["cp-ntp.results.error.unknown-failure"] = AvailableNtpErrorCode.NtpUnknownFailureError,
            ["cp-ntp.results.error.unknown-internal-failure"] = AvailableNtpErrorCode.NtpUnknownFailureError
        };

        /// <summary>
        /// Returns null for null input and an empty NtpData when Metrics is null or has no records.
        /// </summary>
        public static NtpData Convert(IStepResults stepResults)
        {
            if (stepResults == null)
            {
                return null;
            }

            var ntpData = new NtpData();

            if (stepResults.Metrics != null && stepResults.Metrics.Count > 0)
            {
                var metricData = stepResults.Metrics[0].MetricData;

                if (metricData.TryGetValue("common.results.host.name", out string value))
                    ntpData.Host = value;

                if (metricData.TryGetValue("common.results.host.address", out IPAddress ipAddress))
                    ntpData.Address = ipAddress;

                if (metricData.TryGetValue("common.results.host.address.port", out ushort port))
                    ntpData.Port = port;

                if (metricData.TryGetValue("common.results.metrics.timeframe.dns", out TimeFrame dnsLookupTimeFrame))
                    ntpData.DnsTimeMSec = TimingResolver.Resolve(dnsLookupTimeFrame);

                // Each offset and delay metric is stored only when its key is present and its
                // value is not TimeMetric.Invalid. These values are converted to seconds rather
                // than milliseconds.
                if (metricData.TryGetValue("cp-ntp.results.metrics.time.local-clock-offset", out TimeMetric localClockOffset) && localClockOffset != TimeMetric.Invalid)
                    ntpData.LocalClockOffsetSec = localClockOffset.ToSeconds();

                if (metricData.TryGetValue("cp-ntp.results.metrics.time.round-trip-delay", out TimeMetric roundTripDelay) && roundTripDelay != TimeMetric.Invalid)
                    ntpData.RoundTripDelaySec = roundTripDelay.ToSeconds();

                if (metricData.TryGetValue("cp-ntp.results.metrics.time.root-delay", out TimeMetric rootDelay) && rootDelay != TimeMetric.Invalid)
                    ntpData.RootDelaySec = rootDelay.ToSeconds();

                if (metricData.TryGetValue("cp-ntp.results.metrics.time.root-dispersion", out TimeMetric rootDispersion) && rootDispersion != TimeMetric.Invalid)
                    ntpData.RootDispersion = rootDispersion.ToSeconds();

                // A null OtherData is replaced by an empty dictionary, so the lookup simply misses
                // and SpanMSec stays unset.
                if (((IReadOnlyDictionary<string, object>)stepResults.OtherData ?? new Dictionary<string, object>()).TryGetValue("common.results.metrics.timeframe.step", out TimeFrame stepTimeFrame))
                    ntpData.SpanMSec = TimingResolver.Resolve(stepTimeFrame);

                if (metricData.TryGetValue("common.results.error-code", out string errorCode))
                {
                    // Any key not in the table falls back to the unknown-failure code, so a
                    // reported error always sets ErrorCode.
                    if (!TemporaryNtpErrorsTable.TryGetValue(errorCode, out AvailableNtpErrorCode availableErrorCode))
                        availableErrorCode = AvailableNtpErrorCode.NtpUnknownFailureError;

                    ntpData.ErrorCode = availableErrorCode;
                }

                // The response window starts at the DNS end when a DNS frame exists and at the
                // step begin otherwise, and it ends where receiving begins. For example, if DNS
                // ends at 20 ms and receive begins at 75 ms, the result is 55 ms.
                Timestamp timestampBegin = stepTimeFrame.Begin;

                if (!dnsLookupTimeFrame.IsInvalid)
                {
                    timestampBegin = dnsLookupTimeFrame.End;
                }
                // The return value is ignored, and only the IsInvalid check below decides whether
                // ResponseTimeMSec is set.
                metricData.TryGetValue("common.results.metrics.timeframe.receive", out TimeFrame receiveTimeFrame);
                if (!receiveTimeFrame.IsInvalid)
                {
                    TimeFrame responseTimeFrame = new TimeFrame(timestampBegin, receiveTimeFrame.Begin);
                    ntpData.ResponseTimeMSec = TimingResolver.Resolve(responseTimeFrame);
                }
            }

            return ntpData;
        }
    }
}
