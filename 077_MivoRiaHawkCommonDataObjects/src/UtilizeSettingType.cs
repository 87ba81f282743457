/*
 * Maps the utilize_setting_type lookup table, which holds a byte key, a short name and
 * description, and optional string key ids for localized versions of each. Unlike the other mapped
 * tables here, its key is not generated by the database, so Id must be set before an insert. The
 * class also implements none of the data object interfaces and has no ChangeLogId.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name="utilize_setting_type")]
  public class UtilizeSettingType
  {

    /// <summary>
    /// Not IsDbGenerated, so the byte value set on the object is the key that gets inserted.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
    public byte Id
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="VARCHAR(32)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public string Name
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
    public int? NameStringKeyId
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="description", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
    public string Description
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="description_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
    public int? DescriptionStringKeyId
    {
      get;
      set;
    }

    /// <summary>
    /// Only this column is generated by the database. It is read back after insert and never used
    /// in conflict checks.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
    public DateTime CreateDate
    {
      get;
      set;
    }

    public UtilizeSettingType()
    {
    }
  }
}
#pragma warning restore 1591
