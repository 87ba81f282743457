/*
 * Turns MQTT test step results into backend data through two independent classes. MqttDataProfile
 * registers an AutoMapper map from IStepResults to SyntheticNodeMqttTestResultsData whose
 * destination is built through its constructor with true. MqttDataMetricConverter reads the first
 * metrics entry of an IStepResults and fills an MqttData with the host address, the URL, DNS and
 * connect times, subscribe and publish durations chained from the end of connect, message sizes, a
 * summed span and a mapped error code. Its only state is the injected TimeFrameResolver and its
 * error table, neither reassigned after construction.
 */
using AutoMapper;

using System.Linq.Expressions;

using MivoRia.Agent.Domain.ValueTypes;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

using System;
using System.Collections.Generic;

using MqttData = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.MqttData;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
	public class MqttDataProfile : Profile
	{
		/// <summary>
		/// Gets the name of the profile.
		/// </summary>
		/// <value>
		/// The name of the profile.
		/// </value>
		public override string ProfileName
		{
			get { return "MqttDataProfile"; }
		}

		/// <summary>
		/// ConstructUsing makes AutoMapper create each destination through the constructor taking
		/// true instead of a parameterless one, then map members onto that instance.
		/// </summary>
		public MqttDataProfile()
		{
			IMappingExpression<IStepResults, SyntheticNodeMqttTestResultsData> mappingExpression;
			mappingExpression = CreateMap<IStepResults, SyntheticNodeMqttTestResultsData>();
			mappingExpression.ConstructUsing((_) => new SyntheticNodeMqttTestResultsData(true));
		}
	}

	internal class MqttDataMetricConverter
	{
		/// <summary>
		/// Translates agent error strings into MQTT error codes; both unknown-failure keys give
		/// Generic, and Convert also turns any unlisted string into Generic.
		/// </summary>
		private readonly IDictionary<string, AvailableMqttErrorCode> TemporaryMqttErrorsTable = new Dictionary<string, AvailableMqttErrorCode>
		{
		    {"common.results.error.dns-resolution-failure", AvailableMqttErrorCode.DnsResolutionFailure},
		    {"common.results.error.invalid-host-name", AvailableMqttErrorCode.SyntheicNodeJobInvalidUrl},

		    {"cp-mqtt.results.error.connection-failure", AvailableMqttErrorCode.ConnectionRefused},
		    {"cp-mqtt.results.error.subscribe-failure", AvailableMqttErrorCode.SubscribeRefused},
		    {"cp-mqtt.results.error.subscribe-time-out", AvailableMqttErrorCode.SubscribeReceiveTimeout},
		    {"cp-mqtt.results.error.publish-failure", AvailableMqttErrorCode.PublishRefused},

		    {"common.results.error.unknown-failure", AvailableMqttErrorCode.Generic},
		    {"common.results.error.unknown-internal-failure", AvailableMqttErrorCode.Generic},
        };

		protected TimeFrameResolver TimeFrameResolver
		{

			get;
		}

		public MqttDataMetricConverter(TimeFrameResolver timeFrameResolver)
		{
			this.TimeFrameResolver = timeFrameResolver;
		}

		/// <summary>
		/// Returns null for null input and an MqttData with nothing set when Metrics is null;
		/// otherwise only Metrics[0] is read, and any field whose key is missing keeps its default.
		/// </summary>
		public MqttData Convert(IStepResults stepResults)
		{
			if (stepResults == null)
			{
				return null;
			}

			var result = new MqttData();
			if (stepResults.Metrics != null)
			{
				var metricData = stepResults.Metrics[0].MetricData;

				if (metricData.TryGetValue("common.results.host.address", out System.Net.IPAddress address))
				{
					result.Address = address;
				}

				if (metricData.TryGetValue("common.results.waterfall.url", out Uri uri))
				{
					result.Name = uri.ToString();
				}

				if (metricData.TryGetValue("common.results.metrics.timeframe.dns", out TimeFrame dnsTimeFrame))
				{
					result.DnsTimeMSec = this.TimeFrameResolver.Resolve(dnsTimeFrame);
				}

				if (metricData.TryGetValue("common.results.metrics.timeframe.connect", out TimeFrame connectTimeFrame))
				{
					result.ConnectTimeMSec = this.TimeFrameResolver.Resolve(connectTimeFrame);
				}

				// Subscribe and publish durations are measured from these starts; they stay
				// Invalid unless the connect frame is valid, and then both start at the end of
				// connect.
				var subscribeBeginTimestamp = Timestamp.Invalid;
				var publishBeginTimestamp = Timestamp.Invalid;

				if (!connectTimeFrame.IsInvalid)
				{
					subscribeBeginTimestamp = connectTimeFrame.End;
					publishBeginTimestamp = connectTimeFrame.End;
				}

				if (metricData.TryGetValue("cp-mqtt.results.metrics.time.subscribe", out TimeFrame subscribeTimeFrame) &&
				    subscribeTimeFrame != TimeFrame.Invalid)
				{
					subscribeBeginTimestamp = subscribeTimeFrame.End;
					// publishBeginTimestamp still holds the connect end (or Invalid) here, so
					// connect ending at 100 and subscribe ending at 130 give the frame (100, 130).
					result.SubscribeTimeMSec = this.TimeFrameResolver.Resolve(new TimeFrame(publishBeginTimestamp, subscribeTimeFrame.End));
				}

				if (metricData.TryGetValue("cp-mqtt.results.metrics.time.publish", out TimeFrame publishTimeFrame) &&
				    publishTimeFrame != TimeFrame.Invalid)
				{
					// The publish frame starts where subscribe ended if a valid subscribe frame
					// was found, else at connect end: with the numbers above and publish ending at
					// 150 it is (130, 150), without subscribe (100, 150).
					result.PublishTimeMSec = this.TimeFrameResolver.Resolve(new TimeFrame(subscribeBeginTimestamp, publishTimeFrame.End));
				}

				if (metricData.TryGetValue("cp-mqtt.results.metric.size.publish.message", out int publishSize))
				{
					result.PublishSize = publishSize;
				}
				if (metricData.TryGetValue("cp-mqtt.results.metric.size.subscribe.message", out int subscribeSize))
				{
					result.SubscribeSize = subscribeSize;
				}

				// Sums the four normalized times; any that is null adds 0, so a result with only
				// DNS and connect spans just those two.
				result.SpanMSec = CalculateMqttSpanTimeMilliseconds(result);

				// ErrorCode stays unset when the key is absent; an unknown string becomes Generic,
				// stored as the enum's int value.
				if (metricData.TryGetValue("cp-mqtt.results.error-code", out string errorCodeValue))
				{
					if (!TemporaryMqttErrorsTable.TryGetValue(errorCodeValue, out var errorCode))
					{
						errorCode = AvailableMqttErrorCode.Generic;
					}

					result.ErrorCode = (int)errorCode;
				}
			}

			return result;
		}

		private int CalculateMqttSpanTimeMilliseconds(MqttData mqttData)
		{
			return mqttData.DnsTimeMSecNormalized.GetValueOrDefault() + mqttData.ConnectTimeMSecNormalized.GetValueOrDefault() + mqttData.PublishTimeMSecNormalized.GetValueOrDefault() + mqttData.SubscribeTimeMSecNormalized.GetValueOrDefault();
		}
	}
}
