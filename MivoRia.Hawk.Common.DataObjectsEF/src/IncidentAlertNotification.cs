/*
 * Maps a row of incident_alert_notification to an Entity Framework entity recording an alert for
 * an incident and test, with its times, types, notification level and trigger settings. The
 * subtype is held unsigned in code but stored through a mapped signed wrapper. ChangeLogId returns
 * the long Id directly.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("incident_alert_notification")]
  public class IncidentAlertNotification : IDataObject, IChangeAndCreateDate
  {
    public long ChangeLogId
    {
      get { return Id; }
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public long Id { get; set; }

    [Column("incident_id")]
    public long IncidentId { get; set; }

    [Column("report_date")]
    public DateTime ReportDate { get; set; }

    [Column("alert_processing_timestamp")]
    public DateTime AlertProcessingTimestamp { get; set; }

    [Column("test_id")]
    public long TestId { get; set; }

    [Column("alert_type_id")]
    public byte AlertTypeId { get; set; }

    /// <summary>
    /// Only this signed wrapper is mapped; both accessors cast, so in an unchecked context 40000 in
    /// AlertSubtypeId is written as -25536 and read back as 40000, while null stays null.
    /// </summary>
    [Column("alert_sub_type_id")]
    public short? AlertSubtypeIdSigned
    {
      get { return (short?)this.AlertSubtypeId; }
      set { AlertSubtypeId = (ushort?)value; }
    }

    /// <summary>
    /// Backing value for the column; NotMapped stops EF from mapping it a second time, and setting
    /// either property changes what the other returns.
    /// </summary>
    [NotMapped]
    public ushort? AlertSubtypeId { get; set; }

    [Column("monitor_type_id")]
    public byte MonitorTypeId { get; set; }

    [Column("notification_level_id")]
    public byte NotificationLevelId { get; set; }

    [Column("trigger_operator_type_id")]
    public byte TriggerOperatorTypeId { get; set; }

    [Column("trigger_range_start")]
    public float? TriggerRangeStart { get; set; }

    [Column("trigger_range_end")]
    public float? TriggerRangeEnd { get; set; }

    [Column("trigger_regex_match")]
    public string TriggerRegexMatch { get; set; }

    [Column("historical_report_time_interval_count")]
    public short? HistoricalReportTimeIntervalCount { get; set; }

    [Column("data_type_id")]
    public byte? DataTypeId { get; set; }

    /// <summary>
    /// DefaultValue only records 1 as metadata; a new instance still starts with null unless code
    /// sets it.
    /// </summary>
    [Column("alert_trigger_type_id")]
    [DefaultValue((byte)1)]
    public byte? TriggerTypeId { get; set; }

    [Column("derivative_type_id")]
    public byte? DerivativeTypeId { get; set; }

    [Column("create_contact_id")]
    public int? CreateContactId { get; set; }

    [Column("create_date")]
    public DateTime CreateDate { get; set; }

    [Column("change_date")]
    public DateTime ChangeDate { get; set; }

    [Column("change_contact_id")]
    public int? ChangeContactId { get; set; }
  }
}
