/*
 * Describes one result row of total time for a test at one synthetic location and report interval
 * on a dashboard. It also carries the test's display details, monitor type and any error code. It
 * has no Table attribute and only private setters, so LINQ to SQL fills it from query results by
 * column name.
 */
using MivoRia.Hawk.Common.Interfaces;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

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
        /// ErrorCode and TotalTime are nullable Int32, so a row without an error code or a time
        /// keeps null rather than 0; TotalTime is read from total_time_msec.
        /// </summary>
        [Column(Name = "error_code", DbType = "INT")]
        public Int32? ErrorCode { get; private set; }

        [Column(Name = "total_time_msec", DbType = "INT")]
        public Int32? TotalTime { get; private set; }
    }
}
