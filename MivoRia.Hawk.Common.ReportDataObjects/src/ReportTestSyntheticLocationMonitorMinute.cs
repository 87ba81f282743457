/*
 * Maps rows of report_test_synthetic_location_monitor_minute to objects for LINQ to SQL reads.
 * Each row names an interval, a test, a synthetic location and a monitor type, with an optional
 * error code and optional timings. As no column is a primary key, a DataContext can query but not
 * insert, update or delete these rows.
 */
namespace MivoRia.Hawk.Common.ReportDataObjects
{
	using System.Data.Linq.Mapping;

	[Table(Name = "report_test_synthetic_location_monitor_minute")]
	public class ReportTestSyntheticLocationMonitorMinute
	{
		[Column(Name = "report_interval", CanBeNull=false, UpdateCheck=UpdateCheck.Never, DbType="DATETIME")]
		public System.DateTime ReportInterval { get; set; }

		[Column(Name = "test_id", CanBeNull=false, UpdateCheck=UpdateCheck.Never, DbType="BIGINT")]
		public long TestId { get; set; }

		[Column(Name = "synthetic_location_id", CanBeNull=false, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short SyntheticLocationId { get; set; }

		[Column(Name = "monitor_type_id", CanBeNull=false, UpdateCheck=UpdateCheck.Never, DbType="TINYINT")]
		public byte MonitorTypeId { get; set; }

		/// <summary>
		/// Nullable, so a row with no error code reads back as null, not 0.
		/// </summary>
		[Column(Name = "error_code", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="INT")]
		public int? ErrorCode { get; set; }

		/// <summary>
		/// The total and its dns, connection, wait and receive parts are separate nullable columns,
		/// and nothing here checks that the parts add up to the total.
		/// </summary>
		[Column(Name = "total_time_msec", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="INT")]
		public int? TotalTimeMSec { get; set; }

		[Column(Name = "dns_time_msec", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="INT")]
		public int? DnsTimeMSec { get; set; }

		[Column(Name = "connection_time_msec", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="INT")]
		public int? ConnectionTimeMSec { get; set; }

		[Column(Name = "wait_time_msec", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="INT")]
		public int? WaitTimeMSec { get; set; }

		[Column(Name = "receive_time_msec", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="INT")]
		public int? ReceiveTimeMSec { get; set; }
	}
}
