namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Table structure for Associated_ClickHouse_Cluster
  /// </summary>
  [Table("associated_clickhouse_cluster")]
  public partial class AssociatedClickHouseCluster
  {
    /// <summary>
    /// AssociatedClickHouseCluster ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// MivoRia ClickHouseCluster Id
    /// </summary>
    [Column("clickhouse_cluster_id")]
    public Int16 ClickHouseClusterId { get; set; }

    /// <summary>
    /// MivoRia ClickHouseDatabase Id
    /// </summary>
    [Column("clickhouse_database_id")]
    public byte ClickHouseDatabaseId { get; set; }

    /// <summary>
    /// Which Object does this association belong to?
    /// </summary>
    [Column("object_type_id")]
    public byte ObjectTypeId { get; set; }

    /// <summary>
    /// Object Id
    /// </summary>
    [Column("object_id")]
    public Int64? ObjectId { get; set; }

    /// <summary>
    /// Visibility status type id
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
