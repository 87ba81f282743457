namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// group in which an object has been grouped in
  /// </summary>
  [Table("associated_alert_group")]
  public partial class AssociatedAlertGroup : IDataObject, IChangeAndCreateDate, ICreateDate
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
    /// AlertGroup ID
    /// </summary>
    [Column("alert_group_id")]
    public int AlertGroupId { get; set; }

    /// <summary>
    /// Which Object does this alert group belong to? Division, Group, Test
    /// </summary>
    [Column("object_type_id")]
    public byte? ObjectTypeId { get; set; }

    /// <summary>
    /// Which Object ID does this alert group belong to?
    /// </summary>
    [Column("object_id")]
    public int? ObjectId { get; set; }

    /// <summary>
    /// Monitor_Type_Bit_Flags
    /// </summary>
    [Column("monitor_type_bit_flags")]
    public Int64? MonitorTypeBitFlags { get; set; }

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
