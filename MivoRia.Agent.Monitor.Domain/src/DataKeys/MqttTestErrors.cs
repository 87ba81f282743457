/*
 * Defines MQTT failure keys, each being the private root "cp-mqtt.results.error." plus a suffix
 * such as "subscribe-timeout". The root begins with "cp-mqtt", the MQTT scheme id in
 * MonitorSchemeIds.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class MqttTestErrors
    {
        #region Constants

        private const string ErrorPrefix = "cp-mqtt.results.error.";

        #endregion

        #region Fields
        
        public const string ErrorConnectionFailure = ErrorPrefix + "connection-failure";
        public const string ErrorInvalidRequest = ErrorPrefix + "invalid-request";
        public const string ErrorInvalidTopic = ErrorPrefix + "invalid-topic";
        public const string ErrorPublishFailure = ErrorPrefix + "publish-failure";
        public const string ErrorSubscribeFailure = ErrorPrefix + "subscribe-failure";
        public const string ErrorSubscribeTimeout = ErrorPrefix + "subscribe-timeout";

        #endregion
    }
}
