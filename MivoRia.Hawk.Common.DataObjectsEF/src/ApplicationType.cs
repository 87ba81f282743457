namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Application type
  /// </summary>
  [Table("application_type")]
  public partial class ApplicationType
  {
    /// <summary>
    /// ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public Int16 Id { get; set; }
    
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
