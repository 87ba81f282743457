/*
 * Maps one row of report_synthetic_location_machine_stats. For each report date, synthetic
 * location, machine name and monitor type, it holds test counts and failure counts split by cause.
 * Every column except count_failures_timeout is declared non-null, so only that count can be left
 * as null. The machine name goes through ConfigParameter.SetMember with a limit equal to its
 * column width. Every other member is a plain auto-property with no setter logic.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
	[Table(Name = "report_synthetic_location_machine_stats")]
	public class ReportSyntheticLocationMachineStats
	{
		/// <summary>
		/// Has no setter logic, so a time of day assigned here is stored as given and not cut to
		/// midnight.
		/// </summary>
		[Column(Name = "report_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ReportDate
		{
			get;
			set;
		}

		/// <summary>
		/// Int16 matches the SMALLINT column, so this can hold location ids only up to 32767.
		/// </summary>
		[Column(Name = "synthetic_location_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public Int16 SyntheticLocationId
		{
			get;
			set;
		}

		/// <summary>
		/// Named as Storage, so LINQ to SQL reads and writes this field directly, and names loaded
		/// from the table bypass the SetMember call.
		/// </summary>
		private string _syntheticMachineName;
		[Column(Name = "synthetic_machine_name", Storage = "_syntheticMachineName", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public string SyntheticMachineName
		{
			get
			{
				return _syntheticMachineName;
			}
			set
			{
				// The limit 64 equals the VARCHAR(64) column width. The last argument is a label
				// naming the property for SetMember.
				ConfigParameter.SetMember(ref _syntheticMachineName, value, 64, "ReportSyntheticLocationMachineStats.SyntheticMachineName");
			}
		}

		[Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte MonitorTypeId
		{
			get;
			set;
		}

		[Column(Name = "count_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int CountTests
		{
			get;
			set;
		}

		[Column(Name = "count_tests_ssl", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int CountTestsSsl
		{
			get;
			set;
		}

		[Column(Name = "count_failures_dns", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int CountFailuresDns
		{
			get;
			set;
		}

		[Column(Name = "count_failures_connection", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int CountFailuresConnection
		{
			get;
			set;
		}

		[Column(Name = "count_failures_ssl", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int CountFailuresSsl
		{
			get;
			set;
		}

		[Column(Name = "count_failures_wait", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int CountFailuresWait
		{
			get;
			set;
		}

		[Column(Name = "count_failures_response", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int CountFailuresResponse
		{
			get;
			set;
		}

		[Column(Name = "count_failures_system_limit", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int CountFailuresSystemLimit
		{
			get;
			set;
		}

		[Column(Name = "count_failures_other", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int CountFailuresOther
		{
			get;
			set;
		}

		/// <summary>
		/// The only nullable count in this class, matching CanBeNull = true, so a row may carry no
		/// timeout figure at all.
		/// </summary>
		[Column(Name = "count_failures_timeout", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? CountFailuresTimeout
		{
			get;
			set;
		}
	}
}
