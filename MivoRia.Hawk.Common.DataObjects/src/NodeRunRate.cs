/*
 * Maps rows of the node_run_rate table for LINQ to SQL, keeping per synthetic location a run rate,
 * a trend and the times at which warning and critical emails were sent, with separate ops
 * variants. Unlike the other mapped types here it does not implement IDataObject and has no
 * ChangeLogId or audit columns.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
  using System;
  using System.Data.Linq;
  using System.Data.Linq.Mapping;
  using MivoRia.Hawk.Common.Interfaces.DataObjects;

  [Table( Name = "[node_run_rate]" )]
  public class NodeRunRate
  {
    #region Constructors

    public NodeRunRate()
    {
    }

    #endregion Constructors

    #region Members
		[Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
		public int Id 
    {
			get;
			set;
		}

    [Column( Name = "synthetic_location_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public short SyntheticLocationId
    {
      get;
      set;
    }

    /// <summary>
    /// NUMERIC(7,3) holds seven digits with three after the point, so the largest stored magnitude
    /// is 9999.999; the value is read into a nullable double.
    /// </summary>
    [Column( Name = "run_rate", DbType = "NUMERIC(7,3)", UpdateCheck = UpdateCheck.WhenChanged )]
    public double? RunRate
    {
      get;
      set;
    }

    [Column( Name = "trend", DbType = "NUMERIC(7,3)", UpdateCheck = UpdateCheck.WhenChanged )]
    public double? Trend
    {
      get;
      set;
    }


    /// <summary>
    /// Each of the four email columns is a nullable DATETIME, so each timestamp can be set or
    /// cleared on its own.
    /// </summary>
    [Column( Name = "warning_email_sent", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
    public DateTime? WarningEmailSent
    {
      get;
      set;
    }


    [Column( Name = "critical_email_sent", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
    public DateTime? CriticalEmailSent
    {
      get;
      set;
    }

    [Column( Name = "ops_warning_email_sent", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
    public DateTime? OpsWarningEmailSent
    {
      get;
      set;
    }


    [Column( Name = "ops_critical_email_sent", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
    public DateTime? OpsCriticalEmailSent
    {
      get;
      set;
    }

    #endregion Members
  }
}
