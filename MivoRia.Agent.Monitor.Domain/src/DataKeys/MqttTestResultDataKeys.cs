/*
 * Builds MQTT metric keys in three layers (scheme, ".results.", "metrics."), so PublishTime
 * resolves to "cp-mqtt.results.metrics.time.publish.ms".
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class MqttTestResultDataKeys
    {
        #region Constants

        internal const string MqttScheme = "cp-mqtt";
        internal const string ResultsPrefix = MqttScheme + ".results.";
        internal const string MetricsResultsPrefix = ResultsPrefix + "metrics.";

        #endregion

        #region Fields

        /// <summary>
        /// Size keys end in ".number" and time keys in ".ms", so the last segment names the kind of
        /// value.
        /// </summary>
        public const string PublishMessageSize = MetricsResultsPrefix + "size.publish.message.number";
        public const string PublishTime = MetricsResultsPrefix + "time.publish.ms";
        public const string SubscribeMessageSize = MetricsResultsPrefix + "size.subscribe.message.number";
        public const string SubscribeTime = MetricsResultsPrefix + "time.subscribe.ms";

        #endregion
    }
}
