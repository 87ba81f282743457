/*
 * Maps rows of report_test_synthetic_location_monitor_hour as a keyless EF Core entity. Each row
 * splits a test's hourly results by synthetic location and monitor type into nullable short
 * counters for runs, expected runs, SSL runs and failures by category, plus an optional total time
 * in milliseconds.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("report_test_synthetic_location_monitor_hour")]
    [Keyless]
    public class ReportTestSyntheticLocationMonitorHour
    {
        /// <summary>
        /// Unlike the daily and hourly report classes, this property stores the value exactly as
        /// given, with no truncation, so any minutes or seconds assigned are kept.
        /// </summary>
        [Column("report_interval")]
        public DateTime ReportInterval { get; set; }

        [Column("test_id")]
        public long TestId { get; set; }

        [Column("synthetic_location_id")]
        public short SyntheticLocationId { get; set; }

        [Column("monitor_type_id")]
        public byte MonitorTypeId { get; set; }

        /// <summary>
        /// Each counter here is a nullable short, which holds values up to 32,767 and keeps null
        /// distinct from zero.
        /// </summary>
        [Column("count_tests")]
        public short? CountTests { get; set; }

        [Column("count_tests_expected")]
        public short? CountTestsExpected { get; set; }

        [Column("count_tests_ssl")]
        public short? CountTestsSsl { get; set; }

        [Column("count_failures_dns")]
        public short? CountFailuresDns { get; set; }

        [Column("count_failures_connection")]
        public short? CountFailuresConnection { get; set; }

        [Column("count_failures_ssl")]
        public short? CountFailuresSsl { get; set; }

        [Column("count_failures_wait")]
        public short? CountFailuresWait { get; set; }

        [Column("count_failures_response")]
        public short? CountFailuresResponse { get; set; }

        [Column("count_failures_system_limit")]
        public short? CountFailuresSystemLimit { get; set; }

        [Column("count_failures_other")]
        public short? CountFailuresOther { get; set; }

        [Column("count_failures_timeout")]
        public short? CountFailuresTimeout { get; set; }

        [Column("total_time_msec")]
        public int? TotalTimeMSec { get; set; }
    }
}
