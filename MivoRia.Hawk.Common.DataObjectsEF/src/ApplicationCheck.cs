namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Application Checks
  /// </summary>
  [Table("application_check")]
  public partial class ApplicationCheck : IDataObject, IChangeAndCreateDate, ICreateDate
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
    /// Object_Type_ID
    /// </summary>
    [Column("object_type_id")]
    public byte ObjectTypeId { get; set; }

    /// <summary>
    /// Partition Type Bit Flags for Partition Level Checks
    /// </summary>
    [Column("partition_type_bit_flags")]
    public Int16? PartitionTypeBitFlags { get; set; }

    /// <summary>
    /// Object Id for Division Level and Partition Level Checks
    /// </summary>
    [Column("object_id")]
    public long ObjectId { get; set; }

    /// <summary>
    /// Name of the check
    /// </summary>
    [Column("name")]
    public string Name { get; set; }

    /// <summary>
    /// StatusTypeID
    /// </summary>
    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    /// <summary>
    /// E-mail addresses to alert
    /// </summary>
    [Column("email")]
    public string Email { get; set; }

    /// <summary>
    /// Message to be shared when alert is triggered
    /// </summary>
    [Column("message")]
    public string Message { get; set; }

    /// <summary>
    /// One or more of the `Application_Check_Type` enums
    /// </summary>
    [Column("application_check_flags")]
    public int ApplicationCheckFlags { get; set; }

    /// <summary>
    /// An integer used to bit-flag any report types enabled for the integration
    /// </summary>
    [Column("application_check_notification_flags")]
    public int ApplicationCheckNotificationFlags { get; set; }

    /// <summary>
    /// How long to wait before the check is re-run if the reminder alerts are enabled and the trigger conditions continue to occur (in minutes)
    /// </summary>
    [Column("reminder_frequency_minutes")]
    public int ReminderFrequencyMinutes { get; set; }

    /// <summary>
    /// How long to wait, after a check has been triggered (alert sent), before it is run again?
    /// </summary>
    [Column("check_trigger_frequency_minutes")]
    public int CheckTriggerFrequencyMinutes { get; set; }

    /// <summary>
    /// The type of node that is being checked
    /// </summary>
    [Column("data_type_id")]
    public byte DataTypeId { get; set; }

    /// <summary>
    /// The maximum number of datapoints to retrieve
    /// </summary>
    [Column("max_observations")]
    public int MaxObservations { get; set; }

    /// <summary>
    /// The minimum number of datapoints to retrieve
    /// </summary>
    [Column("min_observations")]
    public int MinObservations { get; set; }

    /// <summary>
    /// The most amount of history to retrieve
    /// </summary>
    [Column("max_history_minutes")]
    public int MaxHistoryMinutes { get; set; }

    /// <summary>
    /// The least amount of history to retrieve
    /// </summary>
    [Column("min_history_minutes")]
    public int MinHistoryMinutes { get; set; }

    /// <summary>
    /// Threshold to use with the trigger operator
    /// </summary>
    [Column("threshold")]
    public Single Threshold { get; set; }

    /// <summary>
    /// The operator to use to determine if the trigger conditions are met
    /// </summary>
    [Column("trigger_operator_type_id")]
    public byte TriggerOperatorTypeId { get; set; }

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
