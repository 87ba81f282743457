/*
 * Maps geography_ip_address_override, which ties an IP address string to an optional city, state
 * and country and can scope that mapping to a client or division, with status and audit fields.
 * Nullable reference warnings are switched off for the file.
 */
using System;

#nullable disable

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("geography_ip_address_override")]
    public partial class GeographyIpAddressOverride
    {
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("client_id")]
        public int? ClientId { get; set; }

        [Column("division_id")]
        public int? DivisionId { get; set; }

        [Column("ip_address")]
        public string IpAddress { get; set; }

        /// <summary>
        /// Because of the private setter, only Entity Framework when it loads rows, or code inside
        /// this partial class, can assign it.
        /// </summary>
        [Column("is_anycast")]
        public bool IsAnycast { get; private set; }

        [Column("city_id")]
        public int? CityId { get; set; }

        [Column("state_id")]
        public int? StateId { get; set; }

        /// <summary>
        /// A nullable short, matching the short CountryId used by GeographyCity, so the two compare
        /// without conversion.
        /// </summary>
        [Column("country_id")]
        public short? CountryId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
