/*
 * Per-minute aggregate row for one test and division: how many runs there were, how many failed,
 * and their summed time.
 */
using System;
using System.Data.Linq.Mapping;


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
        /// The summed milliseconds are held in a 32-bit int, so the total fits only up to
        /// 2,147,483,647 ms, about 24.8 days.
        /// </summary>
        [Column(Name = "total_time_msec_aggregate", DbType = "INT", CanBeNull = false)]
        public int TotalTime { get; private set; }

    }
}
