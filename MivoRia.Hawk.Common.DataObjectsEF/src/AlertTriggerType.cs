namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Alert trigger type
  /// </summary>
  [Table("alert_trigger_type")]
  public partial class AlertTriggerType
  {
    /// <summary>
    /// Alert_Trigger_Type_ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public byte Id { get; set; }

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
    /// Create date
    /// </summary>
    [Column("create_date")]
    public DateTime CreateDate { get; set; }
  }
}
