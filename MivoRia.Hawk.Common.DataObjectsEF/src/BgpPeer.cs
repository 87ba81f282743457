using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// bgp_peer type [Table(bgp_peer)]
    /// </summary>
    [Table("bgp_peer")]
    public class BgpPeer : IChangeAndCreateDate
    {

		/// <summary>
		/// Id
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public Int32 Id { get; set; }

		/// <summary>
		/// Name
		/// </summary>
		[Column("name")]
        public String Name { get; set; }

		/// <summary>
		/// SyntheticLocationId
		/// </summary>
		[Column("synthetic_location_id")]
        public Int16 SyntheticLocationId { get; set; }

		/// <summary>
		/// IpAddress
		/// </summary>
		[Column("ip_address")]
        public String IpAddress { get; set; }

		/// <summary>
		/// AsnId
		/// </summary>
		[Column("asn_id")]
        public Int32 AsnId { get; set; }

		/// <summary>
		/// StatusTypeId
		/// </summary>
		[Column("status_type_id")]
        public Byte StatusTypeId { get; set; }

		/// <summary>
		/// RegistryId
		/// </summary>
		[Column("registry_id")]
        public Byte RegistryId { get; set; }

		/// <summary>
		/// CollectorId
		/// </summary>
		[Column("collector_id")]
        public Byte CollectorId { get; set; }

		/// <summary>
		/// ContinentId
		/// </summary>
		[Column("continent_id")]
        public Byte ContinentId { get; set; }

		/// <summary>
		/// CountryId
		/// </summary>
		[Column("country_id")]
        public Int16? CountryId { get; set; }

		/// <summary>
		/// StateId
		/// </summary>
		[Column("state_id")]
        public Int32? StateId { get; set; }

		/// <summary>
		/// CityId
		/// </summary>
		[Column("city_id")]
        public Int32? CityId { get; set; }

		/// <summary>
		/// BgpPeerTypeId
		/// </summary>
		[Column("bgp_peer_type_id")]
        public Byte? BgpPeerTypeId { get; set; }

		/// <summary>
		/// BgpPeerBitFlags
		/// </summary>
		[Column("bgp_peer_bit_flags")]
        public Int32 BgpPeerBitFlags { get; set; }

		/// <summary>
		/// MaxV4Prefix
		/// </summary>
		[Column("max_v4_prefix")]
        public Int32 MaxV4Prefix { get; set; }

		/// <summary>
		/// MaxV6Prefix
		/// </summary>
		[Column("max_v6_prefix")]
        public Int32 MaxV6Prefix { get; set; }

		/// <summary>
		/// MD5Password
		/// </summary>
		[Column("md5_password")]
        public Byte[] MD5Password { get; set; }

		/// <summary>
		/// MD5PasswordKey
		/// </summary>
		[Column("md5_password_key")]
        public Byte[] MD5PasswordKey { get; set; }

		/// <summary>
		/// MivoriaAsnId
		/// </summary>
		[Column("cp_asn_id")]
        public Int64? MivoriaAsnId { get; set; }

		/// <summary>
		/// DivisionId
		/// </summary>
		[Column("division_id")]
        public Int32? DivisionId { get; set; }

		/// <summary>
		/// ChangeDate
		/// </summary>
		[Column("change_date")]
        public DateTime ChangeDate { get; set; }

		/// <summary>
		/// ChangeContactId
		/// </summary>
		[Column("change_contact_id")]
        public Int32? ChangeContactId { get; set; }

		/// <summary>
		/// CreateDate
		/// </summary>
		[Column("create_date")]
        public DateTime CreateDate { get; set; }

		/// <summary>
		/// CreateContactId
		/// </summary>
		[Column("create_contact_id")]
        public Int32? CreateContactId { get; set; }

	}
}
