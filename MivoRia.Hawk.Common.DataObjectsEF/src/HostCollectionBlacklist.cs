/*
 * Maps a row of host_collection_blacklist to an Entity Framework entity pairing a name with a
 * regex pattern, optional int flags and a substitute name; it implements no interfaces.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("host_collection_blacklist")]
  public class HostCollectionBlacklist
  {
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("name")]
    public string Name { get; set; }

    /// <summary>
    /// Pattern and flags are only stored here; any matching or substitution happens in code that
    /// reads the row.
    /// </summary>
    [Column("regex_pattern")]
    public string RegexPattern { get; set; }

    [Column("regex_flags")]
    public int? RegexFlags { get; set; }

    [Column("substitute_name")]
    public string SubstituteName { get; set; }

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
