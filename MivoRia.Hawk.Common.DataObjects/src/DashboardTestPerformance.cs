/*
 * Describes one result row of test performance for a dashboard: the test's identity plus average
 * total time and apdex for an hour, yesterday and seven days, and the apdex threshold. It has no
 * Table attribute, so it is not a queryable table. It only gives the shape that LINQ to SQL fills
 * from query results by column name.
 */
using MivoRia.Hawk.Common.Interfaces;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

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
        /// Each average and the threshold is a nullable float read from REAL, so a NULL in the
        /// result stays null instead of failing to convert.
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
