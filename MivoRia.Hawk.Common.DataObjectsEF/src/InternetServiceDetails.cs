/*
 * Maps a row of internet_service_details to an Entity Framework entity holding one identity string
 * with its identity type and status, tied to an internet service, a custom internet service, or
 * neither, as both links are nullable. ChangeLogId widens the database-generated Id to long for
 * IDataObject.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("internet_service_details")]
  public class InternetServiceDetails : IDataObject, IChangeAndCreateDate
  {
    public long ChangeLogId
    {
      get { return Id; }
    }

    [Column("custom_internet_service_id")]
    public int? CustomInternetServiceId { get; set; }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("identity_type_id")]
    public byte IdentityTypeId { get; set; }

    /// <summary>
    /// Stored as-is; this entity does not validate it against IdentityTypeId.
    /// </summary>
    [Column("identity")]
    public string Identity { get; set; }

    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    [Column("internet_service_id")]
    public short? InternetServiceId { get; set; }

    [Column("create_date")]
    public DateTime CreateDate { get; set; }

    [Column("create_contact_id")]
    public int? CreateContactId { get; set; }

    [Column("change_date")]
    public DateTime ChangeDate { get; set; }

    [Column("change_contact_id")]
    public int? ChangeContactId { get; set; }
  }
}
