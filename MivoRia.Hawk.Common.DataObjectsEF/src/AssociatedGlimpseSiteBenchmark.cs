namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Benchmark for a given Glimpse_Site
  /// </summary>
  [Table("associated_glimpse_site_benchmark")]
  public partial class AssociatedGlimpseSiteBenchmark : IChangeAndCreateDate, ICreateDate
  {
    /// <summary>
    /// ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Glimpse Site ID
    /// </summary>
    [Column("glimpse_site_id")]
    public int GlimpseSiteId { get; set; }

    /// <summary>
    /// Glimpse_Site_Benchmark_Type
    /// </summary>
    [Column("glimpse_site_benchmark_type_id")]
    public byte GlimpseSiteBenchmarkTypeId { get; set; }

    /// <summary>
    /// True to use the benchmark, false to ignore the benchmark
    /// </summary>
    [Column("use_benchmark")]
    public bool UseBenchmark { get; set; }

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

    /// <summary>
    /// Whether to share received benchmark data
    /// </summary>
    [Column("share_data")]
    public bool? ShareData { get; set; }
  }
}
