/*
 * Maps rows of report_test_monitor_hour as a keyless EF Core entity with the same columns as the
 * daily report class. Its interval is truncated to the start of its hour whenever it is set.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("report_test_monitor_hour")]
    [Keyless]
    public class ReportTestMonitorHour
    {
      private DateTime _reportInterval; // the hour this report applies to

        [Column("report_interval")]
        public DateTime ReportInterval
        {
            get => _reportInterval;
            // Drops minutes, seconds and smaller units: 14:37:05.250 becomes 14:00:00 on the same
            // day, because Date gives midnight and AddHours adds back the whole hour (0 to 23).
            // The Kind is kept.
            set => _reportInterval = value.Date.AddHours(value.Hour);
        }

        [Column("test_id")]
        public long TestId { get; set; }

        [Column("monitor_type_id")]
        public byte MonitorTypeId { get; set; }

        [Column("count_tests")]
        public int CountTests { get; set; }

        [Column("count_tests_failed")]
        public int CountTestsFailed { get; set; }

        [Column("total_time_msec_aggregate")]
        public long TotalTimeMSecAggregate { get; set; }

        [Column("page_load_time_msec_aggregate")]
        public long PageLoadTimeMSecAggregate { get; set; }

        [Column("apdex_count")]
        public int? ApdexCount { get; set; }

        [Column("apdex_score_aggregate")]
        public float? ApdexScoreAggregate { get; set; }

    }
}
