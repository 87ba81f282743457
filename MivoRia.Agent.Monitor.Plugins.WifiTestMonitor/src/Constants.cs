/*
 * Holds the plugin's fixed names: the monitor display name, the scheme id it registers under, and
 * the string keys for the Wi-Fi metrics.
 */
namespace MivoRia.Agent.Monitor.Plugins.WifiTestMonitor
{
    internal static class Constants
    {
        /// <summary>
        /// Used as the monitor Name, as the name given to the base session, and in
        /// InvalidSessionIdException.
        /// </summary>
        public const string MonitorName = "Mivoria WiFi Test Monitor";

        /// <summary>
        /// The only entry in MonitorPlugin's SchemeIds.
        /// </summary>
        public const string MonitorSchemeId = "cp-wifi";

        /// <summary>
        /// Metric key strings; none of them is read by the code shown here.
        /// </summary>
        public const string WifiChannelMetric = "Channel";
        public const string WifiConnectDurationMetric = "ConnectDuration";
        public const string WifiIpv4AddressMetric = "Ipv4Address";
        public const string WifiIpv6AddressMetric = "Ipv6Address";
        public const string WifiMacAddressMetric = "MacAddress";
        public const string WifiModeMetric = "Mode";
        public const string WifiLinkQuality = "LinkQuality";

        public const string WifiReceiveRateMetric = "ReceiveRate";
        public const string WifiReceivedBytesMetric = "ReceivedBytes";
        public const string WifiSecurityTypeMetric = "SecurityType";
        public const string WifiSignalQualityMetric = "SignalQuality";
        public const string WifiSignalStrengthMetric = "SignalStrength";
        public const string WifiSsidMetric = "Ssid";
        public const string WifiTransmitRateMetric = "TransmitRate";
        public const string WifiTransmittedBytesMetric = "TransmittedBytes";

        public const int WifiLinkQualityShift = 110;
        public const int WifiMaxLinkQuality = 70;
    }
}
