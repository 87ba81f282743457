/*
 * Runs an MQTT synthetic test through the shared test director and turns its results into the
 * MqttData record the back end consumes. RunMqtt builds the monitor capabilities and a canonical
 * URL from the test, dispatches them through TemporaryManualContainerSingleton, and replaces any
 * exception with an error-only MqttData. The converter reads only the first metric of the first
 * step of the first monitor. It re-anchors the DNS, connect, subscribe and publish frames so each
 * phase starts where the previous one ended, then sums them into a span. Result error strings are
 * mapped through a static table, and unrecognised codes become OtherSocketFailure.
 */
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace MivoRia.Hawk.Synthetic.Library
{
    public static class TemporaryMqttImpl
    {
        /// <summary>
        /// Does not return null: success yields the converted data, and failure yields a fresh
        /// MqttData carrying only an error code. A UriFormatException becomes DnsResolutionFailure;
        /// TestUrlToMonitorCanonicalUrl throws one for a port above 65535. Everything else becomes
        /// OtherSocketFailure, including the ArgumentException for a null or empty Url and
        /// InvalidOperationException from empty result lists. log may be null.
        /// </summary>
        public static MqttData RunMqtt(Logger log, SyntheticNodeTest test)
        {
            MqttData mqttData = null;

            try
            {
                var capabilities = TemporaryLegacyTestSettingsToMqttMonitorCapabilities(test);
                var urlCp = TestUrlToMonitorCanonicalUrl(test.Url);

                // Dispatch uses the process-wide container instance, the same one whose
                // TimingProvider the converter reads later.
                var results = TemporaryManualContainerSingleton.Instance.TestDirector.TemporaryDirectDispatchTest(urlCp, capabilities);
                mqttData = ConvertMonitorTestResultsToLegacyDataObject(results);
            }
            catch (UriFormatException ex)
            {
                log?.Exception(ex);
                mqttData = new MqttData()
                {
                    ErrorCode = (int) AvailableMqttErrorCode.DnsResolutionFailure
                };
            }
            catch (Exception ex)
            {
                log?.Exception(ex);
                mqttData = new MqttData()
                {
                    ErrorCode = (int) AvailableMqttErrorCode.OtherSocketFailure
                };
            }

            return mqttData;
        }

        static MqttData ConvertMonitorTestResultsToLegacyDataObject(ITestResults results)
        {
            var mqttData = new MqttData();

            // First() throws InvalidOperationException when the monitor, step or metric list is
            // empty, and RunMqtt reports that as OtherSocketFailure. The step time frame comes
            // from the step's OtherData; every other value comes from the first metric's
            // MetricData.
            var stepData = results.MonitorResults.First().StepResults.First().OtherData;
            var metricData = results.MonitorResults.First().StepResults.First().Metrics.First().MetricData;
            IPAddress address;

            if (GetResultData(metricData, "common.results.host.address", out address))
                mqttData.Address = address;

            var timeFrame = TimeFrame.Invalid;
            // Name, phase times, sizes and span are filled only when a valid step frame exists;
            // otherwise the result carries at most the address and an error code.
            if (GetResultData(stepData, "common.results.metrics.timeframe.step", out timeFrame)
                && !timeFrame.IsInvalid)
            {
                Uri uri;
                if (GetResultData(metricData, "common.results.waterfall.url", out uri))
                    if (uri != null)
                        mqttData.Name = uri.ToString();

                var timingProvider = TemporaryManualContainerSingleton.Instance.TimingProvider;
                var timeFrameDns = TimeFrame.Invalid;
                var timeFrameConnect = TimeFrame.Invalid;

                var timeFramePublish = TimeFrame.Invalid;
                var timeFrameSubscribe = TimeFrame.Invalid;

                int? publishSize = null;
                int? subscribeSize = null;

                GetResultData(metricData, "common.results.metrics.timeframe.dns", out timeFrameDns);
                GetResultData(metricData, "common.results.metrics.timeframe.connect", out timeFrameConnect);
                GetResultData(metricData, "cp-mqtt.results.metrics.time.publish", out timeFramePublish);
                GetResultData(metricData, "cp-mqtt.results.metrics.time.subscribe", out timeFrameSubscribe);

                // DnsBegin is where the connect phase is taken to start: the step begin, moved to
                // the DNS end when a DNS frame is present.
                Timestamp DnsBegin = timeFrame.Begin;
                if (!timeFrameDns.IsInvalid)
                {
                    mqttData.DnsTimeMSec = BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(timeFrameDns).ToSeconds().Value);
                    DnsBegin = timeFrameDns.End;
                }

                Timestamp connectEnd = Timestamp.Invalid;
                Timestamp ConnectBegin = Timestamp.Invalid;
                if (!timeFrameConnect.IsInvalid)
                {
                    // Connect is stretched back to DnsBegin, so any gap after DNS counts as
                    // connecting. Example: the step starts at 0 ms, DNS runs 0–20 and connect runs
                    // 25–60; the reported frame is 20–60, which is 40 ms.
                    timeFrameConnect = new TimeFrame(DnsBegin, timeFrameConnect.End);

                    mqttData.ConnectTimeMSec = BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(timeFrameConnect).ToSeconds().Value);

                    connectEnd = timeFrameConnect.End;
                    // ConnectBegin marks where subscribe starts, not where connecting started.
                    ConnectBegin = timeFrameConnect.End;
                }

                // Publish starts at the subscribe end, or at the connect end when no subscribe
                // frame was reported.
                Timestamp subscribeEnd = connectEnd;

                if (timeFrameSubscribe != TimeFrame.Invalid)
                {
                    subscribeEnd = timeFrameSubscribe.End;
                    // subscribeEnd is taken from the raw frame before re-anchoring. Continuing the
                    // example, subscribe recorded at 62–90 becomes 60–90, which is 30 ms, and
                    // publish then starts at 90.
                    timeFrameSubscribe = new TimeFrame(ConnectBegin, timeFrameSubscribe.End);

                    mqttData.SubscribeTimeMSec = BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(timeFrameSubscribe).ToSeconds().Value);
                }

                if (!timeFramePublish.IsInvalid)
                {
                    // Continuing the example, publish recorded at 91–100 becomes 90–100, which is
                    // 10 ms. The phases 20 + 40 + 30 + 10 add up to the 100 ms from step start to
                    // publish end.
                    timeFramePublish = new TimeFrame(subscribeEnd, timeFramePublish.End);

                    mqttData.PublishTimeMSec = BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(timeFramePublish).ToSeconds().Value);
                }

                GetResultData(metricData, "cp-mqtt.results.metric.size.publish.message", out publishSize);
                GetResultData(metricData, "cp-mqtt.results.metric.size.subscribe.message", out subscribeSize);

                if (publishSize.HasValue)
                    mqttData.PublishSize = publishSize;
                if (subscribeSize.HasValue)
                    mqttData.SubscribeSize = subscribeSize;

                // Runs after every phase field is set; a phase that was never reported counts as 0
                // in the sum.
                mqttData.SpanMSec = CalculateMqttSpanTimeMilliseconds(mqttData);
            }

            string errorCode = null;
            // Read whether or not timing was processed, so a run without a valid step frame still
            // reports its error.
            if (GetResultData(metricData, "cp-mqtt.results.error-code", out errorCode))
            {
                AvailableMqttErrorCode availableMqttErrorCode;
                // The lookup is exact and case-sensitive; any code missing from the table falls
                // back to OtherSocketFailure.
                if (!TemporaryMqttErrorsTable.TryGetValue(errorCode, out availableMqttErrorCode))
                {
                    availableMqttErrorCode = AvailableMqttErrorCode.OtherSocketFailure;
                }

                mqttData.ErrorCode = (int) availableMqttErrorCode;
            }
            
            return mqttData;
        }

        private static int NormalizeTiming(TimeFrame timing, MivoRia.Agent.Monitor.Sdk.Interfaces.ITimingProvider timingProvider)
        {
            var metric = timingProvider.ToTimeMetric(timing);
            return BaseWaterfallMetric.GetTimingMSec(metric.ToSeconds().Value);
        }

        /// <summary>
        /// Returns false and assigns default(T) when the key is absent. When the key is present,
        /// the stored object is cast to T, which throws InvalidCastException if the stored type
        /// differs.
        /// </summary>
        public static bool GetResultData<T>(IReadOnlyDictionary<string, object> dictionary, string key, out T value)
        {
            object outputObject = null;
            var result =  dictionary.TryGetValue(key, out outputObject);
            value = (result == true) ? (T)outputObject : default(T);
            return result;
        }

        /// <summary>
        /// Converts current URL storable concept to canonical URL for monitoring framework.
        /// </summary>
        /// <param name="urlStr"></param>
        /// <returns>The canonical URL.</returns>
        /// <exception cref="ArgumentNullException">if the <paramref name="urlStr"/> is null.</exception>
        /// <exception cref="UriFormatException">if not a well-formed URI.</exception>
        static Uri TestUrlToMonitorCanonicalUrl(string urlStr)
{
            if (urlStr == null) throw new ArgumentNullException(nameof(urlStr));
            if (string.IsNullOrEmpty(urlStr)) throw new ArgumentException("parameter cannot be empty string", nameof(urlStr));
            // cp-mqtt is kept unless "://" appears after the first character and the whole input
            // parses as a well-formed absolute URI with a scheme. In that case the input's own
            // scheme is used.
            var protocol = "cp-mqtt";

            try
            {
                Uri uri = null;
                if (urlStr.IndexOf("://") > 0 && Uri.TryCreate(urlStr, UriKind.Absolute, out uri) && uri.IsWellFormedOriginalString() && !String.IsNullOrEmpty(uri.Scheme))
                {
                    protocol = uri.Scheme;
                }
            }
            catch { /* do nothing */ }

            // hostStr is passed by ref and may be rewritten by UrlUtility.TryParse; on failure it
            // is reset to the raw input, so the whole string becomes the host.
            string hostStr = urlStr;
            IPAddress address;
            int port = 0;
            if (!UrlUtility.TryParse(ref hostStr, out address, ref port))
            {
                hostStr = urlStr;
            }

            var uriBuilder = new UriBuilder();
            uriBuilder.Scheme = protocol;
            // A parsed IP address takes precedence over the host string.
            uriBuilder.Host = address != null ? address.ToString() : hostStr;
            // Port 0, meaning none was parsed, leaves UriBuilder's default port. Values above
            // 65535 raise UriFormatException, which RunMqtt reports as DnsResolutionFailure.
            if (port > 0)
            {
                if (port > 65535)
                {
                    throw new UriFormatException("Invalid port value in URL: " + urlStr);
                }

                uriBuilder.Port = port;
            }

            return uriBuilder.Uri;
        }

        static MivoRia.Agent.Monitor.Sdk.Interfaces.ITestMonitorCapabilities TemporaryLegacyTestSettingsToMqttMonitorCapabilities(SyntheticNodeTest test)
        {
            return new MqttTestMonitorCapabilities(test);
        }

        private static int CalculateMqttSpanTimeMilliseconds(MqttData mqttData)
        {
            return
                (mqttData.DnsTimeMSecNormalized ?? 0) +
                (mqttData.ConnectTimeMSecNormalized ?? 0) +
                (mqttData.PublishTimeMSecNormalized ?? 0) +
                (mqttData.SubscribeTimeMSecNormalized ?? 0);
        }

        class MqttTestMonitorCapabilities : TestMonitorCapabilities
        {
            public MqttTestMonitorCapabilities(SyntheticNodeTest test)
                :
                base(test)
            {
                _capabilities["cp-mqtt.client-identifier"] = new MivoRia.Agent.Monitor.Domain.DataTypes.ClientIdentifier(test.AdditionalConfigurationData);
                // The plug-in reads its subscribe and publish requests as text under this name: the test's post
                // data, or else the requests its topics name.
                var requests = !string.IsNullOrEmpty(test.RequestPostData) ? test.RequestPostData
                    : MivoRia.Agent.Monitor.Hosting.Internal.Capabilities.TestMonitorCapabilities.MqttRequests(test.SubscribeTopic, test.PublishTopic, test.PublishMessage);
                // When both the post data and the topic-built requests are empty, no
                // request-post-data capability is set at all.
                if (requests.Length > 0)
                    _capabilities["common.test.request-post-data"] = new MivoRia.Agent.Monitor.Domain.DataTypes.RequestPostData(requests);
            }
        }

        /// <summary>
        /// Keyed by exact result-code strings. Both unknown-failure codes map to
        /// OtherSocketFailure, the same value used for codes not listed here.
        /// </summary>
        private static readonly IDictionary<string, AvailableMqttErrorCode> TemporaryMqttErrorsTable =
            new Dictionary<string, AvailableMqttErrorCode>() {
                { "common.results.error.dns-resolution-failure", AvailableMqttErrorCode.DnsResolutionFailure },
                { "common.results.error.invalid-host-name", AvailableMqttErrorCode.InvalidHostNameFormat },
                { "cp-mqtt.results.error.connection-failure", AvailableMqttErrorCode.Connection },
                { "cp-mqtt.results.error.subscribe-failure", AvailableMqttErrorCode.SubscribeFailure },
                { "cp-mqtt.results.error.subscribe-time-out", AvailableMqttErrorCode.SubscribeTimeout },
                { "cp-mqtt.results.error.publish-failure", AvailableMqttErrorCode.PublishFailure },
                { "common.results.error.unknown-failure", AvailableMqttErrorCode.OtherSocketFailure },
                { "common.results.error.unknown-internal-failure", AvailableMqttErrorCode.OtherSocketFailure }
            };
    }
}
