namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// global list of AsnNames
  /// </summary>
  [Table("asn_global")]
  public partial class AsnGlobal
  {
    /// <summary>
    /// Asn ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }
    
    /// <summary>
    /// AsnName
    /// </summary>
    [Column("name")]
    public string Name { get; set; }

    /// <summary>
    /// Create date
    /// </summary>
    [Column("create_date")]
    public DateTime CreateDate { get; set; }
  }
}
