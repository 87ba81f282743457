/*
 * Maps a widget row, which is a named item of a given widget type with a public flag and a
 * generated date. It can optionally be tied to an owning object and to an id kept beside its type.
 * The DashboardWidget set gathers every DashboardWidget row whose WidgetId equals this widget's
 * Id, and the constructor creates that set so it is never null. Id is a BIGINT that, with
 * CreateDate, is read back after insert, while the audit columns never enter conflict checks.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name="widget")]
  public class Widget : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject, MivoRia.Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
  {
    /// <summary>
    /// Backing field for the DashboardWidget association. Assign in the setter refills this set
    /// instead of replacing it.
    /// </summary>
    private EntitySet<DashboardWidget> _dashboardWidgets;

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="BIGINT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
    public long Id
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

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_id", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
    public long? ObjectId
    {
      get;
      set;
    }

    /// <summary>
    /// Not mapped. Id is already long, so it is returned unchanged.
    /// </summary>
    public long ChangeLogId
    {
      get
      {
        return Id;
      }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="NVARCHAR(64)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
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
    /// A required byte, so a new widget with no type set is written with 0.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="widget_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public byte WidgetTypeId
    {
      get;
      set;
    }

    /// <summary>
    /// An optional BIGINT stored beside WidgetTypeId. It stays null when nothing is set.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="widget_type_associated_id", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
    public long? WidgetTypeAssociatedId
    {
      get;
      set;
    }

    /// <summary>
    /// ThisKey Id and OtherKey WidgetId make this a one-to-many link from the widget to its
    /// DashboardWidget rows.
    /// </summary>
    [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_dashboardWidgets", ThisKey="Id", OtherKey="WidgetId")]
    public EntitySet<DashboardWidget> DashboardWidget
    {
      get
      {
        return _dashboardWidgets;
      }
      set
      {
        _dashboardWidgets.Assign(value);
      }
    }

    /// <summary>
    /// A non-nullable bit, so a new widget is stored as not public unless IsPublic is set.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="is_public", DbType="BIT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public bool IsPublic
    {
      get;
      set;
    }

    /// <summary>
    /// Nullable and not generated by the database, so it stays null until code sets it.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="generated_date", DbType="DATETIME", UpdateCheck=UpdateCheck.WhenChanged)]
    public DateTime? GeneratedDate
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
    public DateTime ChangeDate
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
    public int? ChangeContactId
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

    public Widget()
    {
      _dashboardWidgets = new EntitySet<DashboardWidget>();
    }
  }
}
#pragma warning restore 1591
