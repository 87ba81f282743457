/*
 * Maps a row of glimpse_user_agent_detail_category to an Entity Framework entity with a name and
 * an optional string key id; it implements no interfaces, though it carries change and create
 * columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("glimpse_user_agent_detail_category")]
  public class GlimpseUserAgentDetailCategory
  {
    /// <summary>
    /// A byte identity key, so the table can hold at most 256 ids, 0 to 255.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public byte Id { get; set; }

    [Column("name")]
    public string Name { get; set; }

    [Column("name_string_key_id")]
    public int? NameStringKeyId { get; set; }

    [Column("change_date")]
    public DateTime ChangeDate { get; set; }

    [Column("change_contact_id")]
    public int? ChangeContactId { get; set; }

    [Column("create_date")]
    public DateTime CreateDate { get; set; }

    [Column("create_contact_id")]
    public int? CreateContactId { get; set; }
  }
}
