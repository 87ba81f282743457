/*
 * Maps a visualization row. It holds a name and description, an optional owning object given by
 * type and id, status, format and display settings, a required script and a set of associated
 * items. ScriptBlock is resolved through ScriptId, and AssociatedItems collects every
 * VisualizationAssociatedItems row whose VisualizationId equals this Id. The constructor creates
 * that set, so it is never null on a new object. Unlike the other audited classes here, the change
 * and create columns are checked for conflicts when changed, and CreateDate is not database
 * generated, so the object's values are the ones inserted.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name="visualization")]
  public class Visualization : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject, MivoRia.Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
  {
    private EntitySet<VisualizationAssociatedItems> _associatedItems;

    private EntityRef<VisualizationScript> _scriptRef;

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
    public int Id
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
    public byte? ObjectTypeId
    {
      get;
      set;
    }

    /// <summary>
    /// Nullable in both the property type and the mapping, so a row may carry no object id. The
    /// column is BIGINT here, while UserRole stores object_id as INT.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_id", DbType="BIGINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
    public long? ObjectId
    {
      get;
      set;
    }

    /// <summary>
    /// Not mapped. Returns the int Id widened to long.
    /// </summary>
    public long ChangeLogId
    {
      get
      {
        return Id;
      }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="NVARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public string Name
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="description", DbType="NVARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
    public string Description
    {
      get;
      set;
    }

    /// <summary>
    /// A non-nullable byte, so a new object with no status set is written with 0.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
    public byte StatusTypeId
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="is_raw_data", DbType="BIT", UpdateCheck=UpdateCheck.WhenChanged)]
    public bool? IsRawData
    {
      get;
      set;
    }

    /// <summary>
    /// The property is named DataFormat but maps to the data_format_id TINYINT column.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="data_format_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
    public byte? DataFormat
    {
      get;
      set;
    }

    /// <summary>
    /// Pairs this Id with each item's VisualizationId. The setter copies the given items into the
    /// existing set through Assign.
    /// </summary>
    [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_associatedItems", ThisKey="Id", OtherKey="VisualizationId")]
    public EntitySet<VisualizationAssociatedItems> AssociatedItems
    {
      get
      {
        return _associatedItems;
      }
      set
      {
        _associatedItems.Assign(value);
      }
    }

    /// <summary>
    /// Non-nullable INT, so every row names a script. An unset ScriptId is written as 0.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="visualization_script_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public int ScriptId
    {
      get;
      set;
    }

    /// <summary>
    /// ThisKey is ScriptId, and with no OtherKey the match is on VisualizationScript's primary key.
    /// The getter returns null until the script is loaded or assigned.
    /// </summary>
    [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_scriptRef", ThisKey="ScriptId")]
    public VisualizationScript ScriptBlock
    {
      get
      {
        return _scriptRef.Entity;
      }
      set
      {
        _scriptRef.Entity = value;
      }
    }

    /// <summary>
    /// All settings bits sit in the single settings_flags INT column, exposed as Settings.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="settings_flags", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
    public int Settings
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="max_metrics_count", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
    public byte? MetricsCount
    {
      get;
      set;
    }

    /// <summary>
    /// ImageId is a non-nullable byte, while LibraryId below may be null.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="image_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
    public byte ImageId
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="library_id", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
    public byte? LibraryId
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", UpdateCheck=UpdateCheck.WhenChanged)]
    public DateTime ChangeDate
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
    public int? ChangeContactId
    {
      get;
      set;
    }

    /// <summary>
    /// Has no IsDbGenerated or AutoSync, so the CreateDate held by the object is what gets
    /// inserted, and it is not refreshed afterwards.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", UpdateCheck=UpdateCheck.WhenChanged)]
    public DateTime CreateDate
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
    public int? CreateContactId
    {
      get;
      set;
    }

    public Visualization()
    {
      // The set must exist before the setter or LINQ to SQL calls Assign on it.
      _associatedItems = new EntitySet<VisualizationAssociatedItems>();
      _scriptRef = default(EntityRef<VisualizationScript>);
    }
  }
}
#pragma warning restore 1591
