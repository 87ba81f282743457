namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Advanced settings for end-points
  /// </summary>
  [Table("associated_advanced_settings")]
  public partial class AssociatedAdvancedSettings : IDataObject
  {
    /// <summary>
    /// ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// ChangeLog ID
    /// </summary>
    public long ChangeLogId => Id;

    /// <summary>
    /// Which Object does this advanced setting belong to?
    /// </summary>
    [Column("object_type_id")]
    public byte ObjectTypeId { get; set; }

    /// <summary>
    /// Which Object ID does this advanced setting belong to?
    /// </summary>
    [Column("object_id")]
    public long ObjectId { get; set; }

    /// <summary>
    /// height
    /// </summary>
    [Column("height")]
    public Int16? Height { get; set; }

    /// <summary>
    /// httpSettingsId
    /// </summary>
    [Column("http_settings_id")]
    public byte HttpSettingsId { get; set; }

    /// <summary>
    /// width
    /// </summary>
    [Column("width")]
    public Int16? Width { get; set; }

    /// <summary>
    /// Additional configuration data
    /// </summary>
    [Column("additional_configuration_data")]
    public string AdditionalConfigurationData { get; set; }

    /// <summary>
    /// additionalMonitorTypeBitFlags
    /// </summary>
    [Column("additional_monitor_type_bit_flags")]
    public Int64? AdditionalMonitorTypeBitFlags { get; set; }

    /// <summary>
    /// bandwidthThrottleSettingsId
    /// </summary>
    [Column("bandwidth_throttle_settings_id")]
    public Int32? BandwidthThrottleSettingsId { get; set; }

    /// <summary>
    /// Capture snapshot film strip frequency
    /// </summary>
    [Column("capture_snapshot_film_strip_freq")]
    public Int16? CaptureSnapshotFilmStripFreq { get; set; }

    /// <summary>
    /// dnsQueryAttempts
    /// </summary>
    [Column("dns_query_attempts")]
    public byte? DnsQueryAttempts { get; set; }

    /// <summary>
    /// dnsQueryTimeout
    /// </summary>
    [Column("dns_query_timeout")]
    public Int16? DnsQueryTimeout { get; set; }

    /// <summary>
    /// dscpValue
    /// </summary>
    [Column("dscp_value")]
    public byte? DscpValue { get; set; }

    /// <summary>
    /// ecnValue
    /// </summary>
    [Column("ecn_value")]
    public byte? EcnValue { get; set; }

    /// <summary>
    /// lastHopProbeCount
    /// </summary>
    [Column("last_hop_probe_count")]
    public byte? LastHopProbeCount { get; set; }

    /// <summary>
    /// maxStepRuntimeSecOverride
    /// </summary>
    [Column("max_step_runtime_sec_override")]
    public Int16? MaxStepRuntimeSecOverride { get; set; }

    /// <summary>
    /// pingsPerHop
    /// </summary>
    [Column("pings_per_hop")]
    public byte? PingsPerHop { get; set; }

    /// <summary>
    /// TestBitFlags
    /// </summary>
    [Column("test_bit_flags")]
    public Int64? TestBitFlags { get; set; }

    /// <summary>
    /// thresholdForContinuousFailingHops
    /// </summary>
    [Column("threshold_for_continuous_failing_hops")]
    public byte? ThresholdForContinuousFailingHops { get; set; }

    /// <summary>
    /// waitForNoRequestOverride
    /// </summary>
    [Column("wait_for_no_request_override")]
    public Int16? WaitForNoRequestOverride { get; set; }

    /// <summary>
    /// playbackTime
    /// </summary>
    [Column("playback_time")]
    public byte? PlaybackTime { get; set; }

    /// <summary>
    /// Change Contact ID
    /// </summary>
    [Column("change_contact_id")]
    public Int32? ChangeContactId { get; set; }

    /// <summary>
    /// Change date
    /// </summary>
    [Column("change_date")]
    public DateTime ChangeDate { get; set; }

    /// <summary>
    /// Create Contact ID
    /// </summary>
    [Column("create_contact_id")]
    public Int32? CreateContactId { get; set; }

    /// <summary>
    /// Create date
    /// </summary>
    [Column("create_date")]
    public DateTime CreateDate { get; set; }

  }
}
