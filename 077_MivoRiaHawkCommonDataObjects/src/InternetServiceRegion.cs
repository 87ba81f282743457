/*
 * Maps internet_service_region rows, whose one-byte Id and CreateDate are generated by the
 * database and read back after insert.
 */
using System;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name = "internet_service_region")]
  public class InternetServiceRegion : IDataObject, IChangeAndCreateDate
  {
    #region Columns

    [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
    public byte Id { get; set; }

    [Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public string Name { get; set; }

    [Column(Name = "description", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public string Description { get; set; }

    [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime CreateDate { get; set; }

    #endregion Columns

    #region Interface Implementation

    /// <summary>
    /// These three properties and ChangeLogId have no Column attribute, so LINQ to SQL neither
    /// loads nor saves them. They hold values only in memory to meet the interfaces. ChangeLogId
    /// widens the byte Id, so an Id of 7 gives 7L.
    /// </summary>
    public DateTime ChangeDate { get; set; }

    public int? ChangeContactId { get; set; }

    public int? CreateContactId { get; set; }

    public long ChangeLogId { get { return this.Id; } }

    #endregion Interface Implementation
  }
}
