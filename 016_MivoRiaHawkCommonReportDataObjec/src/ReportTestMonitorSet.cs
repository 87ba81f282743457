/*
 * Maps one row of report_test_monitor_set, which holds counts and a millisecond total keyed by
 * interval, synthetic monitor set and location rather than by test. ReportInterval is stored as
 * assigned, with no rounding.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
    [Table(Name = "report_test_monitor_set")]
    public class ReportTestMonitorSet
    {
        [Column(Name = "report_interval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportInterval { get; set; }

        [Column(Name = "count_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int CountTests { get; set; }

        [Column(Name = "count_tests_failed", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int CountTestsFailed { get; set; }

        /// <summary>
        /// The attribute says CanBeNull = false while the property type is int?.
        /// </summary>
        [Column(Name = "count_tests_unique", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int? CountTestsUnique { get; set; }

        [Column(Name = "total_time_msec", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TotalTimeMSec { get; set; }

        /// <summary>
        /// These rows carry the monitor set and location IDs but no test_id column.
        /// </summary>
        [Column(Name = "synthetic_monitor_set_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int SyntheticMonitorSetId { get; set; }

        /// <summary>
        /// INT/int here, while the per-minute location table maps its synthetic_location_id as
        /// SMALLINT/short.
        /// </summary>
        [Column(Name = "synthetic_location_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int SyntheticLocationId { get; set; }
    }
}
