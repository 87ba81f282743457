/*
 * Maps one row of the pricing_model table for LINQ to SQL, with id as the primary key and each
 * property reading the column named in its Column attribute. Most columns are nullable multipliers
 * stored as NUMERIC(5,3) and loaded as double?, so a null column yields a null multiplier rather
 * than zero. Every column except create_date is marked UpdateCheck.Never, which leaves it out of
 * the optimistic concurrency check on update and delete. ChangeLogId exposes Id widened to long.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "pricing_model")]
    public class PricingModel : IDataObject
    {
        /// <summary>
        /// Read-only: it returns Id converted from short to long, so Id 3 gives 3. It follows Id
        /// and cannot be assigned on its own.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return Id;
            }
        }

        /// <summary>
        /// The column is TINYINT, which holds 0 to 255, while short reaches 32767. An Id such as
        /// 300 fits the property but not the column, so written values must stay within 0 to 255.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public short Id { get; set; }
        /// <summary>
        /// The column is declared non-nullable, so each row needs a Name, and VARCHAR(128) holds at
        /// most 128 characters.
        /// </summary>
        [Column(Name = "name", DbType = "VARCHAR(128)", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public string Name { get; set; }
        /// <summary>
        /// Nullable INT loaded as int?, so a row without a value here loads as null instead of
        /// failing.
        /// </summary>
        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? NameStringKeyId { get; set; }
        /// <summary>
        /// CanBeNull is not set, and for a string that defaults to nullable, so a missing
        /// description loads as a null string.
        /// </summary>
        [Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
        public string Description { get; set; }
        [Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? DescriptionStringKeyId { get; set; }
        /// <summary>
        /// Non-nullable TINYINT loaded as byte, so every row holds a value from 0 to 255 and there
        /// is no null case.
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// NUMERIC(5,3) keeps five digits, three of them after the point, so values run from
        /// -99.999 to 99.999: 1.5 is stored as 1.500, while 100 does not fit. Loading converts the
        /// decimal to double, and CanBeNull = true makes a null column load as null rather than 0.
        /// The same holds for every multiplier below.
        /// </summary>
        [Column(Name = "ie_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? IEMultiplier { get; set; }
        [Column(Name = "single_object_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? SingleObjectMultiplier { get; set; }
        [Column(Name = "emulated_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? EmulatedMultiplier { get; set; }
        [Column(Name = "dns_trace_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? DnsTraceMultiplier { get; set; }
        [Column(Name = "ping_tcp_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? PingTcpMultiplier { get; set; }
        [Column(Name = "dns_experience_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? DnsExperienceMultiplier { get; set; }
        [Column(Name = "dns_direct_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? DnsDirectMultiplier { get; set; }
        [Column(Name = "port_tcp_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? PortTcpMultiplier { get; set; }
        [Column(Name = "ftp_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? FtpMultiplier { get; set; }
        [Column(Name = "browser_chrome_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? BrowserChromeMultiplier { get; set; }
        [Column(Name = "emulated_plus_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? EmulatedPlusMultiplier { get; set; }
        [Column(Name = "emulated_plus_mobile_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? EmulatedPlusMobileMultiplier { get; set; }
        [Column(Name = "smtp_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? SmtpMultiplier { get; set; }
        [Column(Name = "port_udp_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? PortUdpMultiplier { get; set; }
        [Column(Name = "ping_udp_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? PingUdpMultiplier { get; set; }
        [Column(Name = "streaming_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? StreamingMultiplier { get; set; }
        [Column(Name = "emulated_api_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? EmulatedApiMultiplier { get; set; }
        [Column(Name = "emulated_websocket_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? EmulatedWebSocketMultiplier { get; set; }
        [Column(Name = "browser_mobile_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? BrowserMobileMultiplier { get; set; }
        [Column(Name = "ssh_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? SshMultiplier { get; set; }
        [Column(Name = "ntp_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? NtpMultiplier { get; set; }
        [Column(Name = "imap_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? ImapMultiplier { get; set; }
        [Column(Name = "mqtt_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? MqttMultiplier { get; set; }
        /// <summary>
        /// The three traceroute columns are mapped separately, so a value in one never fills the
        /// others.
        /// </summary>
        [Column(Name = "traceroute_udp_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? TraceRouteUdpMultiplier { get; set; }
        [Column(Name = "traceroute_tcp_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? TraceRouteTcpMultiplier { get; set; }
        [Column(Name = "traceroute_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? TraceRouteMultiplier { get; set; }
        [Column(Name = "debug_traceroute_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? DebugTraceRouteMultiplier { get; set; }
        [Column(Name = "indicator_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? IndicatorMultiplier { get; set; }
        [Column(Name = "tracepoint_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? TracepointMultiplier { get; set; }
        [Column(Name = "verify_on_failure_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? VerifyOnFailureMultiplier { get; set; }
        /// <summary>
        /// Like every multiplier here, the auto-property accepts any double, including values
        /// outside the column's range. The column's limit applies only when the value is written.
        /// </summary>
        [Column(Name = "debug_on_failure_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? DebugOnFailureMultiplier { get; set; }
        [Column(Name = "ping_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? PingMultiplier { get; set; }
        [Column(Name = "host_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? HostMultiplier { get; set; }
        [Column(Name = "zone_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? ZoneMultiplier { get; set; }
        /// <summary>
        /// The property reads the column flimstrip_multiplier exactly as the attribute names it.
        /// Renaming the property leaves the mapping unchanged, but the Name must keep matching the
        /// table.
        /// </summary>
        [Column(Name = "flimstrip_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? FilmstripMultiplier { get; set; }
        [Column(Name = "screenshot_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? ScreenshotMultiplier { get; set; }
        [Column(Name = "backbone_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? BackboneMultiplier { get; set; }
        [Column(Name = "lastmile_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? LastMileMultiplier { get; set; }
        [Column(Name = "wireless_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? WirelessMultiplier { get; set; }
        [Column(Name = "private_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? PrivateMultiplier { get; set; }
        [Column(Name = "onprem_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? OnPremMultiplier { get; set; }
        /// <summary>
        /// The column allows null, so a row where it is null loads with a null HasRequestMultiplier.
        /// </summary>
        [Column(Name = "has_request_multiplier", DbType = "BIT", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public bool? HasRequestMultiplier { get; set; }
        /// <summary>
        /// The database generates this value on insert, and AutoSync.OnInsert copies it back into
        /// the object once the row is inserted. It is the only column marked
        /// UpdateCheck.WhenChanged, so it enters an update's concurrency check only after its value
        /// has changed in memory.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Declared after CreateDate, but LINQ to SQL binds by the attribute Name, so member order
        /// does not affect loading.
        /// </summary>
        [Column(Name = "instant_test_ui_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? InstantTestUiMultiplier { get; set; }
        [Column(Name = "instant_test_api_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? InstantTestApiMultiplier { get; set; }
        [Column(Name = "public_cloud_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? PublicCloudMultiplier { get; set; }
        [Column(Name = "ssl_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? SslMultiplier { get; set; }
        [Column(Name = "bgp_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? BgpMultiplier { get; set; }
        [Column(Name = "wifi_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? WifiMultiplier { get; set; }
        [Column(Name = "wpt_monitor_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? WptMonitorMultiplier { get; set; }
        [Column(Name = "bgp_basic_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? BgpBasicMultiplier { get; set; }
        /// <summary>
        /// Three columns whose names differ only by the numbers 200, 500 and 1000. Each is a
        /// separate nullable multiplier, so a row can set one and leave the others null.
        /// </summary>
        [Column(Name = "continuous_frequency_200_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? ContinuousFrequency200Multiplier { get; set; }
        [Column(Name = "continuous_frequency_500_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? ContinuousFrequency500Multiplier { get; set; }
        /// <summary>
        /// Last mapped column. A new multiplier needs its own property whose Column attribute names
        /// a column that exists, or queries that select it will fail.
        /// </summary>
        [Column(Name = "continuous_frequency_1000_multiplier", DbType = "NUMERIC(5,3)", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public double? ContinuousFrequency1000Multiplier { get; set; }
    }
}
