namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;
  /// <summary>
  /// Alert type
  /// </summary>
  [Table("alert_type")]
  public partial class AlertType : IDataObject
  {
    /// <summary>
    /// ChangeLog ID
    /// </summary>
    public long ChangeLogId => Id;

    /// <summary>
    /// Alert_Type_ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public byte Id { get; set; }
    
    /// <summary>
    /// Name, optional
    /// </summary>
    [Column("name")]
    public string Name { get; set; }

    /// <summary>
    /// Name String Key ID
    /// </summary>
    [Column("name_string_key_id")]
    public Nullable<Int32> NameStringKeyId { get; set; }

    /// <summary>
    /// Description, optional
    /// </summary>
    [Column("description")]
    public string Description { get; set; }

    /// <summary>
    /// Description String Key ID
    /// </summary>
    [Column("description_string_key_id")]
    public Nullable<Int32> DescriptionStringKeyId { get; set; }

    /// <summary>
    /// Monitor_Type_Bit_Flags
    /// </summary>
    [Column("monitor_type_bit_flags")]
    public Int64 MonitorTypeBitFlags { get; set; }

    /// <summary>
    /// Display_Test_Type_Bit_Flags
    /// </summary>
    [Column("test_type_display_flags")]
    public Int32 DisplayTestTypeBitFlags { get; set; }

    /// <summary>
    /// Alert_Trigger_Type_Bit_Flags
    /// </summary>
    [Column("alert_trigger_type_bit_flags")]
    public Int32 AlertTriggerTypeBitFlags { get; set; }

    /// <summary>
    /// Notification Level_bit_flags
    /// </summary>
    [Column("notification_level_bit_flags")]
    public Int32 NotificationLevelBitFlags { get; set; }

    /// <summary>
    /// Used to combine alert types that offer the same functionality
    /// </summary>
    [Column("feature_bit_flags")]
    public Nullable<int> FeatureBitFlags { get; set; }

    /// <summary>
    /// StatusTypeID
    /// </summary>
    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    /// <summary>
    /// Create date
    /// </summary>
    [Column("create_date")]
    public DateTime CreateDate { get; set; }
  }
}
