/*
 * Maps a wpt_connection_type row that describes a network profile by name, upload and download
 * speed, and round-trip time, all required. Only creation is audited. The database generates Id
 * and CreateDate on insert, and CreateDate is never conflict checked.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name="wpt_connection_type")]
  public class WptConnectionType : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
  {

    /// <summary>
    /// The column is SMALLINT but the property is int. ChangeLogId widens it again to long.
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
    /// UploadSpeed maps to the speed_up column and DownloadSpeed to speed_down, both non-null INT.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="speed_up", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public int UploadSpeed
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="speed_down", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public int DownloadSpeed
    {
      get;
      set;
    }

    /// <summary>
    /// SMALLINT held as short, so the round-trip time stays within -32,768 to 32,767.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="round_trip_time", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public short RoundTripTime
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

    public WptConnectionType()
    {
    }
  }
}
#pragma warning restore 1591
