/*
 * Maps one visualization_associated_items row, which is a child of a Visualization keyed by a
 * BIGINT Id and linked back by VisualizationId. It carries a setting item number and its values as
 * a string of up to 255 characters. It has no audit columns and declares no navigation back to its
 * parent.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name="visualization_associated_items")]
  public class VisualizationAssociatedItems : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject
  {

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="BIGINT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
    public long Id
    {
      get;
      set;
    }

    /// <summary>
    /// The key is already long, so it is returned unchanged.
    /// </summary>
    public long ChangeLogId
    {
      get
      {
        return Id;
      }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="visualization_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
    public int VisualizationId
    {
      get;
      set;
    }

    /// <summary>
    /// The property is named ItemId but maps to the visualization_setting_flags_id TINYINT column.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="visualization_setting_flags_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
    public byte ItemId
    {
      get;
      set;
    }

    /// <summary>
    /// Several values can share this one VARCHAR(255) string.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="item_values", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
    public string ItemValues
    {
      get;
      set;
    }

    public VisualizationAssociatedItems()
    {
    }
  }
}
#pragma warning restore 1591
