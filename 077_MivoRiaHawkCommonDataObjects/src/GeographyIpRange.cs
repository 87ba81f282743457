/*
 * Maps a geography_ip_range row: numeric start and end bounds tagged with a report date and with
 * optional location, postal, network, ISP, domain and organization attributes. The class has no
 * primary key, so LINQ to SQL uses it for queries only. Nothing in the class checks that the start
 * does not exceed the end.
 */
using System;
using System.Data.Linq.Mapping;

using Mindbox.Data.Linq;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "geography_ip_range")]
	public class GeographyIpRange
	{
		#region public members
		[Column(Name = "report_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public DateTime ReportDate { get; set; }

		/// <summary>
		/// BIGINT lets the bounds go past int.MaxValue, 2147483647; for example, 3000000000 fits in
		/// a long but would overflow an int.
		/// </summary>
		[Column(Name = "ip_range_start", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public long IpRangeStart { get; set; }

		[Column(Name = "ip_range_end", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public long IpRangeEnd { get; set; }

		#region Foreign Keys

		/// <summary>
		/// All location and network attributes are nullable, so a range can carry just its bounds
		/// and report date.
		/// </summary>
		[Column(Name = "country_id", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public short? CountryId { get; set; }

		[Column(Name = "state_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? StateId { get; set; }

		[Column(Name = "city_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? CityId { get; set; }
		#endregion // Foreign Keys

		[Column(Name = "postal_code", DbType = "VARCHAR(16)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string PostalCode { get; set; }

		/// <summary>
		/// DMA and area codes are SMALLINT, so values above 32767 cannot be stored.
		/// </summary>
		[Column(Name = "dma_code", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public short? DmaCode { get; set; }

		[Column(Name = "area_code", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public short? AreaCode { get; set; }

		[Column(Name = "isp_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? IspId { get; set; }

		[Column(Name = "network_speed_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? NetworkSpeedId { get; set; }

		/// <summary>
		/// AsnValues is held as a single string of up to 32 characters rather than as separate
		/// values.
		/// </summary>
		[Column(Name = "asn_values", DbType = "VARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string AsnValues { get; set; }

		[Column(Name = "continent_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? ContinentId { get; set; }

		[Column(Name = "domain_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DomainId { get; set; }

		[Column(Name = "organization_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? OrganizationId { get; set; }

		/// <summary>
		/// CreateDate alone is UpdateCheck.Never; every other column uses WhenChanged.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
		public DateTime CreateDate { get; set; }

		#endregion // public members
	} // class
} // namespace
