/*
 * Maps a wpt_device row that places a device of a given type in a folder. Only creation is
 * audited, and Id and CreateDate are read back from the database on insert.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name="wpt_device")]
  public class WptDevice : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
  {

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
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

    /// <summary>
    /// Uses AutoSync.OnInsert without IsDbGenerated, so the folder id set on the object is inserted
    /// and then refreshed from the stored row. With no UpdateCheck given, it takes part in conflict
    /// checks by default.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="folder_id", DbType="INT", CanBeNull=false, AutoSync=AutoSync.OnInsert)]
    public int FolderId
    {
      get;
      set;
    }

    /// <summary>
    /// Non-nullable SMALLINT held as short, so an unset device type is written as 0.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="device_type_id", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public short DeviceTypeId
    {
      get;
      set;
    }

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

    public WptDevice()
    {
    }
  }
}
#pragma warning restore 1591
