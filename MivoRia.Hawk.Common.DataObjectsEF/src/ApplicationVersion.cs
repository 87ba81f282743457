namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// version of MivoRia Application based on its associated entity
  /// </summary>
  [Table("application_version")]
  public partial class ApplicationVersion : IDataObject
  {
    /// <summary>
    /// ApplicationVersion ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// ObjectTypeId of the associated entity
    /// </summary>
    [Column("object_type_id")]
    public byte ObjectTypeId { get; set; }

    /// <summary>
    /// Id of the associated entity
    /// </summary>
    [Column("object_id")]
    public int? ObjectId { get; set; }

    /// <summary>
    /// Id of the MivoRiaApplicationType
    /// </summary>
    [Column("application_type_id")]
    public Int16 ApplicationTypeId { get; set; }

    /// <summary>
    /// Version
    /// </summary>
    [Column("version")]
    public String Version { get; set; }

    /// <summary>
    /// Version type Id
    /// </summary>
    [Column("application_version_type_id")]
    public byte ApplicationVersionType { get; set; }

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

    /// <summary>
    /// Change date
    /// </summary>
    [Column("change_date")]
    public DateTime ChangeDate { get; set; }

    /// <summary>
    /// ChangeLog ID
    /// </summary>
    public long ChangeLogId => Id;
  }
}
