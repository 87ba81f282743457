/*
 * Maps a row of contact_test_expiration_status, linking a contact, a test and a required e-mail
 * address to an optional expiration status id. It implements IDataObject alone and has no create
 * columns, only a change date.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.Data.Linq;
  using System.Data.Linq.Mapping;

  [Table( Name = "contact_test_expiration_status" )]
  public class ContactTestExpirationStatus : IDataObject
  {
    #region interface implementation

    /// <summary>
    /// Id is an int here; the getter widens it to long for the change log.
    /// </summary>
    public long ChangeLogId { get { return this.Id; } }

    #endregion interface implementation

    #region database properties

    [Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
    public int Id { get; set; }

    [Column( Name = "contact_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public int ContactId { get; set; }

    [Column( Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public long TestId { get; set; }

    [Column( Name = "email", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public string Email { get; set; }

    /// <summary>
    /// Mapped to expiration_status_id even though the property name adds Type; null means no status
    /// is stored.
    /// </summary>
    [Column( Name = "expiration_status_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
    public byte? ExpirationStatusTypeId { get; set; }

    /// <summary>
    /// Not database-generated, so the caller must supply it before inserting.
    /// </summary>
    [Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
    public DateTime ChangeDate { get; set; }

    #endregion database properties
  }
}
