/*
 * Maps one row of contact_rum_access_restriction for LINQ to SQL. The row pairs a contact and an
 * object type with a text column of restricted ids. The audit columns for change and create
 * exposed through the implemented interfaces complete the row.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.Data.Linq.Mapping;

  /// <summary>
  /// Represents the contact_rum_access_restriction table
  /// </summary>
  [Table( Name = "contact_rum_access_restriction" )]
  public class ContactRumAccessRestriction : IDataObject, IChangeAndCreateDate, ICreateDate
  {
    #region interface implementation

    /// <summary>
    /// Change-log entries use the primary key itself, which is already a long here.
    /// </summary>
    public long ChangeLogId { get { return this.Id; } }

    #endregion interface implementation

    #region database properties

    /// <summary>
    /// Assigned by the database; AutoSync.OnInsert reads it back after SubmitChanges inserts the
    /// row, so it stays 0 on a new object until then.
    /// </summary>
    [Column( Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
    public long Id { get; set; }

    [Column( Name = "contact_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public int ContactId { get; set; }

    [Column( Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public byte ObjectTypeId { get; set; }

    /// <summary>
    /// Nullable NVARCHAR(MAX) text that nothing in this class parses.
    /// </summary>
    [Column( Name = "denormalized_restricted_ids", DbType = "NVARCHAR(MAX)", UpdateCheck = UpdateCheck.WhenChanged )]
    public string DenormalizedRestrictedIds { get; set; }

    /// <summary>
    /// UpdateCheck.Never keeps this and the other audit columns out of the optimistic concurrency
    /// check, so differing values there alone never raise an update conflict.
    /// </summary>
    [Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
    public DateTime ChangeDate { get; set; }

    [Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
    public int? ChangeContactId { get; set; }

    [Column( Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
    public DateTime CreateDate { get; set; }

    [Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
    public int? CreateContactId { get; set; }

    #endregion database properties
  }
}
