/*
 * Maps rows of report_test_monitor_minute: per interval, test and monitor type, it holds test and
 * failure counts, aggregate total and page-load times, and an Apdex count with its aggregate
 * score. It is Keyless, so these rows are read without identity or change tracking.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("report_test_monitor_minute")]
	[Keyless]
	public class ReportTestMonitorMinute
	{
		[Column("report_interval")]
		public DateTime ReportInterval { get; set; }
		[Column("test_id")]
		public long TestId { get; set; }
		[Column("monitor_type_id")]
		public byte MonitorTypeId { get; set; }
		/// <summary>
		/// Both counters are short, so the stored values must fit in the range of a 16-bit integer.
		/// </summary>
		[Column("count_tests")]
		public short CountTests { get; set; }
		[Column("count_tests_failed")]
		public short CountTestsFailed { get; set; }
		[Column("total_time_msec_aggregate")]
		public int TotalTimeMSecAggregate { get; set; }
		[Column("page_load_time_msec_aggregate")]
		public int PageLoadTimeMSecAggregate { get; set; }
		[Column("apdex_count")]
		public short? ApdexCount { get; set; }
		[Column("apdex_score_aggregate")]
		public float? ApdexScoreAggregate { get; set; }
	}
}
