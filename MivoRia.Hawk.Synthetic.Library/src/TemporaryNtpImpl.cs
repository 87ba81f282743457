/*
 * Runs an NTP synthetic test through the agent's manual-mode test director and maps the results
 * onto the legacy NtpData object. It follows the same path as the IMAP runner: adapt the input,
 * dispatch, convert, and catch. The canonical Uri is built fresh with the cp-ntp scheme, and only
 * the host and port come from the test URL. The converter reads four clock metrics as TimeMetric
 * values and derives span, DNS and response times from the step and per-phase time frames. It maps
 * the error code with a fallback to OtherUnhandledFailure, and any exception is logged and
 * replaced by an NtpData holding only that code.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
    using Agent = MivoRia.Agent;
    using Common = MivoRia.Hawk.Common.BackEndDataObjects.Common;

    public static class TemporaryNtpImpl
    {
        /// <summary>
        /// Failures in URL conversion, dispatch or conversion throw inside the try. These include a
        /// null or empty Url, empty result lists and type mismatches, and each is turned into the
        /// fallback NtpData.
        /// </summary>
        public static NtpData RunNtp(Logger log, SyntheticNodeTest test)
        {
            NtpData ntpData = default;

            try
            {
                // Temporary legacy adapters from old input and output
                ITestMonitorCapabilities monitorTestSettings = TemporaryLegacyTestSettingsToNtpMonitorCapabilities(test);
                Uri canonicalUrl = TemporaryTestUrlToNtpMonitorCanonicalUrl(test.Url);

                // For now, directly call the agent manual-mode test run director
                ITestResults testResults = TemporaryManualContainerSingleton.Instance.TestDirector.TemporaryDirectDispatchTest(canonicalUrl, monitorTestSettings);

                ntpData = TemporaryConvertNtpTestResultsToLegacyDataObject(testResults);
            }
            catch (Exception exception)
            {
                // The log may be null; the null-conditional call then skips logging.
                log?.Exception(exception);
                ntpData = new NtpData
                {
                    ErrorCode = AvailableNtpErrorCode.OtherUnhandledFailure
                };
            }

            return ntpData;
        }

        /// <summary>
        /// This reads only the first monitor result, its first step and that step's first metric.
        /// An empty sequence makes First() throw, and RunNtp catches it.
        /// </summary>
        private static NtpData TemporaryConvertNtpTestResultsToLegacyDataObject(ITestResults results)
        {
            NtpData iMapData = new NtpData();
            IReadOnlyDictionary<string, object> settings = results.MonitorResults.First().StepResults.First().OtherData;
            IReadOnlyDictionary<string, object> metrics = results.MonitorResults.First().StepResults.First().Metrics.First().MetricData;

            if (TemporaryGetResultData<string>(metrics, "common.results.host.name", out string value))
            {
                iMapData.Host = value;
            }

            if (TemporaryGetResultData<IPAddress>(metrics, "common.results.host.address", out IPAddress actualIpAddress))
            {
                iMapData.Address = actualIpAddress;
            }

            if (TemporaryGetResultData<ushort>(metrics, "common.results.host.address.port", out ushort actualPort))
            {
                iMapData.Port = actualPort;
            }

            // Values equal to TimeMetric.Invalid are not set
            var timeMetric = Agent.Domain.ValueTypes.Time.TimeMetric.Invalid;

            // One timeMetric local is reused for all four lookups. Each field is set only when the
            // key is present and the value differs from TimeMetric.Invalid, so missing or invalid
            // metrics leave the field unset.
            if (TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeMetric>(metrics, "cp-ntp.results.metrics.time.local-clock-offset", out timeMetric)
                && timeMetric != Agent.Domain.ValueTypes.Time.TimeMetric.Invalid)
            {
                // The clock fields are stored in seconds, unlike the millisecond timing fields
                // below.
                iMapData.LocalClockOffsetSec = timeMetric.ToSeconds();
            }

            if (TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeMetric>(metrics, "cp-ntp.results.metrics.time.root-delay", out timeMetric)
                && timeMetric != Agent.Domain.ValueTypes.Time.TimeMetric.Invalid)
            {
                iMapData.RootDelaySec = timeMetric.ToSeconds();
            }

            if (TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeMetric>(metrics, "cp-ntp.results.metrics.time.root-dispersion", out timeMetric)
                && timeMetric != Agent.Domain.ValueTypes.Time.TimeMetric.Invalid)
            {
                iMapData.RootDispersion = timeMetric.ToSeconds();
            }

            if (TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeMetric>(metrics, "cp-ntp.results.metrics.time.round-trip-delay", out timeMetric)
                && timeMetric != Agent.Domain.ValueTypes.Time.TimeMetric.Invalid)
            {
                iMapData.RoundTripDelaySec = timeMetric.ToSeconds();
            }

            // This timeframe is given from monitor start -> monitor end
            Agent.Domain.ValueTypes.Time.TimeFrame overallTimeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;

            // Here the step frame must be both present and valid. It supplies SpanMSec directly
            // and is also the fallback start of the connect interval.
            if (TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeFrame>(settings, "common.results.metrics.timeframe.step", out overallTimeFrame)
                && !overallTimeFrame.IsInvalid)
            {
                // Save first property as a general property
                ITimingProvider timingProvider = TemporaryManualContainerSingleton.Instance.TimingProvider;

                // The span is the length of the whole step frame, not a sum of phases as in the
                // IMAP converter.
                iMapData.SpanMSec = Common.BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(overallTimeFrame).ToSeconds().Value);

                // Next, save individual timings

                Agent.Domain.ValueTypes.Time.TimeFrame dnsTimeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;
                // The found flag is ignored. A missing key yields default(TimeFrame), which
                // overwrites the Invalid initializer.
                TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeFrame>(metrics, "common.results.metrics.timeframe.dns", out dnsTimeFrame);

                Agent.Domain.ValueTypes.Time.TimeFrame responseTimeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;
                TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeFrame>(metrics, "common.results.metrics.timeframe.receive", out responseTimeFrame);

                // From beginning of test to beginning of DNS
                Agent.Domain.ValueTypes.Time.Timestamp connectBeginTimePoint = overallTimeFrame.Begin;

                // From DNS to end
                if (!dnsTimeFrame.IsInvalid)
                {
                    // When a DNS frame exists, the connect interval starts where DNS ended instead
                    // of at the step's start.
                    connectBeginTimePoint = dnsTimeFrame.End;
                    iMapData.DnsTimeMSec = Common.BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(dnsTimeFrame).ToSeconds().Value);
                }

                // From connect to the response time
                if (!responseTimeFrame.IsInvalid)
                {
                    // ResponseTimeMSec covers the time from connectBeginTimePoint to the start of
                    // the receive frame, not the receive frame itself. For example, with the step
                    // beginning at 0 ms, DNS ending at 15 ms and receive starting at 40 ms, the
                    // result is about 25 ms; without a DNS frame it would be about 40 ms.
                    var connectTimeFrame = new Agent.Domain.ValueTypes.Time.TimeFrame(connectBeginTimePoint, responseTimeFrame.Begin);
                    iMapData.ResponseTimeMSec = Common.BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(connectTimeFrame).ToSeconds().Value);
                }
            }

            string errorCode = null;

            // The NTP code is read under the common.results.error-code key, not a cp-ntp key.
            if (TemporaryGetResultData<string>(metrics, "common.results.error-code", out errorCode))
            {
                // Codes not found in the table become OtherUnhandledFailure, so any present code
                // sets ErrorCode. A null code throws in TryGetValue, and RunNtp catches it.
                if (!TemporaryNtpErrorsTable.TryGetValue(errorCode, out AvailableNtpErrorCode errorCodeResult))
                {
                    errorCodeResult = AvailableNtpErrorCode.OtherUnhandledFailure;
                }

                iMapData.ErrorCode = errorCodeResult;
            }

            return iMapData;
        }

        /// <summary>
        /// Same rule as the IMAP helper: it returns whether the key exists, casts the stored object
        /// to T on a hit, and gives default(T) on a miss.
        /// </summary>
        public static bool TemporaryGetResultData<T>(IReadOnlyDictionary<string, object> dictionary, string key, out T value)
        {
            object val = default;
            bool result = dictionary.TryGetValue(key, out val);
            value = result ? (T) val : default;
            return result;
        }

        private static Uri TemporaryTestUrlToNtpMonitorCanonicalUrl(string url)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            if (url.Length == 0)
            {
                throw new ArgumentException("Parameter is empty string", nameof(url));
            }

            var urlWithoutPort = url;
            int port = 0;

            // If parsing fails, the raw input becomes the host. Any address that TryParse reports
            // takes precedence over urlWithoutPort.
            if (!UrlUtility.TryParse(ref urlWithoutPort, out IPAddress address, ref port))
            {
                urlWithoutPort = url;
            }

            // The builder starts empty, so the scheme, path and query of the test URL are dropped.
            // Only the host and a positive port carry over, under the cp-ntp scheme.
            var uriBuilder = new UriBuilder();

            uriBuilder.Scheme = "cp-ntp";
            uriBuilder.Host = address != null ? address.ToString() : urlWithoutPort;

            // A port of 0 means TryParse found none, and no port is set on the builder.
            if (port > 0)
            {
                uriBuilder.Port = port;
            }

            return uriBuilder.Uri;
        }

        private static ITestMonitorCapabilities TemporaryLegacyTestSettingsToNtpMonitorCapabilities(SyntheticNodeTest test)
        {
            return new NtpTestMonitorCapabilities(test);
        }

        // Maps known error codes to Hawk error code values
        // Prefix the error codes with the monitor shortname
        private static readonly IDictionary<string, AvailableNtpErrorCode> TemporaryNtpErrorsTable =
            new Dictionary<string, AvailableNtpErrorCode>
            {
                // Catchall for (either the server is not exist OR the DNS server is not responding)
                { "cp-ntp.results.error.dns-resolution-failure",             AvailableNtpErrorCode.FailedToConnectSocket },

                // DNS related errors
                { "cp-ntp.results.error.host-name-too-long",                 AvailableNtpErrorCode.CouldNotResolveHostName },
                { "cp-ntp.results.error.invalid-host-name",                  AvailableNtpErrorCode.CouldNotResolveHostName },

                // Not actually known by legacy
                { "cp-ntp.results.error.invalid-operating-mode",             AvailableNtpErrorCode.OtherUnhandledFailure },
                { "cp-ntp.results.error.kiss-of-death-code-received",        AvailableNtpErrorCode.OtherUnhandledFailure },

                // Internal errors
                { "cp-ntp.results.error.missing-host-name-or-address",       AvailableNtpErrorCode.CouldNotResolveHostName },

                { "cp-ntp.results.error.other-socket-failure",               AvailableNtpErrorCode.OtherNetworkError },

                { "cp-ntp.results.error.unknown-failure",                    AvailableNtpErrorCode.OtherUnhandledFailure },

                { "cp-ntp.results.error.unknown-internal-failure",           AvailableNtpErrorCode.OtherUnhandledFailure },
            };

        /// <summary>
        /// This adds no members; its constructor only forwards the legacy test to
        /// TestMonitorCapabilities.
        /// </summary>
        private class NtpTestMonitorCapabilities : TestMonitorCapabilities
        {
            public NtpTestMonitorCapabilities(SyntheticNodeTest test): base(test) { }
        }
    }
}
