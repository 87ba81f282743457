/*
 * Maps rows of the report_test_synthetic_location_asn_15min table to objects for LINQ to SQL
 * queries. Each row carries a report interval, a test, a synthetic location and an ASN value, plus
 * two optional measurements. No column is marked as a primary key, so a DataContext can read these
 * rows but will not insert, update or delete them.
 */
namespace MivoRia.Hawk.Common.ReportDataObjects
{
	using System.Data.Linq.Mapping;

	[Table(Name = "report_test_synthetic_location_asn_15min")]
	public class ReportTestSyntheticLocationAsn15min
	{
		[Column(Name = "report_interval", CanBeNull=false, UpdateCheck=UpdateCheck.Never, DbType="DATETIME")]
		public virtual System.DateTime ReportInterval { get; set; }

		[Column(Name = "test_id", CanBeNull=false, UpdateCheck=UpdateCheck.Never, DbType="BIGINT")]
		public long TestId { get; set; }

		[Column(Name = "synthetic_location_id", CanBeNull=false, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short SyntheticLocationId { get; set; }

		[Column(Name = "asn_value", CanBeNull=false, UpdateCheck=UpdateCheck.Never, DbType="INT")]
		public int AsnValue { get; set; }

		/// <summary>
		/// Nullable, so a missing count reads back as null rather than 0; SMALLINT caps it at
		/// 32767.
		/// </summary>
		[Column(Name = "count_traceroute_tests", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="SMALLINT")]
		public short? CountTracerouteTests { get; set; }

		[Column(Name = "total_packet_loss_pct", CanBeNull=true, UpdateCheck=UpdateCheck.Never, DbType="FLOAT")]
		public double? TotalPacketLossPct { get; set; }
	}
}
