/*
 * Query-result row giving one test's total time for a report interval at one synthetic location.
 * It also carries the test's name, URL, display type, monitor type and division. It has no Table
 * attribute, so it only receives mapped query columns.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    public class DashboardTestTotalTime
    {
        [Column(Name = "id", DbType = "BIGINT", CanBeNull = false)]
        public long TestId { get; private set; }

        [Column(Name = "name", DbType = "VARCHAR(128)", CanBeNull = false)]
        public string TestName { get; private set; }

        [Column(Name = "url", DbType = "NVARCHAR(2048)", CanBeNull = true)]
        public string TestUrl { get; private set; }

        [Column(Name = "test_type_display_id", DbType = "TINYINT", CanBeNull = false)]
        public byte DisplayTestTypeId { get; private set; }

        [Column(Name = "synthetic_location_id", DbType = "SMALLINT", CanBeNull = false)]
        public short SyntheticLocationId { get; private set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false)]
        public int DivisionId { get; private set; }

        [Column(Name = "report_interval", DbType = "DATETIME", CanBeNull = false)]
        public DateTime ReportInterval { get; private set; }

        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false)]
        public byte MonitorTypeId { get; private set; }

        /// <summary>
        /// Both result columns are nullable, so either one may come back null independently of the
        /// other.
        /// </summary>
        [Column(Name = "error_code", DbType = "INT")]
        public int? ErrorCode { get; private set; }

        [Column(Name = "total_time_msec", DbType = "INT")]
        public int? TotalTime { get; private set; }
    }
}
