/*
 * Runs an IMAP synthetic test through the agent's manual-mode test director and turns its result
 * into the legacy IMapData object. RunImap wraps the legacy test in a capabilities object and
 * builds a canonical Uri from its URL. It then dispatches the test on the shared
 * TemporaryManualContainerSingleton instance and passes the results to the converter. The
 * converter reads only the first monitor result, that result's first step and the step's first
 * metric. From these it copies host, address, port, message size, mapped error code, response text
 * and per-phase timings, looked up by string key. Any exception along that path is logged and
 * replaced by an IMapData that carries only OtherUnhandledFailure.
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

    /// <summary>
    /// Holds no mutable state of its own; each call works only through its arguments, the read-only
    /// error table and the shared singleton's test director and timing provider.
    /// </summary>
    public static class TemporaryImapImpl
    {
        /// <summary>
        /// The constructor of ImapTestMonitorCapabilities only forwards the test to the
        /// TestMonitorCapabilities base.
        /// </summary>
        private static ITestMonitorCapabilities TemporaryLegacyTestSettingToImapMonitorCapabilities(SyntheticNodeTest test)
        {
            return new ImapTestMonitorCapabilities(test);
        }

        /// <summary>
        /// A null test, a null or empty Url, a failed dispatch, or empty result collections in the
        /// converter all throw inside the try. Each of these ends in the catch, so the caller gets
        /// an IMapData rather than an exception from those steps.
        /// </summary>
        public static IMapData RunImap(Logger log, SyntheticNodeTest test)
        {
            // This starts as null and is always replaced, either by the converter in the try or by
            // the fallback object in the catch.
            IMapData iMapData = default;

            try
            {
                // Temporary legacy adapters from old input and output
                ITestMonitorCapabilities monitorTestSettings = TemporaryLegacyTestSettingToImapMonitorCapabilities(test);
                // This throws ArgumentNullException or ArgumentException for a null or empty URL,
                // before any test is dispatched.
                Uri canonicalUrl = TemporaryTestUrlToImapMonitorCanonicalUrl(test.Url);

                // For now, directly call the agent manual-mode test run director
                ITestResults testResults = TemporaryManualContainerSingleton.Instance.TestDirector.TemporaryDirectDispatchTest(canonicalUrl, monitorTestSettings);

                iMapData = TemporaryConvertImapTestResultsToLegacyDataObject(testResults);
            }
            catch (Exception exception)
            {
                // The log may be null; the null-conditional call then skips logging but still
                // builds the fallback result.
                log?.Exception(exception);
                // Only ErrorCode is set here, so host, address, port and all timings keep their
                // IMapData defaults.
                iMapData = new IMapData
                {
                    ErrorCode = AvailableIMapErrorCode.OtherUnhandledFailure
                };
            }

            return iMapData;
        }

        /// <summary>
        /// Each field is set only when its key is present, so a missing key leaves that field at
        /// its IMapData default. A value stored under a key with a different runtime type makes
        /// TemporaryGetResultData throw InvalidCastException, which RunImap catches.
        /// </summary>
        private static IMapData TemporaryConvertImapTestResultsToLegacyDataObject(ITestResults results)
        {
            IMapData iMapData = new IMapData();
            // Settings come from the step's OtherData and metrics from the first metric's
            // MetricData. First() throws InvalidOperationException if any of these sequences is
            // empty.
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

            // The cast to ushort unboxes, so the stored object must be a boxed ushort; a boxed int
            // here throws.
            if (TemporaryGetResultData<ushort>(metrics, "common.results.host.address.port", out ushort actualPort))
            {
                iMapData.Port = actualPort;
            }

            // Next save the other extra properties
            if (TemporaryGetResultData<int>(metrics, "cp-imap.results.message-size", out int actualMessageBytes))
            {
                iMapData.MessageSize = actualMessageBytes;
            }

            string errorCode = null;

            // A code that is present but missing from TemporaryErrorsTable leaves ErrorCode
            // unchanged. A null code makes the dictionary lookup throw ArgumentNullException,
            // which ends in RunImap's catch.
            if (TemporaryGetResultData<string>(metrics, "cp-imap.results.error-code", out errorCode))
            {
                AvailableIMapErrorCode errorCodeResult = AvailableIMapErrorCode.NoError;

                if (TemporaryErrorsTable.TryGetValue(errorCode, out errorCodeResult))
                {
                    iMapData.ErrorCode = errorCodeResult;
                }
            }

            string responseText = null;
            // The server's response text is kept as ServerData.
            if (TemporaryGetResultData<string>(metrics, "cp-imap.results.response-text", out responseText))
            {
                iMapData.ServerData = responseText;
            }

            // General metrics

            // This timeframe is given from monitor start -> monitor end
            Agent.Domain.ValueTypes.Time.TimeFrame overallTimeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;

            // The step time frame read from OtherData only gates this block, because its value is
            // not used afterwards. The per-phase timings and SpanMSec are therefore filled only
            // when that key exists.
            if (TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeFrame>(settings, "common.results.metrics.timeframe.step", out overallTimeFrame))
            {
                // Save first property as a general property
                ITimingProvider timingProvider = TemporaryManualContainerSingleton.Instance.TimingProvider;

                // Next, save individual timings

                Agent.Domain.ValueTypes.Time.TimeFrame dnsTimeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;
                // The found flag is ignored here. When the key is missing, the out parameter
                // receives default(TimeFrame), which replaces the Invalid initializer; the
                // IsInvalid checks below decide what is kept.
                TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeFrame>(metrics, "common.results.metrics.timeframe.dns", out dnsTimeFrame);

                Agent.Domain.ValueTypes.Time.TimeFrame connectTimeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;
                TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeFrame>(metrics, "cp-imap.results.connect-time", out connectTimeFrame);

                Agent.Domain.ValueTypes.Time.TimeFrame waitTimeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;
                TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeFrame>(metrics, "cp-imap.results.waiting-time", out waitTimeFrame);

                Agent.Domain.ValueTypes.Time.TimeFrame authenticateTimeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;
                TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeFrame>(metrics, "cp-imap.results.authentication-time", out authenticateTimeFrame);

                Agent.Domain.ValueTypes.Time.TimeFrame searchTimeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;
                TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeFrame>(metrics, "cp-imap.results.search-time", out searchTimeFrame);

                Agent.Domain.ValueTypes.Time.TimeFrame listTimeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;
                TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeFrame>(metrics, "cp-imap.results.list-time", out listTimeFrame);

                Agent.Domain.ValueTypes.Time.TimeFrame fetchTimeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;
                TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeFrame>(metrics, "cp-imap.results.fetch-time", out fetchTimeFrame);

                Agent.Domain.ValueTypes.Time.TimeFrame sendTimeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;
                TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeFrame>(metrics, "cp-imap.results.send-time", out sendTimeFrame);

                Agent.Domain.ValueTypes.Time.TimeFrame logOutTimeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;
                TemporaryGetResultData<Agent.Domain.ValueTypes.Time.TimeFrame>(metrics, "cp-imap.results.log-out-time", out logOutTimeFrame);

                if (!dnsTimeFrame.IsInvalid)
                {
                    // Each phase uses the same chain: the shared timing provider turns the frame
                    // into a TimeMetric, that is converted to seconds, and GetTimingMSec turns the
                    // seconds into the millisecond field.
                    iMapData.DnsTimeMSec = Common.BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(dnsTimeFrame).ToSeconds().Value);
                }

                if (!connectTimeFrame.IsInvalid)
                {
                    iMapData.ConnectTimeMSec = Common.BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(connectTimeFrame).ToSeconds().Value);
                }

                if (!waitTimeFrame.IsInvalid)
                {
                    iMapData.WaitTimeMSec = Common.BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(waitTimeFrame).ToSeconds().Value);
                }

                if (!authenticateTimeFrame.IsInvalid)
                {
                    iMapData.AuthenticationTimeMSec = Common.BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(authenticateTimeFrame).ToSeconds().Value);
                }

                if (!searchTimeFrame.IsInvalid)
                {
                    iMapData.SearchTimeMSec = Common.BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(searchTimeFrame).ToSeconds().Value);
                }

                if (!listTimeFrame.IsInvalid)
                {
                    iMapData.ListTimeMSec = Common.BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(listTimeFrame).ToSeconds().Value);
                }

                if (!fetchTimeFrame.IsInvalid)
                {
                    iMapData.FetchTimeMSec = Common.BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(fetchTimeFrame).ToSeconds().Value);
                }

                if (!sendTimeFrame.IsInvalid)
                {
                    iMapData.SendTimeMSec = Common.BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(sendTimeFrame).ToSeconds().Value);
                }

                if (!logOutTimeFrame.IsInvalid)
                {
                    iMapData.LogOutTimeMSec = Common.BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(logOutTimeFrame).ToSeconds().Value);
                }

                // This must run after all phase fields are assigned, because the span is summed
                // from their normalized values.
                iMapData.SpanMSec = CalculateImapSpanTimeMilliseconds(iMapData);
            }

            return iMapData;
        }

        /// <summary>
        /// Returns whether the key exists. On a hit the stored object is cast to T; for value types
        /// this is an unboxing cast, so the runtime type must match exactly. On a miss, value is
        /// default(T).
        /// </summary>
        public static bool TemporaryGetResultData<T>(IReadOnlyDictionary<string, object> dictionary, string key, out T value)
        {
            object val = default;
            bool result = dictionary.TryGetValue(key, out val);
            value = result ? (T) val : default;
            return result;
        }

        /// <summary>
        /// UrlUtility.TryParse may rewrite urlWithoutPort, report an address and set the port. When
        /// it fails, urlWithoutPort is reset to the full input so the host falls back to the raw
        /// string.
        /// </summary>
        private static Uri TemporaryTestUrlToImapMonitorCanonicalUrl(string url)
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

            if (!UrlUtility.TryParse(ref urlWithoutPort, out IPAddress address, ref port))
            {
                urlWithoutPort = url;
            }

            // The builder is seeded from the full url, so the scheme, path and port that
            // UriBuilder parses are kept and only the host is replaced. A url without a scheme
            // gets UriBuilder's default http scheme, and a string it cannot parse throws
            // UriFormatException.
            var uriBuilder = new UriBuilder(url);
            uriBuilder.Host = address != null ? address.ToString() : urlWithoutPort;

            // A port of 0 from TryParse means none was found, and the builder keeps the port it
            // parsed.
            if (port > 0)
            {
                uriBuilder.Port = port;
            }

            return uriBuilder.Uri;
        }

        /// <summary>
        /// This builds the same capabilities wrapper as the method above, from the same legacy
        /// test.
        /// </summary>
        private static ITestMonitorCapabilities TemporaryLegacyTestSettingsToImapMonitorCapabilities(SyntheticNodeTest test)
        {
            return new ImapTestMonitorCapabilities(test);
        }

        /// <summary>
        /// The nullable phases are coalesced to 0 with GetValueOrDefault, while DNS, connect, fetch
        /// and send are added as they are. For example, DNS 12, connect 30, no authentication,
        /// fetch 40 and every other phase 0 gives a span of 82.
        /// </summary>
        private static int CalculateImapSpanTimeMilliseconds(IMapData iMapData)
        {
            return iMapData.DnsTimeMSecNormalized + iMapData.ConnectTimeMSecNormalized + iMapData.AuthenticationTimeMSecNormalized.GetValueOrDefault() + iMapData.WaitTimeMSecNormalized.GetValueOrDefault()
                                                  + iMapData.SearchTimeMSecNormalized.GetValueOrDefault() + iMapData.ListTimeMSecNormalized.GetValueOrDefault() + iMapData.FetchTimeMSecNormalized + iMapData.SendTimeMSecNormalized
                                                  + iMapData.LogOutTimeMSecNormalized.GetValueOrDefault();
        }

        // Maps known error codes to Hawk error code values
        // Prefix the error codes with the monitor shortname
        private static readonly IDictionary<string, AvailableIMapErrorCode> TemporaryErrorsTable =
            new Dictionary<string, AvailableIMapErrorCode>
            {
                // Catchall for (either the server is not exist OR the DNS server is not responding)
                { "cp-imap.results.error.dns-resolution-failure",             AvailableIMapErrorCode.DnsResolutionFailure },

                // DNS related errors
                { "cp-imap.results.error.host-name-too-long",                 AvailableIMapErrorCode.CouldNotResolveHostName },
                { "cp-imap.results.error.invalid-host-name",                  AvailableIMapErrorCode.CouldNotResolveHostName },

                // Connecting :143 (or :993 SSL) impacted by whether service is running, a firewall is blocking, or a NAT entry is missing
                { "cp-imap.results.error.connection-failure", AvailableIMapErrorCode.FailedToConnectSocket },

                // Connection dropped by the server
                { "cp-imap.results.error.connection-reset-by-remote-host", AvailableIMapErrorCode.ConnectionResetByRemoteHost },

                // Authentication failed (most common reason would be typo in username/password)
                { "cp-imap.results.error.authentication-failure", AvailableIMapErrorCode.AuthenticationFailure },

                // Once connected and authenticated, trying an IMAP operation on the wire found that it was not supported
                { "cp-imap.results.error.fetch-failure", AvailableIMapErrorCode.ConnectedReceiveFailed },
                { "cp-imap.results.error.search-failure", AvailableIMapErrorCode.IncorrectProtocolCommand },

                // If the server did not accept the message we attempted to send
                { "cp-imap.results.error.send-email-failure", AvailableIMapErrorCode.LostConnectionAfterListCommand },

                // Mailbox or message not available
                { "cp-imap.results.error.mailbox-not-found", AvailableIMapErrorCode.NoMessages },
                { "cp-imap.results.error.message-not-found", AvailableIMapErrorCode.NoMessages },

                { "cp-imap.results.error.operation-not-supported", AvailableIMapErrorCode.ProtocolLevelError },

                { "cp-imap.results.error.operation-timeout-failure", AvailableIMapErrorCode.ConnectedPlainTextLoginFailed },

                { "cp-imap.results.error.unknown-failure", AvailableIMapErrorCode.OtherUnhandledFailure },
                { "cp-imap.results.error.unknown-internal-failure", AvailableIMapErrorCode.OtherUnhandledFailure },
            };

        /// <summary>
        /// This adds no members; its constructor only passes the legacy test to
        /// TestMonitorCapabilities.
        /// </summary>
        private class ImapTestMonitorCapabilities : TestMonitorCapabilities
        {
            public ImapTestMonitorCapabilities(SyntheticNodeTest test): base(test) { }
        }
    }
}
