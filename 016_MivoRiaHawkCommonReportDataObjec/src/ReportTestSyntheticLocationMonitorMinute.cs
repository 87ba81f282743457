/*
 * Maps one row of report_test_synthetic_location_monitor_minute for a test, location and monitor
 * type in one interval. The row holds a nullable error code and five nullable INT millisecond
 * timings. ReportInterval is a plain auto-property, so no rounding is applied to it.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
    [Table(Name = "report_test_synthetic_location_monitor_minute")]
    public class ReportTestSyntheticLocationMonitorMinute
    {
        [Column(Name = "report_interval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportInterval { get; set; }

        [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TestId { get; set; }

        /// <summary>
        /// SMALLINT/short, so location IDs in this table range from -32768 to 32767. The INT
        /// location column in report_test_monitor_set allows a wider range.
        /// </summary>
        [Column(Name = "synthetic_location_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public short SyntheticLocationId { get; set; }

        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte MonitorTypeId { get; set; }

        /// <summary>
        /// Nullable in both the database and the type, so a row can hold no error code and read
        /// back null.
        /// </summary>
        [Column(Name = "error_code", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ErrorCode { get; set; }

        /// <summary>
        /// All five timings are nullable INT/int milliseconds, each set or null on its own.
        /// </summary>
        [Column(Name = "total_time_msec", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? TotalTimeMSec { get; set; }

        [Column(Name = "dns_time_msec", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? DnsTimeMSec { get; set; }

        [Column(Name = "connection_time_msec", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ConnectionTimeMSec { get; set; }

        [Column(Name = "wait_time_msec", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? WaitTimeMSec { get; set; }

        [Column(Name = "receive_time_msec", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ReceiveTimeMSec { get; set; }
    }
}
