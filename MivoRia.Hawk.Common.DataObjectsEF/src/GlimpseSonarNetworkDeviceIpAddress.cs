/*
 * Maps a row of glimpse_sonar_network_device_ip_address to an Entity Framework entity holding one
 * address range for a network device. ChangeLogId widens the database-generated Id to long for
 * IDataObject, and the audit columns back IChangeAndCreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("glimpse_sonar_network_device_ip_address")]
  public class GlimpseSonarNetworkDeviceIpAddress : IDataObject, IChangeAndCreateDate
  {
    public long ChangeLogId
    {
      get { return Id; }
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Required link whose int type matches GlimpseSonarNetworkDevice.Id.
    /// </summary>
    [Column("glimpse_sonar_network_device_id")]
    public int GlimpseSonarNetworkDeviceId { get; set; }

    /// <summary>
    /// Start and end are raw strings with no parsing or ordering check here.
    /// </summary>
    [Column("ip_range_start")]
    public string IpRangeStart { get; set; }

    [Column("ip_range_end")]
    public string IpRangeEnd { get; set; }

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
