/*
 * Maps a row of internet_service to an Entity Framework entity: a named service with a
 * description, provider, type and status, optionally under a parent service. ChangeLogId widens
 * the short Id to long for IDataObject, and the audit columns back IChangeAndCreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("internet_service")]
  public class InternetService : IDataObject, IChangeAndCreateDate
  {
    public long ChangeLogId
    {
      get { return Id; }
    }

    /// <summary>
    /// A short identity key, so at most 32767 positive ids;
    /// InternetServiceDetails.InternetServiceId uses the same short type.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public short Id { get; set; }

    /// <summary>
    /// Same short type as Id; null leaves the service without a parent.
    /// </summary>
    [Column("parent_internet_service_id")]
    public short? ParentInternetServiceId { get; set; }

    [Column("name")]
    public string Name { get; set; }

    [Column("description")]
    public string Description { get; set; }

    [Column("internet_service_provider")]
    public string InternetServiceProvider { get; set; }

    [Column("internet_service_type_id")]
    public byte InternetServiceTypeId { get; set; }

    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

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
