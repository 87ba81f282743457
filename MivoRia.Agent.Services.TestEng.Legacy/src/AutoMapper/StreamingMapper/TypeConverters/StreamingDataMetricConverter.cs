/*
 * Builds a StreamingData record from one step's results by reading loosely typed values out of two
 * dictionaries: the step's OtherData, and the MetricData of one metric chosen by
 * GetRootMetricData. Convert resolves the stream URL first, because that URL decides which metric
 * is chosen. It then fills each field from a streaming key, with a common key or the chosen metric
 * as fallback. The Try helpers share one contract: they return false when the dictionary is null,
 * the key is missing, the value is null or it cannot be read as the wanted type, so a field is
 * assigned only when a value was found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.StreamingMapper.TypeConverters
{
    internal class StreamingDataMetricConverter
    {
        private const string StreamingResultsPrefix = "streaming.results.";

        /// <summary>
        /// Keys looked up in the step's OtherData; where a common key also exists, the streaming
        /// one is tried first.
        /// </summary>
        private const string StreamingResultsUrl = "streaming.results.url";
        private const string StreamingResultsMetaData = StreamingResultsPrefix + "meta-data";
        private const string StreamingResultsErrorCode = "streaming.results.error-code";
        private const string StreamingResultsHostAddress = "streaming.results.host.address";
        private const string StreamingResultsDnsTimeMSec = "streaming.results.metrics.time.dns.ms";
        private const string StreamingResultsWaitTimeMSec = "streaming.results.metrics.time.wait.ms";
        private const string StreamingResultsPlayTimeMSec = "streaming.results.metrics.time.play.ms";
        private const string StreamingResultsBufferingCounter = "streaming.results.buffering.counter.number";
        private const string StreamingResultsBufferingInitialTimeMSec = "streaming.results.metrics.time.buffering-initial.ms";
        private const string StreamingResultsBufferingTotalTimeMSec = "streaming.results.metrics.time.buffering-total.ms";

        private const string CommonResultsMetricsPrefix = "common.results.metrics.";
        /// <summary>
        /// Keys looked up in the MetricData chosen by GetRootMetricData, not in the step's
        /// OtherData.
        /// </summary>
        private const string CommonResultsMetricsDnsMSec = "common.results.metrics.dns.ms";
        private const string CommonResultsMetricsConnectMSec = "common.results.metrics.connect.ms";
        private const string CommonResultsMetricsSslMSec = "common.results.metrics.ssl.ms";
        private const string CommonResultsMetricsSendMSec = "common.results.metrics.send.ms";
        private const string CommonResultsMetricsWaitMSec = "common.results.metrics.wait.ms";
        private const string CommonResultsMetricsReceiveMSec = "common.results.metrics.receive.ms";

        public StreamingData Convert(IStepResults stepResults)
        {
            // A null step, or one without OtherData, still yields a new empty StreamingData, so
            // callers never receive null.
            if (stepResults?.OtherData == null)
                return new StreamingData();

            var data = new StreamingData();
            var stepData = stepResults.OtherData;

            // The URL is resolved before anything else because GetRootMetricData uses it to choose
            // the metric, and it also becomes the record's Name. A blank URL counts as absent,
            // since TryGetString rejects whitespace.
            string streamingUrl = null;
            if (TryGetString(stepData, StreamingResultsUrl, out var urlFromStepData) ||
                TryGetString(stepData, "common.results.waterfall.url", out urlFromStepData))
            {
                streamingUrl = urlFromStepData;
                data.Name = urlFromStepData;
            }

            var rootMetricData = GetRootMetricData(stepResults, streamingUrl);

            if (TryGetString(stepData, StreamingResultsMetaData, out var metaData))
                data.MetaData = metaData;

            // Either key may hold an int, a numeric string or the enum itself, all handled by
            // TryGetInt; the result is narrowed through byte before becoming the enum.
            if (TryGetInt(stepData, StreamingResultsErrorCode, out var sErrorCode) ||
                TryGetInt(stepData, "common.results.error-code", out sErrorCode))
            {
                data.ErrorCode = (Hawk.Common.Interfaces.DataObjects.AvailableStreamingErrorCode)(byte)sErrorCode;
            }

            if (TryGetIpAddress(stepData, StreamingResultsHostAddress, out var ipAddress) ||
                TryGetIpAddress(stepData, "common.results.host.address", out ipAddress))
            {
                data.Address = ipAddress;
            }

            // DNS time alone has a second fallback: when the step has no streaming DNS key, it is
            // taken from the chosen metric's common DNS key.
            if (TryGetInt(stepData, StreamingResultsDnsTimeMSec, out var dnsTime))
                data.DnsTimeMSec = dnsTime;
            else if (TryGetInt(rootMetricData, CommonResultsMetricsDnsMSec, out dnsTime))
                data.DnsTimeMSec = dnsTime;

            if (TryGetInt(stepData, StreamingResultsWaitTimeMSec, out var waitTime))
                data.StreamingWaitTimeMSec = waitTime;
            if (TryGetInt(stepData, StreamingResultsPlayTimeMSec, out var playTime))
                data.StreamingPlayTimeMSec = playTime;
            // Clamped to the byte range before the cast, so 300 becomes 255 and -4 becomes 0.
            if (TryGetInt(stepData, StreamingResultsBufferingCounter, out var bufferingCounter))
                data.BufferingCounter = (byte)Math.Max(0, Math.Min(255, bufferingCounter));
            if (TryGetInt(stepData, StreamingResultsBufferingInitialTimeMSec, out var initialTime))
                data.BufferingInitialTimeMSec = initialTime;
            if (TryGetInt(stepData, StreamingResultsBufferingTotalTimeMSec, out var totalTime))
                data.BufferingTotalTimeMSec = totalTime;

            // Each common HTTP timing is read separately, so one missing value does not stop the
            // others from being used.
            var hasConnectTime = TryGetInt(rootMetricData, CommonResultsMetricsConnectMSec, out var connectTimeMSec);
            var hasSslTime = TryGetInt(rootMetricData, CommonResultsMetricsSslMSec, out var sslTimeMSec);
            var hasSendTime = TryGetInt(rootMetricData, CommonResultsMetricsSendMSec, out var sendTimeMSec);
            var hasWaitTime = TryGetInt(rootMetricData, CommonResultsMetricsWaitMSec, out var httpWaitTimeMSec);
            var hasReceiveTime = TryGetInt(rootMetricData, CommonResultsMetricsReceiveMSec, out var receiveTimeMSec);
            var hasContentBytes = TryGetContentBytes(rootMetricData, out var contentBytes);

            // HttpTimings is created only when at least one of the six values was found; otherwise
            // it stays unset. Absent values are stored as 0, so a metric with only connect time 12
            // gives ConnectTimeMSec 12 and every other timing 0.
            if (hasConnectTime || hasSslTime || hasSendTime || hasWaitTime || hasReceiveTime || hasContentBytes)
            {
                data.HttpTimings = new StreamingDataHttpTimings
                {
                    ConnectTimeMSec = hasConnectTime ? connectTimeMSec : 0,
                    ContentBytes = hasContentBytes ? contentBytes : 0,
                    SslTimeMSec = hasSslTime ? sslTimeMSec : 0,
                    SendTimeMSec = hasSendTime ? sendTimeMSec : 0,
                    WaitTimeMSec = hasWaitTime ? httpWaitTimeMSec : 0,
                    ReceiveTimeMSec = hasReceiveTime ? receiveTimeMSec : 0
                };
            }

            return data;
        }

        /// <summary>
        /// Returns null when there are no metrics. With a non-blank URL it returns the first metric
        /// whose common waterfall URL equals it, ignoring case; if none matches, or the URL is
        /// blank, it falls back to the first metric, whose MetricData may itself be null.
        /// </summary>
        private static IReadOnlyDictionary<string, object> GetRootMetricData(IStepResults stepResults, string streamingUrl)
        {
            if (stepResults?.Metrics == null || stepResults.Metrics.Count == 0)
                return null;

            if (!string.IsNullOrWhiteSpace(streamingUrl))
            {
                foreach (var metric in stepResults.Metrics)
                {
                    var metricData = metric?.MetricData;
                    if (metricData == null)
                        continue;

                    if (!metricData.TryGetValue("common.results.waterfall.url", out var metricUrlObj) || metricUrlObj == null)
                        continue;

                    // Uri values are turned into text the same way TryGetString does, so both
                    // sides of the comparison are built alike.
                    var metricUrl = metricUrlObj is Uri uri ? uri.ToString() : metricUrlObj.ToString();
                    if (string.Equals(metricUrl, streamingUrl, StringComparison.OrdinalIgnoreCase))
                        return metricData;
                }
            }

            return stepResults.Metrics[0]?.MetricData;
        }

        /// <summary>
        /// Prefers the compressed length and falls back to the uncompressed one; zero or negative
        /// values count as missing, so compressed 0 with uncompressed 5120 yields 5120, and both 0
        /// yields false.
        /// </summary>
        private static bool TryGetContentBytes(IReadOnlyDictionary<string, object> metricData, out int contentBytes)
        {
            if (TryGetInt(metricData, "common.results.waterfall.content-byte-len-compressed.number", out contentBytes) && contentBytes > 0)
            {
                return true;
            }

            if (TryGetInt(metricData, "common.results.waterfall.content-byte-len-uncompressed.number", out contentBytes) && contentBytes > 0)
            {
                return true;
            }

            contentBytes = 0;
            return false;
        }

        private static bool TryGetString(IReadOnlyDictionary<string, object> data, string key, out string value)
        {
            value = null;
            if (data == null)
                return false;

            if (!data.TryGetValue(key, out var rawValue) || rawValue == null)
                return false;

            // A whitespace-only value is still written to the out parameter, but the method
            // returns false, so callers act only on true.
            value = rawValue is Uri uri ? uri.ToString() : rawValue.ToString();
            return !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Accepts integer and floating types, numeric text or the streaming error enum and brings
        /// it to int; fractional values are rounded with midpoints away from zero, so 2.5 gives 3
        /// and -2.5 gives -3.
        /// </summary>
        private static bool TryGetInt(IReadOnlyDictionary<string, object> data, string key, out int value)
        {
            value = 0;
            if (data == null)
                return false;

            if (!data.TryGetValue(key, out var rawValue) || rawValue == null)
                return false;

            switch (rawValue)
            {
                case int intValue:
                    value = intValue;
                    return true;
                case byte byteValue:
                    value = byteValue;
                    return true;
                case short shortValue:
                    value = shortValue;
                    return true;
                case ushort ushortValue:
                    value = ushortValue;
                    return true;
                // long and uint are accepted only when they fit in int; larger values return false
                // with value 0.
                case long longValue when longValue >= int.MinValue && longValue <= int.MaxValue:
                    value = (int)longValue;
                    return true;
                case long longValue:
                    return false;
                case uint uintValue when uintValue <= int.MaxValue:
                    value = (int)uintValue;
                    return true;
                case uint uintValue:
                    return false;
                case decimal decimalValue:
                    value = (int)Math.Round(decimalValue, MidpointRounding.AwayFromZero);
                    return true;
                case float floatValue:
                    value = (int)Math.Round(floatValue, MidpointRounding.AwayFromZero);
                    return true;
                case double doubleValue:
                    value = (int)Math.Round(doubleValue, MidpointRounding.AwayFromZero);
                    return true;
                case Hawk.Common.Interfaces.DataObjects.AvailableStreamingErrorCode enumValue:
                    value = (int)enumValue;
                    return true;
                case string sValue:
                    // Whole-number text is parsed first; text that parse rejects, such as
                    // "1,234.5" or "1e3", is retried as an invariant-culture double and rounded,
                    // giving 1235 and 1000.
                    if (int.TryParse(sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedInt))
                    {
                        value = parsedInt;
                        return true;
                    }

                    if (double.TryParse(
                        sValue,
                        NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
                        CultureInfo.InvariantCulture,
                        out var parsedDouble))
                    {
                        value = (int)Math.Round(parsedDouble, MidpointRounding.AwayFromZero);
                        return true;
                    }

                    return false;
                default:
                    // Any other type is formatted to text and parsed as a floating-point number;
                    // on failure value stays 0 and the method returns false.
                    if (double.TryParse($"{rawValue}", NumberStyles.Float, CultureInfo.InvariantCulture, out var dynamicDouble))
                    {
                        value = (int)Math.Round(dynamicDouble, MidpointRounding.AwayFromZero);
                        return true;
                    }

                    return false;
            }
        }

        private static bool TryGetIpAddress(IReadOnlyDictionary<string, object> data, string key, out IPAddress address)
        {
            address = null;
            if (data == null)
                return false;

            if (!data.TryGetValue(key, out var rawValue) || rawValue == null)
                return false;

            // An IPAddress instance is returned as is; anything else is parsed from its text form,
            // and IPAddress.TryParse leaves the out value null on failure.
            if (rawValue is IPAddress ipAddress)
            {
                address = ipAddress;
                return true;
            }

            return IPAddress.TryParse(rawValue.ToString(), out address);
        }
    }
}
