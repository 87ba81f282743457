/*
 * Maps MQTT and common error-key strings to AvailableMqttErrorCode. MqttErrorValueResolver is the
 * reader. It gives Unknown for any non-blank key not listed here.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.MqttMapper
{
    public static class MqttMapperConstants
    {
        /// <summary>
        /// Matching is exact and case-sensitive. Three keys, "connection-failure", "invalid-topic"
        /// and "invalid-request", all collapse to ConnectionFailure, so these causes cannot be told
        /// apart once mapped.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailableMqttErrorCode> MqttErrorsTable =
            new Dictionary<string, AvailableMqttErrorCode>
            {
                ["common.results.error.dns-resolution-failure"] = AvailableMqttErrorCode.DNSResolutionFailure,
                ["common.results.error.connect-timeout"] = AvailableMqttErrorCode.ConnectionTimeOut,
                ["common.results.error.other.invalid-url"] = AvailableMqttErrorCode.InvalidUrl,
                ["cp-mqtt.results.error.connection-failure"] = AvailableMqttErrorCode.ConnectionFailure,
                ["cp-mqtt.results.error.publish-failure"] = AvailableMqttErrorCode.PublishFailure,
                ["cp-mqtt.results.error.subscribe-failure"] = AvailableMqttErrorCode.SubscribeFailure,
                ["cp-mqtt.results.error.subscribe-timeout"] = AvailableMqttErrorCode.SubscribeTimeout,
                ["cp-mqtt.results.error.invalid-topic"] = AvailableMqttErrorCode.ConnectionFailure,
                ["cp-mqtt.results.error.invalid-request"] = AvailableMqttErrorCode.ConnectionFailure,
            };
    }
}
