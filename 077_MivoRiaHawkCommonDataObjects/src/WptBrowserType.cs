/*
 * Maps a wpt_browser_type lookup row that pairs a display Name with WptName, both required strings
 * of up to 255 characters. Only creation is audited, and the database generates Id and CreateDate
 * on insert.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name="wpt_browser_type")]
  public class WptBrowserType : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
  {

    /// <summary>
    /// The column is SMALLINT but the property is int. ChangeLogId then widens it again to long.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="SMALLINT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
    public int Id
    {
      get;
      set;
    }

    public long ChangeLogId
    {
      get
      {
        return Id;
      }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="VARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public string Name
    {
      get;
      set;
    }

    /// <summary>
    /// Required like Name, so both strings must be set before an insert.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="wpt_name", DbType="VARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public string WptName
    {
      get;
      set;
    }

    /// <summary>
    /// Read back after insert and never part of a conflict check.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
    public DateTime CreateDate
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
    public int? CreateContactId
    {
      get;
      set;
    }

    public WptBrowserType()
    {
    }
  }
}
#pragma warning restore 1591
