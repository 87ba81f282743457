/*
 * Holds each test's performance averages (total time and Apdex for the last hour, yesterday and
 * seven days) plus its Apdex threshold, with the test's name, URL and division. It has no Table
 * attribute, so it is not a queryable table. Its Column names let query results be mapped onto its
 * properties by name.
 */
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    public class DashboardTestPerformance
    {
        [Column(Name = "id", DbType = "BIGINT", CanBeNull = false)]
        public long TestId { get; private set; }

        [Column(Name = "name", DbType = "VARCHAR(128)", CanBeNull = false)]
        public string TestName { get; private set; }

        [Column(Name = "url", DbType = "NVARCHAR(2048)", CanBeNull = true)]
        public string TestUrl { get; private set; }

        [Column(Name = "test_type_display_id", DbType = "TINYINT", CanBeNull = false)]
        public byte DisplayTestTypeId { get; private set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false)]
        public int DivisionId { get; private set; }

        /// <summary>
        /// Every REAL average is nullable, so a NULL column reads as null rather than 0. Callers
        /// must check HasValue before using the value.
        /// </summary>
        [Column(Name = "hour_avg_total_time", DbType = "REAL")]
        public float? HourAverageTotalTime { get; private set; }

        [Column(Name = "hour_avg_apdex", DbType = "REAL")]
        public float? HourAverageApdex { get; private set; }

        [Column(Name = "yesterday_avg_total_time", DbType = "REAL")]
        public float? YesterdayAverageTotalTime { get; private set; }

        [Column(Name = "yesterday_avg_apdex", DbType = "REAL")]
        public float? YesterdayAverageApdex { get; private set; }

        [Column(Name = "week_avg_total_time", DbType = "REAL")]
        public float? SevenDayAverageTotalTime { get; private set; }

        [Column(Name = "week_avg_apdex", DbType = "REAL")]
        public float? SevenDayAverageApdex { get; private set; }
        
        [Column(Name = "threshold", DbType = "REAL")]
        public float? ApdexThreshold { get; private set; }
    }
}
