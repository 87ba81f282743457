/*
 * Maps rows of report_test_synthetic_location_asn_15min, with traceroute test counts and total
 * packet loss per interval, test, synthetic location and ASN value. It is Keyless.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("report_test_synthetic_location_asn_15min")]
	[Keyless]
	public class ReportTestSyntheticLocationAsn15min
	{
		/// <summary>
		/// Virtual, so a derived type can override how the interval is read or set.
		/// </summary>
		[Column("report_interval")]
		public virtual DateTime ReportInterval { get; set; }
		[Column("test_id")]
		public long TestId { get; set; }
		[Column("synthetic_location_id")]
		public short SyntheticLocationId { get; set; }
		[Column("asn_value")]
		public int AsnValue { get; set; }
		[Column("count_traceroute_tests")]
		public short? CountTracerouteTests { get; set; }
		[Column("total_packet_loss_pct")]
		public double? TotalPacketLossPct { get; set; }
	}
}
