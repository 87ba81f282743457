namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Application Parameter of a division or a partition in the division
  /// </summary>
  [Table("associated_application_parameter")]
  public partial class AssociatedApplicationParameter : IChangeAndCreateDate, ICreateDate
  {
    /// <summary>
    /// ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// application_parameter Id
    /// </summary>
    [Column("application_parameter_id")]
    public Int32 ApplicationParameterId { get; set; }

    /// <summary>
    /// Which Object does this parameter belong to?
    /// </summary>
    [Column("object_type_id")]
    public byte ObjectTypeId { get; set; }

    /// <summary>
    /// Which Object ID does this parameter belong to?
    /// </summary>
    [Column("object_id")]
    public int? ObjectId { get; set; }

    /// <summary>
    /// Partition type bit flags
    /// </summary>
    [Column("partition_type_bit_flags")]
    public Int16? PartitionTypeBitFlags { get; set; }

    /// <summary>
    /// Non-standard parameter value object type
    /// </summary>
    [Column("parameter_value")]
    public string ParameterValue { get; set; }

    /// <summary>
    /// Reason for non-standard parameter value
    /// </summary>
    [Column("reason")]
    public string Reason { get; set; }

    /// <summary>
    /// StatusTypeID
    /// </summary>
    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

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
