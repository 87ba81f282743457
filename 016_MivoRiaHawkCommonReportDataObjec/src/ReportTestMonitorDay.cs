/*
 * Maps one row of report_test_monitor_day, which holds per-day counts and millisecond totals for
 * one test and monitor type. The ReportInterval setter keeps only the date part, so any time
 * assigned in code lands on its day's midnight.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
    [Table(Name = "report_test_monitor_day")]
    public class ReportTestMonitorDay
    {
        /// <summary>
        /// Backing field for ReportInterval, named in the column's Storage.
        /// </summary>
        private DateTime _reportInterval;

        /// <summary>
        /// Because Storage points at the field, values loaded from the database skip the setter and
        /// are kept exactly as stored. Only assignments made in code are truncated.
        /// </summary>
        [Column(Name = "report_interval", Storage = "_reportInterval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportInterval
        {
            get { return _reportInterval; }
            // Keeps only the date part: a value of 14:37:52 becomes 00:00:00 on the same day.
            // DateTime.Date keeps the Kind of the input.
            set { _reportInterval = value.Date; }
        }

        [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TestId { get; set; }

        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte MonitorTypeId { get; set; }

        [Column(Name = "count_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int CountTests { get; set; }

        [Column(Name = "count_tests_failed", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int CountTestsFailed { get; set; }

        /// <summary>
        /// The millisecond totals are BIGINT/long here, so a whole day's sum of many runs does not
        /// run into the int range.
        /// </summary>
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
