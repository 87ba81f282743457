/*
 * Maps a row of internet_service_override to an Entity Framework entity that attaches an override
 * type and status to one object, named by an object type id and a required long object id.
 * ChangeLogId widens the database-generated Id to long for IDataObject.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("internet_service_override")]
  public class InternetServiceOverride : IDataObject, IChangeAndCreateDate
  {
    public long ChangeLogId
    {
      get { return Id; }
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("object_type_id")]
    public byte ObjectTypeId { get; set; }

    [Column("object_id")]
    public long ObjectId { get; set; }

    /// <summary>
    /// Property OverrideType maps the override_type_id column; raw SQL must use the column name.
    /// </summary>
    [Column("override_type_id")]
    public byte OverrideType { get; set; }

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
