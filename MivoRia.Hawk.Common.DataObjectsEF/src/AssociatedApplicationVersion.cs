namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Associated Application Version of a division
  /// </summary>
  [Table("associated_application_version")]
  public partial class AssociatedApplicationVersion : IDataObject, IChangeAndCreateDate, ICreateDate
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
    /// Which Object does this version belong to?
    /// </summary>
    [Column("object_type_id")]
    public byte? ObjectTypeId { get; set; }

    /// <summary>
    /// Which Object ID does this version belong to?
    /// </summary>
    [Column("object_id")]
    public Int64? ObjectId { get; set; }

    /// <summary>
    /// Type of the application
    /// </summary>
    [Column("application_type_id")]
    public Int16 ApplicationTypeId { get; set; }

    /// <summary>
    /// Version of the application/agent
    /// </summary>
    [Column("application_version")]
    public string ApplicationVersion { get; set; }

    /// <summary>
    /// Build type of the application
    /// </summary>
    [Column("application_build_type_id")]
    public byte ApplicationBuildTypeId { get; set; }

    /// <summary>
    /// Configuration type of the application
    /// </summary>
    [Column("application_configuration_type_id")]
    public byte ApplicationConfigurationTypeId { get; set; }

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
