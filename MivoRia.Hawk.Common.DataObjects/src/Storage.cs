/*
 * Maps rows of the storage table for LINQ to SQL, giving each storage a name, an optional name
 * string key, a status type and three SMALLINT values for capture, waterfall and raw data.
 * ChangeLogId widens the short Id to long for change logging. Only a database-generated create
 * date is recorded, with no change or contact audit columns.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
  using System;
  using System.Data.Linq;
  using System.Data.Linq.Mapping;
  using MivoRia.Hawk.Common.Interfaces.DataObjects;

  [Table( Name = "storage" )]
  public class Storage : IDataObject
  {
    public long ChangeLogId
    {
      get
      {
        return Id;
      }
    }

    #region Constructors

    public Storage()
    {
    }

    #endregion Constructors

    #region Members

    /// <summary>
    /// Unlike the other keys here, Id is not database-generated, so the caller must assign a unique
    /// value before inserting; SMALLINT caps it at 32767.
    /// </summary>
    [Column( Name = "id", DbType = "SMALLINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged )]
    public short Id
    {
      get;
      set;
    }

    [Column( Name = "name", DbType = "VARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public string Name
    {
      get;
      set;
    }

    [Column( Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
    public int? NameStringKeyId
    {
      get;
      set;
    }


    [Column( Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public byte StatusTypeId
    {
      get;
      set;
    }

    /// <summary>
    /// Generated by the database and read back after insert through AutoSync.OnInsert.
    /// </summary>
    [Column( Name = "create_date", DbType ="DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
    public DateTime CreateDate
    {
      get;
      set;
    }


    [Column( Name = "capture_storage", DbType ="SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public short CaptureStorage
    {
      get;
      set;
    }


    [Column( Name = "waterfall_storage", DbType ="SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public short WaterfallStorage
    {
      get;
      set;
    }


    [Column( Name = "raw_data_storage", DbType ="SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public short RawDataStorage
    {
      get;
      set;
    }

    #endregion Members
  }
}
