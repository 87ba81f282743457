namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// set of thresholds used to calculate apdex
  /// </summary>
  [Table("apdex_threshold")]
  public partial class ApdexThreshold : IDataObject, IChangeAndCreateDate, ICreateDate
  {
    /// <summary>
    /// ChangeLog ID
    /// </summary>
    public long ChangeLogId => Id;

    /// <summary>
    /// ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Which Object does this threshold belong to? One of: Division, Group, Test
    /// </summary>
    [Column("object_type_id")]
    public byte? ObjectTypeId { get; set; }

    /// <summary>
    /// Which Object ID does this threshold belong to?
    /// </summary>
    [Column("object_id")]
    public long? ObjectId { get; set; }

    /// <summary>
    /// MonitorTypeID
    /// </summary>
    [Column("monitor_type_id")]
    public byte? MonitorTypeId { get; set; }

    /// <summary>
    /// IndicatorID
    /// </summary>
    [Column("indicator_id")]
    public int? IndicatorId { get; set; }

    /// <summary>
    /// If this threshold is specific to a subobject, what type of object is it? (web method, web page, object, transform)
    /// </summary>
    [Column("sub_object_type_id")]
    public byte? SubObjectTypeId { get; set; }

    /// <summary>
    /// If this threshold is specific to a subobject, what is the ID of that object (web method, web page, object)?
    /// </summary>
    [Column("sub_object_id")]
    public int? SubObjectId { get; set; }

    /// <summary>
    /// Partition Test Report Metric Type
    /// </summary>
    [Column("partition_test_report_metric_type_id")]
    public Int16 PartitionTestReportMetricTypeId { get; set; }

    /// <summary>
    /// StatusTypeID
    /// </summary>
    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    /// <summary>
    /// Satisfying Threshold
    /// </summary>
    [Column("threshold")]
    public Single? Threshold { get; set; }

    /// <summary>
    /// Tolerating Threshold
    /// </summary>
    [Column("tolerating_threshold")]
    public Single? ToleratingThreshold { get; set; }

    /// <summary>
    /// Report type ID
    /// </summary>
    [Column("report_type_id")]
    public byte? ReportTypeId { get; set; }

    /// <summary>
    /// Change date
    /// </summary>
    [Column("change_date")]
    public DateTime ChangeDate { get; set; }

    /// <summary>
    /// Change Contact ID
    /// </summary>
    [Column("change_contact_id")]
    public int? ChangeContactId { get; set; }

    /// <summary>
    /// Create date
    /// </summary>
    [Column("create_date")]
    public DateTime CreateDate { get; set; }

    /// <summary>
    /// Create Contact ID
    /// </summary>
    [Column("create_contact_id")]
    public int? CreateContactId { get; set; }
  }
}
