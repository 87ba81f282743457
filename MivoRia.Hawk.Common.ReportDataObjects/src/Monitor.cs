using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
    /// <summary>
    /// Maps one row of report_test_monitor_day: the monitoring results for one test and monitor
    /// type on one calendar day. The two msec aggregates are sums and not averages. An average per
    /// test is the aggregate divided by count_tests: for example, a total_time_msec_aggregate of
    /// 12000 over a count_tests of 4 gives 3000 ms. Dividing needs a check for a count_tests of
    /// zero. The apdex pair is kept separately from count_tests, and either may be null. A mean
    /// apdex score is apdex_score_aggregate divided by apdex_count: for example, 3.6 over 4 gives
    /// 0.9. That is meaningful only when both values are present and apdex_count is greater than
    /// zero. All columns use UpdateCheck.Never.
    /// </summary>
    [Table(Name = "report_test_monitor_day")]
    public class ReportTestMonitorDay
    {
        /// <summary>
        /// Gets/Sets the reportInterval column for the report_test_monitor_day table
        /// </summary>
        /// <value>
        /// 'report_interval' as type DATETIME
        /// </value>
        [Column(Name = "report_interval", Storage = "_reportInterval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportInterval
        {
            // Returns the stored field. Rows read from the table fill the field directly and do
            // not pass through the day-snapping setter.
            get { return this._reportInterval; }
            // Truncates to midnight of the same date and keeps the Kind, so 23:59:59 stays on its
            // own day rather than moving to the next one. No time zone is converted, so the day
            // boundary is that of the zone the caller's value is in.
            set { this._reportInterval = value.Date; }
        }

        /// <summary>
        /// Backing field named in the column's Storage string. It must keep this name for the
        /// mapping to resolve at run time.
        /// </summary>
        private DateTime _reportInterval;
        /// <summary>
        /// Gets/Sets the testId column for the report_test_monitor_day table
        /// </summary>
        /// <value>
        /// 'test_id' as type BIGINT
        /// </value>
        [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TestId { get; set; }

        /// <summary>
        /// Gets/Sets the monitorTypeId column for the report_test_monitor_day table
        /// </summary>
        /// <value>
        /// 'monitor_type_id' as type TINYINT
        /// </value>
        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte MonitorTypeId { get; set; }

        /// <summary>
        /// Gets/Sets the countTests column for the report_test_monitor_day table
        /// </summary>
        /// <value>
        /// 'count_tests' as type INT
        /// </value>
        [Column(Name = "count_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int CountTests { get; set; }

        /// <summary>
        /// Gets/Sets the countTestsFailed column for the report_test_monitor_day table
        /// </summary>
        /// <value>
        /// 'count_tests_failed' as type INT
        /// </value>
        [Column(Name = "count_tests_failed", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int CountTestsFailed { get; set; }

        /// <summary>
        /// Gets/Sets the totalTimeMSecAggregate column for the report_test_monitor_day table
        /// </summary>
        /// <value>
        /// 'total_time_msec_aggregate' as type BIGINT
        /// </value>
        [Column(Name = "total_time_msec_aggregate", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TotalTimeMSecAggregate { get; set; }

        /// <summary>
        /// Gets/Sets the pageLoadTimeMSecAggregate column for the report_test_monitor_day table
        /// </summary>
        /// <value>
        /// 'page_load_time_msec_aggregate' as type BIGINT
        /// </value>
        [Column(Name = "page_load_time_msec_aggregate", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long PageLoadTimeMSecAggregate { get; set; }

        /// <summary>
        /// Gets/Sets the apdexCount column for the report_test_monitor_day table
        /// </summary>
        /// <value>
        /// 'apdex_count' as type INT
        /// </value>
        [Column(Name = "apdex_count", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ApdexCount { get; set; }

        /// <summary>
        /// Gets/Sets the apdexScoreAggregate column for the report_test_monitor_day table
        /// </summary>
        /// <value>
        /// 'apdex_score_aggregate' as type REAL
        /// </value>
        [Column(Name = "apdex_score_aggregate", DbType = "REAL", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public float? ApdexScoreAggregate { get; set; }
    }

    /// <summary>
    /// Maps one row of report_test_monitor_hour. It has the same columns and types as the daily
    /// monitor table, but the ReportInterval setter snaps to the start of the hour rather than to
    /// the day. Averages are derived the same way as in the daily table: divide an aggregate by
    /// count_tests, or divide the apdex score aggregate by apdex_count, and guard against a zero
    /// count. All columns use UpdateCheck.Never.
    /// </summary>
    [Table(Name = "report_test_monitor_hour")]
    public class ReportTestMonitorHour
    {
        /// <summary>
        /// Gets/Sets the reportInterval column for the report_test_monitor_hour table
        /// </summary>
        /// <value>
        /// 'report_interval' as type DATETIME
        /// </value>
        [Column(Name = "report_interval", Storage = "_reportInterval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportInterval
        {
            // Returns the stored field. Values loaded from the database go straight into the field
            // through Storage and skip the hourly truncation.
            get { return this._reportInterval; }
            // Drops minutes, seconds and ticks while keeping the date and hour. For example,
            // 09:05:30 becomes 09:00:00. The value is never rounded up to the next hour, and no
            // time-zone adjustment is applied.
            set { this._reportInterval = value.Date.AddHours(value.Hour); }
        }

        /// <summary>
        /// Backing field named in Storage = "_reportInterval". Renaming it without also updating
        /// that string breaks the mapping at run time.
        /// </summary>
        private DateTime _reportInterval;
        /// <summary>
        /// Gets/Sets the testId column for the report_test_monitor_hour table
        /// </summary>
        /// <value>
        /// 'test_id' as type BIGINT
        /// </value>
        [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TestId { get; set; }

        /// <summary>
        /// Gets/Sets the monitorTypeId column for the report_test_monitor_hour table
        /// </summary>
        /// <value>
        /// 'monitor_type_id' as type TINYINT
        /// </value>
        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte MonitorTypeId { get; set; }

        /// <summary>
        /// Gets/Sets the countTests column for the report_test_monitor_hour table
        /// </summary>
        /// <value>
        /// 'count_tests' as type INT
        /// </value>
        [Column(Name = "count_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int CountTests { get; set; }

        /// <summary>
        /// Gets/Sets the countTestsFailed column for the report_test_monitor_hour table
        /// </summary>
        /// <value>
        /// 'count_tests_failed' as type INT
        /// </value>
        [Column(Name = "count_tests_failed", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int CountTestsFailed { get; set; }

        /// <summary>
        /// Gets/Sets the totalTimeMSecAggregate column for the report_test_monitor_hour table
        /// </summary>
        /// <value>
        /// 'total_time_msec_aggregate' as type BIGINT
        /// </value>
        [Column(Name = "total_time_msec_aggregate", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TotalTimeMSecAggregate { get; set; }

        /// <summary>
        /// Gets/Sets the pageLoadTimeMSecAggregate column for the report_test_monitor_hour table
        /// </summary>
        /// <value>
        /// 'page_load_time_msec_aggregate' as type BIGINT
        /// </value>
        [Column(Name = "page_load_time_msec_aggregate", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long PageLoadTimeMSecAggregate { get; set; }

        /// <summary>
        /// Gets/Sets the apdexCount column for the report_test_monitor_hour table
        /// </summary>
        /// <value>
        /// 'apdex_count' as type INT
        /// </value>
        [Column(Name = "apdex_count", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ApdexCount { get; set; }

        /// <summary>
        /// Gets/Sets the apdexScoreAggregate column for the report_test_monitor_hour table
        /// </summary>
        /// <value>
        /// 'apdex_score_aggregate' as type REAL
        /// </value>
        [Column(Name = "apdex_score_aggregate", DbType = "REAL", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public float? ApdexScoreAggregate { get; set; }
    }

    /// <summary>
    /// Maps one row of report_test_monitor_minute. Unlike the day and hour tables, ReportInterval
    /// here is a plain auto-property, so no snapping is applied. Seconds and milliseconds are
    /// stored exactly as assigned, and callers must align values to the minute themselves if rows
    /// are to group per minute. The column types are narrower than in the day and hour tables.
    /// count_tests, count_tests_failed and apdex_count are SMALLINT, which holds values up to
    /// 32767. The msec aggregates are INT, which holds values up to 2147483647 ms, about 24.8 days
    /// in total per row. Summing several minute rows into one hour or day row should therefore use
    /// the wider types to avoid overflow.
    /// </summary>
    [Table(Name = "report_test_monitor_minute")]
    public class ReportTestMonitorMinute
    {
        /// <summary>
        /// Gets/Sets the reportInterval column for the report_test_monitor_minute table
        /// </summary>
        /// <value>
        /// 'report_interval' as type DATETIME
        /// </value>
        [Column(Name = "report_interval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportInterval { get; set; }

        /// <summary>
        /// Gets/Sets the testId column for the report_test_monitor_minute table
        /// </summary>
        /// <value>
        /// 'test_id' as type BIGINT
        /// </value>
        [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TestId { get; set; }

        /// <summary>
        /// Gets/Sets the monitorTypeId column for the report_test_monitor_minute table
        /// </summary>
        /// <value>
        /// 'monitor_type_id' as type TINYINT
        /// </value>
        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte MonitorTypeId { get; set; }

        /// <summary>
        /// Gets/Sets the countTests column for the report_test_monitor_minute table
        /// </summary>
        /// <value>
        /// 'count_tests' as type SMALLINT
        /// </value>
        [Column(Name = "count_tests", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public short CountTests { get; set; }

        /// <summary>
        /// Gets/Sets the countTestsFailed column for the report_test_monitor_minute table
        /// </summary>
        /// <value>
        /// 'count_tests_failed' as type SMALLINT
        /// </value>
        [Column(Name = "count_tests_failed", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public short CountTestsFailed { get; set; }

        /// <summary>
        /// Gets/Sets the totalTimeMSecAggregate column for the report_test_monitor_minute table
        /// </summary>
        /// <value>
        /// 'total_time_msec_aggregate' as type INT
        /// </value>
        [Column(Name = "total_time_msec_aggregate", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int TotalTimeMSecAggregate { get; set; }

        /// <summary>
        /// Gets/Sets the pageLoadTimeMSecAggregate column for the report_test_monitor_minute table
        /// </summary>
        /// <value>
        /// 'page_load_time_msec_aggregate' as type INT
        /// </value>
        [Column(Name = "page_load_time_msec_aggregate", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int PageLoadTimeMSecAggregate { get; set; }

        /// <summary>
        /// Gets/Sets the apdexCount column for the report_test_monitor_minute table
        /// </summary>
        /// <value>
        /// 'apdex_count' as type SMALLINT
        /// </value>
        [Column(Name = "apdex_count", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public short? ApdexCount { get; set; }

        /// <summary>
        /// Gets/Sets the apdexScoreAggregate column for the report_test_monitor_minute table
        /// </summary>
        /// <value>
        /// 'apdex_score_aggregate' as type REAL
        /// </value>
        [Column(Name = "apdex_score_aggregate", DbType = "REAL", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public float? ApdexScoreAggregate { get; set; }
    }

    /// <summary>
    /// Maps one row of report_test_monitor_set, which holds results per report interval, synthetic
    /// monitor set and synthetic location rather than per test. ReportInterval has no snapping
    /// setter, so values are stored exactly as assigned. total_time_msec is a plain sum. An average
    /// per test is total_time_msec divided by count_tests: for example, 9000 over 3 gives 3000 ms,
    /// and the division needs a guard for zero. count_tests_unique is separate from count_tests, so
    /// it can be lower when a test runs more than once in an interval. All columns use
    /// UpdateCheck.Never, so updates overwrite without checking for concurrent changes.
    /// </summary>
    [Table(Name = "report_test_monitor_set")]
    public class ReportTestMonitorSet
    {
        /// <summary>
        /// Gets/Sets the reportInterval column for the report_test_monitor_set table
        /// </summary>
        /// <value>
        /// 'report_interval' as type DATETIME
        /// </value>
        [Column(Name = "report_interval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportInterval { get; set; }

        /// <summary>
        /// Gets/Sets the countTests column for the report_test_monitor_set table
        /// </summary>
        /// <value>
        /// 'count_tests' as type INT
        /// </value>
        [Column(Name = "count_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int CountTests { get; set; }

        /// <summary>
        /// Gets/Sets the countTestsFailed column for the report_test_monitor_set table
        /// </summary>
        /// <value>
        /// 'count_tests_failed' as type INT
        /// </value>
        [Column(Name = "count_tests_failed", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int CountTestsFailed { get; set; }

        /// <summary>
        /// Gets/Sets the countTestsUnique column for the report_test_monitor_set table
        /// </summary>
        /// <value>
        /// 'count_tests_unique' as type INT
        /// </value>
        [Column(Name = "count_tests_unique", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int? CountTestsUnique { get; set; }

        /// <summary>
        /// Gets/Sets the totalTimeMSec column for the report_test_monitor_set table
        /// </summary>
        /// <value>
        /// 'total_time_msec' as type BIGINT
        /// </value>
        [Column(Name = "total_time_msec", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TotalTimeMSec { get; set; }

        /// <summary>
        /// Gets/Sets the syntheticMonitorSetId column for the report_test_monitor_set table
        /// </summary>
        /// <value>
        /// 'synthetic_monitor_set_id' as type INT
        /// </value>
        [Column(Name = "synthetic_monitor_set_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int SyntheticMonitorSetId { get; set; }

        /// <summary>
        /// Gets/Sets the syntheticLocationId column for the report_test_monitor_set table
        /// </summary>
        /// <value>
        /// 'synthetic_location_id' as type INT
        /// </value>
        [Column(Name = "synthetic_location_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int SyntheticLocationId { get; set; }
    }
}
