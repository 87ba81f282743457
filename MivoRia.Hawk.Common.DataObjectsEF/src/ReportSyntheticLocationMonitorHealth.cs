/*
 * Maps rows of report_synthetic_location_monitor_health: hourly counts of tests and failures by
 * cause for each synthetic location and monitor type. It is Keyless, so rows come back as
 * untracked query results.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("report_synthetic_location_monitor_health")]
	[Keyless]
	public class ReportSyntheticLocationMonitorHealth
	{
		/// <summary>
		/// The backing field lets the setter normalise every assigned value before it is stored.
		/// </summary>
		private DateTime _reportInterval;
		[Column("report_interval")]
		public DateTime ReportInterval 
		{
			get { return _reportInterval; }
			set
			{
				// Truncates to the whole hour on the same day, keeping the value's Kind; for
				// example 14:37:52.5 is stored as 14:00:00.
				_reportInterval = value.Date.AddHours(value.Hour);
			}
		}
		[Column("synthetic_location_id")]
		public short SyntheticLocationId { get; set; }
		[Column("monitor_type_id")]
		public byte MonitorTypeId { get; set; }
		/// <summary>
		/// Only this counter is required; every other count column is nullable.
		/// </summary>
		[Column("count_tests")]
		public int CountTests { get; set; }
		[Column("count_tests_ssl")]
		public int? CountTestsSsl { get; set; }
		[Column("count_failures_page")]
		public int? CountFailuresPage { get; set; }
		[Column("count_failures_content")]
		public int? CountFailuresContent { get; set; }
		[Column("count_failures_dns")]
		public int? CountFailuresDns { get; set; }
		[Column("count_failures_connection")]
		public int? CountFailuresConnection { get; set; }
		[Column("count_failures_ssl")]
		public int? CountFailuresSsl { get; set; }
		[Column("count_failures_wait")]
		public int? CountFailuresWait { get; set; }
		[Column("count_failures_response")]
		public int? CountFailuresResponse { get; set; }
		[Column("count_failures_system_limit")]
		public int? CountFailuresSystemLimit { get; set; }
		[Column("count_failures_other")]
		public int? CountFailuresOther { get; set; }
		[Column("count_failures_timeout")]
		public int? CountFailuresTimeout { get; set; }
	}
}
