/*
 * Maps one row of report_test_monitor_hour, which holds counts and millisecond totals for one test
 * and monitor type in one hour. The ReportInterval setter rounds any assigned time down to the
 * start of its hour, which keeps every value set in code on an hour boundary.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
    [Table(Name = "report_test_monitor_hour")]
    public class ReportTestMonitorHour
    {
        /// <summary>
        /// Backing field named in the column's Storage, so LINQ to SQL loads database values
        /// straight into it without going through the rounding setter.
        /// </summary>
        private DateTime _reportInterval;

        [Column(Name = "report_interval", Storage = "_reportInterval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportInterval
        {
            get { return _reportInterval; }
            // Rebuilds the time from the date plus whole hours, dropping minutes, seconds and
            // fractions. For example, 14:37:52.5 gives Date 00:00, and adding Hour 14 gives
            // 14:00:00 on the same day.
            set { _reportInterval = value.Date.AddHours(value.Hour); }
        }

        [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TestId { get; set; }

        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte MonitorTypeId { get; set; }

        /// <summary>
        /// Counts are INT and millisecond totals BIGINT, the same widths as the daily table, unlike
        /// the narrower types of the per-minute table.
        /// </summary>
        [Column(Name = "count_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int CountTests { get; set; }

        [Column(Name = "count_tests_failed", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int CountTestsFailed { get; set; }

        [Column(Name = "total_time_msec_aggregate", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TotalTimeMSecAggregate { get; set; }

        [Column(Name = "page_load_time_msec_aggregate", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long PageLoadTimeMSecAggregate { get; set; }

        /// <summary>
        /// If null, there was not enough information to calculate APDEX.
        /// </summary>
        [Column(Name = "apdex_count", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ApdexCount { get; set; }

        /// <summary>
        /// If null, there was not enough information to calculate APDEX.
        /// </summary>
        [Column(Name = "apdex_score_aggregate", DbType = "REAL", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public float? ApdexScoreAggregate { get; set; }
    }
}
