/*
 * Maps internet_service_stack_map_data_association rows. Each row joins a service object, given by
 * a type id and an INT id, to another object, given by a type id and a 64-bit id. Every mapped
 * column uses UpdateCheck.Never, so none takes part in the optimistic concurrency check on update.
 * The class implements ICreateDate and carries no change-date columns.
 */
using System;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name = "internet_service_stack_map_data_association")]
  public class InternetServiceStackMapDataAssociation : IDataObject, ICreateDate
  {
    #region Columns

    [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
    public int Id { get; set; }

    [Column(Name = "service_object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public byte ServiceObjectTypeId { get; set; }

    [Column(Name = "service_object_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public int ServiceObjectId { get; set; }

    [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public long ObjectId { get; set; }

    [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public byte ObjectTypeId { get; set; }

    [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime CreateDate { get; set; }

    [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
    public int? CreateContactId { get; set; }

    #endregion Columns

    #region Interface Implementation

    /// <summary>
    /// Widens the INT Id to long for the change-log interface. It is not a mapped column.
    /// </summary>
    public long ChangeLogId { get { return this.Id; } }

    #endregion Interface Implementation
  }
}
