/*
 * Maps invalid_test_report_data_interval rows. Each row is a required start and end time with a
 * reason id, optionally narrowed to an object (type and id), a synthetic location and a set of
 * monitor-type flags. Cleanup columns hold an optional cleanup date, a revoke flag and a note. Id
 * and CreateDate are generated on insert and read back by LINQ to SQL; every other column comes
 * from the caller.
 */
using System;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name = "invalid_test_report_data_interval")]
  public class InvalidTestReportDataInterval : IDataObject, IChangeAndCreateDate
  {
    #region Columns

    [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
    public int Id { get; set; }

    /// <summary>
    /// The scoping columns use nullable C# types, which matches the default CanBeNull of true. Any
    /// of them may be null, and a null is written as SQL NULL.
    /// </summary>
    [Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
    public byte? ObjectTypeId { get; set; }

    [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
    public long? ObjectId { get; set; }

    [Column(Name = "synthetic_location_id", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
    public short? SyntheticLocationId { get; set; }

    /// <summary>
    /// A 64-bit flag column. The C# long holds all 64 bits that the BIGINT stores, including the
    /// sign bit.
    /// </summary>
    [Column(Name = "monitor_type_bit_flags", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
    public long? MonitorTypeBitFlags { get; set; }

    /// <summary>
    /// Both interval bounds are required DATETIME columns. An unset DateTime defaults to
    /// DateTime.MinValue.
    /// </summary>
    [Column(Name = "interval_start", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public DateTime IntervalStart { get; set; }

    [Column(Name = "interval_end", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public DateTime IntervalEnd { get; set; }

    [Column(Name = "invalid_test_report_data_reason_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public byte InvalidTestReportDataReasonId { get; set; }

    [Column(Name = "invalid_test_report_data_bit_flags", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
    public int? InvalidTestReportDataBitFlags { get; set; }

    [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public byte StatusTypeId { get; set; }

    /// <summary>
    /// Nullable, so a row can be saved with no cleanup date, revoke flag or note.
    /// </summary>
    [Column(Name = "cleanup_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
    public DateTime? CleanupDate { get; set; }

    [Column(Name = "revoke_cleanup", DbType = "BIT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
    public bool? RevokeCleanup { get; set; }

    [Column(Name = "note", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
    public string Note { get; set; }

    [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime ChangeDate { get; set; }

    [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
    public int? ChangeContactId { get; set; }

    [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
    public DateTime CreateDate { get; set; }

    [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
    public int? CreateContactId { get; set; }

    #endregion Columns

    #region Interface Implementation

    /// <summary>
    /// Unmapped; exposes Id widened to long for the change-log interface.
    /// </summary>
    public long ChangeLogId { get { return this.Id; } }

    #endregion Interface Implementation
  }
}
