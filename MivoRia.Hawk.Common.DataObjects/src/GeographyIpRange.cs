/*
 * Maps rows of geography_ip_range, each pairing a numeric span from IpRangeStart to IpRangeEnd
 * with optional location, postal, network, domain and organisation values and a report date. As
 * with the override table, no column is a primary key, so LINQ to SQL treats these objects as
 * query results it will not insert, update or delete.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name="geography_ip_range")]
	public class GeographyIpRange
	{
		#region Columns

		[Column(Name = "report_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ReportDate { get; set; }

		/// <summary>
		/// Both bounds are long, which covers the full unsigned 32-bit range up to 4294967295,
		/// whereas int stops at 2147483647.
		/// </summary>
		[Column(Name="ip_range_start", DbType="BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public long IpRangeStart { get; set; }

		[Column(Name="ip_range_end", DbType="BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public long IpRangeEnd { get; set; }

		[Column(Name="country_id", DbType="SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public short? CountryId { get; set; }

		[Column(Name="state_id", DbType="INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? StateId { get; set; }

		[Column(Name="city_id", DbType="INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? CityId { get; set; }

		/// <summary>
		/// Held as text rather than a number, so a postal code with leading zeros keeps them;
		/// VARCHAR(16) bounds it at 16 characters.
		/// </summary>
		[Column(Name="postal_code", DbType="VARCHAR(16)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string PostalCode { get; set; }

		[Column(Name="dma_code", DbType="SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public short? DmaCode { get; set; }

		[Column(Name="area_code", DbType="SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public short? AreaCode { get; set; }

		[Column(Name="isp_id", DbType="INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? IspId { get; set; }

		[Column(Name="network_speed_id", DbType="TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? NetworkSpeedId { get; set; }

		[Column(Name="asn_values", DbType="VARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string AsnValues { get; set; }

		[Column(Name="continent_id", DbType="TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? ContinentId { get; set; }

		[Column(Name="domain_id", DbType="INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DomainId { get; set; }

		[Column(Name="organization_id", DbType="INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? OrganizationId { get; set; }

		/// <summary>
		/// UpdateCheck.Never keeps CreateDate out of any concurrency comparison; unlike the other
		/// tables it is not database generated, so its value comes from whatever writes the row.
		/// </summary>
		[Column(Name="create_date", DbType="DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		#endregion
	}
}
