/*
 * Maps a row of instant_test_item to an Entity Framework entity linking one instant test, by its
 * long id, to one synthetic location with a status. It implements ICreateDate and has change_date
 * but no change contact; ChangeLogId returns the long Id directly.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("instant_test_item")]
  public class InstantTestItem : IDataObject, ICreateDate
  {
    public long ChangeLogId
    {
      get { return Id; }
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public long Id { get; set; }

    [Column("instant_test_id")]
    public long InstantTestId { get; set; }

    [Column("synthetic_location_id")]
    public short SyntheticLocationId { get; set; }

    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    [Column("create_date")]
    public DateTime CreateDate { get; set; }

    [Column("create_contact_id")]
    public int? CreateContactId { get; set; }

    [Column("change_date")]
    public DateTime ChangeDate { get; set; }
  }
}
