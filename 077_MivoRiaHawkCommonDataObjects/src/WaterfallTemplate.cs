/*
 * Maps a waterfall_template row that attaches display settings to an optional owning object given
 * by ObjectTypeId and ObjectId. The fields to show are packed into one non-nullable BIGINT bit
 * mask, and further template options go into a nullable INT. The class has no associations. The
 * database fills Id and CreateDate on insert, and the audit columns never join a concurrency
 * check.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name="waterfall_template")]
  public class WaterfallTemplate : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject, MivoRia.Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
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
    /// A long gives room for 64 field bits. Because the column is non-null, a new template with no
    /// bits set stores 0.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="waterfall_display_fields_bit_flags", DbType="BIGINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public long DisplayFieldBitFlags
    {
      get;
      set;
    }

    /// <summary>
    /// Nullable, so a template can leave these options unset instead of storing 0.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="waterfall_template_flags", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
    public int? TemplateFlags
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

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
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

    public WaterfallTemplate()
    {
    }
  }
}
#pragma warning restore 1591
