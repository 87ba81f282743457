/*
 * Maps one row of the glimpse_sonar_group table to an Entity Framework entity through data
 * annotations, so each property reads and writes the column named in its Column attribute. The
 * change and create columns back IChangeAndCreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("glimpse_sonar_group")]
  public class GlimpseSonarGroup : IChangeAndCreateDate
  {
    /// <summary>
    /// Identity key: leave it 0 on a new instance, and the database assigns it when the row is
    /// inserted.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("division_id")]
    public int DivisionId { get; set; }

    [Column("name")]
    public string Name { get; set; }

    [Column("license_key")]
    public string LicenseKey { get; set; }

    [Column("group_flags")]
    public int GroupFlags { get; set; }

    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    [Column("alert_group_id")]
    public int? AlertGroupId { get; set; }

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
