/*
 * Maps internet_service_type rows: a name, a description, a category id and an is_custom bit. The
 * byte Id and CreateDate are generated by the database and copied back after insert.
 */
using System;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name = "internet_service_type")]
  public class InternetServiceType : IDataObject, IChangeAndCreateDate
  {
    #region Columns

    [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
    public byte Id { get; set; }

    [Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public string Name { get; set; }

    [Column(Name = "description", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public string Description { get; set; }

    /// <summary>
    /// UpdateCheck.Never leaves the category out of the concurrency check. Name, description and
    /// is_custom are checked only when they have changed.
    /// </summary>
    [Column(Name = "internet_service_category_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public byte InternetServiceCategoryId { get; set; }

    [Column(Name = "is_custom", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public bool IsCustom { get; set; }

    [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime CreateDate { get; set; }

    #endregion Columns

    #region Interface Implementation

    /// <summary>
    /// Like ChangeLogId, these three properties are unmapped. Changes to them never reach the
    /// table, and freshly loaded objects hold their defaults: null, or DateTime.MinValue.
    /// </summary>
    public DateTime ChangeDate { get; set; }

    public int? ChangeContactId { get; set; }

    public int? CreateContactId { get; set; }

    public long ChangeLogId { get { return this.Id; } }

    #endregion Interface Implementation
  }
}
