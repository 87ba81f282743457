namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Table structure for Associated_Endpoint_Scheduled_Targeting
  /// </summary>
  [Table("associated_endpoint_scheduled_targeting")]
  public partial class AssociatedEndpointScheduledTargeting : ICreateDate
  {
    /// <summary>
    /// AssociatedEndpointScheduledTargeting ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Which Object does this entity belong to?
    /// </summary>
    [Column("associated_object_type_id")]
    public byte AssociatedObjectTypeId { get; set; }

    /// <summary>
    /// Id of the target that this is associated to
    /// </summary>
    [Column("associated_object_id")]
    public int AssociatedObjectId { get; set; }

    /// <summary>
    /// Targeted object Id
    /// </summary>
    [Column("targeted_object_id")]
    public Int64 TargetedObjectId { get; set; }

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
