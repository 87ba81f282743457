/*
 * Maps label_key rows: a Unicode name, an optional description, a division id and an integer
 * color, plus change and create audit columns. Id and CreateDate are generated on insert and read
 * back; ChangeLogId widens Id to long and is not stored. The class implements only IDataObject,
 * although it carries the same audit columns as the types that implement IChangeAndCreateDate.
 */
using System;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name = "label_key")]
  public class LabelKey : IDataObject
  {
    #region Columns

    [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
    public int Id { get; set; }

    public long ChangeLogId => this.Id;

    [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public string Name { get; set; }

    [Column(Name = "description", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
    public string Description { get; set; }

    [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public int DivisionId { get; set; }

    [Column(Name = "color", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public int Color { get; set; }

    /// <summary>
    /// Unlike the other types here, ChangeDate is checked for conflicts when it changes. If another
    /// writer altered it after this object was loaded, SubmitChanges reports a change conflict
    /// instead of updating the row.
    /// </summary>
    [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public DateTime ChangeDate { get; set; }

    [Column(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
    public int? ChangeContactId { get; set; }

    [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
    public DateTime CreateDate { get; set; }

    [Column(Name = "create_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
    public int? CreateContactId { get; set; }

    #endregion Columns

    #region Constructors

    /// <summary>
    /// The empty constructor leaves every property at its default value.
    /// </summary>
    public LabelKey()
    {
    }

    #endregion Constructors
  }
}
