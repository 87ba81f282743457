/*
 * Holds one Wi-Fi test result as optional typed properties and turns them into the keyed
 * dictionary that MetricData exposes. Callers set the properties first. The first read of
 * MetricData copies each value that is set into the inherited MetricsStore under a fixed
 * "cp-wifi.results." key. Once that store exists, later reads skip the copy and return it as it
 * is.
 */
namespace MivoRia.Agent.Monitor.Domain.DataTypes
{
    using System.Collections.Generic;
    using System.Net;

    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Agent.Monitor.Domain.DataTypes.Wifi;
    using MivoRia.Agent.Monitor.Sdk.Entities;

    /// <summary>
    ///     Wifi Results Metric data.
    /// </summary>
    internal class WifiMetrics : MetricItem
    {
        /// <summary>
        /// A null in any of these nullable properties means the metric was not measured, and
        /// MetricData leaves its key out.
        /// </summary>
        public Channel? Channel { get; set; }

        public Seconds? ConnectDuration { get; set; }

        /// <summary>
        /// IPAddress is a reference type, so a null here also means absent and the key is omitted,
        /// the same as for the nullable properties.
        /// </summary>
        public IPAddress Ipv4Address { get; set; }

        public IPAddress Ipv6Address { get; set; }

        public MacAddress? MacAddress { get; set; }

        public Mode? Mode { get; set; }

        public LinkQuality? LinkQuality { get; set; }

        public SecurityType? SecurityType { get; set; }

        public ReceivedBytes? ReceivedBytes { get; set; }

        public ReceiveRate? ReceiveRate { get; set; }

        public Rssi? Rssi { get; set; }

        public RssiMax? RssiMax { get; set; }

        public SignalQuality? SignalQuality { get; set; }

        public SignalStrength? SignalStrength { get; set; }

        public Ssid? Ssid { get; set; }

        public TransmitRate? TransmitRate { get; set; }

        public TransmittedBytes? TransmittedBytes { get; set; }

        /// <summary>
        /// This starts as an empty list, so by default no status-codes key is written. The setter
        /// can still assign null, which the getter checks for.
        /// </summary>
        public List<string> MetricNotFoundStatusErrorCodes { get; set; } = new List<string>();

        /// <inheritdoc />
        public override IReadOnlyDictionary<string, object> MetricData
        {
            get
            {
                // The store is filled only while it is null. After the first read, changes to the
                // properties are not reflected in the returned data.
                if (this.MetricsStore == null)
                {
                    // The writes below index into MetricsStore, so they need this base getter call
                    // to have left it non-null.
                    var data = base.MetricData;

                    // Each property is copied only when set. For example, if only Ssid and Rssi
                    // were assigned, the store gains just the ssid and rssi keys beyond what the
                    // base getter put there.
                    if (this.Channel != null)
                    {
                        this.MetricsStore["cp-wifi.results.channel"] = this.Channel;
                    }

                    if (this.ConnectDuration != null)
                    {
                        this.MetricsStore["cp-wifi.results.connect-duration.sec"] = this.ConnectDuration;
                    }

                    if (this.Ipv4Address != null)
                    {
                        this.MetricsStore["cp-wifi.results.ipv4.address"] = this.Ipv4Address;
                    }

                    if (this.Ipv6Address != null)
                    {
                        this.MetricsStore["cp-wifi.results.ipv6.address"] = this.Ipv6Address;
                    }

                    if (this.MacAddress != null)
                    {
                        this.MetricsStore["cp-wifi.results.mac"] = this.MacAddress;
                    }

                    if (this.Mode != null)
                    {
                        this.MetricsStore["cp-wifi.results.mode"] = this.Mode;
                    }

                    if (this.LinkQuality != null)
                    {
                        this.MetricsStore["cp-wifi.results.link-quality"] = this.LinkQuality;
                    }

                    if (this.ReceivedBytes != null)
                    {
                        this.MetricsStore["cp-wifi.results.received-bytes"] = this.ReceivedBytes;
                    }

                    if (this.ReceiveRate != null)
                    {
                        // The receive and transmit rates are stored under keys with a "max."
                        // segment, which differs from the property names.
                        this.MetricsStore["cp-wifi.results.max.receive-rate"] = this.ReceiveRate;
                    }

                    if (this.Rssi != null)
                    {
                        this.MetricsStore["cp-wifi.results.rssi"] = this.Rssi;
                    }

                    if (this.RssiMax != null)
                    {
                        this.MetricsStore["cp-wifi.results.max-rssi"] = this.RssiMax;
                    }

                    if (this.SecurityType != null)
                    {
                        this.MetricsStore["cp-wifi.results.security-type"] = this.SecurityType;
                    }

                    if (this.SignalQuality != null)
                    {
                        this.MetricsStore["cp-wifi.results.signal-quality"] = this.SignalQuality;
                    }

                    if (this.SignalStrength != null)
                    {
                        this.MetricsStore["cp-wifi.results.signal-strength"] = this.SignalStrength;
                    }

                    if (this.Ssid != null)
                    {
                        this.MetricsStore["cp-wifi.results.ssid"] = this.Ssid;
                    }

                    if (this.TransmitRate != null)
                    {
                        this.MetricsStore["cp-wifi.results.max.transmit-rate"] = this.TransmitRate;
                    }

                    if (this.TransmittedBytes != null)
                    {
                        this.MetricsStore["cp-wifi.results.transmitted-bytes"] = this.TransmittedBytes;
                    }

                    // Both the null check and the count check are needed, so that a null list and
                    // an empty list both leave out the status-codes key.
                    if (this.MetricNotFoundStatusErrorCodes != null && this.MetricNotFoundStatusErrorCodes.Count > 0)
                    {
                        // The list itself is stored, not a copy, so later edits to it would appear
                        // in the store.
                        this.MetricsStore["cp-wifi.results.status-codes"] = this.MetricNotFoundStatusErrorCodes;
                    }
                }

                // This explicit cast throws InvalidCastException if MetricsStore's runtime object
                // does not implement IReadOnlyDictionary<string, object>.
                return (IReadOnlyDictionary<string, object>)this.MetricsStore;
            }
        }
    }
}
