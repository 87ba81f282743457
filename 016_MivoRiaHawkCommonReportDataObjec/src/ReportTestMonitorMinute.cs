/*
 * Maps one row of report_test_monitor_minute, which holds counts and millisecond totals for one
 * test and monitor type in one minute. Unlike the day and hour tables, ReportInterval is a plain
 * auto-property. The value is stored as given, with no rounding to the minute.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
    [Table(Name = "report_test_monitor_minute")]
    public class ReportTestMonitorMinute
    {
        /// <summary>
        /// Because no setter rounds it, whatever seconds or fractions are assigned are written as
        /// they are.
        /// </summary>
        [Column(Name = "report_interval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportInterval { get; set; }

        [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TestId { get; set; }

        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte MonitorTypeId { get; set; }

        /// <summary>
        /// The counts are SMALLINT/short, so they hold at most 32767 per row.
        /// </summary>
        [Column(Name = "count_tests", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public short CountTests { get; set; }

        [Column(Name = "count_tests_failed", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public short CountTestsFailed { get; set; }

        /// <summary>
        /// INT/int millisecond totals reach at most 2147483647 ms, which is about 24.8 days of
        /// summed time for one minute's row.
        /// </summary>
        [Column(Name = "total_time_msec_aggregate", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int TotalTimeMSecAggregate { get; set; }

        [Column(Name = "page_load_time_msec_aggregate", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int PageLoadTimeMSecAggregate { get; set; }

        /// <summary>
        /// If null, there was not enough information to calculate APDEX.
        /// </summary>
        [Column(Name = "apdex_count", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public short? ApdexCount { get; set; }

        /// <summary>
        /// If null, there was not enough information to calculate APDEX.
        /// </summary>
        [Column(Name = "apdex_score_aggregate", DbType = "REAL", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public float? ApdexScoreAggregate { get; set; }
    }
}
