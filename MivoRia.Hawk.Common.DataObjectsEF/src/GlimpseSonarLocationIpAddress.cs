/*
 * Maps a row of glimpse_sonar_location_ip_address to an Entity Framework entity holding address
 * ranges for one location, which GlimpseSonarLocationId names and which cannot be null.
 * ChangeLogId widens the database-generated Id to long for IDataObject.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("glimpse_sonar_location_ip_address")]
  public class GlimpseSonarLocationIpAddress : IDataObject, IChangeAndCreateDate
  {
    public long ChangeLogId
    {
      get { return Id; }
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("glimpse_sonar_location_id")]
    public int GlimpseSonarLocationId { get; set; }

    /// <summary>
    /// Ranges are kept as raw strings; nothing here parses them or checks that start comes before
    /// end.
    /// </summary>
    [Column("ip_range_start")]
    public string IpRangeStart { get; set; }

    [Column("ip_range_end")]
    public string IpRangeEnd { get; set; }

    /// <summary>
    /// A second start and end pair stored beside the first; the entity puts no rule on either pair.
    /// </summary>
    [Column("internal_ip_range_start")]
    public string InternalIpRangeStart { get; set; }

    [Column("internal_ip_range_end")]
    public string InternalIpRangeEnd { get; set; }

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
