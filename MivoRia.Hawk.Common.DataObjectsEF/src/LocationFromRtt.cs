/*
 * Maps rows of location_from_rtt: a host, an IP address string, status and flag bytes, a distance
 * figure, city/state/country/continent ids and audit dates. Every property also carries AutoMember
 * from MivoRia.Common.Core.IO. Only the four geography ids set RndMinValue = 1 on it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("location_from_rtt")]
    public class LocationFromRtt
    {
        [AutoMember, DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public int Id { get; set; }

        [AutoMember, Column("host")]
        public string Host { get; set; }

        [AutoMember, Column("ip_address")]
        public string IpAddress { get; set; }

        [AutoMember, Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// The geography ids narrow from int to short to byte. A country id above 32767 or a
        /// continent id above 255 cannot be held.
        /// </summary>
        [AutoMember(RndMinValue = 1), Column("city_id")]
        public int? CityId { get; set; }

        [AutoMember(RndMinValue = 1), Column("state_id")]
        public int? StateId { get; set; }

        [AutoMember(RndMinValue = 1), Column("country_id")]
        public short? CountryId { get; set; }

        [AutoMember(RndMinValue = 1), Column("continent_id")]
        public byte? ContinentId { get; set; }

        [AutoMember, Column("flags")]
        public byte Flags { get; set; }

        /// <summary>
        /// KilometersFromBoundary is a non-nullable int, so an instance that has not been filled
        /// reads 0.
        /// </summary>
        [AutoMember, Column("kilometers_from_boundary")]
        public int KilometersFromBoundary { get; set; }

        [AutoMember, Column("create_date")]
        public DateTime CreateDate { get; set; }

        [AutoMember, Column("change_date")]
        public DateTime ChangeDate { get; set; }
    }
}
