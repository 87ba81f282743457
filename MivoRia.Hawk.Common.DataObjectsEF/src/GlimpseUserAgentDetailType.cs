/*
 * Maps a row of glimpse_user_agent_detail_type to an Entity Framework entity: a detail within a
 * category, with a display order, an optional parent category and detail, a regex pattern and
 * site-type bit flags. The entity only stores these values; nothing here compiles the pattern or
 * tests the flags.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("glimpse_user_agent_detail_type")]
  public class GlimpseUserAgentDetailType
  {
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    /// <summary>
    /// Its byte type matches GlimpseUserAgentDetailCategory.Id, and the nullable parent pair below
    /// repeats the same category and detail byte shape.
    /// </summary>
    [Column("detail_category_id")]
    public byte DetailCategoryId { get; set; }

    [Column("detail_id")]
    public byte DetailId { get; set; }

    [Column("detail_name")]
    public string DetailName { get; set; }

    [Column("detail_name_string_key_id")]
    public int? DetailNameStringKeyId { get; set; }

    [Column("order_number")]
    public byte OrderNumber { get; set; }

    [Column("parent_detail_category_id")]
    public byte? ParentDetailCategoryId { get; set; }

    [Column("parent_detail_id")]
    public byte? ParentDetailId { get; set; }

    /// <summary>
    /// Stored as text plus a nullable int of flags; how the int is turned into matching options is
    /// left to the code that reads the row.
    /// </summary>
    [Column("regex_pattern")]
    public string RegexPattern { get; set; }

    [Column("regex_flags")]
    public int? RegexFlags { get; set; }

    [Column("glimpse_site_type_bit_flags")]
    public byte GlimpseSiteTypeBitFlags { get; set; }
    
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
