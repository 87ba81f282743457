/*
 * Maps a row of glimpse_sonar_network_device to an Entity Framework entity: a named device with a
 * type, a status and an optional division and sonar group. It declares ChangeLogId but lists no
 * interfaces, so it cannot be passed where IDataObject is expected.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("glimpse_sonar_network_device")]
  public class GlimpseSonarNetworkDevice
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
    /// As on GlimpseSonarLocation, the property name drops the glimpse_ prefix of its column.
    /// </summary>
    [Column("glimpse_sonar_group_id")]
    public int? SonarGroupId { get; set; }

    [Column("name")]
    public string Name { get; set; }

    [Column("glimpse_sonar_network_device_type_id")]
    public byte GlimpseSonarNetworkDeviceTypeId { get; set; }

    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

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
