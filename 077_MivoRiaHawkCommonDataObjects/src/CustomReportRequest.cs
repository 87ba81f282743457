/*
 * Maps one row of the custom_report_request table to a LINQ to SQL entity, so a DataContext can
 * query, insert and update it through the attribute metadata. Id comes from the database, and
 * every other column is a plain read/write property whose UpdateCheck setting decides whether it
 * joins the optimistic concurrency check on update.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name = "custom_report_request")]
  public class CustomReportRequest
  {
    /// <summary>
    /// The database assigns Id, and AutoSync.OnInsert makes LINQ to SQL read the new value back
    /// into this property after SubmitChanges inserts the row, so it stays 0 until then.
    /// </summary>
    [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
    public long Id { get; set; }

    /// <summary>
    /// WhenChanged puts this column in the UPDATE's WHERE clause only when its value was changed,
    /// so a concurrent edit of the same column makes the update fail with a
    /// ChangeConflictException.
    /// </summary>
    [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public int DivisionId { get; set; }

    [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public string Name { get; set; }

    [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public byte StatusTypeId { get; set; }

    [Column(Name = "custom_report_request_type_id", DbType = "TINYINT", CanBeNull = false,
      UpdateCheck = UpdateCheck.WhenChanged)]
    public byte? CustomReportRequestTypeId { get; set; }

    /// <summary>
    /// Nullable columns like this one map to C# nullable types, so a missing value is stored as
    /// NULL, not zero.
    /// </summary>
    [Column(Name = "schedule_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
    public int? ScheduleId { get; set; }

    [Column(Name = "run_once_date_start", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
    public DateTime? RunOnceDateStart { get; set; }

    [Column(Name = "run_once_date_end", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
    public DateTime? RunOnceDateEnd { get; set; }

    [Column(Name = "lookback_interval_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
    public byte? LookbackIntervalTypeId { get; set; }

    [Column(Name = "lookback_interval_max_amount", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
    public int? LookbackIntervalMaxAmount { get; set; }

    [Column(Name = "lookback_interval_min_amount", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
    public int? LookbackIntervalMinAmount { get; set; }

    [Column(Name = "date_aggregation_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public byte DateAggregationTypeId { get; set; }

    [Column(Name = "product_key_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
    public int? ProductKeyFlags { get; set; }

    [Column(Name = "test_key_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
    public int? TestKeyFlags { get; set; }

    [Column(Name = "host_key_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
    public int? HostKeyFlags { get; set; }

    [Column(Name = "node_key_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
    public int? NodeKeyFlags { get; set; }

    [Column(Name = "filter_logic", DbType = "NVARCHAR(1024)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
    public string FilterLogic { get; set; }

    /// <summary>
    /// The audit columns use UpdateCheck.Never, so they are left out of conflict detection; they
    /// are not database-generated, so the caller must set ChangeDate and CreateDate before insert,
    /// as the default DateTime lies outside the SQL DATETIME range.
    /// </summary>
    [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime ChangeDate { get; set; }

    [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
    public int? ChangeContactId { get; set; }

    [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime CreateDate { get; set; }

    [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
    public int? CreateContactId { get; set; }
  }
}
