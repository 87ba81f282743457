using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.MqttTestMonitor
{
    /// <summary>
    /// Scheme identifiers are grouped in pairs: the prefixed ids the monitor registers, and the
    /// plain schemes they are mapped back to before connecting.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The monitor name.
        /// </summary>
        public const string MonitorName = "Mivoria MQ Telemetry Transport (MQTT) Text Monitor";

        /// <summary>
        /// Scheme identifier as show in the wizard.
        /// </summary>
        public const string MonitorMqttSchemeId = "cp-mqtt";

        /// <summary>
        /// Scheme identifier as show in the wizard.
        /// </summary>
        public const string MonitorMqttsSchemeId = "cp-mqtts";

        /// <summary>
        /// Scheme identifier as show in the wizard.
        /// </summary>
        public const string MonitorTcpSchmeId = "cp-mqtt-tcp";

        /// <summary>
        /// Scheme identifier as show in the wizard.
        /// </summary>
        public const string MonitorTlsSchmeId = "cp-mqtt-tls";

        /// <summary>
        /// Scheme identifier as show in the wizard.
        /// </summary>
        public const string MonitorWebSocketSchemeId = "cp-mqtt-ws";

        /// <summary>
        /// Scheme identifier as show in the wizard.
        /// </summary>
        public const string MonitorSecureWebSocketSchemeId = "cp-mqtt-wss";
        /// <summary>
        /// Subscribe request.
        /// </summary>
        public const string SubscribeRequest = "subscribe";

        /// <summary>
        /// Publish Request.
        /// </summary>
        public const string PublishRequest = "publish";

        /// <summary>
        /// Scheme identifier as show in the wizard.
        /// </summary>
        public const string MqttNonSecureSchemeId = "mqtt";

        /// <summary>
        /// Scheme identifier as show in the wizard.
        /// </summary>
        public const string MqttSecureSchemeId = "mqtts";

        /// <summary>
        /// Scheme identifier as show in the wizard.
        /// </summary>
        public const string TcpSchmeId = "tcp";

        /// <summary>
        /// Scheme identifier as show in the wizard.
        /// </summary>
        public const string TlsSchmeId = "tls";

        /// <summary>
        /// Scheme identifier as show in the wizard.
        /// </summary>
        public const string WebSocketSchemeId = "ws";

        /// <summary>
        /// Scheme identifier as show in the wizard.
        /// </summary>
        public const string SecureWebSocketSchemeId = "wss";

        /// <summary>
        /// Schemes that make the client connect with a secure transport. The tls scheme is
        /// listed here, so it is treated as secure by the scheme check.
        /// </summary>
        public static readonly List<string> MqttSecureSchemes = new List<string>()
        {
            { MqttSecureSchemeId },
            { TlsSchmeId },
            { SecureWebSocketSchemeId },
        };
    }
}
