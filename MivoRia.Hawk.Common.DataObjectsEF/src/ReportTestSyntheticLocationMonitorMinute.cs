/*
 * Maps rows of report_test_synthetic_location_monitor_minute, one test result per interval, test,
 * synthetic location and monitor type. Each row holds an optional error code and optional total,
 * DNS, connection, wait and receive times. It is Keyless, so rows are read without tracking.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("report_test_synthetic_location_monitor_minute")]
	[Keyless]
	public class ReportTestSyntheticLocationMonitorMinute
	{
		[Column("report_interval")]
		public DateTime ReportInterval { get; set; }
		[Column("test_id")]
		public long TestId { get; set; }
		[Column("synthetic_location_id")]
		public short SyntheticLocationId { get; set; }
		[Column("monitor_type_id")]
		public byte MonitorTypeId { get; set; }
		/// <summary>
		/// The error code and every timing column are nullable, so a row may carry none of them.
		/// </summary>
		[Column("error_code")]
		public int? ErrorCode { get; set; }
		[Column("total_time_msec")]
		public int? TotalTimeMSec { get; set; }
		[Column("dns_time_msec")]
		public int? DnsTimeMSec { get; set; }
		[Column("connection_time_msec")]
		public int? ConnectionTimeMSec { get; set; }
		[Column("wait_time_msec")]
		public int? WaitTimeMSec { get; set; }
		[Column("receive_time_msec")]
		public int? ReceiveTimeMSec { get; set; }
	}
}
