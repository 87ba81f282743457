/*
 * Maps internet_weather_config rows. Each row is tied to one object through an object type id and
 * a 64-bit object id, and carries a status type id. The database fills Id and CreateDate on
 * insert, and LINQ to SQL reads them back; ChangeDate is written by the caller.
 */
using System;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name = "internet_weather_config")]
  public class InternetWeatherConfig : IDataObject, IChangeAndCreateDate
  {
    #region Columns

    [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
    public int Id { get; set; }

    /// <summary>
    /// Unmapped; returns Id as a long for the change-log interface.
    /// </summary>
    public long ChangeLogId => this.Id;

    [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public byte ObjectTypeId { get; set; }

    [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public long ObjectId { get; set; }

    [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public byte StatusTypeId { get; set; }

    /// <summary>
    /// This value is not generated by the database, so an unset value stays DateTime.MinValue.
    /// UpdateCheck.Never on this column and the contact columns keeps them out of the concurrency
    /// check.
    /// </summary>
    [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime ChangeDate { get; set; }

    [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
    public int? ChangeContactId { get; set; }

    [Column(Name = "create_date", DbType = "DATETIME", AutoSync = AutoSync.OnInsert, CanBeNull = false, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
    public DateTime CreateDate { get; set; }

    [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
    public int? CreateContactId { get; set; }

    #endregion Columns
  }
}
