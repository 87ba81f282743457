/*
 * Maps a row of glimpse_sonar_location to an Entity Framework entity that names a location,
 * optionally tied to a division and a sonar group. ChangeLogId widens the database-generated Id to
 * long for IDataObject, and the audit columns back IChangeAndCreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("glimpse_sonar_location")]
  public class GlimpseSonarLocation : IDataObject, IChangeAndCreateDate
  {
    public long ChangeLogId
    {
      get { return Id; }
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("division_id")]
    public int? DivisionId { get; set; }

    /// <summary>
    /// The property is SonarGroupId while the column is glimpse_sonar_group_id; its int type
    /// matches GlimpseSonarGroup.Id.
    /// </summary>
    [Column("glimpse_sonar_group_id")]
    public int? SonarGroupId { get; set; }

    [Column("name")]
    public string Name { get; set; }

    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    [Column("glimpse_sonar_location_flags")]
    public byte GlimpseSonarLocationFlags { get; set; }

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
