/*
 * Describes one per-interval result row for a test on a dashboard: how many tests ran, how many
 * failed, and their aggregated total time. With no Table attribute and only private setters, it is
 * filled solely by LINQ to SQL from query results.
 */
using MivoRia.Hawk.Common.Interfaces;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    public class DashboardTestPerformanceMinute
    {
        [Column(Name = "id", DbType = "BIGINT", CanBeNull = false)]
        public long TestId { get; private set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false)]
        public int DivisionId { get; private set; }

        [Column(Name = "report_interval", DbType = "DATETIME", CanBeNull = false)]
        public DateTime ReportInterval { get; private set; }

        [Column(Name = "count_tests", DbType = "INT", CanBeNull = false)]
        public int TestCount { get; private set; }

        [Column(Name = "count_tests_failed", DbType = "INT", CanBeNull = false)]
        public int FailedTestCount { get; private set; }

        /// <summary>
        /// TotalTime reads the total_time_msec_aggregate column, so its unit is milliseconds.
        /// </summary>
        [Column(Name = "total_time_msec_aggregate", DbType = "INT", CanBeNull = false)]
        public int TotalTime { get; private set; }
    }
}
