/*
 * Maps rows of report_test_synthetic_location_monitor_hour to objects for LINQ to SQL reads. Each
 * row names an interval, a test, a synthetic location and a monitor type. These are followed by
 * optional hourly counts of tests, counts of failures split by kind, and a total time. With no
 * column marked as a primary key, a DataContext can query these rows but will not insert, update
 * or delete them.
 */
namespace MivoRia.Hawk.Common.ReportDataObjects
{
	using System.Data.Linq.Mapping;

	[Table(Name = "report_test_synthetic_location_monitor_hour")]
	public class ReportTestSyntheticLocationMonitorHour
	{
		/// <summary>
		/// SQL Server DATETIME begins in the year 1753, so a default DateTime.MinValue does not fit
		/// this column.
		/// </summary>
		[Column(Name = "report_interval", CanBeNull=false, UpdateCheck=UpdateCheck.Never, DbType="DATETIME")]
		public System.DateTime ReportInterval { get; set; }

		[Column(Name = "test_id", CanBeNull=false, UpdateCheck=UpdateCheck.Never, DbType="BIGINT")]
		public long TestId { get; set; }

		[Column(Name = "synthetic_location_id", CanBeNull=false, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short SyntheticLocationId { get; set; }

		/// <summary>
		/// TINYINT maps to byte, so monitor type ids run only from 0 to 255.
		/// </summary>
		[Column(Name = "monitor_type_id", CanBeNull=false, UpdateCheck=UpdateCheck.Never, DbType="TINYINT")]
		public byte MonitorTypeId { get; set; }

		/// <summary>
		/// Each count column is SMALLINT mapped to short?, capping the value at 32767. A null means
		/// the row holds no value for that count, which is distinct from zero.
		/// </summary>
		[Column(Name = "count_tests", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short? CountTests { get; set; }

		[Column(Name = "count_tests_expected", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short? CountTestsExpected { get; set; }

		[Column(Name = "count_tests_ssl", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short? CountTestsSsl { get; set; }

		/// <summary>
		/// Failure counts are stored per kind in separate columns, and nothing here checks that
		/// they sum to at most CountTests.
		/// </summary>
		[Column(Name = "count_failures_dns", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short? CountFailuresDns { get; set; }

		[Column(Name = "count_failures_connection", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short? CountFailuresConnection { get; set; }

		[Column(Name = "count_failures_ssl", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short? CountFailuresSsl { get; set; }

		[Column(Name = "count_failures_wait", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short? CountFailuresWait { get; set; }

		[Column(Name = "count_failures_response", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short? CountFailuresResponse { get; set; }

		[Column(Name = "count_failures_system_limit", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short? CountFailuresSystemLimit { get; set; }

		[Column(Name = "count_failures_other", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short? CountFailuresOther { get; set; }

		[Column(Name = "count_failures_timeout", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short? CountFailuresTimeout { get; set; }

		/// <summary>
		/// INT milliseconds hold up to 2147483647, about 24.8 days, before the column overflows.
		/// </summary>
		[Column(Name = "total_time_msec", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="INT")]
		public int? TotalTimeMSec { get; set; }
	}
}
