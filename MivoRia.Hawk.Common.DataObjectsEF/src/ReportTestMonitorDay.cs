/*
 * Maps rows of report_test_monitor_day as a keyless EF Core entity holding per-test,
 * per-monitor-type daily counts together with millisecond and Apdex aggregates. Its interval is
 * forced to midnight whenever it is assigned.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("report_test_monitor_day")]
    [Keyless]
    public class ReportTestMonitorDay
    {
       private DateTime _reportInterval; // the day this report applies to

        [Column("report_interval")]
        public DateTime ReportInterval
        {
            get => _reportInterval;
            // Keeps only the date part, so a value of 14:37 on some day becomes 00:00 of that same
            // day, whether EF sets it when reading a row or code sets it; the Kind is kept.
            set => _reportInterval = value.Date;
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
