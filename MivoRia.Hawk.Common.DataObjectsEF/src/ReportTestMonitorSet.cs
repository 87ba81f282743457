/*
 * Maps rows of report_test_monitor_set, with test, failure and unique-test counts and total time
 * per interval, synthetic monitor set and synthetic location. It is Keyless, so rows are read-only
 * query results.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("report_test_monitor_set")]
	[Keyless]
	public class ReportTestMonitorSet
	{
		[Column("report_interval")]
		public DateTime ReportInterval { get; set; }
		[Column("count_tests")]
		public int CountTests { get; set; }
		[Column("count_tests_failed")]
		public int CountTestsFailed { get; set; }
		[Column("count_tests_unique")]
		public int? CountTestsUnique { get; set; }
		[Column("total_time_msec")]
		public long TotalTimeMSec { get; set; }
		[Column("synthetic_monitor_set_id")]
		public int SyntheticMonitorSetId { get; set; }
		[Column("synthetic_location_id")]
		public int SyntheticLocationId { get; set; }
	}
}
