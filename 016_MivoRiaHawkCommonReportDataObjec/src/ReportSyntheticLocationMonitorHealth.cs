/*
 * Maps one row of report_synthetic_location_monitor_health, holding test and failure counts per
 * synthetic location and monitor type. The interval setter trims any assigned time to the start of
 * its hour, so rows built in code sit on hour boundaries. Apart from count_tests, every count is
 * nullable, so a failure category can be stored as null rather than zero.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
	[Table(Name = "report_synthetic_location_monitor_health")]
	public class ReportSyntheticLocationMonitorHealth
	{
		/// <summary>
		/// LINQ to SQL loads this field directly through Storage, so values read from the table are
		/// not trimmed by the setter.
		/// </summary>
		private DateTime _reportInterval;
		[Column(Name = "report_interval", Storage = "_reportInterval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ReportInterval
		{
			get
			{
				return _reportInterval;
			}
			set
			{
				// Keeps the date and the whole hour and drops minutes, seconds and fractions:
				// 14:37:22.5 becomes 14:00:00, and the Kind is unchanged.
				_reportInterval = value.Date.AddHours(value.Hour);
			}
		}

		[Column(Name = "synthetic_location_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public Int16 SyntheticLocationId
		{
			get;
			set;
		}

		[Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte MonitorTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// The one non-null count here; the counts from count_tests_ssl on may be null.
		/// </summary>
		[Column(Name = "count_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int CountTests
		{
			get;
			set;
		}

		[Column(Name = "count_tests_ssl", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CountTestsSsl
		{
			get;
			set;
		}

		[Column(Name = "count_failures_page", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CountFailuresPage
		{
			get;
			set;
		}

		[Column(Name = "count_failures_content", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CountFailuresContent
		{
			get;
			set;
		}

		[Column(Name = "count_failures_dns", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CountFailuresDns
		{
			get;
			set;
		}

		[Column(Name = "count_failures_connection", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CountFailuresConnection
		{
			get;
			set;
		}

		[Column(Name = "count_failures_ssl", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CountFailuresSsl
		{
			get;
			set;
		}

		[Column(Name = "count_failures_wait", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CountFailuresWait
		{
			get;
			set;
		}

		[Column(Name = "count_failures_response", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CountFailuresResponse
		{
			get;
			set;
		}

		[Column(Name = "count_failures_system_limit", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CountFailuresSystemLimit
		{
			get;
			set;
		}

		[Column(Name = "count_failures_other", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CountFailuresOther
		{
			get;
			set;
		}

		[Column(Name = "count_failures_timeout", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CountFailuresTimeout
		{
			get;
			set;
		}
	}
}
