/*
 * Maps geography_ip_range as a keyless entity. Each row holds a numeric range with the country,
 * state, city, postal, ISP, network, domain and organization ids resolved for it, stamped with a
 * report date. Having no key, these rows are never tracked by Entity Framework: they can be
 * queried, but not inserted, updated or deleted through SaveChanges.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Microsoft.EntityFrameworkCore;

    [Table("geography_ip_range")]
    [Keyless]
    public partial class GeographyIpRange
    {
        [Column("report_date")]
        public System.DateTime ReportDate { get; set; }

        /// <summary>
        /// The bounds are 64-bit, so values above int.MaxValue (2147483647) fit without overflow.
        /// </summary>
        [Column("ip_range_start")]
        public long IpRangeStart { get; set; }

        [Column("ip_range_end")]
        public long IpRangeEnd { get; set; }

        [Column("country_id")]
        public Nullable<short> CountryId { get; set; }

        [Column("state_id")]
        public Nullable<int> StateId { get; set; }

        [Column("city_id")]
        public Nullable<int> CityId { get; set; }

        [Column("postal_code")]
        public string PostalCode { get; set; }

        [Column("dma_code")]
        public Nullable<short> DmaCode { get; set; }

        [Column("area_code")]
        public Nullable<short> AreaCode { get; set; }

        [Column("isp_id")]
        public Nullable<int> IspId { get; set; }

        [Column("network_speed_id")]
        public Nullable<byte> NetworkSpeedId { get; set; }

        /// <summary>
        /// Stored as one string; this type does not parse it.
        /// </summary>
        [Column("asn_values")]
        public string AsnValues { get; set; }

        [Column("continent_id")]
        public Nullable<byte> ContinentId { get; set; }

        [Column("domain_id")]
        public Nullable<int> DomainId { get; set; }

        [Column("organization_id")]
        public Nullable<int> OrganizationId { get; set; }

        [Column("create_date")]
        public System.DateTime CreateDate { get; set; }
    }
}
