/*
 * Binds each property to a snake_case column of the incident table through data annotations, with
 * Id as an identity key that the database fills on insert.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  /// <summary>
  /// Maps one row of incident (EF twin of the LINQ to SQL entity in DataObjects).
  /// ChangeLogId exposes the 64-bit id for the change-log interfaces.
  /// </summary>
  [Table("incident")]
  public class Incident : IDataObject, IChangeAndCreateDate
  {
    /// <summary>
    /// Has no setter, so EF Core's conventions leave it out of the mapped columns; it simply
    /// returns Id.
    /// </summary>
    public long ChangeLogId
    {
      get { return Id; }
    }

    /// <summary>
    /// With Identity, EF Core leaves id out of the INSERT and reads the generated value back after
    /// saving.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public long Id { get; set; }

    [Column("division_id")]
    public int DivisionId { get; set; }

    [Column("name")]
    public string Name { get; set; }

    [Column("description")]
    public string Description { get; set; }

    [Column("ticket_id")]
    public string TicketId { get; set; }

    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    [Column("start_time")]
    public DateTime StartTime { get; set; }

    /// <summary>
    /// Nullable, unlike StartTime, so a row may carry no end_time value and code reading it must
    /// handle null.
    /// </summary>
    [Column("end_time")]
    public DateTime? EndTime { get; set; }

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
