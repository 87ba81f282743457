#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ComponentModel.DataAnnotations;
    
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    /// <summary>
    /// Maps pricing_model, keyed by a short identity. Each test type has its own nullable
    /// multiplier, so a null is kept apart from an explicit 0 or 1.
    /// </summary>
    [Table("pricing_model")]
    public class PricingModel : IDataObject
    {
        /// <summary>
        /// Computed on every read with no storage of its own, so it always matches Id: an Id of 300
        /// gives a ChangeLogId of 300. Widening short to long cannot overflow.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        /// <summary>
        /// The database assigns the id on insert. A short key caps positive ids at 32767.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public short Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("description_string_key_id")]
        public int? DescriptionStringKeyId { get; set; }

        /// <summary>
        /// A non-nullable byte, so it holds 0 to 255 and a new instance starts at 0 until set.
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// For example, a multiplier of 1.5 turns a 10-point charge into 15; whether a null
        /// multiplier is treated as 1 or as 0 is decided by the code that reads it.
        /// </summary>
        [Column("ie_multiplier")]
        public double? IEMultiplier { get; set; }

        [Column("single_object_multiplier")]
        public double? SingleObjectMultiplier { get; set; }

        [Column("emulated_multiplier")]
        public double? EmulatedMultiplier { get; set; }

        [Column("dns_trace_multiplier")]
        public double? DnsTraceMultiplier { get; set; }

        /// <summary>
        /// Ping over TCP has its own column, apart from PingUdpMultiplier and PingMultiplier.
        /// Nothing in this class falls back from one to another.
        /// </summary>
        [Column("ping_tcp_multiplier")]
        public double? PingTcpMultiplier { get; set; }

        [Column("dns_experience_multiplier")]
        public double? DnsExperienceMultiplier { get; set; }

        [Column("dns_direct_multiplier")]
        public double? DnsDirectMultiplier { get; set; }

        [Column("port_tcp_multiplier")]
        public double? PortTcpMultiplier { get; set; }

        [Column("ftp_multiplier")]
        public double? FtpMultiplier { get; set; }

        [Column("browser_chrome_multiplier")]
        public double? BrowserChromeMultiplier { get; set; }

        [Column("emulated_plus_multiplier")]
        public double? EmulatedPlusMultiplier { get; set; }

        [Column("emulated_plus_mobile_multiplier")]
        public double? EmulatedPlusMobileMultiplier { get; set; }

        [Column("smtp_multiplier")]
        public double? SmtpMultiplier { get; set; }

        [Column("port_udp_multiplier")]
        public double? PortUdpMultiplier { get; set; }

        [Column("ping_udp_multiplier")]
        public double? PingUdpMultiplier { get; set; }

        [Column("streaming_multiplier")]
        public double? StreamingMultiplier { get; set; }

        [Column("emulated_api_multiplier")]
        public double? EmulatedApiMultiplier { get; set; }

        [Column("emulated_websocket_multiplier")]
        public double? EmulatedWebSocketMultiplier { get; set; }

        [Column("browser_mobile_multiplier")]
        public double? BrowserMobileMultiplier { get; set; }

        [Column("ssh_multiplier")]
        public double? SshMultiplier { get; set; }

        [Column("ntp_multiplier")]
        public double? NtpMultiplier { get; set; }

        [Column("imap_multiplier")]
        public double? ImapMultiplier { get; set; }

        [Column("mqtt_multiplier")]
        public double? MqttMultiplier { get; set; }

        /// <summary>
        /// The UDP, TCP and plain traceroute multipliers are three separate columns. A null in one
        /// is not filled from the others here.
        /// </summary>
        [Column("traceroute_udp_multiplier")]
        public double? TraceRouteUdpMultiplier { get; set; }

        [Column("traceroute_tcp_multiplier")]
        public double? TraceRouteTcpMultiplier { get; set; }

        [Column("traceroute_multiplier")]
        public double? TraceRouteMultiplier { get; set; }

        [Column("debug_traceroute_multiplier")]
        public double? DebugTraceRouteMultiplier { get; set; }

        [Column("indicator_multiplier")]
        public double? IndicatorMultiplier { get; set; }

        [Column("tracepoint_multiplier")]
        public double? TracepointMultiplier { get; set; }

        /// <summary>
        /// The verify-on-failure and debug-on-failure multipliers are plain values like the rest.
        /// Any link to a failed run is made by the reading code.
        /// </summary>
        [Column("verify_on_failure_multiplier")]
        public double? VerifyOnFailureMultiplier { get; set; }

        [Column("debug_on_failure_multiplier")]
        public double? DebugOnFailureMultiplier { get; set; }

        [Column("ping_multiplier")]
        public double? PingMultiplier { get; set; }

        [Column("host_multiplier")]
        public double? HostMultiplier { get; set; }

        [Column("zone_multiplier")]
        public double? ZoneMultiplier { get; set; }

        /// <summary>
        /// The column name is spelled "flimstrip" while the property is spelled Filmstrip; the
        /// attribute must keep the column spelling or the mapping will fail.
        /// </summary>
        [Column("flimstrip_multiplier")]
        public double? FilmstripMultiplier { get; set; }

        [Column("screenshot_multiplier")]
        public double? ScreenshotMultiplier { get; set; }

        [Column("backbone_multiplier")]
        public double? BackboneMultiplier { get; set; }

        /// <summary>
        /// The column is spelled lastmile in one word. The Column attribute sets the mapped name,
        /// so the property's casing does not matter.
        /// </summary>
        [Column("lastmile_multiplier")]
        public double? LastMileMultiplier { get; set; }

        [Column("wireless_multiplier")]
        public double? WirelessMultiplier { get; set; }

        [Column("private_multiplier")]
        public double? PrivateMultiplier { get; set; }

        /// <summary>
        /// Like LastMile, the column name onprem is given in full by the attribute, and OnPrem is
        /// only the property spelling.
        /// </summary>
        [Column("onprem_multiplier")]
        public double? OnPremMultiplier { get; set; }

        /// <summary>
        /// Not nullable, unlike the multipliers, so every row has an explicit true or false.
        /// </summary>
        [Column("has_request_multiplier")]
        public bool HasRequestMultiplier { get; set; }

        /// <summary>
        /// Only a create date is stored. Unlike PointsAllocation and ProxyConfig, this class does
        /// not implement IChangeAndCreateDate and has no change date or contact columns.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Instant tests have separate UI and API multiplier columns, each nullable and set on its
        /// own.
        /// </summary>
        [Column("instant_test_ui_multiplier")]
        public double? InstantTestUiMultiplier { get; set; }

        [Column("instant_test_api_multiplier")]
        public double? InstantTestApiMultiplier { get; set; }

        [Column("public_cloud_multiplier")]
        public double? PublicCloudMultiplier { get; set; }

        [Column("ssl_multiplier")]
        public double? SslMultiplier { get; set; }

        [Column("bgp_multiplier")]
        public double? BgpMultiplier { get; set; }

        [Column("wifi_multiplier")]
        public double? WifiMultiplier { get; set; }

        /// <summary>
        /// Each of these later multipliers is a nullable double, so a null stays distinct from 0.
        /// </summary>
        [Column("wpt_monitor_multiplier")]
        public double? WptMonitorMultiplier { get; set; }

        [Column("bgp_basic_multiplier")]
        public double? BgpBasicMultiplier { get; set; }

        /// <summary>
        /// The 200, 500 and 1000 are part of the column names and must be kept exactly as written
        /// in the attributes.
        /// </summary>
        [Column("continuous_frequency_200_multiplier")]
        public double? ContinuousFrequency200Multiplier { get; set; }

        [Column("continuous_frequency_500_multiplier")]
        public double? ContinuousFrequency500Multiplier { get; set; }

        /// <summary>
        /// Last of the three continuous-frequency multipliers. Each is a separate column, and none
        /// is derived from another.
        /// </summary>
        [Column("continuous_frequency_1000_multiplier")]
        public double? ContinuousFrequency1000Multiplier { get; set; }
    }
}
