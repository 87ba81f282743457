/*
 * Maps a visualization_script row holding one script text in a VARCHAR(MAX) column. Visualization
 * reaches it through ScriptId and ScriptBlock, and its Id is generated on insert.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name="visualization_script")]
  public class VisualizationScript : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject
  {

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
    public int Id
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

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="script", DbType="VARCHAR(MAX)", UpdateCheck=UpdateCheck.WhenChanged)]
    public string Script
    {
      get;
      set;
    }

    public VisualizationScript()
    {
    }
  }
}
#pragma warning restore 1591
