/*
 * Turns the first metric record of an MQTT test step into an MqttData object holding the address,
 * URL name, DNS, connect, subscribe and publish durations in milliseconds, message sizes, a summed
 * span and a numeric error code. All durations go through the injected TimeFrameResolver.
 * Subscribe and publish durations are measured from the end of the previous phase rather than from
 * their own frames. Error keys are translated through a fixed table, and unmatched keys fall back
 * to the unknown-failure code. The span is computed only after all four duration fields are set,
 * so that step must stay after them.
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
    internal class MqttDataMetricConverter
    {
        /// <summary>
        /// Used by every Resolve call in Convert and set once in the constructor.
        /// </summary>
        protected TimeFrameResolver TimeFrameResolver { get; }

        /// <summary>
        /// Maps the string error keys found in the metric data to AvailableMqttErrorCode values.
        /// Both unknown-failure keys map to the same code, and keys missing from the table are
        /// handled in Convert.
        /// </summary>
        private readonly IDictionary<string, AvailableMqttErrorCode> TemporaryMqttErrorsTable = new Dictionary<string, AvailableMqttErrorCode>
        {
            ["common.results.error.dns-resolution-failure"] = AvailableMqttErrorCode.MqttDnsResolutionFailureError,
            ["common.results.error.invalid-host-name"] = AvailableMqttErrorCode.MqttUnContactableHostError,
            ["cp-mqtt.results.error.connection-failure"] = AvailableMqttErrorCode.MqttConnectionError,
            ["cp-mqtt.results.error.subscribe-failure"] = AvailableMqttErrorCode.MqttSubscribeError,
            ["cp-mqtt.results.error.subscribe-time-out"] = AvailableMqttErrorCode.MqttSubscribeTimedOutError,
            ["cp-mqtt.results.error.publish-failure"] = AvailableMqttErrorCode.MqttPublishError,
            ["common.results.error.unknown-failure"] = AvailableMqttErrorCode.MqttUnknownFailureError,
            ["common.results.error.unknown-internal-failure"] = AvailableMqttErrorCode.MqttUnknownFailureError
        };

        public MqttDataMetricConverter(TimeFrameResolver timeFrameResolver)
        {
            TimeFrameResolver = timeFrameResolver;
        }

        /// <summary>
        /// Returns null for null input and an empty MqttData when Metrics is null. Otherwise only
        /// the first metric record is read, and each field is filled only when its key is present
        /// with the expected type.
        /// </summary>
        public MqttData Convert(IStepResults stepResults)
        {
            if (stepResults == null)
            {
                return null;
            }

            var mqttData = new MqttData();

            if (stepResults.Metrics != null)
            {
                var metricData = stepResults.Metrics[0].MetricData;

                if (metricData.TryGetValue("common.results.host.address", out IPAddress value))
                    mqttData.Address = value;

                if (metricData.TryGetValue("common.results.waterfall.url", out Uri uri))
                    mqttData.Name = uri.ToString();

                if (metricData.TryGetValue("common.results.metrics.timeframe.dns", out TimeFrame dnsTimeFrame))
                    mqttData.DnsTimeMSec = TimeFrameResolver.Resolve(dnsTimeFrame);

                if (metricData.TryGetValue("common.results.metrics.timeframe.connect", out TimeFrame connectTimeFrame))
                    mqttData.ConnectTimeMSec = TimeFrameResolver.Resolve(connectTimeFrame);

                // Both anchors start invalid and take the connect end when a connect frame exists.
                // Subscribe then moves connectEnd forward, so publish is measured from the end of
                // subscribe instead.
                Timestamp connectEnd = Timestamp.Invalid;
                Timestamp publishBegin = Timestamp.Invalid;

                if (!connectTimeFrame.IsInvalid)
                {
                    connectEnd = connectTimeFrame.End;
                    publishBegin = connectTimeFrame.End;
                }

                if (metricData.TryGetValue("cp-mqtt.results.metrics.time.subscribe", out TimeFrame subscribeTimeFrame)
                    && subscribeTimeFrame != TimeFrame.Invalid)
                {
                    connectEnd = subscribeTimeFrame.End;
                    // Subscribe time runs from the end of connect, not from the subscribe frame's
                    // own start. For example, if connect ends at 100 ms and subscribe ends at 160
                    // ms, the result is 60 ms.
                    mqttData.SubscribeTimeMSec = TimeFrameResolver.Resolve(new TimeFrame(publishBegin, subscribeTimeFrame.End));
                }

                // Publish time runs from connectEnd, which is the subscribe end when a subscribe
                // frame exists. For example, if subscribe ends at 160 ms and publish ends at 200
                // ms, the result is 40 ms. Without a subscribe frame it is measured from the
                // connect end.
                if (metricData.TryGetValue("cp-mqtt.results.metrics.time.publish", out TimeFrame publishTimeFrame)
                    && publishTimeFrame != TimeFrame.Invalid)
                    mqttData.PublishTimeMSec = TimeFrameResolver.Resolve(new TimeFrame(connectEnd, publishTimeFrame.End));

                if (metricData.TryGetValue("cp-mqtt.results.metric.size.publish.message", out int publishSize))
                    mqttData.PublishSize = publishSize;

                if (metricData.TryGetValue("cp-mqtt.results.metric.size.subscribe.message", out int subscribeSize))
                    mqttData.SubscribeSize = subscribeSize;

                // Needs the DNS, connect, publish and subscribe fields to be filled first, because
                // the span is built from their normalized values.
                mqttData.SpanMSec = CalculateMqttSpanTimeMilliseconds(mqttData);

                if (metricData.TryGetValue("cp-mqtt.results.error-code", out string errorCode))
                {
                    // Any key not in the table falls back to the unknown-failure code, so a
                    // reported error always sets ErrorCode.
                    if (!TemporaryMqttErrorsTable.TryGetValue(errorCode, out AvailableMqttErrorCode availableErrorCode))
                        availableErrorCode = AvailableMqttErrorCode.MqttUnknownFailureError;

                    mqttData.ErrorCode = (int)availableErrorCode;
                }
            }

            return mqttData;
        }


        /// <summary>
        /// Adds the normalized DNS, connect, publish and subscribe times and counts a missing value
        /// as 0. For example, 10 + 30 + 40 + 60 gives a span of 140 ms.
        /// </summary>
        private int CalculateMqttSpanTimeMilliseconds(MqttData mqttData)
        {
            int spanTimeMilliseconds = mqttData.DnsTimeMSecNormalized.GetValueOrDefault();
            spanTimeMilliseconds += mqttData.ConnectTimeMSecNormalized.GetValueOrDefault();
            spanTimeMilliseconds += mqttData.PublishTimeMSecNormalized.GetValueOrDefault();
            spanTimeMilliseconds += mqttData.SubscribeTimeMSecNormalized.GetValueOrDefault();
            return spanTimeMilliseconds;
        }
    }
}
