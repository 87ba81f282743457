/*
 * Maps rows of report_synthetic_location_division_stats: per report date, synthetic location,
 * division and monitor type, it holds counts of tests, SSL tests and failures split by cause. It
 * is marked Keyless, so the context registers it without a primary key and EF Core only reads
 * these rows, never tracking them for updates.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("report_synthetic_location_division_stats")]
	[Keyless]
	public class ReportSyntheticLocationDivisionStats
	{
		[Column("report_date")]
		public DateTime ReportDate { get; set; }
		[Column("synthetic_location_id")]
		public short SyntheticLocationId { get; set; }
		[Column("division_id")]
		public int DivisionId { get; set; }
		[Column("monitor_type_id")]
		public byte MonitorTypeId { get; set; }
		[Column("count_tests")]
		public int CountTests { get; set; }
		[Column("count_tests_ssl")]
		public int CountTestsSsl { get; set; }
		[Column("count_failures_dns")]
		public int CountFailuresDns { get; set; }
		[Column("count_failures_connection")]
		public int CountFailuresConnection { get; set; }
		[Column("count_failures_ssl")]
		public int CountFailuresSsl { get; set; }
		[Column("count_failures_wait")]
		public int CountFailuresWait { get; set; }
		[Column("count_failures_response")]
		public int CountFailuresResponse { get; set; }
		[Column("count_failures_system_limit")]
		public int CountFailuresSystemLimit { get; set; }
		[Column("count_failures_other")]
		public int CountFailuresOther { get; set; }
		/// <summary>
		/// Unlike the other counters, this column is nullable, so a row may carry no timeout count.
		/// </summary>
		[Column("count_failures_timeout")]
		public int? CountFailuresTimeout { get; set; }
	}
}
