/*
 * Maps a row of glimpse_sonar_license_contract to an Entity Framework entity with a contract
 * period, an auto-renew flag and per-contract limits. ChangeLogId exposes the database-generated
 * Id as a long for IDataObject, and the audit columns back IChangeAndCreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("glimpse_sonar_license_contract")]
  public class GlimpseSonarLicenseContract : IDataObject, IChangeAndCreateDate
  {
    /// <summary>
    /// Widens the int Id to long, so it reads 0 until the row has been saved.
    /// </summary>
    public long ChangeLogId
    {
      get { return Id; }
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("client_id")]
    public int ClientId { get; set; }

    [Column("start_time")]
    public DateTime StartTime { get; set; }

    [Column("end_time")]
    public DateTime EndTime { get; set; }

    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    [Column("is_autorenew")]
    public bool IsAutorenew { get; set; }

    [Column("salesforce_id")]
    public string SalesforceId { get; set; }

    /// <summary>
    /// Column strings here mix camelCase and snake_case; they, not the property names, must match
    /// the table.
    /// </summary>
    [Column("maxNumDevices")]
    public int? MaxNumDevices { get; set; }

    [Column("maxNumCustomApps")]
    public int? MaxNumCustomApps { get; set; }

    [Column("maxNumLocations")]
    public int? MaxNumLocations { get; set; }

    /// <summary>
    /// Unlike the three nullable limits above, this one is a plain int, so the column is expected
    /// to hold a value whenever the row is read.
    /// </summary>
    [Column("max_endpoint_tests")]
    public int MaxNumEndpointTests { get; set; }

    [Column("package_id")]
    public int? PackageId { get; set; }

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
