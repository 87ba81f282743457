namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Table structure for 'Associated_Benchmark_Index'
  /// </summary>
  [Table("associated_benchmark_index")]
  public partial class AssociatedBenchmarkIndex
  {
    /// <summary>
    /// ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// ObjectTypeId
    /// </summary>
    [Column("object_type_id")]
    public byte ObjectTypeId { get; set; }

    /// <summary>
    /// Object Id
    /// </summary>
    [Column("object_id")]
    public Int64 ObjectId { get; set; }

    /// <summary>
    /// BenchmarkIndexId
    /// </summary>
    [Column("benchmark_index_id")]
    public int BenchmarkIndexId { get; set; }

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
